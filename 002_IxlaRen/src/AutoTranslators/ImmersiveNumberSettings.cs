using IxlaRen.Core_Structures;

namespace IxlaRen.AutoTranslators
{
    /// <summary>
    /// The number settings of a language as the number recognizer reads them.
    /// </summary>
    public class ImmersiveNumberSettings : NumberSettings
    {
        public ImmersiveNumberSettings(NumberSettings settings)
            : base(settings.LanguageCode, settings.DecimalSeparator, settings.NegativeSign, settings.NumberGroupingChar, settings.ZeroCharacter,
                  settings.SpaceMeasurement, settings.ForceGrouping, settings.NoGrouping, settings.FormatNumbers)
        {
        }

        /// <summary>
        /// The settings of a language of the language table, e.g. "eng" or "ger".
        /// </summary>
        public ImmersiveNumberSettings(string langCode)
            : this(LanguageData.GetCompleteLanguageData(langCode)?.NumberSettings ?? LanguageData.GetDefaultNumberSettings(langCode))
        {
        }

        public char DecimalSymbol { get { return DecimalSeparator; } }
        public char GroupingChar { get { return NumberGroupingChar; } }
    }
}
