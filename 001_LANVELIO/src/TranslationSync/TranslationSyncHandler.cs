/*
 * Writes accepted revision texts back into a bilingual SDLXLIFF file and passes through QA data
 * from the task queue. Progress is reported only if SetMessageRouter has been called before
 * ApplyRevisionsAsync, because a null router is skipped. ApplyRevisionsAsync records the revisions
 * for the file path, takes the source and target cultures from the project, and runs a processor
 * through a converter that reads and writes the same path.
 */
namespace TranslationSync
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using LANVELIO.AI.PrimeTranslate.Models;
    using Diagnostics;
    using Logging2;
    using Networking;
    using PluginContracts;
    using ProjectInitialization;
    using ProofreadingWorkflow;
    using RevisionTracking;
    using TranslationDtos;

    internal partial class TranslationSyncHandler : IProofreadingSync, IProjectInitializer
    {
        private readonly IProjectEventSource projectEvents;
        private readonly IProjectTaskQueue taskQueue;
        private readonly ILogger logger;
        private readonly IProofreadingWorkflow workflow;
        private List<RevisionTrackingService.RevisionTrackingInfo> revisionTrackings;
        private Dictionary<string, List<RevisionTrackingService.RevisionTrackingInfo>> revisionsByFile;
        private TranslationBridge messageRouter;

        /// <summary>
        /// Returns null when the handler was built without a task queue.
        /// </summary>
        public QAData ResolveQAData()
        {
            return (taskQueue != null) ? taskQueue.GetQaData() : null;
        }

        public TranslationSyncHandler(IProjectEventSource projectEvents, IProjectTaskQueue taskQueue, ILogger logger, IProofreadingWorkflow workflow)
        {
            this.projectEvents = projectEvents;
            this.taskQueue = taskQueue;
            this.logger = logger;
            this.workflow = workflow;
            this.revisionTrackings = new List<RevisionTrackingService.RevisionTrackingInfo>();
            this.revisionsByFile = new Dictionary<string, List<RevisionTrackingService.RevisionTrackingInfo>>();
        }

        public void SetMessageRouter(TranslationBridge router)
        {
            messageRouter = router;
        }

        public async Task ApplyRevisionsAsync(List<RevisionTrackingService.RevisionTrackingInfo> revtrackings, string sdlxliffpath)
        {
            // Replaces any list stored earlier for the same path, so the latest call wins.
            revisionsByFile[sdlxliffpath] = revtrackings;
            Sdl.ProjectAutomation.Core.IProject project = projectEvents.GetProject();
            System.Globalization.CultureInfo source = project.GetProjectInfo().SourceLanguage.CultureInfo;
            // The target culture is looked up for this file, while the source culture comes from
            // the project as a whole.
            System.Globalization.CultureInfo target = RevisionTrackingService.GetFileLanguage(project, sdlxliffpath).CultureInfo;
            var processor = new RevisionProcessing.RevisionContentProcessor(sdlxliffpath, revtrackings, source, target, 50, (texts, info, itemFactory, propertiesFactory, pairs) =>
            {
                messageRouter?.ReportProgress(string.Format(LANVELIO.AI.PrimeTranslate.PluginResources.str_fmt_applyrevsionsbatch, info.BatchNo, info.FileName), new TranslationBridge.ProgressInfoDto { Indeterminate = true });
                // Each pair gets the text at the same index, so texts needs at least as many
                // entries as pairs or the indexer throws.
                for (int i = 0; i < pairs.Count; i++)
                {
                    RevisionProcessing.RevisionContentProcessor.WriteTarget(pairs[i].Target, texts[i], target, itemFactory);
                }
                return Task.CompletedTask;
            });
            // The input and output paths are the same, so the file is rewritten in place.
            var converter = Sdl.FileTypeSupport.Framework.Core.Utilities.IntegrationApi.DefaultFileTypeManager.CreateInstance(true).GetConverterToDefaultBilingual(sdlxliffpath, sdlxliffpath, null);
            converter.AddBilingualProcessor(processor);
            // If Parse throws, the exception reaches the awaiting caller and the success message
            // below is not logged.
            await Task.Run(() => converter.Parse());
            logger?.LogInfo("Accepted revisions written to " + sdlxliffpath + ".");
        }
    }
}
