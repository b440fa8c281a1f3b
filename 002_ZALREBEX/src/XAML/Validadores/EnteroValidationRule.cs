/*
 * Validation rule that accepts a string holding an integer from Min to Max inclusive.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace ZALREBEX.XAML.Validadores
{
    public class EnteroValidationRule : ValidationRule
    {
        public int Min { get; set; }
        public int Max { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            int intValue;

            // A null string fails as a bad format, and a value that is not a string throws on the
            // cast.
            if (!int.TryParse((string)value, out intValue))
                return new ValidationResult(false, "Invalid number format");

            // Example: with Min 1 and Max 10, "10" passes and "11" gives "Number out of range
            // (1-10)".
            if (intValue < Min || intValue > Max)
                return new ValidationResult(false, String.Format("Number out of range ({0}-{1})", Min, Max));

            return new ValidationResult(true, null);
        }
    }
}
