// Stand-in for the host's BusinessSystemExternalControlsLibrary: runs an action on a dispatcher's thread, directly when already on it.
using System;
using System.Windows.Threading;

namespace BusinessSystemExternalControlsLibrary
{
    public static class DispatcherExtensions
    {
        #region Methods

        public static void InvokeIfRequired(this Dispatcher dispatcher, Action action, DispatcherPriority priority)
        {
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action, priority);
            }
        }

        #endregion
    }
}
