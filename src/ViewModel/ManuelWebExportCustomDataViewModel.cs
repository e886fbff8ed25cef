/*
 * Display state for an export screen: the current patient's number, name and birth date, plus
 * whether the sign-and-export button is enabled. The constructor copies these once from the
 * BusinessAPI's CurrentPatient into fields, and nothing here refreshes them from the patient
 * afterwards. Each setter raises OnPropertyChanged only when its value differs.
 * DatabaseCommandHandler passes a Noah4SystemCommand through the same business server and returns
 * what comes back.
 */
using BusinessSystemExternalControlsLibrary;
using Himsa.Noah.BusinessAPI;
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;

namespace PatientManagerControlsLibrary.ViewModel
{
    public class ManuelWebExportCustomDataViewModel : ViewModelBase
    {
        #region Declaration.

        #region Data Varibles.

        /// <summary>
        /// The constructor dereferences this, so a null businessServer throws there.
        /// DatabaseCommandHandler still checks for null because the field is internal and not
        /// read-only.
        /// </summary>
        internal BusinessAPI _businessServer;
        private string _PatientNo;
        private string _PatientName;
        private string _DateOfBirth;
        private bool _IsSignAndExportButtonEnabled;

        #endregion

        #endregion

        #region Send Command.

        internal object DatabaseCommandHandler(NoahSystemCS_SharedLib.Noah4SystemCommand cmd)
        {
            if (this._businessServer != null)
            {
                // The command is held in an object variable because HandleNoahDataWrapper takes it
                // by ref. Whatever that variable refers to after the call is returned, which is
                // the command itself if the server leaves it unchanged.
                object SendData = cmd;
                this._businessServer.HandleNoahDataWrapper(ref SendData);
                return SendData;
            }
            // Without a business server the caller gets null rather than an exception.
            return null;
        }

        #endregion

        #region Methods

        #region Constructor.

        /// <summary>
        /// Parameterise Constructor
        /// </summary>
        public ManuelWebExportCustomDataViewModel(BusinessAPI businessServer)
        {
            this._businessServer = businessServer;
            this._PatientNo = this._businessServer.CurrentPatient.PatientNo;
            // Null name parts become empty strings, so a FirstName of null with a LastName of
            // "Smith" yields " Smith", with a leading space.
            this._PatientName = string.Format("{0} {1}", this._businessServer.CurrentPatient.FirstName ?? "", this._businessServer.CurrentPatient.LastName ?? "");
            // DateTime.MinValue shows as an empty string. Any other date is formatted with
            // ToShortDateString, which uses the current culture.
            this._DateOfBirth = (this._businessServer.CurrentPatient.BirthDate == DateTime.MinValue) ? "" : this._businessServer.CurrentPatient.BirthDate.ToShortDateString();
            this._IsSignAndExportButtonEnabled = true;
        }

        #endregion

        #endregion

        #region Properties

        public string PatientNo
        {
            get
            {
                return this._PatientNo;
            }
            set
            {
                // The != comparison on strings is ordinal and case-sensitive, so a change in case
                // alone still raises a notification.
                if (this._PatientNo != value)
                {
                    this._PatientNo = value;
                    OnPropertyChanged("PatientNo");
                }
            }
        }

        public string PatientName
        {
            get
            {
                return this._PatientName;
            }
            set
            {
                if (this._PatientName != value)
                {
                    this._PatientName = value;
                    OnPropertyChanged("PatientName");
                }
            }
        }

        public string DateOfBirth
        {
            get
            {
                return this._DateOfBirth;
            }
            set
            {
                if (this._DateOfBirth != value)
                {
                    this._DateOfBirth = value;
                    OnPropertyChanged("DateOfBirth");
                }
            }
        }

        public bool IsSignAndExportButtonEnabled
        {
            get
            {
                return this._IsSignAndExportButtonEnabled;
            }
            set
            {
                if (this._IsSignAndExportButtonEnabled != value)
                {
                    this._IsSignAndExportButtonEnabled = value;
                    OnPropertyChanged("IsSignAndExportButtonEnabled");
                }
            }
        }

        #endregion
    }
}
