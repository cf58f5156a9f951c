using ProjectModel;
using LANVELIO.AI.PrimeTranslate.Models;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ProjectPaths;
using Sdl.ProjectAutomation.Core;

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

		/// <summary>
		/// The current project's QA data from its qadata.json (new QA data when there is none yet),
		/// joined to the project and its target files by language.
		/// </summary>
		public async Task<QAData> LoadQaDataAsync()
		{
			IProject project = projectSource.GetProject();
			string path = ProjectPaths2.GetQaDataPath(project);
			QAData qaData = null;
			await fileLock.WaitAsync().ConfigureAwait(false);
			try
			{
				if (File.Exists(path))
				{
					qaData = JsonConvert.DeserializeObject<QAData>(File.ReadAllText(path));
				}
			}
			finally
			{
				fileLock.Release();
			}
			qaData = qaData ?? new QAData();
			qaData.Project = project;
			qaData.TargetLanguageFiles = project.GetProjectInfo().TargetLanguages.ToDictionary(language => language.IsoAbbreviation, language => project.GetTargetLanguageFiles(language));
			return qaData;
		}

		/// <summary>
		/// Writes the QA data to the qadata.json of its project (the current one when the QA data
		/// has none).
		/// </summary>
		public async Task SaveQaDataAsync(QAData qaData)
		{
			string path = ProjectPaths2.GetQaDataPath(qaData.Project ?? projectSource.GetProject());
			string json = JsonConvert.SerializeObject(qaData, Formatting.Indented);
			await fileLock.WaitAsync().ConfigureAwait(false);
			try
			{
				File.WriteAllText(path, json);
			}
			finally
			{
				fileLock.Release();
			}
		}
	}
}
