/*
 * Counts words by regex: each digit run counts once, as do each single CJK ideograph, kana or
 * Hangul character, and each run of Latin letters.
 */
using System.Text.RegularExpressions;

namespace WordCounting
{
    internal static class WordCounter
    {
        private static readonly Regex WordPattern = new Regex(
            "(\\d+)|([\\u4e00-\\u9fa5\\u3040-\\u309f\\u30a0-\\u30ff\\uac00-\\ud7af])|([a-zA-Z\\u00C0-\\u00FF]+)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public static int CountWords(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return 0;
            }

            // For example, "ab 12中文" gives 4: ab, 12, 中 and 文.
            return WordPattern.Matches(text).Count;
        }
    }
}
