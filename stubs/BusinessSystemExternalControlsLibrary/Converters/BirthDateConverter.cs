// Stand-in for the host's BusinessSystemExternalControlsLibrary: shows a date as a short date in the binding's culture, and no date (DateTime.MinValue) as "".
using System;
using System.Globalization;
using System.Windows.Data;

namespace BusinessSystemExternalControlsLibrary.Converters
{
    public class BirthDateConverter : IValueConverter
    {
        #region IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var date = (DateTime)value;
            return date == DateTime.MinValue ? "" : date.ToString("d", culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
