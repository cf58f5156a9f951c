using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace LANVELIO.AI.PrimeTranslate.Services.Analysis
{
    /// <summary>
    /// The token of a segment's text: it changes whenever the source or the target changes.
    /// </summary>
    internal static class PrimeAI_TokenHashService
    {
        public static string BuildPrimeAITokenFromSegment(string sourceText, string targetText)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes((sourceText ?? string.Empty) + "\u0001" + (targetText ?? string.Empty)));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }
    }
}
