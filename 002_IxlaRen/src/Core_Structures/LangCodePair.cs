using System;

namespace IxlaRen.Core_Structures
{
	/// <summary>
	/// A pair of source and target lang codes.
	/// </summary>
	[Serializable]
	public class LangCodePair
	{
		/// <summary>
		/// Either code may be null. The pair is kept as given, without validation.
		/// </summary>
		string sourceLangCode;
		string targetLangCode;

		/// <summary>
		/// The source lang code.
		/// </summary>
		public string SourceLangCode { get { return sourceLangCode; } }

		/// <summary>
		/// The target lang code.
		/// </summary>
		public string TargetLangCode { get { return targetLangCode; } }

		/// <summary>
		/// Creates a new pair.
		/// </summary>
		public LangCodePair(string sourceLangCode, string targetLangCode)
		{
			this.sourceLangCode = sourceLangCode;
			this.targetLangCode = targetLangCode;
		}

		/// <summary>
		/// Returns both codes separated by a '-'.
		/// </summary>
		public override string ToString()
		{
			// Example: "eng-deu". Codes can contain '-' themselves, so this text cannot be split
			// back reliably.
			return sourceLangCode + "-" + targetLangCode;
		}
	}
}
