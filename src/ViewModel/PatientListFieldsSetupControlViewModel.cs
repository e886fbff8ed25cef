/*
 * Backs a WPF dialog where the user chooses which patient list fields are active and visible. The
 * constructor takes the field collection from the configuration helper and exposes it through a
 * bindable dependency property. Save requires at least one active field and then at least one
 * visible field; if a check fails, it puts a resource text in Message and stops. Otherwise it
 * calls the helper's AddEditConfigData, raises PatientListUpdated and closes the window passed as
 * the command parameter. Cancel closes the window without saving.
 */
namespace PatientManagerControlsLibrary.ViewModel
{
    using BusinessSystemExternalControlsLibrary;
    using BusinessSystemExternalControlsLibrary.Implementation;
    using BusinessSystemExternalControlsLibrary.Model;
    using CommonControlsLibrary.Implementation;
    using CommonControlsLibrary.Model;
    using log4net;
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// PatientListFieldsSetupControlViewModel
    /// </summary>
    public class PatientListFieldsSetupControlViewModel : DependencyObject
    {
        #region Fields

        /// <summary>
        /// The default is null, so PatientFields stays null until the constructor assigns it, and
        /// Save's queries depend on that assignment having succeeded.
        /// </summary>
        public static readonly DependencyProperty PatientFieldsProperty = DependencyProperty.Register(
            "PatientFields",
            typeof(ObservableCollection<PatientField>),
            typeof(PatientListFieldsSetupControlViewModel),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Starts as an empty string and is set only by Save when a validation check fails; a later
        /// successful save does not clear it.
        /// </summary>
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
            "Message",
            typeof(string),
            typeof(PatientListFieldsSetupControlViewModel),
            new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// Used twice: the constructor reads the field list from it, and Save calls
        /// AddEditConfigData on it.
        /// </summary>
        private PatientListFieldsSetupConfiguration _configHelper;

        private ICommand _saveCommand;

        private ICommand _cancelButtonCommand;

        #endregion

        #region PatientListUpdated
        /// <summary>
        /// This event gets raised whenever the patient list gets updated.
        /// </summary>
        public event UpdatePatientList PatientListUpdated;
        #endregion

        /// <summary>
        /// PatientFields
        /// </summary>
        public ObservableCollection<PatientField> PatientFields
        {
            get
            {
                return (ObservableCollection<PatientField>)GetValue(PatientFieldsProperty);
            }

            set
            {
                SetValue(PatientFieldsProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Message
        /// </summary>
        public string Message
        {
            get
            {
                return (string)GetValue(MessageProperty);
            }

            set
            {
                SetValue(MessageProperty, value);
            }
        }

        /// <summary>
        /// PatientManagerControlsLibrary - StyleProperties
        /// </summary>
        public PatientManagerStyleProperties StyleProperties { get; set; }

        /// <summary>
        /// Gets the command to save the patient list fields setup.
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                if (_saveCommand == null)
                {
                    // Created on first access and cached, so bindings always get the same
                    // instance; the command parameter is expected to be the hosting Window.
                    _saveCommand = new DelegateCommand<object>(p => OnSaveCommand(p), false);
                }

                return _saveCommand;
            }
        }

        /// <summary>
        /// Gets the command to cancel the Patient Setup window.
        /// </summary>
        public ICommand CancelButtonCommand
        {
            get
            {
                if (_cancelButtonCommand == null)
                {
                    _cancelButtonCommand = new DelegateCommand<object>(p => OnCancelButtonCommand(p), false);
                }

                return _cancelButtonCommand;
            }
        }

        /// <summary>
        /// Initializes a new instance of the PatientListFieldsSetupControlViewModel class.
        /// </summary>
        /// <param name="configHelper">configHelper</param>
        /// <param name="styleProperties">styleProperties</param>
        public PatientListFieldsSetupControlViewModel(PatientListFieldsSetupConfiguration configHelper, PatientManagerStyleProperties styleProperties)
        {
            try
            {
                // Any exception in these assignments is logged and swallowed. If reading
                // PatientFields throws, StyleProperties is left unassigned and PatientFields stays
                // null.
                _configHelper = configHelper;
                PatientFields = _configHelper.PatientFields;
                StyleProperties = styleProperties;
            }
            catch (Exception ex)
            {
                ILog log;
                log = LogManager.GetLogger("PatientSetup:");

                log.Error(" PatientManagerControlsLibrary.ViewModel.PatientListFieldsSetupControlViewModel.ctor() " + ex);
            }
        }

        /// <summary>
        /// This method is invoked when the CancelButtonCommand is invoked.
        /// </summary>
        /// <param name="obj">Window that needs to be closed</param>
        private void OnCancelButtonCommand(object obj)
        {
            Window window = obj as Window;
            // Setting DialogResult on a window opened with ShowDialog closes it and makes
            // ShowDialog return false.
            window.DialogResult = false;
        }

        /// <summary>
        /// This method is invoked when the SaveCommand is invoked.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        private void OnSaveCommand(object sender)
        {
            try
            {
                // Counts the fields with IsActive true. With three fields and one active, the
                // count is 1 and the check passes; with none active, Save sets the message and
                // returns without saving or closing.
                int activeFields = PatientFields.Where(p => p.IsActive == true).ToList().Count;
                if (activeFields <= 0)
                {
                    Message = DefaultConfigurationData.GetResourceByName("MiscRes:lblSelectActiveField");
                    return;
                }

                // Runs only after the active check passes, so at most one validation message is
                // shown per attempt.
                int visibleFields = PatientFields.Where(p => p.IsVisble == true).ToList().Count;
                if (visibleFields <= 0)
                {
                    Message = DefaultConfigurationData.GetResourceByName("MiscRes:lblSelectVisibleField");
                    return;
                }

                // Saving comes first, then subscribers are notified so they can refresh the list,
                // and only then does the dialog close.
                _configHelper.AddEditConfigData();
                InvokePatientListUpdated();
                Window window = sender as Window;
                // A successful save also yields DialogResult false, the same as Cancel, so callers
                // learn of the save through PatientListUpdated rather than through the result.
                window.DialogResult = false;
            }
            catch (Exception ex)
            {
                ILog log;
                log = LogManager.GetLogger("OnSaveCommand:");
                log.Error("PatientManagerControlsLibrary.ViewModel.PatientListFieldsSetupControlViewModel::OnSaveCommand() " + ex);
                // Unlike the constructor, this path rethrows after logging, so the window stays
                // open and the exception reaches the command's caller.
                throw;
            }
        }

        /// <summary>
        /// This method invokes the PatientListUpdated event.
        /// </summary>
        private void InvokePatientListUpdated()
        {
            // The handler is copied to a local first so that a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            UpdatePatientList handler = PatientListUpdated;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
