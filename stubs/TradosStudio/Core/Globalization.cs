// Stand-in for the Trados Studio SDK assembly Sdl.Core.Globalization (languages, culture codes, code pages,
// confirmation levels).
using System;
using System.Globalization;
using System.Text;

namespace Sdl.Core.Globalization
{
    /// <summary>A project or document language, built on a .NET culture.</summary>
    public class Language
    {
        public Language(CultureInfo culture)
        {
            CultureInfo = culture ?? throw new ArgumentNullException(nameof(culture));
        }

        public Language(string isoAbbreviation) : this(CultureInfo.GetCultureInfo(isoAbbreviation))
        {
        }

        public CultureInfo CultureInfo { get; }

        /// <summary>The culture name, for example "en-US".</summary>
        public string IsoAbbreviation => CultureInfo.Name;

        public string DisplayName => CultureInfo.DisplayName;

        /// <summary>False for languages written without spaces between words (Chinese, Japanese, Thai, ...).</summary>
        public bool UseBlankAsWordSeparator
        {
            get
            {
                switch (CultureInfo.TwoLetterISOLanguageName)
                {
                    case "zh": case "ja": case "th": case "lo": case "km": case "my": return false;
                    default: return true;
                }
            }
        }

        public override bool Equals(object obj) => obj is Language other && string.Equals(other.IsoAbbreviation, IsoAbbreviation, StringComparison.OrdinalIgnoreCase);

        public override int GetHashCode() => IsoAbbreviation.ToLowerInvariant().GetHashCode();

        public override string ToString() => IsoAbbreviation;
    }

    /// <summary>A culture code as stored in translation memories and termbases.</summary>
    public class CultureCode
    {
        public CultureCode(string name)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public CultureCode(CultureInfo culture) : this(culture.Name)
        {
        }

        public CultureCode(Language language) : this(language.IsoAbbreviation)
        {
        }

        public string Name { get; }

        public static implicit operator CultureInfo(CultureCode code) => code == null ? null : CultureInfo.GetCultureInfo(code.Name);

        public override bool Equals(object obj) => obj is CultureCode other && string.Equals(other.Name, Name, StringComparison.OrdinalIgnoreCase);

        public override int GetHashCode() => Name.ToLowerInvariant().GetHashCode();

        public override string ToString() => Name;
    }

    /// <summary>The code page of a native file.</summary>
    public class Codepage
    {
        public Codepage(Encoding encoding)
        {
            Encoding = encoding ?? throw new ArgumentNullException(nameof(encoding));
        }

        public Encoding Encoding { get; }

        public string Name => Encoding.WebName;
    }

    /// <summary>How far the translation of a segment has got.</summary>
    public enum ConfirmationLevel
    {
        Unspecified,
        Draft,
        Translated,
        ApprovedTranslation,
        ApprovedSignOff
    }
}
