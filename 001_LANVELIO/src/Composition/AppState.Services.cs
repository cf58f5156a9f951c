/*
 * Builds the plug-in's services once, under a lock. One file logger and one project context are
 * made first. Each later service is built from them and from services already stored, so the order
 * of the setter calls matters. The TranslationBridge is built last from the task queue,
 * translation handler, proofreading sync and bilingual doc exporter. It is then handed back to
 * those four as message router or progress reporter, which their constructors could not take.
 */
using FileLogging;
using PrimeTranslatePlugin;
using ProjectTracking;
using TranslationDtos;
using TranslationPlugin;
using TranslationSync;

namespace Composition
{
    /// <summary>
    /// The composition root: the one place that creates the plug-in's services, once, when Studio
    /// creates the first view part.
    /// </summary>
    internal static partial class AppState
    {
        /// <summary>
        /// These four properties and Bridge are set only inside EnsureInitialized and stay null
        /// until it has run.
        /// </summary>
        public static PluginContracts.IProjectTaskQueue ProjectTasks { get; private set; }

        public static TranslationBridge.ITranslationHost TranslationHost { get; private set; }

        public static Logging2.IProofreadingSync Proofreading { get; private set; }

        public static ExportWorkflow.IExportWorkflow BilingualDocExport { get; private set; }

        public static TranslationBridge Bridge { get; private set; }

        public static void EnsureInitialized()
        {
            // The lock makes sure two callers cannot both see isInitialized as false and build two
            // sets of services.
            lock (AppState.SyncRoot)
            {
                if (AppState.isInitialized)
                {
                    return;
                }
                // This single logger instance is passed to every service below that logs.
                FileLogger logger = new FileLogger();
                AppState.SetLogger(logger);
                // This one ProjectContext is shared by every service that needs the project.
                ProjectContext projectContext = new ProjectContext();
                AppState.SetProjectEvents(projectContext);
                AppState.SetExpertDictionaryStore(new GlossaryTranslation.GlossaryClient(projectContext));
                AppState.SetServiceConfig(new ApiKeyStorage.AiConfigProvider(logger));
                PrimeTranslate.Client.PrimeAITranslateClient serviceClient = new PrimeTranslate.Client.PrimeAITranslateClient();
                AppState.SetTranslationClient(serviceClient);
                AppState.SetQaDataStore(new QualityAssurance.QaClient(projectContext));
                AppState.SetSegmentReviewer(new App.TmMatchProcessing.TmProcessor(projectContext, logger));
                AppState.SetQaDataNotifier(new App.QaProcessing.QaProcessor(projectContext, logger));
                AppState.SetTranslationDispatcher(new PrimeTranslate.Workflow.QaTermExtractor(projectContext, serviceClient, logger));
                // TranslationClient() and ExpertDictionaryStore() are read back from AppState, so
                // their setters must have run above.
                AppState.SetTranslationWorker(new Translation.Workflow.QaTranslationWorker(AppState.TranslationClient(), projectContext, logger, AppState.ExpertDictionaryStore()));
                // The task queue needs the QA data store, segment reviewer, QA data notifier and
                // translation dispatcher, so it must come after all four are set.
                PrimeAiTranslator taskQueue = new PrimeAiTranslator(AppState.QaDataStore(), AppState.ExpertDictionaryStore(), projectContext, AppState.SegmentReviewer(), AppState.QaDataNotifier(), AppState.TranslationDispatcher(), logger);
                AppState.ProjectTasks = taskQueue;
                ProjectTranslationHandler translationHandler = new ProjectTranslationHandler(taskQueue, AppState.TranslationWorker());
                AppState.TranslationHost = translationHandler;
                AppState.SetTermSync(translationHandler);
                AppState.SetProofreadingWorker(new RevisionTracking.RevisionTrackingService(AppState.TranslationClient(), projectContext, logger));
                TranslationSyncHandler proofreading = new TranslationSyncHandler(projectContext, taskQueue, logger, AppState.ProofreadingWorker());
                AppState.Proofreading = proofreading;
                AppState.SetBilingualExporter(new BilingualExport.BilingualExporter(logger));
                BilingualDocs.BilingualDocExporter bilingualDocs = new BilingualDocs.BilingualDocExporter(projectContext, AppState.BilingualExporter(), logger);
                AppState.BilingualDocExport = bilingualDocs;
                // The bridge takes services stored above, so it has to be built last.
                AppState.Bridge = new TranslationBridge(AppState.TranslationHost, AppState.Proofreading, AppState.ProjectTasks, AppState.BilingualDocExport, AppState.TermSync(), AppState.ServiceConfig(), logger);
                // The bridge is built from these objects, so it is handed to them only after they
                // exist.
                translationHandler.SetMessageRouter(AppState.Bridge);
                proofreading.SetMessageRouter(AppState.Bridge);
                taskQueue.SetProgressReporter(AppState.Bridge);
                bilingualDocs.SetProgressReporter(AppState.Bridge);
                // If any constructor above throws, the flag stays false and a later call builds
                // everything again.
                AppState.isInitialized = true;
            }
        }
    }
}
