/*
 * Keeps project file events as (kind, path) pairs in a pending list. They are applied one at a
 * time from the front to the QA data's file lists, the locked-file set or the processed paths, and
 * each goes to the done or failed list. Pause, retry, skip, validate and clear only change the
 * pending list or the pause flag; ProcessAllAsync drains the list while not paused. The QA pass,
 * the resource export and the page's changes reach the QA data through EnsureQaDataAsync, which
 * reloads it when qadata.json is newer than the last load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LANVELIO.AI.PrimeTranslate.Models;
using TranslationDtos;

namespace PrimeTranslatePlugin
{
    /// <summary>
    /// The project task queue: file events wait as (kind, path) tasks until processed into the QA
    /// data's file lists; the QA pass, the page's changes and the resource export work on the QA
    /// data, which the QA data store loads and saves.
    /// </summary>
    internal partial class PrimeAiTranslator
    {
        /// <summary>
        /// Key is the event kind and Value the file path. Enqueue, clear, retry, skip, validate and
        /// the dequeue in ProcessNextAsync all lock on this list.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> pendingTasks = new List<KeyValuePair<string, string>>();
        private readonly List<KeyValuePair<string, string>> failedTasks = new List<KeyValuePair<string, string>>();
        private readonly List<KeyValuePair<string, string>> doneTasks = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// The comparer ignores case, so two paths that differ only in case count as one locked
        /// file.
        /// </summary>
        private readonly HashSet<string> lockedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private bool isPaused;
        /// <summary>
        /// The time of the last load, which EnsureQaDataAsync compares with qadata.json's last
        /// write time.
        /// </summary>
        private DateTime qaDataLoadedAt;

        /// <summary>
        /// The QA pass: loads the project's QA data, extracts and checks the terminology, finds
        /// the TM matches, and saves the result.
        /// </summary>
        public async Task StartAsync()
        {
            // Without an API key the pass stops here, before any QA data is loaded.
            if (string.IsNullOrEmpty(ApiKeyStorage.AiConfigProvider.GetApiKey()))
            {
                throw new InvalidOperationException(LANVELIO.AI.PrimeTranslate.PluginResources.str_info_activatefirst);
            }
            // Every step below works on this same instance, and it is saved last so the file holds
            // all their results.
            QAData data = await this.EnsureQaDataAsync();
            this.translationBridge?.ReportProgress(LANVELIO.AI.PrimeTranslate.PluginResources.str_info_qa_extractterms_ai, null);
            await this.translationDispatcher.DispatchTranslationAsync(data, false, data.AIConfiguration?.Domains, this);
            await this.translationDispatcher.DispatchQaDataAsync(data);
            this.translationBridge?.ReportProgress(LANVELIO.AI.PrimeTranslate.PluginResources.str_info_qa_extract_tmmatches_msg, null);
            await this.segmentReviewer.ReviewSegmentsAsync(data, this);
            await this.qaDataNotifier.NotifyQaDataChanged(data);
            await this.qaDataStore.SaveQaDataAsync(data);
        }

        public Task EnqueueAddedFilesAsync(List<string> projectFiles) => this.EnqueueAsync("added", projectFiles);
        public Task EnqueueRemovedFilesAsync(List<string> projectFiles) => this.EnqueueAsync("removed", projectFiles);
        public Task EnqueueUpdatedFilesAsync(List<string> projFiles) => this.EnqueueAsync("updated", projFiles);
        public Task EnqueueDeletedFilesAsync(List<string> projFiles) => this.EnqueueAsync("deleted", projFiles);
        public Task EnqueueLockedFilesAsync(List<string> projFiles) => this.EnqueueAsync("locked", projFiles);
        public Task EnqueueUnlockedFilesAsync(List<string> projFiles) => this.EnqueueAsync("unlocked", projFiles);
        public Task EnqueueRenamedFilesAsync(List<string> projFiles) => this.EnqueueAsync("renamed", projFiles);
        public Task EnqueueImportedFilesAsync(List<string> projFiles) => this.EnqueueAsync("imported", projFiles);
        public Task EnqueueReviewedFilesAsync(List<string> projFiles) => this.EnqueueAsync("reviewed", projFiles);

        /// <summary>
        /// Each path becomes its own task and nothing is merged: adding the same file twice queues
        /// two "added" tasks. Nothing is applied until the queue is processed.
        /// </summary>
        private Task EnqueueAsync(string kind, List<string> files)
        {
            lock (this.pendingTasks)
            {
                this.pendingTasks.AddRange(files.Select(f => new KeyValuePair<string, string>(kind, f)));
            }
            return Task.CompletedTask;
        }

        public Task PauseQueueAsync()
        {
            // A ProcessNextAsync call that has already passed its check still finishes. The flag
            // stops the next dequeue and ends the loop in ProcessAllAsync.
            this.isPaused = true;
            return Task.CompletedTask;
        }

        public Task ResumeQueueAsync()
        {
            this.isPaused = false;
            // Resuming drains the queue at once instead of waiting for a flush.
            return this.ProcessAllAsync();
        }

        public Task ClearQueueAsync()
        {
            lock (this.pendingTasks)
            {
                this.pendingTasks.Clear();
            }
            return Task.CompletedTask;
        }

        public async Task CancelQueueAsync()
        {
            // Failed tasks are dropped as well, so a later retry has nothing to requeue; the done
            // list is kept.
            await this.ClearQueueAsync();
            this.failedTasks.Clear();
        }

        public Task FlushQueueAsync() => this.ProcessAllAsync();

        public Task RetryFailedTasksAsync()
        {
            lock (this.pendingTasks)
            {
                // Failed tasks go to the front in the order they failed, so they run before newer
                // tasks, but only on the next processing call.
                this.pendingTasks.InsertRange(0, this.failedTasks);
                this.failedTasks.Clear();
            }
            return Task.CompletedTask;
        }

        public Task SkipCurrentTaskAsync()
        {
            lock (this.pendingTasks)
            {
                // The front task is dropped without being added to the done or failed list; an
                // empty queue is left as it is.
                if (this.pendingTasks.Count > 0)
                {
                    this.pendingTasks.RemoveAt(0);
                }
            }
            return Task.CompletedTask;
        }

        public async Task CompleteQueueAsync()
        {
            await this.ProcessAllAsync();
            await this.qaDataStore.SaveQaDataAsync(this.qaData);
        }

        /// <summary>
        /// This reloads only when no QA data is held or qadata.json is newer; otherwise the current
        /// data is returned.
        /// </summary>
        public Task ReloadQueueAsync() => this.EnsureQaDataAsync();

        /// <summary>
        /// Applies the first waiting task to the QA data's file lists; a task that throws is kept
        /// among the failed ones.
        /// </summary>
        public Task ProcessNextAsync()
        {
            KeyValuePair<string, string> task;
            lock (this.pendingTasks)
            {
                if (this.isPaused || this.pendingTasks.Count == 0)
                {
                    return Task.CompletedTask;
                }
                // The task is taken off the list under the lock, and the QA data is changed
                // outside it.
                task = this.pendingTasks[0];
                this.pendingTasks.RemoveAt(0);
            }
            try
            {
                // If no QA data has been loaded yet, an empty QAData is created here rather than
                // read from the store.
                QAData data = this.qaData ?? (this.qaData = new QAData());
                List<string> files = data.AllTranslatableFiles ?? (data.AllTranslatableFiles = new List<string>());
                switch (task.Key)
                {
                    // List.Remove matches the path exactly, so a path that differs in case stays
                    // in the list.
                    case "removed":
                    case "deleted":
                        files.Remove(task.Value);
                        break;
                    // Locks are kept only in lockedFiles; the QA data's file list is not touched.
                    case "locked":
                        this.lockedFiles.Add(task.Value);
                        break;
                    case "unlocked":
                        this.lockedFiles.Remove(task.Value);
                        break;
                    // There is no duplicate check, so a file reviewed twice is listed twice.
                    case "reviewed":
                        (data.ProcessedFilePaths ?? (data.ProcessedFilePaths = new List<string>())).Add(task.Value);
                        break;
                    // "added", "updated", "renamed", "imported" and any other kind add the path
                    // only if it is not listed yet.
                    default:
                        if (!files.Contains(task.Value))
                        {
                            files.Add(task.Value);
                        }
                        break;
                }
                this.doneTasks.Add(task);
            }
            catch (Exception ex)
            {
                // The failure is logged with its kind and path, and the task is kept for
                // RetryFailedTasksAsync.
                this.logger?.Error("Task " + task.Key + " " + task.Value + " failed.", ex);
                this.failedTasks.Add(task);
            }
            return Task.CompletedTask;
        }

        public async Task ProcessAllAsync()
        {
            // The pause flag is checked before each task, so pausing stops the drain between two
            // tasks.
            while (!this.isPaused && this.pendingTasks.Count > 0)
            {
                await this.ProcessNextAsync();
            }
        }

        /// <summary>
        /// Drops waiting tasks whose file no longer exists, except the removals.
        /// </summary>
        public Task ValidateQueueAsync()
        {
            lock (this.pendingTasks)
            {
                // Removals are kept because their file is expected to be gone. For example, an
                // "updated" task for a file deleted from disk is dropped here and never reaches
                // the failed list.
                this.pendingTasks.RemoveAll(t => t.Key != "removed" && t.Key != "deleted" && !File.Exists(t.Value));
            }
            return Task.CompletedTask;
        }

        public Task ReleaseLocksAsync()
        {
            // Only the lock set is cleared; the queued "locked" and "unlocked" tasks remain.
            this.lockedFiles.Clear();
            return Task.CompletedTask;
        }

        public Task RefreshLocksAsync()
        {
            // Lock entries for paths no longer on disk are dropped.
            this.lockedFiles.RemoveWhere(f => !File.Exists(f));
            return Task.CompletedTask;
        }

        public Task ResetStatusesAsync()
        {
            // The pending tasks are left in place.
            this.failedTasks.Clear();
            this.doneTasks.Clear();
            return Task.CompletedTask;
        }

        public async Task CommitPendingAsync()
        {
            await this.ProcessAllAsync();
            await this.qaDataStore.SaveQaDataAsync(this.qaData);
        }

        /// <summary>
        /// Only waiting tasks are dropped; tasks already applied keep their changes in the QA data.
        /// </summary>
        public Task RollbackPendingAsync() => this.ClearQueueAsync();

        public Task ArchiveQueueAsync()
        {
            this.doneTasks.Clear();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Copies the user's few-shot and modification files, and the expert files when asked,
        /// into the target folder.
        /// </summary>
        public async Task ExportResourcesAsync(bool includeExpertFiles, string targetPath)
        {
            QAData data = await this.EnsureQaDataAsync();
            // CreateDirectory also succeeds when the folder already exists.
            Directory.CreateDirectory(targetPath);
            // Lists that are null count as empty.
            IEnumerable<string> files = (data.UserFewshotExamplesFilePaths ?? new List<string>())
                .Concat(data.UserModificationsFilePaths ?? new List<string>());
            if (includeExpertFiles)
            {
                files = files.Concat((data.ExpertFiles ?? new List<ExpertFileItem>()).Select(e => e.FilePath));
            }
            // Source files missing on disk are skipped. Only the file name is kept and existing
            // files are overwritten, so of two sources with the same name in different folders,
            // the later one wins.
            foreach (string file in files.Where(File.Exists))
            {
                File.Copy(file, Path.Combine(targetPath, Path.GetFileName(file)), true);
            }
        }

        /// <summary>
        /// A changed status or translation of a TM match: reviewed matches go into the TMs, then
        /// the QA data is saved.
        /// </summary>
        public async Task ApplySegmentStatusChangeAsync(TranslationBridge.TMSegmentStatusChangePayload payload)
        {
            // Every match in both TM lists with this segment id and this file path (compared
            // ignoring case) is changed.
            foreach (TMMatchItem item in this.MatchesOf(await this.EnsureQaDataAsync(), payload.SdlXliffFilePath, payload.SegID))
            {
                item.CurrentStatus = payload.CurrentStatus;
            }
            // The notifier runs before the save; the term changes below only save.
            await this.qaDataNotifier.NotifyQaDataChanged(this.qaData);
            await this.qaDataStore.SaveQaDataAsync(this.qaData);
        }

        public async Task ApplySegmentTranslationChangeAsync(TranslationBridge.TMSegmentTranslationChangePayload payload)
        {
            foreach (TMMatchItem item in this.MatchesOf(await this.EnsureQaDataAsync(), payload.SdlXliffFilePath, payload.SegID))
            {
                item.Translation = payload.Translation;
            }
            await this.qaDataNotifier.NotifyQaDataChanged(this.qaData);
            await this.qaDataStore.SaveQaDataAsync(this.qaData);
        }

        public async Task ApplyTermStatusChangeAsync(TranslationBridge.TermStatusChangePayload payload)
        {
            // The term must match exactly, including case, in any of the three term lists. If no
            // term matches, the data is still saved unchanged.
            foreach (ExtractedTerm term in this.TermsOf(await this.EnsureQaDataAsync(), payload.Term))
            {
                term.CurrentStatus = payload.CurrentStatus;
            }
            await this.qaDataStore.SaveQaDataAsync(this.qaData);
        }

        public async Task ApplyTermTranslationChangeAsync(TranslationBridge.TermTranslationChangePayload payload)
        {
            foreach (ExtractedTerm term in this.TermsOf(await this.EnsureQaDataAsync(), payload.Term))
            {
                term.Translation = payload.Translation;
            }
            await this.qaDataStore.SaveQaDataAsync(this.qaData);
        }

        public async Task ApplyTranslationNormsAsync(TranslationNorms norms, AIConfig config)
        {
            QAData data = await this.EnsureQaDataAsync();
            // The norms and the configuration are replaced as a whole, not merged.
            data.Norms = norms;
            data.AIConfiguration = config;
            await this.qaDataStore.SaveQaDataAsync(data);
        }

        /// <summary>
        /// The project's current QA data: loaded when there is none yet (the page may change
        /// things before any QA pass) and again when its qadata.json was written since, as the
        /// editor pane saves it too.
        /// </summary>
        private async Task<QAData> EnsureQaDataAsync()
        {
            // When qadata.json does not exist, GetLastWriteTime returns a 1601 date, so the data
            // is then reloaded only when none is held.
            if (this.qaData == null || File.GetLastWriteTime(ProjectPaths.ProjectPaths2.GetQaDataPath(this.GetProject())) > this.qaDataLoadedAt)
            {
                // The time is taken before the load, so a write made during the load is newer and
                // causes another reload on the next call.
                this.qaDataLoadedAt = DateTime.Now;
                // If the store returns null, an empty QAData is used instead.
                this.SetQaData(await this.qaDataStore.LoadQaDataAsync() ?? new QAData());
            }
            return this.qaData;
        }

        private IEnumerable<TMMatchItem> MatchesOf(QAData data, string file, int segmentId)
        {
            // Matches come from both TM lists; a null list counts as empty.
            return (data.MatchesFromExistingTms ?? new List<TMMatchItem>())
                .Concat(data.MatchesFromPseudotm ?? new List<TMMatchItem>())
                .Where(m => m.SegID == segmentId && string.Equals(m.SdlXliffFilePath, file, StringComparison.OrdinalIgnoreCase));
        }

        private IEnumerable<ExtractedTerm> TermsOf(QAData data, string source)
        {
            // All three term lists are searched, and null lists count as empty.
            return (data.UserTermsFromMultiTerm ?? new List<ExtractedTerm>())
                .Concat(data.UserTermsFromTextFile ?? new List<ExtractedTerm>())
                .Concat(data.AIExtractedTerms ?? new List<ExtractedTerm>())
                .Where(t => t.Term == source);
        }
    }
}
