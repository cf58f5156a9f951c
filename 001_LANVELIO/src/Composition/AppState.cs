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
        private static ExpertDictionaryStorage.IExpertDictionaryStore expertDictionaryStore;
        private static SegmentReview.ISegmentReviewer segmentReviewer;
        private static QaDataNotifications.IQaDataNotifier qaDataNotifier;
        private static TranslationDispatch.ITranslationDispatcher translationDispatcher;
        private static TermChangeSync.ITermChangeSync termSync;
        private static TranslationWorkflow.ITranslationWorkflow translationWorker;
        private static ProofreadingWorkflow.IProofreadingWorkflow proofreadingWorker;
        private static BilingualExport2.IBilingualExporter reportWriter;
        private static GptTaskExecution.ITranslationClient translationClient;
        /// <summary>
        /// Getter names follow the field names, not the interface types they return. For example,
        /// ActiveTranslator returns Logging.ILogger and ClientOptions returns
        /// Messaging.IProjectEventSource, so match by type when wiring or reading.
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
        public static ExpertDictionaryStorage.IExpertDictionaryStore ExpertDictionaryStore()
        {
            return AppState.expertDictionaryStore;
        }
        [SpecialName]
        private static void SetExpertDictionaryStore(ExpertDictionaryStorage.IExpertDictionaryStore a)
        {
            AppState.expertDictionaryStore = a;
        }
        [SpecialName]
        public static SegmentReview.ISegmentReviewer SegmentReviewer()
        {
            return AppState.segmentReviewer;
        }
        [SpecialName]
        private static void SetSegmentReviewer(SegmentReview.ISegmentReviewer a)
        {
            AppState.segmentReviewer = a;
        }
        [SpecialName]
        public static QaDataNotifications.IQaDataNotifier QaDataNotifier()
        {
            return AppState.qaDataNotifier;
        }
        [SpecialName]
        private static void SetQaDataNotifier(QaDataNotifications.IQaDataNotifier a)
        {
            AppState.qaDataNotifier = a;
        }
        [SpecialName]
        public static TranslationDispatch.ITranslationDispatcher TranslationDispatcher()
        {
            return AppState.translationDispatcher;
        }
        [SpecialName]
        private static void SetTranslationDispatcher(TranslationDispatch.ITranslationDispatcher a)
        {
            AppState.translationDispatcher = a;
        }
        [SpecialName]
        public static TermChangeSync.ITermChangeSync TermSync()
        {
            return AppState.termSync;
        }
        [SpecialName]
        private static void SetTermSync(TermChangeSync.ITermChangeSync a)
        {
            AppState.termSync = a;
        }
        [SpecialName]
        public static TranslationWorkflow.ITranslationWorkflow TranslationWorker()
        {
            return AppState.translationWorker;
        }
        [SpecialName]
        private static void SetTranslationWorker(TranslationWorkflow.ITranslationWorkflow a)
        {
            AppState.translationWorker = a;
        }
        [SpecialName]
        public static ProofreadingWorkflow.IProofreadingWorkflow ProofreadingWorker()
        {
            return AppState.proofreadingWorker;
        }
        [SpecialName]
        private static void SetProofreadingWorker(ProofreadingWorkflow.IProofreadingWorkflow a)
        {
            AppState.proofreadingWorker = a;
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
        public static GptTaskExecution.ITranslationClient TranslationClient()
        {
            return AppState.translationClient;
        }
        [SpecialName]
        private static void SetTranslationClient(GptTaskExecution.ITranslationClient a)
        {
            AppState.translationClient = a;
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
