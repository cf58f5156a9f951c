using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LANVELIO.AI.PrimeTranslate;
using LANVELIO.AI.PrimeTranslate.Models;
using LANVELIO.AI.PrimeTranslate.Services.Translation;
using LANVELIO.AI.PrimeTranslate.Utilities;
using Newtonsoft.Json;
using Proofreading;
using ProjectPaths;
using RevisionIndexing;
using RevisionProcessing;
using RevisionStorage;
using Sdl.Core.Globalization;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Sdl.FileTypeSupport.Framework.Core.Utilities.IntegrationApi;
using Sdl.FileTypeSupport.Framework.NativeApi;
using Sdl.ProjectAutomation.Core;
using TranslationDtos;
using TranslationSync;

namespace RevisionTracking
{
	/// <summary>
	/// The proofreading run: each chosen file's targets go to the service in batches with the
	/// proofreading task; every target the service changes becomes a revision with its insert and
	/// delete markup, kept beside the file (.revt) and in the sync handler's list.
	/// </summary>
	internal partial class RevisionTrackingService
	{
		public const string InsertMarkup = "ins";

		public const string DeleteMarkup = "del";

		// Set in the static constructor, after TagPattern.
		private static readonly Regex TokenRegex;

		private static readonly Regex RevisionMarkupRegex = new Regex("<(" + InsertMarkup + "|" + DeleteMarkup + ")>(.*?)</\\1>", RegexOptions.Singleline);

		public async Task ProofreadAsync(QAData qaData, TranslationBridge.ProofreadingStartPayload payload, TranslationBridge bridge, TranslationSyncHandler syncHandler)
		{
			this.syncHandler = syncHandler;
			startPayload = payload;
			this.bridge = bridge;
			IProject project = projectEventSource.GetProject() ?? throw new InvalidOperationException(PluginResources.str_error_selectfiles);
			sourceLanguage = project.GetProjectInfo().SourceLanguage;
			List<string> files = (payload.Files ?? new List<TranslationBridge.FileDto>()).Where(f => f.Selected && File.Exists(f.Path)).Select(f => f.Path).Take(payload.IsSingleFile ? 1 : int.MaxValue).ToList();
			if (files.Count == 0)
			{
				throw new InvalidOperationException(PluginResources.str_error_selectfiles);
			}
			currentRevisions = new List<RevisionTrackingInfo>();
			// The project's terms kept by earlier runs join the user's terms (QaTranslationWorker.UserTermPairs).
			Translation.Workflow.ProjectMonolingualTranslationWorker.InitializeCustomTerms((Sdl.ProjectAutomation.FileBased.FileBasedProject)project);
			int batchSize = Translation.Workflow.QaTranslationWorker.MaxBatchSize > 0 ? Translation.Workflow.QaTranslationWorker.MaxBatchSize : 50;
			for (int i = 0; i < files.Count; i++)
			{
				string path = files[i];
				bridge?.ReportProgress(string.Format(PluginResources.str_fmt_proofreadfile, Path.GetFileName(path)), new TranslationBridge.ProgressInfoDto { Progress01 = (double)i / files.Count });
				targetLanguage = GetFileLanguage(project, path);
				fileRevisions = new List<RevisionTrackingInfo>();
				fileStatistics[path] = new FileChangeStatistics();
				syncHandler.RevisionTrackings.RemoveAll(r => string.Equals(r.SdlXliffFilePath, path, StringComparison.OrdinalIgnoreCase));
				var processor = new ProofreadingContentProcessor(qaData ?? new QAData(), path, targetLanguage.CultureInfo, batchSize, payload, ProofreadBatchAsync);
				var converter = DefaultFileTypeManager.CreateInstance(true).GetConverterToDefaultBilingual(path, path, null);
				converter.AddBilingualProcessor(processor);
				await Task.Run(() => converter.Parse());
				RevisionFileStore.Save(path, fileRevisions);
				logger?.LogInfo("Proofread " + path + ": " + fileStatistics[path].ModifiedSegmentCount + " segments revised.");
			}
			bridge?.ReportProgress(PluginResources.str_info_proofreadcomplete, new TranslationBridge.ProgressInfoDto { Progress01 = 1 });
		}

