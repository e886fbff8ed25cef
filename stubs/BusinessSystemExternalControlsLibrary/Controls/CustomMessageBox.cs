// Stand-in for the host's BusinessSystemExternalControlsLibrary: the host's message box, shown here as a plain WPF MessageBox.
using System.Windows;

namespace BusinessSystemExternalControlsLibrary.Controls
{
    public static class CustomMessageBox
    {
        #region Methods

        public static MessageBoxResult Show(string messageBoxText)
        {
            return MessageBox.Show(messageBoxText);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox.Show(messageBoxText, caption, button, icon);
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox.Show(owner, messageBoxText, caption, button, icon);
        }

        #endregion
    }
}
