// Stand-in for the host's CommonControlsLibrary: GenderConverter shows the patient's gender code as text
// (1 = "Male", 2 = "Female", anything else = "").
using System;
using System.Globalization;
using System.Windows.Data;

namespace CommonControlsLibrary.Converters
{
    public class GenderConverter : IValueConverter
    {
        #region IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((short)value)
            {
                case 1:
                    return "Male";
                case 2:
                    return "Female";
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
