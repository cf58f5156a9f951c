/*
 * Declares the per-project task queue contract. It gives access to the QA data and project,
 * controls the queue's run state, and takes file events as lists of path strings, one enqueue
 * method per kind of event. Segment and term edits arrive as typed bridge payloads, one method for
 * each status or translation change. It also covers resource export and picking, lock handling,
 * pending commit or rollback, and applying translation norms with a caller-supplied AIConfig.
 * Apart from the two synchronous getters, every member returns a Task, and only
 * PickResourceFilesAsync yields a value.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LANVELIO.AI.PrimeTranslate.Models;
using Sdl.ProjectAutomation.Core;
using TranslationDtos;

namespace PluginContracts
{
    internal interface IProjectTaskQueue
    {
        LANVELIO.AI.PrimeTranslate.Models.QAData GetQaData();
        IProject GetProject();
        
        Task StartAsync();
        Task EnqueueAddedFilesAsync(List<string> projectFiles);
        Task EnqueueRemovedFilesAsync(List<string> projectFiles);
        Task PauseQueueAsync();
        Task ResumeQueueAsync();
        Task EnqueueUpdatedFilesAsync(List<string> projFiles);
        Task EnqueueDeletedFilesAsync(List<string> projFiles);
        Task ClearQueueAsync();
        Task CancelQueueAsync();
        Task FlushQueueAsync();

        Task ExportResourcesAsync(bool includeExpertFiles, string  targetPath);

        /// <summary>
        /// Picks user resource files of a kind (glossary, expert, fewshot, modification) into the QA
        /// data; chosenFiles, when given, are taken as the dialog's choice.
        /// </summary>
        Task<List<string>> PickResourceFilesAsync(string kind, List<string> chosenFiles);
        
        Task RetryFailedTasksAsync();
        Task SkipCurrentTaskAsync();
        Task CompleteQueueAsync();
        Task ReloadQueueAsync();

        Task ApplySegmentStatusChangeAsync(TranslationBridge.TMSegmentStatusChangePayload payload);
        Task ApplySegmentTranslationChangeAsync(TranslationBridge.TMSegmentTranslationChangePayload payload);
        Task ApplyTermStatusChangeAsync(TranslationBridge.TermStatusChangePayload payload);
        Task ApplyTermTranslationChangeAsync(TranslationBridge.TermTranslationChangePayload payload);

        Task ProcessNextAsync();
        Task ProcessAllAsync();
        Task ValidateQueueAsync();
        Task EnqueueLockedFilesAsync(List<string> projFiles);

        Task ReleaseLocksAsync();
        Task RefreshLocksAsync();
        Task EnqueueUnlockedFilesAsync(List<string> projFiles);

        Task ResetStatusesAsync();
        Task CommitPendingAsync();
        Task EnqueueRenamedFilesAsync(List<string> projFiles);

        Task RollbackPendingAsync();
        Task ArchiveQueueAsync();
        Task EnqueueImportedFilesAsync(List<string> projFiles);

        Task EnqueueReviewedFilesAsync(List<string> projFiles);
        Task ApplyTranslationNormsAsync(TranslationNorms norms, AIConfig config);
    }
}
