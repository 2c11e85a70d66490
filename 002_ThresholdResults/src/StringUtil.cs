using System.Globalization;

namespace ThresholdResults
{
    /// <summary>
    /// Utilities to handle string representations of data
    /// </summary>
    public class StringUtil
    {
        /// <summary>
        /// Gets a decimal double in string form
        /// </summary>
        /// <param name="value">Double decimal</param>
        /// <param name="format">String format of the double value</param>
        /// <returns>String of decimal number</returns>
        public static string GetDecimalString(double value, string format = "F6")
        {
            // en-US keeps "." as the decimal separator on any locale. The default "F6" gives six
            // places, e.g. 1.5 becomes "1.500000".
            return value.ToString(format, CultureInfo.CreateSpecificCulture("en-US"));
        }
    }
}
