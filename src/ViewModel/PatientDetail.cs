/*
 * Wraps one Noah4Patient for display in a selectable list: the constructor copies its ID, builds a
 * header from first and last name, and renders a multi-line description of its fields once. Three
 * check flags and a list of session data raise change notifications for binding. ID, Header,
 * Description and Patient are plain properties that notify nothing, so reassigning Patient later
 * leaves Header and Description as they were.
 */
using System.Collections.Generic;
using System.Linq;
using NoahSystemCS_SharedLib;
using BusinessSystemExternalControlsLibrary;
using CommonControlsLibrary.Model;

namespace PatientManagerControlsLibrary.ViewModel
{
    public class PatientDetail : ViewModelBase
    {
        #region Private Members

        bool _isChecked = false;
        bool _isCheckedPatientDetails = false;
        bool _isCheckedSessions = false;
        List<BindableSessionData> _sessionsData;
        #endregion



        #region Constructor

        public PatientDetail(Noah4Patient noah4Patient)
        {
            // Patient is assigned before GetDescription runs because that method reads the Patient
            // property rather than the constructor parameter.
            Patient = noah4Patient;
            ID = noah4Patient.ID;
            // For first name Ann and last name Lee this gives "Ann Lee"; a null name contributes
            // nothing, leaving only a leading or trailing space.
            Header = noah4Patient.FirstName + " " + noah4Patient.LastName;
            Description = GetDescription();
        }

        #endregion

        #region Public properties

        public int ID { get; set; }

        public string Header { get; set; }

        public string Description { get; set; }

        public Noah4Patient Patient { get; set; }

        public bool IsChecked 
        {
            get { return _isChecked; }
            set 
            {
                // Notifies only when the value changes; the other check-flag setters work the same
                // way.
                if (_isChecked != value)
                {
                    _isChecked = value;
                    OnPropertyChanged("IsChecked"); 
                }
            }
        }

        public bool IsCheckedPatientDetails
        {
            get { return _isCheckedPatientDetails; }
            set
            {
                if (_isCheckedPatientDetails != value)
                {
                    _isCheckedPatientDetails = value;
                    OnPropertyChanged("IsCheckedPatientDetails");
                }
            }
        }

        public bool IsCheckedSessions
        {
            get { return _isCheckedSessions; }
            set
            {
                if (_isCheckedSessions != value)
                {
                    _isCheckedSessions = value;
                    OnPropertyChanged("IsCheckedSessions");
                }
            }
        }

        public List<BindableSessionData> SessionsData
        {
            get { return _sessionsData; }
            set
            {
                // This compares list references, so adding or removing items in the current list
                // raises no notification; only assigning a different list instance does.
                if (_sessionsData != value)
                {
                    _sessionsData = value;
                    OnPropertyChanged("SessionsData");
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Builds one line per patient field in a fixed order, each line made of the label, a
        /// colon, the value, a space and a newline.
        /// </summary>
        string GetDescription()
        {
            if (Patient == null)
                return null;
            // For a first name of Ann the first line is "FirstName:Ann " followed by a newline; a
            // null field yields just the label and colon, as in "City: ".
            string desc = string.Format("{0}:{1} \n", "FirstName", Patient.FirstName);
            desc += string.Format("{0}:{1} \n", "MiddleName", Patient.MiddleName);
            desc += string.Format("{0}:{1} \n", "LastName", Patient.LastName);
            desc += string.Format("{0}:{1} \n", "PatientNo", Patient.PatientNo);
            desc += string.Format("{0}:{1} \n", "Gender", Patient.Gender);            
            desc += string.Format("{0}:{1} \n", "Address1", Patient.Address1);
            desc += string.Format("{0}:{1} \n", "Address2", Patient.Address2);
            desc += string.Format("{0}:{1} \n", "Address3", Patient.Address3);
            desc += string.Format("{0}:{1} \n", "City", Patient.City);
            desc += string.Format("{0}:{1} \n", "Zip", Patient.Zip);
            desc += string.Format("{0}:{1} \n", "Province", Patient.Province);
            desc += string.Format("{0}:{1} \n", "Country", Patient.Country);
            desc += string.Format("{0}:{1} \n", "SSNumber", Patient.SSNumber);
            desc += string.Format("{0}:{1} \n", "Title", Patient.Title);
            desc += string.Format("{0}:{1} \n", "Salutation", Patient.Salutation);
            desc += string.Format("{0}:{1} \n", "Physician", Patient.Physician);
            desc += string.Format("{0}:{1} \n", "ActivePatient", Patient.ActivePatient);
            // Dates and other non-string values use their default string formatting under the
            // current culture, so this text varies with the machine's locale.
            desc += string.Format("{0}:{1} \n", "BirthDate", Patient.BirthDate);
            desc += string.Format("{0}:{1} \n", "CreateDate", Patient.CreateDate);
            desc += string.Format("{0}:{1} \n", "CreatedBy", Patient.CreatedBy);
            desc += string.Format("{0}:{1} \n", "EMail", Patient.EMail);
            desc += string.Format("{0}:{1} \n", "HomePhone", Patient.HomePhone);
            desc += string.Format("{0}:{1} \n", "MobilePhone", Patient.MobilePhone);
            desc += string.Format("{0}:{1} \n", "WorkPhone", Patient.WorkPhone);
            desc += string.Format("{0}:{1} \n", "Insurance1", Patient.Insurance1);
            desc += string.Format("{0}:{1} \n", "Insurance2", Patient.Insurance2);
            desc += string.Format("{0}:{1} \n", "Other1", Patient.Other1);
            desc += string.Format("{0}:{1} \n", "Other2", Patient.Other2);
            desc += string.Format("{0}:{1} \n", "Referral", Patient.Referral);
            // The returned text always ends with a space and newline after the last field.
            return desc;
        }
        #endregion

    }
}
