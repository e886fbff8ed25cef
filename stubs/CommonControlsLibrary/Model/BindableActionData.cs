// Stand-in for the host's CommonControlsLibrary: BindableActionData is one action of a session as shown to the user
// (a one-line text: user initials, manufacturer, module or description).
using BusinessSystemExternalControlsLibrary;

namespace CommonControlsLibrary.Model
{
    public class BindableActionData : ViewModelBase
    {
        #region Fields

        private string _actionDetails;

        #endregion

        #region Properties

        public string ActionDetails
        {
            get { return _actionDetails; }
            set
            {
                if (_actionDetails != value)
                {
                    _actionDetails = value;
                    OnPropertyChanged("ActionDetails");
                }
            }
        }

        #endregion
    }
}
