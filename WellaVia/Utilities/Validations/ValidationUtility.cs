/*
 * Checks that a string is an IPv4 address of four dot-separated parts, each 0 to 255; leading
 * zeros such as 010 pass.
 */
using System.Text.RegularExpressions;

namespace WellaVia.Utilities.Validations
{
    internal class ValidationUtility
    {
        public static bool IsValidIpAddress(string ipAddress)
        {
            var ipAddressRegex = new Regex("^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");
            return ipAddressRegex.IsMatch(ipAddress);
        }
    }
}
