/*
 * Classifies strings with regular expressions. IsValid is true when any of four tests passes,
 * trying them in order: no letters or digits, code-like, long uppercase, then email, IP or URL.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Validation
{
    internal class TextValidator
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsValid(string text)
        {
            return TextValidator.HasNoLettersOrDigits(text) || TextValidator.IsCodeLike(text) || TextValidator.IsLongUppercase(text) || TextValidator.IsEmailIpOrUrl(text);
        }
        private static bool HasNoLettersOrDigits(string text)
        {
            // Any Unicode letter or number counts, so "---" and the empty string both yield true.
            string pattern = "[\\p{L}\\p{N}]";
            return !Regex.IsMatch(text, pattern);
        }
        internal static bool IsCodeLike(string text)
        {
            // Only ASCII letters, digits and the marks . , - are allowed, and a digit or one of
            // those marks is required: "v1.2" passes, "abc" fails.
            string pattern = "^[0-9a-zA-Z.,-]+$";
            if (Regex.IsMatch(text, pattern))
            {
                bool hasDigit = Regex.IsMatch(text, "[0-9]");
                bool hasPunctuation = Regex.IsMatch(text, "[.,-]");
                return hasDigit || hasPunctuation;
            }
            return false;
        }
        internal static bool IsLongUppercase(string text)
        {
            // Needs more than 10 characters, all ASCII capitals: 11 capitals pass, while a space
            // or digit fails.
            return text.Length > 10 && Regex.IsMatch(text, "^[A-Z]+$");
        }
        internal static bool IsEmailIpOrUrl(string text)
        {
            // Each alternative is anchored to the whole string; the IP form is four dot-separated
            // groups of one to three digits, such as 10.0.0.1.
            return Regex.IsMatch(text, "^[\\w-\\.]+@([\\w-]+\\.)+[\\w-]{2,4}$") 
                || Regex.IsMatch(text, "^(\\d{1,3}\\.){3}\\d{1,3}$") 
                || Regex.IsMatch(text, "^(https?://|ftp://|www\\.)[^\\s/$.?#].[^\\s]*$", RegexOptions.IgnoreCase);
        }
    }
}
