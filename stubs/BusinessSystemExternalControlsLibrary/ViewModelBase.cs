// Stand-in for the host's BusinessSystemExternalControlsLibrary: base class of the view models (property-change notification and a shared log4net logger). Touches no WPF type.
using System.ComponentModel;
using log4net;

namespace BusinessSystemExternalControlsLibrary
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        #region Fields

        protected static readonly ILog log = LogManager.GetLogger(typeof(ViewModelBase));

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
