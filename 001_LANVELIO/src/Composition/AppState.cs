using Validation;
using Newtonsoft.Json.Linq;
using LANVELIO.AI.PrimeTranslate.Utilities;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Logging = Diagnostics;
using Messaging = Networking;
using QaDataStorage = ProjectModel;
using ExpertDictionaryStorage = Localization;
using SegmentReview = Configuration;
using QaDataNotifications = Storage;
using TranslationDispatch = Infrastructure;

namespace Composition
{
    /// <summary>
    /// Static holder for shared services. Every field starts as null, and each getter returns null
    /// until the matching setter has run.
    /// </summary>
    internal static partial class AppState
    {
        private static readonly object SyncRoot;
        private static bool isInitialized;
        private static Logging.ILogger activeTranslator;
        private static AIConfigProviders.IAIConfigProvider serviceConfig;
        private static Messaging.IProjectEventSource clientOptions;
        private static QaDataStorage.IQaDataStore cacheStore;
        private static ExpertDictionaryStorage.IExpertDictionaryStore logger;
        private static SegmentReview.ISegmentReviewer proxySettings;
        private static QaDataNotifications.IQaDataNotifier themeProvider;
        private static TranslationDispatch.ITranslationDispatcher languageDetector;
        private static TermChangeSync.ITermChangeSync textFormatter;
        private static TranslationWorkflow.ITranslationWorkflow updateChecker;
        private static ProofreadingWorkflow.IProofreadingWorkflow hotkeyManager;
        private static BilingualExport2.IBilingualExporter reportWriter;
        private static GptTaskExecution.ITranslationClient taskQueue;
        /// <summary>
        /// Getter names follow the field names, not the interface types they return. For example,
        /// ActiveTranslator returns Logging.ILogger and Logger returns
        /// ExpertDictionaryStorage.IExpertDictionaryStore, so match by type when wiring or reading.
        /// </summary>
        [SpecialName]
        public static Logging.ILogger ActiveTranslator()
        {
            return AppState.activeTranslator;
        }
        /// <summary>
        /// Setters are private, so only code inside AppState can assign a service. No lock is taken
        /// around these reads or writes.
        /// </summary>
        [SpecialName]
        private static void SetActiveTranslator(Logging.ILogger a)
        {
            AppState.activeTranslator = a;
        }
        [SpecialName]
        public static AIConfigProviders.IAIConfigProvider ServiceConfig()
        {
            return AppState.serviceConfig;
        }
        [SpecialName]
        private static void SetServiceConfig(AIConfigProviders.IAIConfigProvider a)
        {
            AppState.serviceConfig = a;
        }
        [SpecialName]
        public static Messaging.IProjectEventSource ClientOptions()
        {
            return AppState.clientOptions;
        }
        [SpecialName]
        private static void SetClientOptions(Messaging.IProjectEventSource a)
        {
            AppState.clientOptions = a;
        }
        [SpecialName]
        public static QaDataStorage.IQaDataStore CacheStore()
        {
            return AppState.cacheStore;
        }
        [SpecialName]
        private static void SetCacheStore(QaDataStorage.IQaDataStore a)
        {
            AppState.cacheStore = a;
        }
        [SpecialName]
        public static ExpertDictionaryStorage.IExpertDictionaryStore Logger()
        {
            return AppState.logger;
        }
        [SpecialName]
        private static void SetLogger(ExpertDictionaryStorage.IExpertDictionaryStore a)
        {
            AppState.logger = a;
        }
        [SpecialName]
        public static SegmentReview.ISegmentReviewer ProxySettings()
        {
            return AppState.proxySettings;
        }
        [SpecialName]
        private static void SetProxySettings(SegmentReview.ISegmentReviewer a)
        {
            AppState.proxySettings = a;
        }
        [SpecialName]
        public static QaDataNotifications.IQaDataNotifier ThemeProvider()
        {
            return AppState.themeProvider;
        }
        [SpecialName]
        private static void SetThemeProvider(QaDataNotifications.IQaDataNotifier a)
        {
            AppState.themeProvider = a;
        }
        [SpecialName]
        public static TranslationDispatch.ITranslationDispatcher LanguageDetector()
        {
            return AppState.languageDetector;
        }
        [SpecialName]
        private static void SetLanguageDetector(TranslationDispatch.ITranslationDispatcher a)
        {
            AppState.languageDetector = a;
        }
        [SpecialName]
        public static TermChangeSync.ITermChangeSync TextFormatter()
        {
            return AppState.textFormatter;
        }
        [SpecialName]
        private static void SetTextFormatter(TermChangeSync.ITermChangeSync a)
        {
            AppState.textFormatter = a;
        }
        [SpecialName]
        public static TranslationWorkflow.ITranslationWorkflow UpdateChecker()
        {
            return AppState.updateChecker;
        }
        [SpecialName]
        private static void SetUpdateChecker(TranslationWorkflow.ITranslationWorkflow a)
        {
            AppState.updateChecker = a;
        }
        [SpecialName]
        public static ProofreadingWorkflow.IProofreadingWorkflow HotkeyManager()
        {
            return AppState.hotkeyManager;
        }
        [SpecialName]
        private static void SetHotkeyManager(ProofreadingWorkflow.IProofreadingWorkflow a)
        {
            AppState.hotkeyManager = a;
        }
        [SpecialName]
        public static BilingualExport2.IBilingualExporter ReportWriter()
        {
            return AppState.reportWriter;
        }
        [SpecialName]
        private static void SetReportWriter(BilingualExport2.IBilingualExporter a)
        {
            AppState.reportWriter = a;
        }
        [SpecialName]
        public static GptTaskExecution.ITranslationClient TaskQueue()
        {
            return AppState.taskQueue;
        }
        [SpecialName]
        private static void SetTaskQueue(GptTaskExecution.ITranslationClient a)
        {
            AppState.taskQueue = a;
        }
        /// <summary>
        /// Calling this makes the static constructor run at a point the caller chooses. NoInlining
        /// keeps the call in place even though the body is empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WarmUp()
        {
        }

        /// <summary>
        /// The runtime runs this once, before any static member of AppState is first used.
        /// </summary>
        static AppState()
        {
            AppState.SyncRoot = new object();
        }
    }
}
