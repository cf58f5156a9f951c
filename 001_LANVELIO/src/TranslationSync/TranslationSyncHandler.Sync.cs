/*
 * Holds the proofreading state the page edits: a list of revision records, a per-file map and a
 * pause flag. ApplyProofreadingStartAsync remembers the bridge, checks for an API key and hands
 * the run to the workflow. Page edits then rewrite the matching revisions in place, found by file
 * and segment, and CompleteSyncAsync groups them by file for the workflow to save through the
 * remembered bridge. ResetSyncStateAsync empties both collections and unpauses.
 */
namespace TranslationSync
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using RevisionTracking;
    using TranslationDtos;

    /// <summary>
    /// The proofreading page's side: starts the proofreading workflow, keeps the revisions it
    /// produced, and applies the page's changes to them.
    /// </summary>
    internal partial class TranslationSyncHandler
    {
        /// <summary>
        /// Set while the page has paused the sync; the workflow reads it between batches.
        /// </summary>
        public bool IsSyncPaused { get; private set; }

        /// <summary>
        /// Exposes the live list, not a copy, so changes made through it are seen by every method
        /// here.
        /// </summary>
        public List<RevisionTrackingService.RevisionTrackingInfo> RevisionTrackings => revisionTrackings;

        /// <summary>
        /// The revisions, with those an earlier session kept beside the files that have none here.
        /// </summary>
        public List<RevisionTrackingService.RevisionTrackingInfo> LoadRevisions()
        {
            // Appends the kept revisions to the live list and returns that same list object. The
            // list is passed in so the service can see which files already have revisions.
            revisionTrackings.AddRange(RevisionTrackingService.LoadKeptRevisions(projectEvents.GetProject(), revisionTrackings));
            return revisionTrackings;
        }

        public Task StartAsync()
        {
            // Starting only clears the pause flag; the proofreading run itself begins in
            // ApplyProofreadingStartAsync.
            return ResumeSyncAsync();
        }

        public Task InitializeAsync()
        {
            // Initializing clears all revisions and the pause flag.
            return ResetSyncStateAsync();
        }

        public async Task ApplyProofreadingStartAsync(TranslationBridge.ProofreadingStartPayload payload, TranslationBridge bridge)
        {
            // The bridge is stored before the key check, so CompleteSyncAsync has it even if this
            // start then fails.
            messageRouter = bridge;
            // A missing API key stops the start with the activation message, which the bridge
            // posts to the page as an error.
            if (string.IsNullOrEmpty(ApiKeyStorage.AiConfigProvider.GetApiKey()))
                throw new InvalidOperationException(LANVELIO.AI.PrimeTranslate.PluginResources.str_info_activatefirst);
            await workflow.ProofreadAsync(ResolveQAData(), payload, bridge, this);
        }

        /// <summary>
        /// The project's target-language files, newest first, as the proofreading page lists them.
        /// </summary>
        public Task<IList<TranslationBridge.TranslatableFileDto>> GetTranslatableFilesAsync()
        {
            // Files without a local path are skipped. A path whose file is absent gets
            // DateTime.MinValue and so sorts last; equal times are ordered by name, ignoring case.
            IList<TranslationBridge.TranslatableFileDto> files = (projectEvents.GetProject()?.GetTargetLanguageFiles() ?? Enumerable.Empty<Sdl.ProjectAutomation.Core.ProjectFile>())
                .Where(f => !string.IsNullOrWhiteSpace(f.LocalFilePath))
                .Select(f => new TranslationBridge.TranslatableFileDto
                {
                    FullPath = f.LocalFilePath,
                    DisplayName = Path.GetFileName(f.LocalFilePath),
                    LastWriteUtc = File.Exists(f.LocalFilePath) ? File.GetLastWriteTimeUtc(f.LocalFilePath) : DateTime.MinValue
                })
                .OrderByDescending(f => f.LastWriteUtc)
                .ThenBy(f => f.DisplayName, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
            return Task.FromResult(files);
        }

        public Task ApplyRevisedTranslationChangeAsync(TranslationBridge.PFRevisedTranslationChangePayload payload)
        {
            // Each matching revision is rebuilt from the non-insert runs of its old markup. For
            // example, runs unchanged "The ", deleted "red", inserted "blue" and unchanged " car"
            // give "The red car", which is then diffed against the new revised text.
            foreach (RevisionTrackingService.RevisionTrackingInfo revision in RevisionsOf(payload.SdlXliffFilePath, payload.SegmentID))
            {
                // The markup is redone from the original target (its unchanged and deleted runs).
                string original = string.Concat(RevisionTrackingService.ParseRevisionMarkup(revision.RevisionTrackings).Where(n => n.RevType != LANVELIO.AI.PrimeTranslate.Utilities.RevisionTypeEnum.Rev_Insert).Select(n => n.Text));
                revision.RevisedSegment = payload.RevisedSegment;
                revision.RevisionTrackings = RevisionTrackingService.BuildRevisionMarkup(RevisionTrackingService.GetRevisionNodes(original, payload.RevisedSegment));
            }
            return Task.CompletedTask;
        }

        public Task ApplyRevisedStatusChangeAsync(TranslationBridge.PFRevisedTranslationStatusChangePayload payload)
        {
            foreach (RevisionTrackingService.RevisionTrackingInfo revision in RevisionsOf(payload.SdlXliffFilePath, payload.SegmentID))
            {
                // Every revision matching the file and segment takes the new status; with no match
                // nothing changes and no error is raised.
                revision.CurrentStatus = payload.CurrentStatus;
            }
            return Task.CompletedTask;
        }

        public Task ResetSyncStateAsync()
        {
            // revisionsByFile is cleared together with the list.
            revisionTrackings.Clear();
            revisionsByFile.Clear();
            IsSyncPaused = false;
            return Task.CompletedTask;
        }

        public Task PauseSyncAsync()
        {
            IsSyncPaused = true;
            return Task.CompletedTask;
        }

        public Task ResumeSyncAsync()
        {
            IsSyncPaused = false;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Saves the revisions of every file, grouped by file, with revision tracking on.
        /// </summary>
        public Task CompleteSyncAsync()
        {
            // Revisions without a file path are grouped under the empty string. messageRouter is
            // the bridge of the last proofreading start, or null if none began.
            Dictionary<string, List<RevisionTrackingService.RevisionTrackingInfo>> byFile = revisionTrackings
                .GroupBy(r => r.SdlXliffFilePath ?? string.Empty)
                .ToDictionary(g => g.Key, g => g.ToList());
            return workflow.SaveRevisionTrackingAsync(byFile, messageRouter, this, true);
        }

        private IEnumerable<RevisionTrackingService.RevisionTrackingInfo> RevisionsOf(string file, string segmentId)
        {
            // Segment ids must match exactly, while paths match ignoring case. The query runs
            // lazily as the callers iterate it.
            return revisionTrackings.Where(r => r.SegmentID == segmentId && string.Equals(r.SdlXliffFilePath, file, StringComparison.OrdinalIgnoreCase));
        }
    }
}
