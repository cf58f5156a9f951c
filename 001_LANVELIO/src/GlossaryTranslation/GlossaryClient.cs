using Networking;
using Sdl.LanguagePlatform.TranslationMemory;
using System.Collections.Concurrent;

namespace GlossaryTranslation
{
	internal partial class GlossaryClient : Localization.IExpertDictionaryStore
	{
		private readonly Networking.IProjectEventSource projectSource;

		/// <summary>
		/// Static with one slot, shared by all GlossaryClient instances and separate from the QA
		/// client's semaphore.
		/// </summary>
		private static readonly System.Threading.SemaphoreSlim fileLock;

		public GlossaryClient(Networking.IProjectEventSource projectEventSource)
		{
			projectSource = projectEventSource;
		}

		static GlossaryClient()
		{
			GlossaryClient.fileLock = new System.Threading.SemaphoreSlim(1, 1);
		}
	}
}
