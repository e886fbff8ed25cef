// Stand-in for the host's BusinessSystemExternalControlsLibrary: an always-executable ICommand that runs a delegate with the command parameter. Touches no WPF type (ICommand lives in System.dll).
using System;
using System.Windows.Input;

namespace BusinessSystemExternalControlsLibrary
{
    public class DelegateCommand<T> : ICommand
    {
        #region Fields

        private readonly Action<T> _executeMethod;

        #endregion

        #region Constructors

        public DelegateCommand(Action<T> executeMethod)
            : this(executeMethod, false)
        {
        }

        /// <summary>
        /// isAutomaticRequeryDisabled: whether CanExecuteChanged follows WPF's automatic requery. The command is
        /// always executable and never raises CanExecuteChanged, so the flag changes nothing; every caller passes false.
        /// </summary>
        public DelegateCommand(Action<T> executeMethod, bool isAutomaticRequeryDisabled)
        {
            _executeMethod = executeMethod;
        }

        #endregion

        #region ICommand

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _executeMethod((T)parameter);
        }

        #endregion
    }
}
