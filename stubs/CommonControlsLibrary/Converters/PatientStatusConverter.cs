// Stand-in for the host's CommonControlsLibrary: PatientStatusConverter shows the patient's ActivePatient code as text
// (1 = "Active", any other code = "Inactive").
using System;
using System.Globalization;
using System.Windows.Data;

namespace CommonControlsLibrary.Converters
{
    public class PatientStatusConverter : IValueConverter
    {
        #region IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int status;
            if (value == null || !int.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out status))
            {
                return string.Empty;
            }

            return status == 1 ? "Active" : "Inactive";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as string) == "Active" ? (short)1 : (short)2;
        }

        #endregion
    }
}
