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
        public static PluginContracts.IProjectTaskQueue ProjectTasks { get; private set; }

        public static TranslationBridge.ITranslationHost TranslationHost { get; private set; }

        public static Logging2.IProofreadingSync Proofreading { get; private set; }

        public static ExportWorkflow.IExportWorkflow BilingualDocExport { get; private set; }

        public static TranslationBridge Bridge { get; private set; }

        public static void EnsureInitialized()
        {
            lock (AppState.SyncRoot)
            {
                if (AppState.isInitialized)
                {
                    return;
                }
                FileLogger logger = new FileLogger();
                AppState.SetActiveTranslator(logger);
                ProjectContext projectContext = new ProjectContext();
                AppState.SetClientOptions(projectContext);
                AppState.SetLogger(new GlossaryTranslation.GlossaryClient(projectContext));
                AppState.SetServiceConfig(new ApiKeyStorage.AiConfigProvider(logger));
                PrimeTranslate.Client.PrimeAITranslateClient serviceClient = new PrimeTranslate.Client.PrimeAITranslateClient();
                AppState.SetTaskQueue(serviceClient);
                AppState.SetCacheStore(new QualityAssurance.QaClient(projectContext));
                AppState.SetProxySettings(new App.TmMatchProcessing.TmProcessor(projectContext, logger));
                AppState.SetThemeProvider(new App.QaProcessing.QaProcessor(projectContext, logger));
                AppState.SetLanguageDetector(new PrimeTranslate.Workflow.QaTermExtractor(projectContext, serviceClient, logger));
                AppState.SetUpdateChecker(new Translation.Workflow.QaTranslationWorker(AppState.TaskQueue(), projectContext, logger, AppState.Logger()));
                PrimeAiTranslator taskQueue = new PrimeAiTranslator(AppState.CacheStore(), AppState.Logger(), projectContext, AppState.ProxySettings(), AppState.ThemeProvider(), AppState.LanguageDetector(), logger);
                AppState.ProjectTasks = taskQueue;
                ProjectTranslationHandler translationHandler = new ProjectTranslationHandler(taskQueue, AppState.UpdateChecker());
                AppState.TranslationHost = translationHandler;
                AppState.SetTextFormatter(translationHandler);
                AppState.SetHotkeyManager(new RevisionTracking.RevisionTrackingService(AppState.TaskQueue(), projectContext, logger));
                TranslationSyncHandler proofreading = new TranslationSyncHandler(projectContext, taskQueue, logger, AppState.HotkeyManager());
                AppState.Proofreading = proofreading;
                AppState.SetReportWriter(new BilingualExport.BilingualExporter(logger));
                BilingualDocs.BilingualDocExporter bilingualDocs = new BilingualDocs.BilingualDocExporter(projectContext, AppState.ReportWriter(), logger);
                AppState.BilingualDocExport = bilingualDocs;
                AppState.Bridge = new TranslationBridge(AppState.TranslationHost, AppState.Proofreading, AppState.ProjectTasks, AppState.BilingualDocExport, AppState.TextFormatter(), AppState.ServiceConfig(), logger);
                translationHandler.SetMessageRouter(AppState.Bridge);
                proofreading.SetMessageRouter(AppState.Bridge);
                taskQueue.SetProgressReporter(AppState.Bridge);
                bilingualDocs.SetProgressReporter(AppState.Bridge);
                AppState.isInitialized = true;
            }
        }
    }
}
