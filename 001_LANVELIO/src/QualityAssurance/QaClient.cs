using ProjectModel;
using LANVELIO.AI.PrimeTranslate.Models;

namespace QualityAssurance
{
	internal partial class QaClient : ProjectModel.IQaDataStore
	{
		private readonly Networking.IProjectEventSource projectSource;

		/// <summary>
		/// Static with one slot: all QaClient instances share it, so only one holder at a time.
		/// </summary>
		private static readonly System.Threading.SemaphoreSlim fileLock;

		public QaClient(Networking.IProjectEventSource projectEventSource)
		{
			projectSource = projectEventSource;
		}

		static QaClient()
		{
			QaClient.fileLock = new System.Threading.SemaphoreSlim(1, 1);
		}
	}
}
