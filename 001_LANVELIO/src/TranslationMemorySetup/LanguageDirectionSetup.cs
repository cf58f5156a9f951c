using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Sdl.ProjectAutomation.Core;
using Sdl.LanguagePlatform.Core;
using Sdl.LanguagePlatform.TranslationMemory;
using Sdl.LanguagePlatform.TranslationMemoryApi;

namespace TranslationMemorySetup
{
	internal class LanguageDirectionSetup
    {
		/// <summary>
		/// NoInlining keeps this constructor as its own frame in stack traces.
		/// </summary>
		/// <summary>
		/// Puts the unit first (source) to second (target) into the TM at the path third, which is
		/// created for the project's source language and the given target culture when missing.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public LanguageDirectionSetup(IProject project, CultureInfo culture, string first, string second, string third)
		{
			CultureInfo sourceCulture = project.GetProjectInfo().SourceLanguage.CultureInfo;
			FileBasedTranslationMemory tm = File.Exists(third)
				? new FileBasedTranslationMemory(third)
				: new FileBasedTranslationMemory(third, "", sourceCulture, culture, FuzzyIndexes.SourceWordBased | FuzzyIndexes.TargetWordBased, Sdl.LanguagePlatform.Core.Tokenization.BuiltinRecognizers.RecognizeAll);
			tm.Save();
			SetupLanguageDirection(first, second, sourceCulture, culture, tm.LanguageDirection);
		}

		/// <summary>
		/// A unit with the same source takes the new target; otherwise the unit is added.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void SetupLanguageDirection(string first, string second, CultureInfo sourceCulture, CultureInfo targetCulture, ITranslationMemoryLanguageDirection languageDirection)
		{
			TranslationUnit unit = languageDirection.GetTranslationUnits().FirstOrDefault(u => u.SourceSegment.ToPlain() == first)
				?? new TranslationUnit(new Segment(sourceCulture), new Segment(targetCulture));
			unit.SourceSegment.Clear();
			unit.SourceSegment.Add(first);
			unit.TargetSegment.Clear();
			unit.TargetSegment.Add(second);
			if (unit.Id == 0)
			{
				languageDirection.AddTranslationUnit(unit);
			}
			else
			{
				languageDirection.UpdateTranslationUnit(unit);
			}
		}
	}
}
