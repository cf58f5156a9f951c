using System;

namespace IxlaRen.Core_Structures
{
	/// <summary>
	/// Helps with different lang code formats converison.
	/// </summary>
	public static class LangCodeHelper
	{
		/// <summary>
		/// Returns the main lang code, or the full code for Chinese (zho).
		/// </summary>
		public static string GetMainLangCodeOrFullCodeForChinese(string langCode)
		{
			if (string.IsNullOrEmpty(langCode))
				return "";

			// Needs at least 3 characters. Chinese keeps its region, with '-' turned into '_',
			// e.g. "zho-TW" gives "zho_TW", so the variants stay distinct.
			var isZhFullLangCode = langCode.Substring(0, 3) == "zho";
			if (isZhFullLangCode)
			{
				langCode = langCode.Replace('-', '_');
				return langCode;
			}
			else
				return GetMainLangCode(langCode);
		}

		/// <summary>
		/// Makes the langCode Norway use the current llocale Norway lang code where available.
		/// </summary>
		/// <param name="orgLangCode">The current langCode, used if match.</param>
		/// <param name="mainLangCode">Lang main code "nor", or other.</param>
		/// <returns></returns>
		public static string PatchNorwegian(string orgLangCode, string mainLangCode)
		{
			// The full original code is kept only when the main code is "nor"; any other code
			// returns its main code.
			if (mainLangCode.Equals("nor"))	// nor only, because other languages could match by accident.
				return orgLangCode;
			return mainLangCode;
		}

		/// <summary>
		/// Norway has more than one global code...
		/// </summary>
		public static string GetMainLangCode(string langCode)
		{
			if (string.IsNullOrEmpty(langCode))
				return "";

			// "nob" and "nno" both map to "nor". Other codes keep their first three letters, e.g.
			// "deu-CH" gives "deu".
			if (langCode == "nob"
				|| langCode == "nno"
			)
				return "nor";

			return langCode.Substring(0, 3);
		}

		/// <summary>
		/// Combines srcLangMain and trgLangMain to one
		/// string combined with a ':'.
		/// </summary>
		public static string GetCombinedCode(string srcLangMain, string trgLangMain)
		{
			// A null target gives the source alone, e.g. "ell". SplitCombinedCode reverses this by
			// returning a null target.
			if (trgLangMain == null)
				return srcLangMain;
			return srcLangMain + ":" + trgLangMain;
		}

		/// <summary>
		/// Splits a string combinedCode into srcLangMain and trgLangMain.
		/// This method works with codes like: ell:eng or en:eng
		/// </summary>
		public static void SplitCombinedCode(string combinedCode, out string srcLangMain, out string trgLangMain)
		{
			if (combinedCode.Contains(":"))
			{
				// Only the first two parts are used, e.g. "ell:eng" gives "ell" and "eng".
				var split = combinedCode.Split(new[] { ':' });
				srcLangMain = split[0];
				trgLangMain = split[1];
			}
			else
			{
				srcLangMain = combinedCode;
				trgLangMain = null;
			}
		}
	}
}
