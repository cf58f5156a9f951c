/*
 * Declares an internal constructor over a project, a culture and three strings, plus a private
 * static helper taking two strings, a source and target culture and an
 * ITranslationMemoryLanguageDirection.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using Sdl.ProjectAutomation.Core;
using Sdl.LanguagePlatform.TranslationMemoryApi;

namespace TranslationMemorySetup
{
	internal class LanguageDirectionSetup
    {
		[MethodImpl(MethodImplOptions.NoInlining)]
		public LanguageDirectionSetup(IProject project, CultureInfo culture, string first, string second, string third)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void SetupLanguageDirection(string first, string second, CultureInfo sourceCulture, CultureInfo targetCulture, ITranslationMemoryLanguageDirection languageDirection)
		{
		}
	}
}
