using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace Common.UI.ValidationRules
{
    /// <summary>
    /// Accepts a text of the form name@domain.tld.
    /// </summary>
    public class EmailValidationRule : ValidationRule
    {
        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var text = value as string;
            if (text != null && EmailPattern.IsMatch(text.Trim()))
                return ValidationResult.ValidResult;
            return new ValidationResult(false, "Please enter a valid e-mail address.");
        }
    }
}
