// Stand-in for the host's CommonControlsLibrary: PatientNoInputControlViewModel lets the user give a patient a new
// patient number; it refuses an empty number or one another patient already has, and writes an accepted one to the patient.
using System;
using System.Windows;
using System.Windows.Input;
using BusinessSystemExternalControlsLibrary;
using BusinessSystemExternalControlsLibrary.Implementation;
using Himsa.Noah.BusinessAPI;
using NoahSystemCS_SharedLib;

namespace CommonControlsLibrary.ViewModel
{
    public class PatientNoInputControlViewModel : ViewModelBase
    {
        #region Fields

        private readonly BusinessAPI _businessApi;
        private readonly Noah4Patient _patient;
        private string _patientNo;
        private string _message;
        private ICommand _okCommand;
        private ICommand _cancelCommand;

        #endregion

        #region Constructors

        public PatientNoInputControlViewModel(BusinessAPI businessApi, Noah4Patient patient)
        {
            _businessApi = businessApi;
            _patient = patient;
            _patientNo = patient.PatientNo;
        }

        #endregion

        #region Properties

        public string PatientName
        {
            get { return (_patient.FirstName + " " + _patient.LastName).Trim(); }
        }

        public string PatientNo
        {
            get { return _patientNo; }
            set
            {
                if (_patientNo != value)
                {
                    _patientNo = value;
                    OnPropertyChanged("PatientNo");
                }
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                if (_message != value)
                {
                    _message = value;
                    OnPropertyChanged("Message");
                }
            }
        }

        /// <summary>
        /// Takes the window; closes it with DialogResult true once the number is accepted.
        /// </summary>
        public ICommand OkCommand
        {
            get
            {
                if (_okCommand == null)
                {
                    _okCommand = new DelegateCommand<object>(OnOkCommand);
                }
                return _okCommand;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new DelegateCommand<object>(OnCancelCommand);
                }
                return _cancelCommand;
            }
        }

        #endregion

        #region Methods

        private void OnOkCommand(object obj)
        {
            try
            {
                if (ApplyPatientNo())
                {
                    ((Window)obj).DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                log.Error("CommonControlsLibrary.ViewModel.PatientNoInputControlViewModel.OnOkCommand() " + ex);
                throw;
            }
        }

        private void OnCancelCommand(object obj)
        {
            ((Window)obj).DialogResult = false;
        }

        private bool ApplyPatientNo()
        {
            string patientNo = (PatientNo ?? string.Empty).Trim();
            if (patientNo.Length == 0)
            {
                Message = DefaultConfigurationData.GetResourceByName("NumberingManagerRes:nmPleaseEnter");
                return false;
            }

            int patientId = ReadPatientIdByPatientNo(patientNo);
            if (patientId != 0 && patientId != _patient.ID)
            {
                Message = string.Format("{0} {1}", DefaultConfigurationData.GetResourceByName("NumberingManagerRes:nmAllreadyAssigned"),
                    DefaultConfigurationData.GetResourceByName("NumberingManagerRes:nmPleaseEnter"));
                return false;
            }

            Message = string.Empty;
            _patient.PatientNo = patientNo;
            return true;
        }

        private int ReadPatientIdByPatientNo(string patientNo)
        {
            object data = new Noah4SystemCommand
            {
                Command = Noah4SystemCommandEnum.SYS_READ_PATIENTID_BY_PATNO,
                Data = patientNo
            };
            _businessApi.HandleNoahDataWrapper(ref data);

            return (int)data;
        }

        #endregion
    }
}
