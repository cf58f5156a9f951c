using IxlaRen.Core_Structures;

namespace IxlaRen.AutoTranslators
{
    /// <summary>
    /// The source and target language codes that auto-translation data is created for.
    /// </summary>
    public class LanguagePair : LangCodePair
    {
        public LanguagePair(string sourceLangCode, string targetLangCode) : base(sourceLangCode, targetLangCode)
        {
        }
    }
}
