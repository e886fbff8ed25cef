// Stand-in for the host's CommonControlsLibrary: PatientFieldsSetupControlViewModel edits the field setup of the
// add/edit patient form (which fields are shown, in the normal view, required) and saves it with the host on OK.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using BusinessSystemExternalControlsLibrary;
using BusinessSystemExternalControlsLibrary.Model;
using CommonControlsLibrary.Implementation;
using CommonControlsLibrary.Model;
using Himsa.Noah.BusinessAPI;

namespace CommonControlsLibrary.ViewModel
{
    public class PatientFieldsSetupControlViewModel : ViewModelBase
    {
        #region Fields

        private readonly BusinessAPI _businessApi;
        private readonly ObservableCollection<PatientField> _patientFields;
        private string _message;
        private ICommand _okCommand;
        private ICommand _cancelCommand;

        #endregion

        #region Constructors

        public PatientFieldsSetupControlViewModel(BusinessAPI businessApi, byte[] configData, int mode, bool isCategorySetup, BindableUserRights userRights)
        {
            _businessApi = businessApi;
            _patientFields = new ObservableCollection<PatientField>(
                PatientFieldStore.Load(_businessApi, PatientFieldsSetupConfiguration.Setup, PatientFieldsSetupConfiguration.GetDefaultFields));
        }

        #endregion

        #region Properties

        public ObservableCollection<PatientField> PatientFields
        {
            get { return _patientFields; }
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
        /// Takes the window; saves the setup and closes it with DialogResult true.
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
                if (SaveFields())
                {
                    ((Window)obj).DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                log.Error("CommonControlsLibrary.ViewModel.PatientFieldsSetupControlViewModel.OnOkCommand() " + ex);
                throw;
            }
        }

        private void OnCancelCommand(object obj)
        {
            ((Window)obj).DialogResult = false;
        }

        private bool SaveFields()
        {
            foreach (PatientField field in _patientFields.Where(f => f.IsRequired || f.IsVisble))
            {
                field.IsActive = true;
            }

            if (!_patientFields.Any(f => f.IsActive))
            {
                Message = BusinessSystemExternalControlsLibrary.Implementation.DefaultConfigurationData.GetResourceByName("MiscRes:lblSelectActiveField");
                return false;
            }

            Message = string.Empty;
            PatientFieldStore.Save(_businessApi, PatientFieldsSetupConfiguration.Setup, _patientFields);
            return true;
        }

        #endregion
    }
}
