/*
 * Serves a translation page for one project. It lists the project's source files, builds a start
 * payload with every file selected, fills the task queue's QA data and hands both to the
 * translation workflow. It also writes changed term translations into target files. Progress goes
 * out through the TranslationBridge given to SetMessageRouter, and reports made before then are
 * dropped. Project data comes from the task queue passed to the constructor.
 */
namespace TranslationPlugin
{
    using Caching;
    using Diagnostics;
    using Localization;
    using Networking;
    using PluginContracts;
    using TermChangeSync;
    using TranslationDtos;
    using TranslationWorkflow;
    using LANVELIO.AI.PrimeTranslate.Services.Terms;
    using Sdl.ProjectAutomation.FileBased;
    using Sdl.ProjectAutomation.Core;
    using System.Threading.Tasks;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System;
    /// <summary>
    /// Both term-sync interfaces end up in ApplyTermChanges, since SyncTermChangesAsync only
    /// forwards to it.
    /// </summary>
    internal class ProjectTranslationHandler : IProjectLifecycle, TranslationBridge.ITranslationHost, ITermChangeSync, TermTranslation.ITermChangeSync
    {
        private readonly IProjectEventSource _eventSource;
        private readonly ITranslationWorkflow _workflow;
        private readonly IProjectTaskQueue _taskQueue;
        private readonly IExpertDictionaryStore _dictionaryStore;
        private readonly ILogger _logger;
        private readonly ITermChangeSync _termChangeSync;
        private readonly object _sync;
        private TranslationBridge _messageRouter;
        /// <summary>
        /// Read from the queue on every access rather than cached, and null when there is no queue.
        /// </summary>
        private LANVELIO.AI.PrimeTranslate.Models.QAData QaData => _taskQueue is not null


