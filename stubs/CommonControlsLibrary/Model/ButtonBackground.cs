// Stand-in for the host's CommonControlsLibrary: ButtonBackground holds the background brush of the form's image
// button (the add/edit view model colours it when a required image is missing).
using System.Windows.Media;
using BusinessSystemExternalControlsLibrary;

namespace CommonControlsLibrary.Model
{
    public class ButtonBackground : ViewModelBase
    {
        #region Fields

        private Brush _imageBackgroundColor;

        #endregion

        #region Properties

        public Brush ImageBackgroundColor
        {
            get { return _imageBackgroundColor; }
            set
            {
                if (_imageBackgroundColor != value)
                {
                    _imageBackgroundColor = value;
                    OnPropertyChanged("ImageBackgroundColor");
                }
            }
        }

        #endregion
    }
}
