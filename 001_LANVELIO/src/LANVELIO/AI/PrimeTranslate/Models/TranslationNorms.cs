/*
 * Holds five free-text translation norms, any of which may be blank, and renders the filled-in
 * ones as labelled lines for a prompt.
 */
namespace LANVELIO.AI.PrimeTranslate.Models
{
    internal class TranslationNorms
    {
        public string DateFormatDescription { get; set; }
        public string NumberFormatDescription { get; set; }
        public string PunctuationRules { get; set; }
        public string StyleGuideSummary { get; set; }
        public string OtherRequirements { get; set; }

        /// <summary>
        /// One line per norm that is filled in, for the task's prompt; empty when none is.
        /// </summary>
        public string ToPromptString()
        {
            var lines = new System.Collections.Generic.List<string>();
            void AddLine(string name, string value)
            {
                // Whitespace-only values are skipped and the rest trimmed, so " ISO 8601 " becomes
                // "Date format: ISO 8601".
                if (!string.IsNullOrWhiteSpace(value)) lines.Add(name + ": " + value.Trim());
            }
            AddLine("Date format", DateFormatDescription);
            AddLine("Number format", NumberFormatDescription);
            AddLine("Punctuation", PunctuationRules);
            AddLine("Style guide", StyleGuideSummary);
            AddLine("Other requirements", OtherRequirements);
            // Lines keep the fixed order above and are joined by the platform newline, with none
            // after the last.
            return string.Join(System.Environment.NewLine, lines);
        }
    }
}
