/*
 * Acts as a static registry of the application's shared services. Each service sits in a private
 * static field, a public getter returns that field as it is, and a matching private setter
 * replaces it, so only AppState's own code can install services. Fields start null and no getter
 * creates anything, so a service must be set before callers read it. The using aliases give
 * namespaces other names: a type written as QaDataStorage.IQaDataStore resolves in ProjectModel,
 * and TranslationDispatch.ITranslationDispatcher resolves in Infrastructure. The static
 * constructor creates only SyncRoot.
 */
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
    internal static partial class AppState
    {
        /// <summary>
        /// Lock object created once in the static constructor; being static readonly, it can't be
        /// reassigned afterwards, so every thread sees the same instance.
        /// </summary>
        private static readonly object SyncRoot;
        private static bool isInitialized;
        /// <summary>
        /// Service fields hold null until their setters run; the static constructor leaves them
        /// untouched.
        /// </summary>
        private static Logging.ILogger logger;
        private static AIConfigProviders.IAIConfigProvider serviceConfig;
        private static Messaging.IProjectEventSource projectEvents;
        private static QaDataStorage.IQaDataStore qaDataStore;
        private static ExpertDictionaryStorage.IExpertDictionaryStore expertDictionaryStore;
        private static SegmentReview.ISegmentReviewer segmentReviewer;
        private static QaDataNotifications.IQaDataNotifier qaDataNotifier;
        private static TranslationDispatch.ITranslationDispatcher translationDispatcher;
        private static TermChangeSync.ITermChangeSync termSync;
        private static TranslationWorkflow.ITranslationWorkflow translationWorker;
        private static ProofreadingWorkflow.IProofreadingWorkflow proofreadingWorker;
        private static BilingualExport2.IBilingualExporter bilingualExporter;
        /// <summary>
        /// Like the other service fields, this one is shared by every caller, so replacing it
        /// changes what all later TranslationClient calls return.
        /// </summary>
        private static GptTaskExecution.ITranslationClient translationClient;
        /// <summary>
        /// Each getter is named for the service it returns: for example, Logger returns
        /// Logging.ILogger and ProjectEvents returns Messaging.IProjectEventSource.
        /// </summary>
        [SpecialName]
        public static Logging.ILogger Logger()
        {
            // Returns the stored reference directly, with no null check or lazy creation, so a
            // caller that runs before SetLogger gets null; the other getters behave the same way.
            return AppState.logger;
        }
        [SpecialName]
        private static void SetLogger(Logging.ILogger logger)
        {
            // Overwrites any earlier logger; passing null clears it, and later Logger calls then
            // return null. The other setters follow the same rule for their fields.
            AppState.logger = logger;
        }
        [SpecialName]
        public static AIConfigProviders.IAIConfigProvider ServiceConfig()
        {
            return AppState.serviceConfig;
        }
        [SpecialName]
        private static void SetServiceConfig(AIConfigProviders.IAIConfigProvider serviceConfig)
        {
            AppState.serviceConfig = serviceConfig;
        }
        [SpecialName]
        public static Messaging.IProjectEventSource ProjectEvents()
        {
            return AppState.projectEvents;
        }
        [SpecialName]
        private static void SetProjectEvents(Messaging.IProjectEventSource projectEvents)
        {
            AppState.projectEvents = projectEvents;
        }
        [SpecialName]
        public static QaDataStorage.IQaDataStore QaDataStore()
        {
            return AppState.qaDataStore;
        }
        [SpecialName]
        private static void SetQaDataStore(QaDataStorage.IQaDataStore qaDataStore)
        {
            AppState.qaDataStore = qaDataStore;
        }
        [SpecialName]
        public static ExpertDictionaryStorage.IExpertDictionaryStore ExpertDictionaryStore()
        {
            return AppState.expertDictionaryStore;
        }
        [SpecialName]
        private static void SetExpertDictionaryStore(ExpertDictionaryStorage.IExpertDictionaryStore expertDictionaryStore)
        {
            AppState.expertDictionaryStore = expertDictionaryStore;
        }
        [SpecialName]
        public static SegmentReview.ISegmentReviewer SegmentReviewer()
        {
            return AppState.segmentReviewer;
        }
        [SpecialName]
        private static void SetSegmentReviewer(SegmentReview.ISegmentReviewer segmentReviewer)
        {
            AppState.segmentReviewer = segmentReviewer;
        }
        [SpecialName]
        public static QaDataNotifications.IQaDataNotifier QaDataNotifier()
        {
            return AppState.qaDataNotifier;
        }
        [SpecialName]
        private static void SetQaDataNotifier(QaDataNotifications.IQaDataNotifier qaDataNotifier)
        {
            AppState.qaDataNotifier = qaDataNotifier;
        }
        [SpecialName]
        public static TranslationDispatch.ITranslationDispatcher TranslationDispatcher()
        {
            return AppState.translationDispatcher;
        }
        [SpecialName]
        private static void SetTranslationDispatcher(TranslationDispatch.ITranslationDispatcher translationDispatcher)
        {
            AppState.translationDispatcher = translationDispatcher;
        }
        [SpecialName]
        public static TermChangeSync.ITermChangeSync TermSync()
        {
            return AppState.termSync;
        }
        [SpecialName]
        private static void SetTermSync(TermChangeSync.ITermChangeSync termSync)
        {
            AppState.termSync = termSync;
        }
        [SpecialName]
        public static TranslationWorkflow.ITranslationWorkflow TranslationWorker()
        {
            return AppState.translationWorker;
        }
        [SpecialName]
        private static void SetTranslationWorker(TranslationWorkflow.ITranslationWorkflow translationWorker)
        {
            AppState.translationWorker = translationWorker;
        }
        [SpecialName]
        public static ProofreadingWorkflow.IProofreadingWorkflow ProofreadingWorker()
        {
            return AppState.proofreadingWorker;
        }
        [SpecialName]
        private static void SetProofreadingWorker(ProofreadingWorkflow.IProofreadingWorkflow proofreadingWorker)
        {
            AppState.proofreadingWorker = proofreadingWorker;
        }
        [SpecialName]
        public static BilingualExport2.IBilingualExporter BilingualExporter()
        {
            return AppState.bilingualExporter;
        }
        [SpecialName]
        private static void SetBilingualExporter(BilingualExport2.IBilingualExporter bilingualExporter)
        {
            AppState.bilingualExporter = bilingualExporter;
        }
        [SpecialName]
        public static GptTaskExecution.ITranslationClient TranslationClient()
        {
            return AppState.translationClient;
        }
        [SpecialName]
        private static void SetTranslationClient(GptTaskExecution.ITranslationClient translationClient)
        {
            AppState.translationClient = translationClient;
        }
        /// <summary>
        /// Has an empty body, but calling it still makes the runtime run the static constructor
        /// first if it hasn't run yet; NoInlining keeps the method a real call rather than being
        /// merged into its callers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WarmUp()
        {
        }

        /// <summary>
        /// Because AppState declares a static constructor, the runtime runs it exactly once, right
        /// before the first access to any static member, so SyncRoot exists before any getter or
        /// setter runs.
        /// </summary>
        static AppState()
        {
            AppState.SyncRoot = new object();
        }
    }
}
