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
            return (short)value == 1 ? "Active" : "Inactive";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