		/// <summary>
		/// Sends the batch's non-empty targets to the service and keeps a revision for each target
		/// it changed. Waits first while the page has paused the sync.
		/// </summary>
		private async Task ProofreadBatchAsync(QAData qaData, BatchProgressInfo info, string filePath, IDocumentItemFactory itemFactory, IPropertiesFactory propertiesFactory, List<ISegmentPair> pairs, List<string> texts)
		{
			while (syncHandler.IsSyncPaused)
			{
				await Task.Delay(100);
			}
			bridge?.ReportProgress(string.Format(PluginResources.str_fmt_proofreadingbatch, info.BatchNo, info.FileName), new TranslationBridge.ProgressInfoDto { Indeterminate = true });
			List<int> sent = Enumerable.Range(0, pairs.Count).Where(i => !IsSegmentEmpty(pairs[i].Target)).ToList();
			if (sent.Count == 0)
			{
				return;
			}
			AIConfig config = qaData.AIConfiguration ?? Translation.Workflow.QaTranslationWorker.UserSettings.AIConfiguration;
			var taskInfo = new PrimeAITranslatorGPTTaskInfo
			{
				GPTTaskType = "Proofreading",
				SourceLangCode = sourceLanguage.CultureInfo.Name,
				TargetLangCode = targetLanguage.CultureInfo.Name,
				UserTerms = string.Join(Environment.NewLine, Translation.Workflow.QaTranslationWorker.UserTermPairs(qaData).Select(t => t.Key + " => " + t.Value)),
				ModificationExamples = string.Join(Environment.NewLine, (qaData.UserModificationsFilePaths ?? new List<string>()).Where(File.Exists).Select(p => File.ReadAllText(p).Trim())),
				ExpertKnowledgeData = GetQaContext(qaData),
				UserPrompt = qaData.Norms?.ToPromptString(),
				Temperature = config.Temperature.ToString(CultureInfo.InvariantCulture),
				AIModelName = config.ModelName,
				ThinkingLevel = config.ThinkingLevel,
				RevisionTracking = true,
				Text2Process = JsonConvert.SerializeObject(sent.Select(i => texts[i]))
			};
			PrimeAITranslateResponse response = await translationClient.TranslateAsync(taskInfo);
			if (response.Translation.Count != sent.Count)
			{
				FailedCount += sent.Count;
				throw new InvalidOperationException("The service answered " + response.Translation.Count + " texts for " + sent.Count + " segments.");
			}
			batchRevisions = new List<RevisionTrackingInfo>();
			for (int k = 0; k < sent.Count; k++)
			{
				ProcessedCount++;
				int i = sent[k];
				string revised = response.Translation[k];
				if (revised == texts[i])
				{
					continue;
				}
				var revision = new RevisionTrackingInfo
				{
					SourceSegment = ProofreadingContentProcessor.GetPlainText(pairs[i].Source, sourceLanguage.CultureInfo),
					RevisedSegment = revised,
					RevisionTrackings = BuildRevisionMarkup(GetRevisionNodes(texts[i], revised)),
					SdlXliffFilePath = filePath,
					SdlXliffFileName = Path.GetFileName(filePath),
					CurrentStatus = ItemStatus.TranslatedUnreviewed,
					IndexInArray = syncHandler.RevisionTrackings.Count,
					IndexInArrayPerFile = fileRevisions.Count,
					SegmentID = pairs[i].Properties.Id.Id
				};
				batchRevisions.Add(revision);
				fileRevisions.Add(revision);
				currentRevisions.Add(revision);
				syncHandler.RevisionTrackings.Add(revision);
				fileStatistics[filePath].ModifiedSegmentCount++;
				fileStatistics[filePath].SegmentIds.Add(revision.SegmentID);
			}
		}

