/*
 * Declares the proofreading sync contract. By extending IProjectInitializer it also carries
 * StartAsync and InitializeAsync, so one implementation fills both roles.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ProjectInitialization;
using RevisionTracking;
using TranslationDtos;

namespace Logging2
{
    internal interface IProofreadingSync : IProjectInitializer
    {
        /// <summary>
        /// Receives the bridge alongside the payload, so the implementation can report back through
        /// that same bridge instance.
        /// </summary>
        Task ApplyProofreadingStartAsync(TranslationBridge.ProofreadingStartPayload payload, TranslationBridge bridge);
        Task<IList<TranslationBridge.TranslatableFileDto>> GetTranslatableFilesAsync();
        Task ApplyRevisedTranslationChangeAsync(TranslationBridge.PFRevisedTranslationChangePayload payload);
        Task ApplyRevisedStatusChangeAsync(TranslationBridge.PFRevisedTranslationStatusChangePayload payload);
        /// <summary>
        /// Reset, pause, resume and complete take no arguments, so any sync state they change is
        /// held by the implementation.
        /// </summary>
        Task ResetSyncStateAsync();
        Task PauseSyncAsync();
        Task ResumeSyncAsync();
        Task CompleteSyncAsync();
        /// <summary>
        /// The whole list of revisions applies to the one file named by sdlxliffPath.
        /// </summary>
        Task ApplyRevisionsAsync(List<RevisionTrackingService.RevisionTrackingInfo> revisions, string sdlxliffPath);
    }
}