            ? _taskQueue.GetQaData()
            : null;
        /// <summary>
        /// The task queue is the one source of project, files and QA data. The workflow is only
        /// needed once StartTranslation runs.
        /// </summary>
        public ProjectTranslationHandler(IProjectTaskQueue taskQueue, ITranslationWorkflow workflow = null)
        {
            _taskQueue = taskQueue;
            _workflow = workflow;
            _sync = new object();
        }
        public async Task StartAsync()
        {
            await ReportProgressInternalAsync().ConfigureAwait(true);
        }
        private async Task ReportProgressInternalAsync()
        {
            // The bar is first reset to the waiting state, so the start report below always
            // follows a reset.
            await StopAsync().ConfigureAwait(true);

            // Progress values run from 0 at rest to 1 when done. So 0.01 shows a determinate bar
            // that has just begun.
            await ReportProgress("StartTranslateQAReport", new TranslationBridge.ProgressInfoDto
            {
                Progress01 = 0.01,
                Indeterminate = false
            }).ConfigureAwait(true);
        }
        public async Task StopAsync()
        {
            // Nothing runs between starts: the page's bar goes back to waiting.
            await ReportProgress(LANVELIO.AI.PrimeTranslate.PluginResources.str_info_ready2trans, new TranslationBridge.ProgressInfoDto { Progress01 = 0, Indeterminate = true }).ConfigureAwait(true);
        }
        /// <summary>
        /// The page's translation start: needs the user's API key (the licence is asked when none
        /// is stored); the chosen files, or all of them, go to the translation workflow.
        /// </summary>
        public async Task StartTranslation(TranslationBridge.TranslationStartPayload payload)
        {
            // The key is checked before any project work is done.
            ApiKeyStorage.AiConfigProvider.RequireApiKey();
            // A null payload becomes this error with the select-files message. That happens with
            // no queue, no usable project folder, or no files.
            var start = await BuildStartPayloadAsync().ConfigureAwait(true)
                ?? throw new InvalidOperationException(LANVELIO.AI.PrimeTranslate.PluginResources.str_error_selectfiles);
            // The page's list replaces the all-selected default only when it has at least one
            // entry. A null payload or an empty list keeps every project file selected.
            if (payload?.Files?.Count > 0)
            {
                start.IsSingleFile = payload.IsSingleFile;
                start.Files = payload.Files;
            }
            var info = _taskQueue.GetProject().GetProjectInfo();
            start.SourceLanguageName = info.SourceLanguage.DisplayName;
            // For example, two targets named German and French give "German, French".
            start.TargetLanguageName = string.Join(", ", info.TargetLanguages.Select(l => l.DisplayName));
            // QaData is read only after the reload.
            await _taskQueue.ReloadQueueAsync().ConfigureAwait(true);
            var qaData = QaData;
            // Only entries with Selected set become paths. A list from the page may therefore
            // narrow the set.
            qaData.UserSelectedTranslatableFiles = start.Files.Where(f => f.Selected).Select(f => f.Path).ToList();
            qaData.AvailableAIModels = ApiKeyStorage.AiConfigProvider.KnownModels;
            // An existing AI configuration is kept. The service config only fills it when it is
            // null.
            qaData.AIConfiguration = qaData.AIConfiguration ?? Composition.AppState.ServiceConfig()?.GetAIConfig();
            await _workflow.StartTranslationAsync(qaData, start, this).ConfigureAwait(true);
        }
        public void SetMessageRouter(TranslationBridge router)
        {
            _messageRouter = router;
        }
        public async Task ReportProgress(string msg, TranslationBridge.ProgressInfoDto proginfo)
        {
            // With no router set, the report is dropped and the call still completes.
            _messageRouter?.ReportProgress(msg, proginfo);
        }
        public async Task<IList<TranslationBridge.TranslatableFileDto>> GetTranslatableFiles()
        {
            var proj = _taskQueue?.GetProject();

            var sourceFiles = proj?.GetSourceLanguageFiles();
            if (sourceFiles != null)
            {
                // Each id is looked up again in the same array. Files without a local path are
                // skipped.
                var ids = sourceFiles.Select(p => p.Id).ToList();
                if (ids is { Count: > 0 })
                {
                    var files = new List<TranslationBridge.TranslatableFileDto>();
                    foreach (var id in ids)
                    {
                        var file = Array.Find(sourceFiles, p => p.Id == id);
                        if (file == null) continue;
                        if (string.IsNullOrWhiteSpace(file.LocalFilePath)) continue;

                        var fi = new FileInfo(file.LocalFilePath);
                        files.Add(new TranslationBridge.TranslatableFileDto
                        {
                            FullPath = file.LocalFilePath,
                            DisplayName = Path.GetFileName(file.LocalFilePath),
                            LastWriteUtc = fi.Exists ? fi.LastWriteTimeUtc : DateTime.MinValue
                        });
                    }

                    // Newest first, with ties ordered by name ignoring case. For example, two
                    // files written at the same time, b.xlf and A.xlf, come out as A.xlf then
                    // b.xlf.
                    return files
                        .Where(f => f != null && !string.IsNullOrWhiteSpace(f.FullPath))
                        .OrderByDescending(f => f.LastWriteUtc)
                        .ThenBy(f => f.DisplayName, StringComparer.CurrentCultureIgnoreCase)
                        .ToList();
                }
            }

            // No project, no source files or no ids all give an empty list, never null.
            return Array.Empty<TranslationBridge.TranslatableFileDto>();
        }
        public async Task ApplyTermChanges(
     IEnumerable<TermChangeItem> changes,
     IList<TranslationBridge.TranslatableFileDto> files,
     TranslationBridge bridge)
        {
            // The changed term translations go into the targets of the given files, or of all the
            // project's target files when none is given.
            var paths = (files ?? new List<TranslationBridge.TranslatableFileDto>()).Select(f => f.FullPath ?? f.Path).ToList();
            // A null or empty file list means all of the project's target-language files.
            if (paths.Count == 0)
                paths = (_taskQueue?.GetProject()?.GetTargetLanguageFiles() ?? new ProjectFile[0]).Select(f => f.LocalFilePath).ToList();
            // Paths that do not exist are skipped. The per-file counts are added up: files
            // changing 3 and 0 segments give "3 segments changed."
            int changed = paths.Where(File.Exists).Sum(path => TermChanges.TermChangeHelper.ApplyToFile(path, changes));
            // Progress 1 shows a full bar for the finished run.
            bridge?.ReportProgress(changed + " segments changed.", new TranslationBridge.ProgressInfoDto { Progress01 = 1 });
            await Task.CompletedTask.ConfigureAwait(true);
        }
        public Task SyncTermChangesAsync(IEnumerable<TermChangeItem> changes, IList<TranslationBridge.TranslatableFileDto> files, TranslationBridge bridge) => ApplyTermChanges(changes, files, bridge);
        /// <summary>
        /// Gives the folder of the project file for a file-based project, and an empty string for
        /// any other project.
        /// </summary>
        private static string GetProjectDirectory(IProject proj)
        {
            if (proj is FileBasedProject fb)
            {
                // .sdlproj'un bulunduğu klasör
                return Path.GetDirectoryName(fb.FilePath) ?? string.Empty;
            }
            return string.Empty;
        }
        private async Task<TranslationBridge.TranslationStartPayload> BuildStartPayloadAsync()
        {
            // Proje yoksa payload da olmaz
            if (_taskQueue is null)
                return null;

            // Proje dizini
            var projectDir = _taskQueue.GetProject()?.GetProjectInfo()?.LocalProjectFolder;
            // StartTranslation turns this null into its select-files error.
            if (string.IsNullOrWhiteSpace(projectDir) || !Directory.Exists(projectDir))
                return null;

            IList<TranslationBridge.TranslatableFileDto> files = null;

            // Any failure while gathering files is treated as finding none.
            try
            {
                files = await GetTranslatableFiles().ConfigureAwait(true);
            }
            catch
            {
                // dosya toplayıcıda hata olursa boş geç
                files = null;
            }
            // Only a non-empty list yields a payload. Every file starts selected, and
            // StartTranslation may later replace the list with the page's choice.
            if (files?.Any() == true)
            {
                return new TranslationBridge.TranslationStartPayload
                {
                    ProjectDir = projectDir,
                    IsSingleFile = false,
                    Files = files.Select(f => new TranslationBridge.FileDto
                    {
                        Path = f.FullPath,
                        Name = f.DisplayName,
                        LastWriteUtc = f.LastWriteUtc == DateTime.MinValue ? DateTime.MinValue : f.LastWriteUtc,
                        Selected = true // sınırsız seçim => hepsi true
                    }).ToList()
                };
            }

            // Hiç dosya bulunamadıysa proje payload yok
            return null;
        }
    }
}
