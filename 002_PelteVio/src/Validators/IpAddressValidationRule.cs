using System.Globalization;
using System.Net;
using System.Windows.Controls;

namespace PelteVio.Validators
{
    /// <summary>
    /// Accepts only a text that parses as an IP address.
    /// </summary>
    public class IpAddressValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return IPAddress.TryParse(value as string, out _)
                ? ValidationResult.ValidResult
                : new ValidationResult(false, "Not an IP address");
        }
    }
}
