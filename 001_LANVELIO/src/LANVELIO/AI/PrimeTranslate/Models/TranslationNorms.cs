namespace LANVELIO.AI.PrimeTranslate.Models
{
    /// <summary>
    /// Style norms for dates, numbers, punctuation and house style, each held as free text.
    /// </summary>
    internal class TranslationNorms
    {
        public string DateFormatDescription { get; set; }
        public string NumberFormatDescription { get; set; }
        public string PunctuationRules { get; set; }
        public string StyleGuideSummary { get; set; }
        public string OtherRequirements { get; set; }

        public string ToPromptString()
        {
            return null;
        }
    }
}
