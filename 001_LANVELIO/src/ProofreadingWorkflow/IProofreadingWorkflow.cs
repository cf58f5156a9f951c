/*
 * Declares the proofreading flow. It runs a proofread from a start payload through a bridge and
 * sync handler, saves revision tracking per file, and builds editor-view revisions from segment
 * pairs using the given cultures and factories.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using LANVELIO.AI.PrimeTranslate.Models;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Sdl.FileTypeSupport.Framework.NativeApi;
using RevisionTracking;
using TranslationDtos;
using TranslationSync;

namespace ProofreadingWorkflow
{
    internal interface IProofreadingWorkflow
    {
        Task ProofreadAsync(QAData qaData, TranslationBridge.ProofreadingStartPayload payload, TranslationBridge bridge, TranslationSyncHandler syncHandler);
        /// <summary>
        /// Revisions arrive keyed by file, and each value has the per-file list shape that
        /// IProofreadingSync.ApplyRevisionsAsync takes; enableRevTrack travels with them.
        /// </summary>
        Task SaveRevisionTrackingAsync(Dictionary<string, List<RevisionTrackingService.RevisionTrackingInfo>> revisionsByFile, TranslationBridge bridge, TranslationSyncHandler syncHandler, bool enableRevTrack);
        Task<List<RevisionTrackingService.RevisionTrackingInfo4EditorView>> GetRevisionsForEditorAsync(QAData qaData, CultureInfo sourceCulture, CultureInfo targetCulture, IDocumentItemFactory itemFactory, IPropertiesFactory propertiesFactory, List<ISegmentPair> segmentPairs);
    }
}
