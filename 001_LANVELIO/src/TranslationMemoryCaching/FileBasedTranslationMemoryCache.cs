using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Sdl.LanguagePlatform.Core.Tokenization;
using Sdl.LanguagePlatform.TranslationMemory;
using Sdl.LanguagePlatform.TranslationMemoryApi;

namespace TranslationMemoryCaching
{
    /// <summary>
    /// Caches file-based translation memories in a static dictionary keyed by file path, so every
    /// instance shares the same loaded memories.
    /// </summary>
    class FileBasedTranslationMemoryCache
    {

		private static Dictionary<string, FileBasedTranslationMemory> translationMemories;

		private readonly static string storageKey = "ef8299c8614f758d983083e0d5ad52f09646d3766215fafd";

		public FileBasedTranslationMemoryCache()
        {
        }

		/// <summary>
		/// Preloads the memory into the shared cache. The instance itself holds no state.
		/// </summary>
		public FileBasedTranslationMemoryCache(Sdl.ProjectAutomation.Core.IProject project, CultureInfo sourceCulture, CultureInfo targetCulture, string projectFileId)
		{
			string str = TranslationMemoryPaths.GetPath(project, projectFileId, targetCulture);
			if (FileBasedTranslationMemoryCache.translationMemories == null)
			{
				FileBasedTranslationMemoryCache.translationMemories = new Dictionary<string, FileBasedTranslationMemory>();
			}
			// This guard is required because LoadTranslationMemory uses Add, which throws on a
			// path that is already cached.
			if (!FileBasedTranslationMemoryCache.translationMemories.ContainsKey(str))
			{
				this.LoadTranslationMemory(str, sourceCulture, targetCulture);
			}
		}

		/// <summary>
		/// Get a TM based on project and culture, create 
		/// new one if it doesn't exist
		/// </summary>
		/// <param name="project">Project reference</param>
		/// <param name="sourceCulture">Is the culture info of the source language of the TM</param>
		/// <param name="targetCulture">Is the culture info of the target language of the TM</param>
		/// <param name="projectFileId">The file this TM should be for</param>
		/// <returns>Reference to the FileBasedTranslationMemory object</returns>
		public FileBasedTranslationMemory GetOrCreateTranslationMemory(Sdl.ProjectAutomation.Core.IProject project, CultureInfo sourceCulture, CultureInfo targetCulture, string projectFileId)
		{
			string str = TranslationMemoryPaths.GetPath(project, projectFileId, targetCulture);
			if (FileBasedTranslationMemoryCache.translationMemories != null && FileBasedTranslationMemoryCache.translationMemories.ContainsKey(str))
			{
				return FileBasedTranslationMemoryCache.translationMemories[str];
			}
			this.LoadTranslationMemory(str, sourceCulture, targetCulture);
			// If all load attempts fail, LoadTranslationMemory throws the last attempt's exception.
			return FileBasedTranslationMemoryCache.translationMemories[str];
		}

		/// <summary>
		/// These fuzzy indexes apply only when a new file is created. An existing file keeps its
		/// own settings.
		/// </summary>
		private FuzzyIndexes GetFuzzyIndexes()
		{
			return FuzzyIndexes.SourceWordBased | FuzzyIndexes.TargetWordBased;
		}

		private BuiltinRecognizers GetRecognizers()
		{
			return BuiltinRecognizers.RecognizeDates | BuiltinRecognizers.RecognizeTimes | BuiltinRecognizers.RecognizeNumbers | BuiltinRecognizers.RecognizeAcronyms | BuiltinRecognizers.RecognizeVariables | BuiltinRecognizers.RecognizeMeasurements;
		}

		/// <summary>
		/// Makes up to three attempts (attempt 0, 1, 2). After a failed attempt but the last, the file is
		/// deleted so the next attempt recreates it from scratch. If every attempt fails, the last
		/// attempt's exception is thrown.
		/// </summary>
		private void LoadTranslationMemory(string path, CultureInfo sourceCulture, CultureInfo targetCulture)
		{
			if (FileBasedTranslationMemoryCache.translationMemories == null)
			{
				FileBasedTranslationMemoryCache.translationMemories = new Dictionary<string, FileBasedTranslationMemory>();
			}
			int attempt = 0;
			while (attempt <= 2)
			{
				try
				{
					// A missing file is created and saved first. It is then reopened from the
					// path, so the cached instance is always one opened from disk.
					if (!File.Exists(path))
					{
						FileBasedTranslationMemory fileBasedTranslationMemory = new FileBasedTranslationMemory(path, "Secondary TM for AI PrimeTranslate plugin", sourceCulture, targetCulture, this.GetFuzzyIndexes(), this.GetRecognizers());
						fileBasedTranslationMemory.Save();
					}
					FileBasedTranslationMemoryCache.translationMemories.Add(path, new FileBasedTranslationMemory(path));
					return;
				}
				catch when (attempt < 2)
				{
				}
				try
				{
					try
					{
						if (File.Exists(path))
						{
							File.Delete(path);
						}
					}
					catch (Exception exception)
					{
						// A failed delete still counts as an attempt, because the finally block
						// increments the counter.
						MessageBox.Show(string.Concat("Error cleaning up TM files: ", exception.Message), "TM Reset Exception");
					}
				}
				finally
				{
					attempt++;
				}
			}
		}
    }
}

namespace TranslationMemoryCaching
{
    /// <summary>
    /// Where the plug-in keeps its secondary TM of a project: one .sdltm per target culture in the
    /// project's LANVELIO AI folder, beside the user-confirmed and pseudo TMs.
    /// </summary>
    internal static class TranslationMemoryPaths
    {
        public static string GetPath(Sdl.ProjectAutomation.Core.IProject project, string fileId, CultureInfo culture)
        {
            return Path.Combine(ProjectPaths.ProjectPaths2.GetAppDataFolder(project), "secondary-" + culture.Name + ".sdltm");
        }
    }
}
