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
        public static bool IsValid(string a)
        {
            // The checks short-circuit in this order. Empty or symbol-only text returns true.
            return TextValidator.HasNoLettersOrDigits(a) || TextValidator.IsCodeLike(a) || TextValidator.IsLongUppercase(a) || TextValidator.IsEmailIpOrUrl(a);
        }
        private static bool HasNoLettersOrDigits(string a)
        {
            string pattern = "[\\p{L}\\p{N}]";
            return !Regex.IsMatch(a, pattern);
        }
        internal static bool IsCodeLike(string a)
        {
            // Only ASCII letters, digits, '.', ',' and '-' are allowed, and the text needs at
            // least one digit or punctuation mark. "ABC" is false, while "A-1" and "12" are true.
            string pattern = "^[0-9a-zA-Z.,-]+$";
            if (Regex.IsMatch(a, pattern))
            {
                bool hasDigit = Regex.IsMatch(a, "[0-9]");
                bool hasPunctuation = Regex.IsMatch(a, "[.,-]");
                return hasDigit || hasPunctuation;
            }
            return false;
        }
        internal static bool IsLongUppercase(string a)
        {
            // The text needs at least 11 characters, all ASCII uppercase. Any space or digit makes
            // it false.
            return a.Length > 10 && Regex.IsMatch(a, "^[A-Z]+$");
        }
        internal static bool IsEmailIpOrUrl(string a)
        {
            return Regex.IsMatch(a, "^[\\w-\\.]+@([\\w-]+\\.)+[\\w-]{2,4}$") 
                || Regex.IsMatch(a, "^(\\d{1,3}\\.){3}\\d{1,3}$") 
                || Regex.IsMatch(a, "^(https?://|ftp://|www\\.)[^\\s/$.?#].[^\\s]*$", RegexOptions.IgnoreCase);
        }
    }
}
