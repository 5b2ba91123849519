using System.Linq;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows;
using System.Text.RegularExpressions;

namespace TelriVio
{
    /// <summary>
    /// Accepts only "#" followed by exactly eight hex digits, the "#AARRGGBB" form, for example
    /// "#FF00A0C8".
    /// </summary>
    public class StringIsHexValidationRule : System.Windows.Controls.ValidationRule
    {
        /// <summary>
        /// When overridden in a derived class, performs validation checks on a value.
        /// </summary>
        /// <param name="value">The value from the binding target to check.</param>
        /// <param name="cultureInfo">The culture to use in this rule.</param>
        /// <returns>
        /// A <see cref="T:System.Windows.Controls.ValidationResult"/> object.
        /// </returns>
        public override System.Windows.Controls.ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            string valueText = (value ?? string.Empty).ToString();
            // The pattern has no end anchor, so it alone would accept "#FF00A0C8ZZ"; the length
            // check of 9 below rejects any trailing text.
            Match result = Regex.Match(valueText, @"^#(?:[0-9a-fA-F]{4}){2}");
            if (result.Success && valueText.Length == 9)
            {
                return new System.Windows.Controls.ValidationResult(true, null);
            }
            return new System.Windows.Controls.ValidationResult(false, BoardUtilities.Globalization.Localize.Me("Not a valid HEX string"));
        }
    }
}
