/*
 * Loads and saves a string-to-string expert dictionary kept as a JSON file at a caller-given path.
 * Both operations wait on one static semaphore, so at most one load or save runs at a time across
 * every instance. A missing file, or JSON that deserializes to null, loads as an empty dictionary.
 * Saving creates the parent folder first, then replaces the file with indented JSON.
 */
using Networking;
using Sdl.LanguagePlatform.TranslationMemory;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace GlossaryTranslation
{
	internal partial class GlossaryClient : Localization.IExpertDictionaryStore
	{
		private readonly Networking.IProjectEventSource projectSource;

		/// <summary>
		/// Static, so it is shared by all instances; an initial and maximum count of one makes it
		/// an awaitable mutex.
		/// </summary>
		private static readonly System.Threading.SemaphoreSlim fileLock;

		public GlossaryClient(Networking.IProjectEventSource projectEventSource)
		{
			projectSource = projectEventSource;
		}

		/// <summary>
		/// The expert dictionary file as JSON; a missing file is an empty dictionary.
		/// </summary>
		public async Task<Dictionary<string, string>> LoadExpertDictionaryAsync(string path)
		{
			await GlossaryClient.fileLock.WaitAsync().ConfigureAwait(false);
			try
			{
				return File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>() : new Dictionary<string, string>();
			}
			finally
			{
				GlossaryClient.fileLock.Release();
			}
		}

		public async Task SaveExpertDictionaryAsync(string path, Dictionary<string, string> dictionary)
		{
			await GlossaryClient.fileLock.WaitAsync().ConfigureAwait(false);
			try
			{
				// GetFullPath comes first so that a bare file name still yields a folder to
				// create.
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
				File.WriteAllText(path, JsonConvert.SerializeObject(dictionary, Formatting.Indented));
			}
			finally
			{
				GlossaryClient.fileLock.Release();
			}
		}

		static GlossaryClient()
		{
			GlossaryClient.fileLock = new System.Threading.SemaphoreSlim(1, 1);
		}
	}
}
