/*
 * Turns a project's translated files into bilingual documents in a "LANVELIO Bilingual Docs"
 * folder next to the project file. In fast mode the exporter builds each document locally.
 * Otherwise the exporter's plain source/target text is uploaded to the remote service, polled
 * until complete, and the result is downloaded. Open service jobs and finished documents are
 * written to biljobs.json after each change. StartAsync reloads that file and resumes the jobs,
 * and every export calls it first. The static pending-job list is changed only under the lock on
 * _generatedDocs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.WinForms;
using LANVELIO.AI.PrimeTranslate;
using LANVELIO.AI.PrimeTranslate.Models;
using Newtonsoft.Json;
using LANVELIO.AI.PrimeTranslate.Services.Export;
using Sdl.ProjectAutomation.Core;
using Sdl.ProjectAutomation.FileBased;

namespace BilingualDocs
{
	internal sealed partial class BilingualDocExporter : ExportWorkflow.IExportWorkflow
	{
		private sealed class GeneratedBilingualDocItem
		{
			public string SourceDocPath { get; set; }

			public string TargetDocPath { get; set; }

			public string BilingualDocPath { get; set; }

			public DateTime CreatedOn { get; set; }
		}

		/// <summary>
		/// Files finished in the current export. ReportProgress divides it by ExportTotal; it is
		/// reset at the start of each export.
		/// </summary>
		public static int ExportCounter;

		public static int ExportTotal;

		private readonly Networking.IProjectEventSource _projectEvents;

		private readonly BilingualExport2.IBilingualExporter _bilingualExporter;

		private readonly Diagnostics.ILogger _logger;

		private WebView2 _webView;

		private readonly List<GeneratedBilingualDocItem> _generatedDocs;

		private System.Windows.Forms.Timer _pollTimer;

		private char _separatorChar;

		/// <summary>
		/// Static, so every exporter instance shares it. The constructor creates it only when it is
		/// still null. IsPendingJob uses it to refuse files that are already at the service.
		/// </summary>
		private static List<GPTFileDetailsClient> _pendingJobs;

		private BilingualExportOptions _currentOptions;

		private TranslationDtos.TranslationBridge _translationBridge;

		private readonly string _workingFolder;

		/// <summary>
		/// The jobs as biljobs.json keeps them: service jobs still open, and the documents made.
		/// </summary>
		private sealed class BilingualJobs
		{
			public List<GPTFileDetailsClient> PendingJobs { get; set; }

			public List<GeneratedBilingualDocItem> GeneratedDocs { get; set; }
		}

		public BilingualDocExporter(Networking.IProjectEventSource projectEvents, BilingualExport2.IBilingualExporter bilingualExporter, Diagnostics.ILogger logger)
		{
			this._projectEvents = projectEvents;
			this._bilingualExporter = bilingualExporter;
			this._logger = logger;
			this._generatedDocs = new List<GeneratedBilingualDocItem>();
			this._separatorChar = '\t';
			this._workingFolder = Path.GetTempPath();
			// Keeps the list that any earlier instance already filled, rather than replacing it.
			BilingualDocExporter._pendingJobs = BilingualDocExporter._pendingJobs ?? new List<GPTFileDetailsClient>();
		}

		/// <summary>
		/// Reads biljobs.json and finishes the service jobs an earlier session left open.
		/// </summary>
		public async Task StartAsync()
		{
			string path = ProjectPaths.ProjectPaths2.GetBilJobsPath();
			// With no file, jobs is null, so the generated list is cleared and no jobs are
			// resumed.
			BilingualJobs jobs = File.Exists(path) ? JsonConvert.DeserializeObject<BilingualJobs>(File.ReadAllText(path)) : null;
			// A job whose parts had not all gone up is begun again by the next export.
			List<GPTFileDetailsClient> uploaded = (jobs?.PendingJobs ?? new List<GPTFileDetailsClient>()).Where(j => j.FileProcessStage > GPTFileProcessingStage.Uploading).ToList();
			lock (this._generatedDocs)
			{
				this._generatedDocs.Clear();
				this._generatedDocs.AddRange(jobs?.GeneratedDocs ?? new List<GeneratedBilingualDocItem>());
				// Removing entries with the same FileIdOnServer before adding stops a job from
				// being listed twice when StartAsync runs again.
				BilingualDocExporter._pendingJobs.RemoveAll(j => uploaded.Any(p => p.FileIdOnServer == j.FileIdOnServer));
				BilingualDocExporter._pendingJobs.AddRange(uploaded);
			}
			foreach (GPTFileDetailsClient job in uploaded)
			{
				try
				{
					// Resumed jobs are finished one after another, so an export waits for all of
					// them before it handles its own files.
					await this.FinishServiceJobAsync(job);
				}
				catch (Exception ex)
				{
					// After a failure the job stays in _pendingJobs, so later exports of that file
					// are refused until a restart finishes it.
					this._logger?.Error("Bilingual job of " + job.SourceFilePath + " is still open.", ex);
				}
			}
		}

		/// <summary>
		/// Makes the bilingual document of each chosen target file in "LANVELIO Bilingual Docs":
		/// in fast mode here from the file's segments, otherwise by the service, to which the
		/// file's source and target text goes up in parts. Returns the documents' paths.
		/// </summary>
		public async Task<string> ExportToFileAsync(IList<string> filePaths, BilingualExportOptions bilingualOptions, WebView2 webView)
		{
			if (filePaths == null || filePaths.Count == 0)
			{
				throw new InvalidOperationException(PluginResources.str_error_selectfiles);
			}
			this._webView = webView;
			this._currentOptions = bilingualOptions ?? new BilingualExportOptions();
			if (!this._currentOptions.EnableFastMode)
			{
				ApiKeyStorage.AiConfigProvider.RequireApiKey();
			}
			// Reloads biljobs.json and finishes any open jobs before new ones are added.
			await this.StartAsync();
			FileBasedProject project = (FileBasedProject)this._projectEvents.GetProject();
			string folder = this.EnsureBilingualDocsFolder(project);
			BilingualDocExporter.ExportCounter = 0;
			BilingualDocExporter.ExportTotal = filePaths.Count;
			var documents = new List<string>();
			foreach (string path in filePaths)
			{
				// A pending file stops the whole loop. Documents made for earlier files in this
				// call are kept but are not returned.
				if (this.IsPendingJob(path))
				{
					throw new InvalidOperationException(PluginResources.str_err_fileinprocess);
				}
				// Progress is reported before the counter moves. With 3 files, the message for the
				// second file carries 1/3.
				this.ReportProgress(string.Format(PluginResources.str_fmt_genbildoc, Path.GetFileName(path)));
				var job = new GPTFileDetailsClient(path, project.GetProjectInfo().SourceLanguage.DisplayName, this.GetTargetLanguageName(project, path), "NONE", this.GetTaskType(), GPTMTEnginesEnum.None);
				job.InitNecessaryData(false);
				// The document's file name comes from the ProcessedFilePath that InitNecessaryData
				// set, but it is placed in the project's docs folder.
				string documentPath = Path.Combine(folder, Path.GetFileName(job.ProcessedFilePath));
				// A unique temporary .sdlxliff for the exporter, removed in the finally block
				// whether or not the export succeeds.
				string bilingualFile = Path.Combine(this._workingFolder, Guid.NewGuid().ToString("N") + ".sdlxliff");
				try
				{
					if (this._currentOptions.EnableFastMode)
					{
						File.WriteAllText(documentPath, await this._bilingualExporter.ExportBilingualAsync(path, bilingualFile, this._currentOptions));
					}
					else
					{
						// The service gets "source<TAB>target" lines, the side-by-side text.
						File.WriteAllText(job.IntermediateFilePath, await this._bilingualExporter.ExportBilingualAsync(path, bilingualFile, new BilingualExportOptions()));
						job.InitData4UploadingIntermediateFile();
						job.ProcessedFilePath = documentPath;
						lock (this._generatedDocs)
						{
							BilingualDocExporter._pendingJobs.Add(job);
						}
						// The job is saved before the upload, so a session that stops mid-upload
						// still leaves a record; StartAsync later drops it as not yet uploaded.
						this.SaveJobs();
						try
						{
							await GptFileExport.GptFileExporter.UploadFileAsync(job, job.IntermediateFilePath);
						}
						catch
						{
							// A job whose upload failed is no longer pending: the file can be exported again.
							lock (this._generatedDocs)
							{
								BilingualDocExporter._pendingJobs.Remove(job);
							}
							this.SaveJobs();
							throw;
						}
						// Saves the stage the upload reached, so StartAsync can resume this job if
						// the wait below is cut short.
						this.SaveJobs();
						await this.FinishServiceJobAsync(job);
					}
				}
				finally
				{
					File.Delete(bilingualFile);
				}
				if (File.Exists(documentPath))
				{
					// FinishServiceJobAsync already recorded this document with "NONE" as source.
					// RecordDocument replaces entries by document path, so this entry with the
					// real source path takes its place.
					this.RecordDocument(project.GetSourceLanguageFiles().FirstOrDefault(f => f.Name == Path.GetFileName(path))?.LocalFilePath, path, documentPath);
					documents.Add(documentPath);
				}
				BilingualDocExporter.ExportCounter++;
			}
			this.ReportProgress(PluginResources.str_info_bildoc_allsubmitted);
			// Only documents that exist on disk are listed, one path per line.
			return string.Join(Environment.NewLine, documents);
		}

		/// <summary>
		/// The chosen files are the project's target files, newest first.
		/// </summary>
		public Task<IList<TranslationDtos.TranslationBridge.TranslatableFileDto>> GetTranslatableFilesAsync()
		{
			IProject project = this._projectEvents.GetProject();
			// With no project the list is empty. Files missing on disk get DateTime.MinValue and
			// so sort last.
			IList<TranslationDtos.TranslationBridge.TranslatableFileDto> files = (project?.GetTargetLanguageFiles() ?? new ProjectFile[0])
				.Where(f => !string.IsNullOrWhiteSpace(f.LocalFilePath))
				.Select(f => new TranslationDtos.TranslationBridge.TranslatableFileDto { FullPath = f.LocalFilePath, DisplayName = f.Name, LastWriteUtc = File.Exists(f.LocalFilePath) ? File.GetLastWriteTimeUtc(f.LocalFilePath) : DateTime.MinValue })
				.OrderByDescending(f => f.LastWriteUtc)
				.ToList();
			return Task.FromResult(files);
		}

		/// <summary>
		/// Waits for the service to complete the job, downloads the bilingual result and closes the job.
		/// </summary>
		private async Task FinishServiceJobAsync(GPTFileDetailsClient job)
		{
			// Polls every 500 ms until the service reports Completed.
			while (job.FileProcessStage != GPTFileProcessingStage.Completed)
			{
				// A stage at or before Uploading cannot advance by polling, so the wait ends with
				// an error instead.
				if (job.FileProcessStage <= GPTFileProcessingStage.Uploading)
				{
					throw new InvalidOperationException("The upload of " + job.SourceFilePath + " is incomplete.");
				}
				await Task.Delay(500);
				await GptFileExport.GptFileExporter.RefreshStatusAsync(job);
			}
			await GptFileExport.GptFileExporter.DownloadResultAsync(job);
			if (File.Exists(job.IntermediateFilePath))
			{
				File.Delete(job.IntermediateFilePath);
			}
			// The job leaves the pending list only after its result has been downloaded; the
			// SaveJobs in RecordDocument then writes that removal to disk.
			lock (this._generatedDocs)
			{
				BilingualDocExporter._pendingJobs.Remove(job);
			}
			this.RecordDocument(null, job.SourceFilePath, job.ProcessedFilePath);
		}

		private void RecordDocument(string sourcePath, string targetPath, string documentPath)
		{
			lock (this._generatedDocs)
			{
				// One entry per document path, so exporting a file again replaces its old record.
				this._generatedDocs.RemoveAll(d => d.BilingualDocPath == documentPath);
				this._generatedDocs.Add(new GeneratedBilingualDocItem { SourceDocPath = sourcePath ?? this.GetFallbackSourceValue(), TargetDocPath = targetPath ?? this.GetFallbackTargetValue(), BilingualDocPath = documentPath, CreatedOn = DateTime.Now });
			}
			this.SaveJobs();
		}

		private void SaveJobs()
		{
			lock (this._generatedDocs)
			{
				// Rewrites the whole file from both in-memory lists each time, so what is on disk
				// always matches memory after the call.
				File.WriteAllText(ProjectPaths.ProjectPaths2.GetBilJobsPath(), JsonConvert.SerializeObject(new BilingualJobs { PendingJobs = BilingualDocExporter._pendingJobs, GeneratedDocs = this._generatedDocs }, Formatting.Indented));
			}
		}

		/// <summary>
		/// The service's task: a bilingual task whose flags give the layout, colour and source position.
		/// </summary>
		private GPTTaskTypeEnum GetTaskType()
		{
			GPTTaskTypeEnum type = GPTTaskTypeEnum.BilingualTask;
			// Exactly one layout flag is set, with ParaByPara as the default. For example,
			// SideBySide with HighlightTarget gives BilingualTask, Paired_TwoColumns and
			// Paired_ColoringTarget.
			type |= this._currentOptions.LayoutMode == BilingualLayoutMode.SideBySide ? GPTTaskTypeEnum.Paired_TwoColumns
				: this._currentOptions.LayoutMode == BilingualLayoutMode.LineByLine ? GPTTaskTypeEnum.Paired_SeparatedBySoftreturn : GPTTaskTypeEnum.Paired_ParaByPara;
			if (this._currentOptions.ColorMode == BilingualColorMode.HighlightSource)
				type |= GPTTaskTypeEnum.Paired_ColoringSource;
			if (this._currentOptions.ColorMode == BilingualColorMode.HighlightTarget)
				type |= GPTTaskTypeEnum.Paired_ColoringTarget;
			if (this._currentOptions.SourcePos == BilingualSourcePos.TargetBeforeSource)
				type |= GPTTaskTypeEnum.Paired_TargetPrecedingSource;
			return type;
		}

		private string GetTargetLanguageName(FileBasedProject project, string path)
		{
			// The path comparison ignores case. With no match, or no language, the name is "NONE".
			ProjectFile file = project.GetTargetLanguageFiles().FirstOrDefault(f => string.Equals(f.LocalFilePath, path, StringComparison.OrdinalIgnoreCase));
			return file?.Language?.DisplayName ?? this.GetFallbackTargetValue();
		}

		private void ReportProgress(string message)
		{
			// An empty total counts as complete (1.0). Without a bridge set by SetProgressReporter
			// nothing is reported.
			double progress = BilingualDocExporter.ExportTotal == 0 ? 1.0 : (double)BilingualDocExporter.ExportCounter / BilingualDocExporter.ExportTotal;
			this._translationBridge?.ReportProgress(message, new TranslationDtos.TranslationBridge.ProgressInfoDto { Progress01 = progress, Indeterminate = false });
		}

		public void SetProgressReporter(TranslationDtos.TranslationBridge bridge)
		{
			this._translationBridge = bridge;
		}

		private string EnsureBilingualDocsFolder(FileBasedProject project)
		{
			// If the project path has no directory part, the project path itself is used as the
			// parent.
			string text = Path.Combine(Path.GetDirectoryName(project.FilePath) ?? project.FilePath, "LANVELIO Bilingual Docs");
			if (!Directory.Exists(text))
			{
				Directory.CreateDirectory(text);
			}
			return text;
		}

		private int GetSourceCharacterCount(FileBasedProject project, string filePath)
		{
			try
			{
				ProjectFile sourceFile = Enumerable.FirstOrDefault(project.GetSourceLanguageFiles(), (ProjectFile pf) => Path.GetFileName(pf.LocalFilePath).Equals(Path.GetFileName(filePath), StringComparison.Ordinal));
				if (sourceFile != null)
				{
					return sourceFile.AnalysisStatistics.Total.Characters;
				}
			}
			catch (Exception)
			{
			}
			return 0;
		}

		private bool IsPendingJob(string path)
		{
			try
			{
				foreach (GPTFileDetailsClient job in BilingualDocExporter._pendingJobs)
				{
					// Exact, case-sensitive comparison against the path the job was created from.
					if (job.SourceFilePath == path)
					{
						return true;
					}
				}
			}
			catch (Exception)
			{
			}
			return false;
		}

		private Task RunOnUiThreadAsync(Func<Task> action)
		{
			if (this._webView == null || this._webView.IsDisposed)
			{
				return Task.CompletedTask;
			}
			if (this._webView.InvokeRequired)
			{
				return (Task)this._webView.Invoke(action);
			}
			return action();
		}

		private string GetFallbackSourceValue()
		{
			return "NONE";
		}

		private string GetFallbackTargetValue()
		{
			return "NONE";
		}
	}
}
