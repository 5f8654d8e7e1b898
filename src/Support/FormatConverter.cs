/*
 * One-way WPF value converter that formats a bound value using the converter parameter as a
 * composite format string.
 */
using System;
using System.Windows.Data;

#pragma warning disable 1591

namespace Agilent.ModularInstruments.Core.SharedSfp.Support
{
    public class FormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
   			try
			{
				// A null value or parameter, or a format string that string.Format rejects, gives
				// an empty string. Example: value 3.14159 with parameter "{0:F2} V" gives "3.14
				// V". The culture argument is not used, so the current culture applies.
				if (value == null || parameter == null) return string.Empty;
                return string.Format(parameter.ToString(), value);
			} // try
			catch {
            } // catch
            return string.Empty;
	    } // Convert

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
