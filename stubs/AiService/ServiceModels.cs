// Stand-in for the LANVELIO AI web service: the JSON shapes it reads and writes. The property names
// are those of the plug-in's own models (PrimeAITranslatorGPTTaskInfo, PrimeAITranslateResponse,
// ExpertKnowledgeData/UserFileItem, GPTModleInfo, ExtractedTerm), so each side deserializes the
// other's JSON. Only the members the service reads or answers are here; other members are ignored.
using System.Collections.Generic;

namespace AiService
{
    /// <summary>
    /// The plug-in's PrimeAITranslatorGPTTaskInfo.
    /// </summary>
    internal sealed class GptTaskInfo
    {
        public string GPTTaskType { get; set; }
        public string Text2Process { get; set; }
        public string UserTerms { get; set; }
        public string FewShotExamples { get; set; }
        public string ModificationExamples { get; set; }
        public string ExpertKnowledgeData { get; set; }
    }

    /// <summary>
    /// The plug-in's PrimeAITranslateResponse.
    /// </summary>
    internal sealed class GptTaskResult
    {
        public int TokenCount { get; set; }
        public List<string> Translation { get; set; } = new List<string>();
        public List<string> Glossary { get; set; } = new List<string>();
    }

    /// <summary>
    /// The plug-in's ExpertKnowledgeData with its UserFileItem list.
    /// </summary>
    internal sealed class ExpertKnowledge
    {
        public List<ExpertUserFile> UserFiles { get; set; }
    }

    internal sealed class ExpertUserFile
    {
        public string Extension { get; set; }
        public string TextData { get; set; }
    }

    /// <summary>
    /// The plug-in's GPTModleInfo, one entry of ServerResponse.AIModels.
    /// </summary>
    internal sealed class ModelInfo
    {
        public string ModelName { get; set; }
        public bool IsThinkingModel { get; set; }
    }

    /// <summary>
    /// The arguments of the plug-in's ExtractTermsWithAIAsync(sourceText, domains, bilingual); the
    /// domains only steer the model, so this stand-in does not read them.
    /// </summary>
    internal sealed class ExtractTermsRequest
    {
        public string SourceText { get; set; }
        public bool Bilingual { get; set; }
    }

    internal sealed class ExtractTermsResult
    {
        public List<ExtractedTermItem> ExtractedTermList { get; set; } = new List<ExtractedTermItem>();
    }

    /// <summary>
    /// The plug-in's ExtractedTerm. Origin 2 is TermOrigin.AIExtractor.
    /// </summary>
    internal sealed class ExtractedTermItem
    {
        public string Term { get; set; }
        public string ExtractedText { get; set; }
        public string Translation { get; set; }
        public int Origin { get; set; } = 2;
    }
}