		/// <summary>
		/// Keeps each file's revisions beside it and writes its accepted revisions into it; with
		/// tracking on, also keeps them per project and target culture.
		/// </summary>
		public async Task SaveRevisionTrackingAsync(Dictionary<string, List<RevisionTrackingInfo>> revisionsByFile, TranslationBridge bridge, TranslationSyncHandler syncHandler, bool enableRevTrack)
		{
			IProject project = projectEventSource.GetProject();
			foreach (KeyValuePair<string, List<RevisionTrackingInfo>> entry in revisionsByFile.Where(e => e.Key.Length > 0))
			{
				bridge?.ReportProgress(string.Format(PluginResources.str_fmt_applyrevisions2file, Path.GetFileName(entry.Key)), new TranslationBridge.ProgressInfoDto { Indeterminate = true });
				RevisionFileStore.Save(entry.Key, entry.Value);
				await syncHandler.ApplyRevisionsAsync(entry.Value, entry.Key);
			}
			if (!enableRevTrack || project == null)
			{
				return;
			}
			foreach (var byCulture in revisionsByFile.Where(e => e.Key.Length > 0).GroupBy(e => GetFileLanguage(project, e.Key).CultureInfo))
			{
				string path = ProjectPaths2.GetModTrackingsPath(project, null, byCulture.Key);
				List<RevisionTrackingInfo> kept = RevisionFileStore.Read(path).Where(r => !revisionsByFile.ContainsKey(r.SdlXliffFilePath ?? string.Empty)).ToList();
				RevisionFileStore.Write(path, kept.Concat(byCulture.SelectMany(e => e.Value)).ToList());
			}
		}

		/// <summary>
		/// The revisions an earlier session kept beside the project's target files (.revt), for the
		/// files that have none among the given ones.
		/// </summary>
		public static List<RevisionTrackingInfo> LoadKeptRevisions(IProject project, List<RevisionTrackingInfo> revisions)
		{
			return (project?.GetTargetLanguageFiles() ?? new ProjectFile[0])
				.Select(f => f.LocalFilePath)
				.Where(p => !string.IsNullOrEmpty(p) && !revisions.Exists(r => string.Equals(r.SdlXliffFilePath, p, StringComparison.OrdinalIgnoreCase)))
				.SelectMany(RevisionFileStore.Load)
				.ToList();
		}

		/// <summary>
		/// The revisions of the open document's segment pairs: the current run's, or else those kept
		/// for the project and target culture, and those kept beside files that have none of these;
		/// each with its revised target as a segment.
		/// </summary>
		public Task<List<RevisionTrackingInfo4EditorView>> GetRevisionsForEditorAsync(QAData qaData, CultureInfo sourceCulture, CultureInfo targetCulture, IDocumentItemFactory itemFactory, IPropertiesFactory propertiesFactory, List<ISegmentPair> segmentPairs)
		{
			IProject project = projectEventSource.GetProject();
			List<RevisionTrackingInfo> revisions = syncHandler?.RevisionTrackings.Count > 0 || project == null
				? syncHandler?.RevisionTrackings ?? new List<RevisionTrackingInfo>()
				: RevisionFileStore.Read(ProjectPaths2.GetModTrackingsPath(project, null, targetCulture));
			var index = new RevisionIndex(revisions.Concat(LoadKeptRevisions(project, revisions)).ToList(), false);
			var result = new List<RevisionTrackingInfo4EditorView>();
			foreach (ISegmentPair pair in segmentPairs)
			{
				RevisionTrackingInfo revision = index.FindRevision(RevisionIndex.GetKey(pair.Properties.Id.Id, ProofreadingContentProcessor.GetPlainText(pair.Source, sourceCulture)));
				if (revision == null)
				{
					continue;
				}
				var newTarget = (ISegment)pair.Target.Clone();
				RevisionContentProcessor.WriteTarget(newTarget, revision.RevisedSegment ?? string.Empty, targetCulture, itemFactory);
				result.Add(new RevisionTrackingInfo4EditorView
				{
					CurrentStatus = revision.CurrentStatus,
					SourceSegment = revision.SourceSegment,
					RevisedSegment = revision.RevisedSegment,
					RevisionTrackings = revision.RevisionTrackings,
					SegID = revision.SegmentID,
					FileID = revision.SdlXliffFilePath,
					NewTargetSegment = newTarget
				});
			}
			return Task.FromResult(result);
		}

