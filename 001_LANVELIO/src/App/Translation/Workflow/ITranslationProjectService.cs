/*
 * Declares the asynchronous operations of a translation project, covering lifecycle, file
 * transfer, segment and term handling, sync, glossary and settings work, plus read-only access to
 * a QA report and the project itself. Every method returns a Task.
 */
using System.Collections.Generic;
using SyncMessages = TranslationDtos.TranslationBridge;
using LANVELIO.AI.PrimeTranslate.Models;
using Sdl.ProjectAutomation.Core;
using Task = System.Threading.Tasks.Task;

namespace App.Translation.Workflow
{
internal interface ITranslationProjectService {
  #region Properties
  /// <summary>
  /// Getter only, so callers can read the QA data but the interface gives them no way to replace
  /// it.
  /// </summary>
  QAData QaReport { get; }
  IProject Project { get; }
  #endregion
  #region Methods and Constructors
  Task InitializeAsync();
  /// <summary>
  /// Uploads identify files by local path, while downloads, deletes and syncs identify them by ID
  /// strings.
  /// </summary>
  Task UploadFilesAsync(List<string> filePaths);
  Task DownloadFilesAsync(List<string> fileIds);
  Task PullChangesAsync();
  Task PushChangesAsync();
  Task TranslateSegmentsAsync(List<string> segmentIds);
  Task ReviewSegmentsAsync(List<string> segmentIds);
  Task CompleteProjectAsync();
  Task ArchiveProjectAsync();
  Task RefreshTermBaseAsync();
  Task SetAutoApprovalAsync(bool enabled, string criteria);
  Task StartTranslationAsync();
  Task CancelOperationAsync();
  Task ResumeTranslationAsync();
  Task PauseTranslationAsync();
  /// <summary>
  /// Each of the four handlers takes one payload type from the TranslationBridge messages, aliased
  /// as SyncMessages.
  /// </summary>
  Task HandleSegmentStatusChangeAsync(SyncMessages.TMSegmentStatusChangePayload payload);
  Task HandleSegmentTranslationChangeAsync(SyncMessages.TMSegmentTranslationChangePayload payload);
  Task HandleTermStatusChangeAsync(SyncMessages.TermStatusChangePayload payload);
  Task HandleTermTranslationChangeAsync(SyncMessages.TermTranslationChangePayload payload);
  Task RefreshStatisticsAsync();
  Task SaveDraftAsync();
  Task LoadHistoryAsync();
  Task DeleteFilesAsync(List<string> fileIds);
  Task ClearCacheAsync();
  Task RebuildIndexAsync();
  Task ExcludeSegmentsAsync(List<string> segmentIds);
  Task StartSyncAsync();
  Task StopSyncAsync();
  Task SyncFilesAsync(List<string> fileIds);
  Task ReloadSettingsAsync();
  Task ExportReportAsync();
  Task ImportGlossaryAsync(List<string> filePaths);
  Task ExportGlossaryAsync(List<string> filePaths);
  /// <summary>
  /// Takes both the norms and the AI configuration in the same call.
  /// </summary>
  Task ApplyNormsAsync(TranslationNorms norms, AIConfig config);
  #endregion
}
}
