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
            int gender;
            if (value == null || !int.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out gender))
            {
                return string.Empty;
            }

            if (gender == 1)
            {
                return "Male";
            }
            if (gender == 2)
            {
                return "Female";
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value as string;
            if (text == "Male")
            {
                return (short)1;
            }
            if (text == "Female")
            {
                return (short)2;
            }
            return (short)0;
        }

        #endregion
    }
}
