/*
 * Backs a progress dialog by exposing a busy flag, header and description text, and an OK-button
 * enabled flag, all raising change notifications for binding. It also offers a lazily created OK
 * command that closes the window passed to it with a false dialog result.
 */
using BusinessSystemExternalControlsLibrary;
using System.Windows.Input;
using System.Windows;

namespace PatientManagerControlsLibrary.ViewModel
{
    public class AnimatedProgressBarControlViewModel :ViewModelBase
    {
        #region Private members

        private bool _IsBusy;
        private string _ProgressBarDesc;
        private string _ProgressBarHeader;
        private bool _IsOkButtonEnabled;
        ICommand _okButtonCommand;
        #endregion


        #region Public Properties

        public bool IsBusy
        {
            get { return _IsBusy; }
            set 
            {
                // Notifies only on an actual change, so setting the same value again does not
                // refresh bindings; the other setters in this class follow the same pattern.
                if (_IsBusy != value)
                {
                    _IsBusy = value;
                    OnPropertyChanged("IsBusy");
                }
            }
        }

        public string ProgressBarDesc
        {
            get { return _ProgressBarDesc; }
            set 
            {
                // String inequality compares contents, so assigning an equal string held in a
                // different instance raises no notification.
                if (_ProgressBarDesc != value)
                {
                    _ProgressBarDesc = value;
                    OnPropertyChanged("ProgressBarDesc");
                }
            }
        }

        public string ProgressBarHeader
        {
            get { return _ProgressBarHeader; }
            set 
            {
                if (_ProgressBarHeader != value)
                {
                    _ProgressBarHeader = value;
                    OnPropertyChanged("ProgressBarHeader");
                }
            }
        }

        public bool IsOkButtonEnabled
        {
            get { return _IsOkButtonEnabled; }
            set 
            {
                if (_IsOkButtonEnabled != value)
                {
                    _IsOkButtonEnabled = value;
                    OnPropertyChanged("IsOkButtonEnabled");
                }
            }

        }
        #endregion

        #region Commands
        public ICommand OkButtonCommand
        {
            get
            {
                // Created on first read and then cached, so every binding to this property shares
                // one command instance.
                if (_okButtonCommand == null)
                    _okButtonCommand = new DelegateCommand<object>(OnOkCommand, false);
                return _okButtonCommand;
            }
        }
        #endregion

        #region Private methods

        void OnOkCommand(object obj)
        {
            // The command parameter must be the hosting Window; setting DialogResult to false
            // closes a window shown with ShowDialog and makes that call return false.
            Window window = obj as Window;
            window.DialogResult = false;
        }

        #endregion
    }
}
