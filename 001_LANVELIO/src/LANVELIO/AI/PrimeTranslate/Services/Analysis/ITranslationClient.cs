using System.Collections.Generic;
using System.Threading.Tasks;
using LANVELIO.AI.PrimeTranslate.Models;

namespace LANVELIO.AI.PrimeTranslate.Services.Analysis
{
    /// <summary>
    /// The service calls of the QA pass: the AI term extraction and the settings that pace it.
    /// </summary>
    internal interface ITranslationClient
    {
        QaServiceConfig GetConfig();

        Task<ExtractTermsResult> ExtractTermsWithAIAsync(string sourceText, string domains, bool bilingual);
    }

    internal class QaServiceConfig
    {
        public TerminologySettings Terminology { get; set; } = new TerminologySettings();
    }

    /// <summary>
    /// With ExtractTermsRPMActive, the segments go to the service MaximumRPMLimit at a time, with
    /// a pause of RpmLimitDelaySeconds after each request; otherwise all in one request.
    /// </summary>
    internal class TerminologySettings
    {
        public bool ExtractTermsRPMActive { get; set; }

        public int MaximumRPMLimit { get; set; }

        public int RpmLimitDelaySeconds { get; set; } = 1;
    }

    internal class ExtractTermsResult
    {
        public List<ExtractedTerm> ExtractedTermList { get; set; }
    }
}
