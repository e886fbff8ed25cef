// Stand-in for the host's CommonControlsLibrary: BindablePatient is the patient that the add/edit form edits,
// with change notification and, per property, a "…Changed" flag set when the value changes after SetChangedProperties.
using System;
using System.Collections.Generic;
using System.Windows.Media;
using BusinessSystemExternalControlsLibrary;

namespace CommonControlsLibrary.Model
{
    public class BindablePatient : ViewModelBase
    {
        #region Fields

        private readonly HashSet<string> _changedProperties = new HashSet<string>();

        private Guid _patientGUID;
        private int _patientID;
        private string _patientNo;
        private DateTime _createDate;
        private string _createdBy;
        private bool? _isActive;
        private bool? _isNotActive;
        private string _firstName;
        private string _lastName;
        private string _middleName;
        private bool? _isMale;
        private bool? _isFemale;
        private DateTime? _birthDate;
        private string _salutation;
        private string _title;
        private string _address1;
        private string _address2;
        private string _address3;
        private string _province;
        private string _zipCode;
        private string _city;
        private string _country;
        private string _homeTelephone;
        private string _workTelephone;
        private string _mobileTelephone;
        private string _eMail;
        private string _ssNumber;
        private string _physician;
        private string _referral;
        private string _insurance1;
        private string _insurance2;
        private string _comments;
        private string _other1;
        private string _other2;
        private ImageSource _image;
        private PatientCategory[] _category;

        #endregion

        #region Properties

        public bool IsAutomaticNumbering { get; set; }

        public Guid PatientGUID { get { return _patientGUID; } set { SetValue(ref _patientGUID, value, "PatientGUID"); } }

        public int PatientID { get { return _patientID; } set { SetValue(ref _patientID, value, "PatientID"); } }

        public string PatientNo { get { return _patientNo; } set { SetText(ref _patientNo, value, "PatientNo"); } }

        public DateTime CreateDate { get { return _createDate; } set { SetValue(ref _createDate, value, "CreateDate"); } }

        public string CreatedBy { get { return _createdBy; } set { SetText(ref _createdBy, value, "CreatedBy"); } }

        public bool? IsActive
        {
            get { return _isActive; }
            set
            {
                if (SetValue(ref _isActive, value, "IsActive") && value == true)
                {
                    IsNotActive = false;
                }
            }
        }

        public bool? IsNotActive
        {
            get { return _isNotActive; }
            set
            {
                if (SetValue(ref _isNotActive, value, "IsNotActive") && value == true)
                {
                    IsActive = false;
                }
            }
        }

        public string FirstName { get { return _firstName; } set { SetText(ref _firstName, value, "FirstName"); } }

        public string LastName { get { return _lastName; } set { SetText(ref _lastName, value, "LastName"); } }

        public string MiddleName { get { return _middleName; } set { SetText(ref _middleName, value, "MiddleName"); } }

        public bool? IsMale
        {
            get { return _isMale; }
            set
            {
                if (SetValue(ref _isMale, value, "IsMale") && value == true)
                {
                    IsFemale = false;
                }
            }
        }

        public bool? IsFemale
        {
            get { return _isFemale; }
            set
            {
                if (SetValue(ref _isFemale, value, "IsFemale") && value == true)
                {
                    IsMale = false;
                }
            }
        }

        public DateTime? BirthDate { get { return _birthDate; } set { SetValue(ref _birthDate, value, "BirthDate"); } }

        public DateTime BirthDateDateTime
        {
            get { return _birthDate ?? DateTime.MinValue; }
        }

        public string Salutation { get { return _salutation; } set { SetText(ref _salutation, value, "Salutation"); } }

        public string Title { get { return _title; } set { SetText(ref _title, value, "Title"); } }

        public string Address1 { get { return _address1; } set { SetText(ref _address1, value, "Address1"); } }

        public string Address2 { get { return _address2; } set { SetText(ref _address2, value, "Address2"); } }

        public string Address3 { get { return _address3; } set { SetText(ref _address3, value, "Address3"); } }

        public string Province { get { return _province; } set { SetText(ref _province, value, "Province"); } }

        public string ZipCode { get { return _zipCode; } set { SetText(ref _zipCode, value, "ZipCode"); } }

        public string City { get { return _city; } set { SetText(ref _city, value, "City"); } }

        public string Country { get { return _country; } set { SetText(ref _country, value, "Country"); } }

        public string HomeTelephone { get { return _homeTelephone; } set { SetText(ref _homeTelephone, value, "HomeTelephone"); } }

        public string WorkTelephone { get { return _workTelephone; } set { SetText(ref _workTelephone, value, "WorkTelephone"); } }

