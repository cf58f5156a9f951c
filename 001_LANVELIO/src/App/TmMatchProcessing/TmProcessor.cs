using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using LANVELIO.AI.PrimeTranslate;
using LANVELIO.AI.PrimeTranslate.Models;
using LANVELIO.AI.PrimeTranslate.Services.TM;
using Sdl.Core.Globalization;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Sdl.LanguagePlatform.Core;
using Sdl.LanguagePlatform.TranslationMemory;
using Sdl.LanguagePlatform.TranslationMemoryApi;
using Sdl.ProjectAutomation.Core;
using Sdl.ProjectAutomation.FileBased;

namespace App.TmMatchProcessing
{
    internal class TmProcessor : Configuration.ISegmentReviewer
    {
        public static int ActiveRunCount;

        public static int PendingRunCount;

        private readonly Networking.IProjectEventSource projectContextService;

        private readonly Diagnostics.ILogger logger;

        private Dictionary<string, int> primaryCounts;

        private Dictionary<string, int> secondaryCounts;

        private Dictionary<string, int> tertiaryCounts;

        private CultureCode sourceCulture;

        private CultureCode targetCulture;

        private PrimeTranslatePlugin.PrimeAiTranslator translator;

        public TmProcessor(Networking.IProjectEventSource projectContextService, Diagnostics.ILogger logger)
        {
        }

        public Task ReviewSegmentsAsync(QAData qaData, PrimeTranslatePlugin.PrimeAiTranslator qactrlr)
        {
            return Task.CompletedTask;
        }

        private ITranslationMemoryLanguageDirection FindProjectTranslationMemory(IProject project)
        {
            return null;
        }

        public void MarkSegmentReviewed(QAData qaData, ISegmentPair segmentPair, IProject project)
        {
        }

        private void InitializeSession(string tmPath, CultureCode sourceLang, CultureCode targetLang, IList<ITranslationProviderLanguageDirection> targetTranslationProviders, ITranslationMemoryLanguageDirection tmDir, ITranslationMemoryLanguageDirection tbDir, QAData qaData)
        {
        }

        private void ProcessSegment(ISegmentPair segmentId, CultureCode sourceLang, CultureCode targetLang, IList<ITranslationProviderLanguageDirection> targetTranslationProviders, ITranslationMemoryLanguageDirection tmDir, ITranslationMemoryLanguageDirection tbDir, QAData qaData, string sourceText)
        {
        }

        private void UpdateTranslationMemory(string sourceText, string originalTarget, ITranslationMemoryLanguageDirection tmDir)
        {
        }

        /// <summary>
        /// A null segment yields an empty string instead of throwing, so callers can pass a missing
        /// target directly.
        /// </summary>
        private string GetPlainText(ISegment seg)
        {
            if (seg == null)
            {
                return string.Empty;
            }
            return new PlainTextExtractor(seg).Text();
        }

        private TMMatchItem FindBestMatch(ITranslationProviderLanguageDirection td, string sourceText, string sourcePlain, string sourceXml, bool isTB)
        {
            return null;
        }

        /// <summary>
        /// Silently does nothing when no memory direction is available, so callers need not check
        /// for one first.
        /// </summary>
        private void AddToTranslationMemory(string segmentId, string sourcePlain, string targetPlain, ITranslationMemoryLanguageDirection tmDir)
        {
            if (tmDir == null)
            {
                return;
            }
            string xmlTarget = DiffEngine.JLyo2WT9IM(this, sourcePlain, targetPlain, string.Empty, DiffEngine.Instance);
            StateHolder038.JLyo2WT9IM(this, segmentId, xmlTarget, tmDir, StateHolder038.Instance);
        }

        /// <summary>
        /// Unlike AddToTranslationMemory there is no null guard here, so tmDir and tu must both be
        /// non-null.
        /// </summary>
        private void UpdateTranslationUnit(TranslationUnit tu, string newTarget, string savedSrcPlain, string savedTgtPlain, ITranslationMemoryLanguageDirection tmDir)
        {
            string xml = DiffEngine.JLyo2WT9IM(this, savedSrcPlain, savedTgtPlain, newTarget, DiffEngine.Instance);
            // Clearing first leaves the target holding only the new XML rather than the old
            // content followed by the new.
            tu.TargetSegment.Clear();
            tu.TargetSegment.Add(xml);
            tmDir.UpdateTranslationUnit(tu);
        }

        /// <summary>
        /// Appends one node per call to any earlier nodes, so the array keeps its history in order,
        /// oldest first.
        /// </summary>
        private string BuildPseudoTargetJson(string aiTranslation, string sysRev, string existingJson)
        {
            List<PseudoTargetStringNode> nodes = new List<PseudoTargetStringNode>();
            if (!string.IsNullOrWhiteSpace(existingJson))
            {
                // If existingJson cannot be parsed, the exception is swallowed and earlier nodes
                // are dropped, leaving only the new node.
                try
                {
                    nodes = JsonConvert.DeserializeObject<List<PseudoTargetStringNode>>(existingJson);
                }
                catch { }
            }
            // The constructor gives each new node its default revision marker before the values
            // below are applied.
            PseudoTargetStringNode c = new PseudoTargetStringNode();

            PrinterDriver.JLyo2WT9IM(c, aiTranslation, PrinterDriver.Instance);
            SingletonHolder035.JLyo2WT9IM(c, sysRev, SingletonHolder035.Instance035);

            nodes.Add(c);

            return JsonConvert.SerializeObject(nodes);
        }

        private string GetWorkingCopyPath(string fullPath)
        {
            return null;
        }

        /// <summary>
        /// Each CR and each LF becomes its own space, so "a\r\nb" becomes "a  b" with two spaces.
        /// </summary>
        private string ToSingleLinePlainText(Segment seg)
        {
            if (seg == null)
            {
                return string.Empty;
            }
            return seg.ToPlain().Replace("\n", " ").Replace("\r", " ");
        }

        private FileBasedTranslationMemory OpenOrCreateTranslationMemory(string path, CultureCode sourceCode, CultureCode targetCode, string desc, bool createNew = false)
        {
            return null;
        }
    }
}
