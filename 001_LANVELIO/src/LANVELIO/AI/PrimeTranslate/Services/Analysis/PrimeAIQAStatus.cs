namespace LANVELIO.AI.PrimeTranslate.Services.Analysis
{
    /// <summary>
    /// The QA result of one segment. MissingTerminology stays null when no term is missing.
    /// </summary>
    internal class PrimeAIQAStatus
    {
        public string MissingTerminology { get; set; }
    }
}
