// Stand-in for the host's CommonControlsLibrary: PatientCategory is one patient category of the add/edit form
// (colour "#RRGGBB", the text colour readable on it, name, order, whether the patient is in it).
using System.Globalization;
using BusinessSystemExternalControlsLibrary;

namespace CommonControlsLibrary.Model
{
    public class PatientCategory : ViewModelBase
    {
        #region Fields

        private string _name;
        private string _color;
        private string _textColor;
        private bool _isSelected;

        #endregion

        #region Properties

        public int ID { get; set; }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public string Color
        {
            get { return _color; }
            set
            {
                if (_color != value)
                {
                    _color = value;
                    OnPropertyChanged("Color");
                }
            }
        }

        public string TextColor
        {
            get { return _textColor; }
            set
            {
                if (_textColor != value)
                {
                    _textColor = value;
                    OnPropertyChanged("TextColor");
                }
            }
        }

        public int Order { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Black text on a light colour "#RRGGBB", white text on a dark one.
        /// </summary>
        public static string GetTextColor(string color)
        {
            int rgb = int.Parse(color.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            int red = (rgb >> 16) & 0xFF;
            int green = (rgb >> 8) & 0xFF;
            int blue = rgb & 0xFF;
            int brightness = (red * 299 + green * 587 + blue * 114) / 1000;

            return brightness >= 128 ? "#000000" : "#FFFFFF";
        }

        #endregion
    }
}