        public string MobileTelephone { get { return _mobileTelephone; } set { SetText(ref _mobileTelephone, value, "MobileTelephone"); } }

        public string EMail { get { return _eMail; } set { SetText(ref _eMail, value, "EMail"); } }

        public string SSNumber { get { return _ssNumber; } set { SetText(ref _ssNumber, value, "SSNumber"); } }

        public string Physician { get { return _physician; } set { SetText(ref _physician, value, "Physician"); } }

        public string Referral { get { return _referral; } set { SetText(ref _referral, value, "Referral"); } }

        public string Insurance1 { get { return _insurance1; } set { SetText(ref _insurance1, value, "Insurance1"); } }

        public string Insurance2 { get { return _insurance2; } set { SetText(ref _insurance2, value, "Insurance2"); } }

        public string Comments { get { return _comments; } set { SetText(ref _comments, value, "Comments"); } }

        public string Other1 { get { return _other1; } set { SetText(ref _other1, value, "Other1"); } }

        public string Other2 { get { return _other2; } set { SetText(ref _other2, value, "Other2"); } }

        public ImageSource Image { get { return _image; } set { SetValue(ref _image, value, "Image"); } }

        public PatientCategory[] Category { get { return _category; } set { SetValue(ref _category, value, "Category"); } }

        #endregion

        #region Changed flags

        public bool PatientGUIDChanged { get { return IsChanged("PatientGUID"); } }
        public bool PatientIDChanged { get { return IsChanged("PatientID"); } }
        public bool PatientNoChanged { get { return IsChanged("PatientNo"); } }
        public bool CreateDateChanged { get { return IsChanged("CreateDate"); } }
        public bool CreatedByChanged { get { return IsChanged("CreatedBy"); } }
        public bool FirstNameChanged { get { return IsChanged("FirstName"); } }
        public bool LastNameChanged { get { return IsChanged("LastName"); } }
        public bool MiddleNameChanged { get { return IsChanged("MiddleName"); } }
        public bool IsMaleChanged { get { return IsChanged("IsMale"); } }
        public bool IsFemaleChanged { get { return IsChanged("IsFemale"); } }
        public bool BirthDateChanged { get { return IsChanged("BirthDate"); } }
        public bool SalutationChanged { get { return IsChanged("Salutation"); } }
        public bool TitleChanged { get { return IsChanged("Title"); } }
        public bool Address1Changed { get { return IsChanged("Address1"); } }
        public bool Address2Changed { get { return IsChanged("Address2"); } }
        public bool Address3Changed { get { return IsChanged("Address3"); } }
        public bool ProvinceChanged { get { return IsChanged("Province"); } }
        public bool ZipCodeChanged { get { return IsChanged("ZipCode"); } }
        public bool CityChanged { get { return IsChanged("City"); } }
        public bool CountryChanged { get { return IsChanged("Country"); } }
        public bool HomeTelephoneChanged { get { return IsChanged("HomeTelephone"); } }
        public bool WorkTelephoneChanged { get { return IsChanged("WorkTelephone"); } }
        public bool MobileTelephoneChanged { get { return IsChanged("MobileTelephone"); } }
        public bool eMailChanged { get { return IsChanged("EMail"); } }
        public bool SSNumberChanged { get { return IsChanged("SSNumber"); } }
        public bool PhysicianChanged { get { return IsChanged("Physician"); } }
        public bool ReferralChanged { get { return IsChanged("Referral"); } }
        public bool Insurance1Changed { get { return IsChanged("Insurance1"); } }
        public bool Insurance2Changed { get { return IsChanged("Insurance2"); } }
        public bool CommentsChanged { get { return IsChanged("Comments"); } }
        public bool Other1Changed { get { return IsChanged("Other1"); } }
        public bool Other2Changed { get { return IsChanged("Other2"); } }
        public bool ImageChanged { get { return IsChanged("Image"); } }

        #endregion

        #region Methods

        /// <summary>
        /// Marks every property as unchanged; later changes set the flags again.
        /// </summary>
        public void SetChangedProperties(bool changed)
        {
            _changedProperties.Clear();
        }

        private bool IsChanged(string propertyName)
        {
            return _changedProperties.Contains(propertyName);
        }

        private bool SetValue<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            _changedProperties.Add(propertyName);
            OnPropertyChanged(propertyName);
            return true;
        }

        private void SetText(ref string field, string value, string propertyName)
        {
            if ((field ?? string.Empty) == (value ?? string.Empty))
            {
                field = value;
                return;
            }

            SetValue(ref field, value, propertyName);
        }

        #endregion
    }
}