		/// <summary>
		/// The language of a project's target file (by path), or the project's first target language.
		/// </summary>
		internal static Language GetFileLanguage(IProject project, string path)
		{
			ProjectFile file = project.GetTargetLanguageFiles().FirstOrDefault(f => string.Equals(f.LocalFilePath, path, StringComparison.OrdinalIgnoreCase));
			return file?.Language ?? project.GetProjectInfo().TargetLanguages.First();
		}

		/// <summary>
		/// The changes from the old to the revised text, word by word: a tag (TagRegex), a word, a
		/// run of white space or one other character is never split. Unchanged, deleted and inserted
		/// runs follow in text order, a deletion before the insertion that replaces it.
		/// </summary>
		internal static List<RevisionInfoNode> GetRevisionNodes(string oldText, string newText)
		{
			string[] before = TokenRegex.Matches(oldText ?? string.Empty).Cast<Match>().Select(m => m.Value).ToArray();
			string[] after = TokenRegex.Matches(newText ?? string.Empty).Cast<Match>().Select(m => m.Value).ToArray();
			var common = new int[before.Length + 1, after.Length + 1];
			for (int i = before.Length - 1; i >= 0; i--)
			{
				for (int j = after.Length - 1; j >= 0; j--)
				{
					common[i, j] = before[i] == after[j] ? common[i + 1, j + 1] + 1 : Math.Max(common[i + 1, j], common[i, j + 1]);
				}
			}
			var nodes = new List<RevisionInfoNode>();
			int x = 0, y = 0;
			while (x < before.Length || y < after.Length)
			{
				if (x < before.Length && y < after.Length && before[x] == after[y])
				{
					AddNode(nodes, RevisionTypeEnum.Unchanged, before[x++]);
					y++;
				}
				else if (y >= after.Length || (x < before.Length && common[x + 1, y] >= common[x, y + 1]))
				{
					AddNode(nodes, RevisionTypeEnum.Rev_Delete, before[x++]);
				}
				else
				{
					AddNode(nodes, RevisionTypeEnum.Rev_Insert, after[y++]);
				}
			}
			return nodes;
		}

		private static void AddNode(List<RevisionInfoNode> nodes, RevisionTypeEnum type, string text)
		{
			if (nodes.Count > 0 && nodes[nodes.Count - 1].RevType == type)
			{
				nodes[nodes.Count - 1] = new RevisionInfoNode(type, nodes[nodes.Count - 1].Text + text);
			}
			else
			{
				nodes.Add(new RevisionInfoNode(type, text));
			}
		}

		/// <summary>
		/// Unchanged text as it is, deletions in &lt;del&gt;, insertions in &lt;ins&gt;.
		/// </summary>
		internal static string BuildRevisionMarkup(List<RevisionInfoNode> nodes)
		{
			var markup = new StringBuilder();
			foreach (RevisionInfoNode node in nodes)
			{
				string name = node.RevType == RevisionTypeEnum.Rev_Insert ? InsertMarkup : node.RevType == RevisionTypeEnum.Rev_Delete ? DeleteMarkup : null;
				markup.Append(name == null ? node.Text : "<" + name + ">" + node.Text + "</" + name + ">");
			}
			return markup.ToString();
		}

		/// <summary>
		/// The nodes of a revision markup (BuildRevisionMarkup) read back.
		/// </summary>
		internal static List<RevisionInfoNode> ParseRevisionMarkup(string markup)
		{
			var nodes = new List<RevisionInfoNode>();
			int position = 0;
			foreach (Match match in RevisionMarkupRegex.Matches(markup ?? string.Empty))
			{
				if (match.Index > position)
				{
					nodes.Add(new RevisionInfoNode(RevisionTypeEnum.Unchanged, markup.Substring(position, match.Index - position)));
				}
				nodes.Add(new RevisionInfoNode(match.Groups[1].Value == InsertMarkup ? RevisionTypeEnum.Rev_Insert : RevisionTypeEnum.Rev_Delete, match.Groups[2].Value));
				position = match.Index + match.Length;
			}
			if (position < (markup ?? string.Empty).Length)
			{
				nodes.Add(new RevisionInfoNode(RevisionTypeEnum.Unchanged, markup.Substring(position)));
			}
			return nodes;
		}
	}
}
