using System;
using System.Collections.Generic;
using System.Linq;

namespace IxlaRen.Core_Structures {
	/// <summary>
	/// A common class with all lang data info.
	/// </summary>
	public class LanguageAllDataItem {
		/// <summary>
		/// These values are available with public readonly access without any lookup logic or similar.
		/// </summary>
		public readonly string IsoCode3Letter;
		/// <summary>
		/// All public fields are set only in the constructors.
		/// </summary>
		public readonly string IsoCode2Letter;
		public readonly string LocaleCode;
		public readonly string HunspellCode;
		public readonly string MultiTermCode;
		public readonly bool RTL;
		public readonly bool CCJK;
		public readonly bool OnlyTarget;
		public readonly NumberSettings NumberSettings;
		/// <summary>
		/// Read-only access to the punctuation marks.
		/// </summary>
		public IList<PunctuationMark> PunctuationMarks { get { return _punctuationMarks.AsReadOnly(); } }
		public readonly string Script;
		public readonly string Font;

		List<PunctuationMark> _punctuationMarks;

		/// <summary>
		/// Creates the item from the given values. Default number settings are used if none are given.
		/// </summary>
		public LanguageAllDataItem(string isoCode3Letter, string isoCode2Letter, String locale, string hunSpellCode, bool rtl, bool ccjk, bool onlyTarget, NumberSettings numberSettings, List<PunctuationMark> punctuationMarks, string script, string font) {
			IsoCode3Letter = isoCode3Letter;
			IsoCode2Letter = isoCode2Letter;
			LocaleCode = locale;
			HunspellCode = hunSpellCode;
			RTL = rtl;
			CCJK = ccjk;
			OnlyTarget = onlyTarget;
			// Missing number settings fall back to the defaults for the three-letter code.
			if (numberSettings == null)
				NumberSettings = LanguageData.GetDefaultNumberSettings(isoCode3Letter);
			else
				NumberSettings = numberSettings;
			_punctuationMarks = punctuationMarks == null ? new List<PunctuationMark>() : punctuationMarks;
			Script = script;
			Font = font;
		}

		/// <summary>
		/// Creates the item from the internal language data item.
		/// </summary>
		public LanguageAllDataItem(LanguageData.InnerLanguageDataItem di) {
			IsoCode3Letter = di.IsoCode3Letter;
			IsoCode2Letter = di.IsoCode2Letter;
			LocaleCode = di.LocaleCode;
			HunspellCode = di.HunspellCode;
			RTL = di.RTL;
			CCJK = di.CCJK;
			OnlyTarget = di.OnlyTarget;
			// Given settings are rebuilt with this item's three-letter code. Missing ones fall
			// back to that code's defaults.
			NumberSettings = di.NumberSettings == null ? LanguageData.GetDefaultNumberSettings(di.IsoCode3Letter) : new NumberSettings(di.IsoCode3Letter, di.NumberSettings);
			// Each mark is converted to a PunctuationMark. Null or empty input gives an empty
			// list, so PunctuationMarks is never null.
			_punctuationMarks = di.PunctuationMarks != null && di.PunctuationMarks.Count > 0 ? di.PunctuationMarks.Select(item => new PunctuationMark(item)).ToList() : new List<PunctuationMark>();
			Script = di.Script;
			Font = di.Font;
		}
	}
}
