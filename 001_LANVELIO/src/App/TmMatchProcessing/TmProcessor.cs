/*
 * Runs the TM side of a QA pass and keeps the project's TMs in step with the editor.
 * ReviewSegmentsAsync first sets the language pair and opens the user-confirmed TM and the
 * pseudo-TM. It then builds a search list from temporary copies of the matching project TMs plus
 * the user-confirmed TM, resets the session lists and counters, parses each target file and sends
 * every segment pair through ProcessSegment. ProcessSegment records the best matches in the QA
 * data and writes translations back through UpdateTranslationMemory. The pseudo-TM stores, per
 * source, a JSON list of PseudoTargetStringNode entries that grows by one node whenever the
 * segment's translation changes. MarkSegmentReviewed handles single confirmations outside a full
 * pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
using ProjectPaths;

namespace App.TmMatchProcessing
{
    internal class TmProcessor : Configuration.ISegmentReviewer
    {
        public static int ActiveRunCount;

        public static int PendingRunCount;

        private readonly Networking.IProjectEventSource projectContextService;

        private readonly Diagnostics.ILogger logger;

        /// <summary>
        /// Per-TM-name count of matches recorded in MatchesFromExistingTms during one pass;
        /// InitializeSession resets it and the closing log line prints it.
        /// </summary>
        private Dictionary<string, int> tmMatchCounts;

        /// <summary>
        /// The same count for matches taken from the pseudo-TM.
        /// </summary>
        private Dictionary<string, int> pseudoTmMatchCounts;

        /// <summary>
        /// Per-TM-name count of units added or retargeted by UpdateTranslationMemory; that method
        /// creates it when MarkSegmentReviewed runs before any pass.
        /// </summary>
        private Dictionary<string, int> writtenUnitCounts;

        /// <summary>
        /// Language pair set by SetLanguages. Every method that opens a TM or builds a unit reads
        /// it, so each entry point calls SetLanguages first.
        /// </summary>
        private CultureCode sourceCulture;

        private CultureCode targetCulture;

        private PrimeTranslatePlugin.PrimeAiTranslator translator;

        /// <summary>
        /// The file being processed; ProcessSegment stamps it onto each match it records, so the
        /// match can be traced to its file.
        /// </summary>
        private string currentFilePath;

        /// <summary>
        /// Neither argument is checked. Logging goes through null-conditional calls, so a null
        /// logger just silences the log.
        /// </summary>
        public TmProcessor(Networking.IProjectEventSource projectContextService, Diagnostics.ILogger logger)
        {
            this.projectContextService = projectContextService;
            this.logger = logger;
        }

        /// <summary>
        /// The TM part of the QA pass, over the files of the first target language: each segment's
        /// best match in the project's TMs and the user-confirmed TM goes to
        /// MatchesFromExistingTms, its best match in the pseudo-TM to MatchesFromPseudotm; then
        /// confirmed segments are kept in the user-confirmed TM and every translated segment in
        /// the pseudo-TM.
        /// </summary>
        public Task ReviewSegmentsAsync(QAData qaData, PrimeTranslatePlugin.PrimeAiTranslator translator)
        {
            this.translator = translator;
            IProject project = qaData.Project ?? projectContextService.GetProject();
            // Only one target language is reviewed per pass: the first key of TargetLanguageFiles,
            // or the project's first target language when that map is absent.
            string targetCode = qaData.TargetLanguageFiles?.Keys.FirstOrDefault() ?? project.GetProjectInfo().TargetLanguages[0].IsoAbbreviation;
            // Must come before the TM calls below, which read the cultures it sets.
            SetLanguages(project, targetCode);
            ITranslationMemoryLanguageDirection tmDir = FindProjectTranslationMemory(project);
            string pseudoTmPath = ProjectPaths2.GetPseudoTmPath(project);
            ITranslationMemoryLanguageDirection pseudoTmDir = OpenOrCreateTranslationMemory(pseudoTmPath, sourceCulture, targetCulture, "Pseudo TM of the project's translations").LanguageDirection;
            List<ITranslationProviderLanguageDirection> providers = new List<ITranslationProviderLanguageDirection>();
            // Each project TM is searched through a temporary copy and kept only when both its
            // source and target cultures equal the pass's pair.
            foreach (string path in project.GetTranslationMemoryFilePaths().Where(File.Exists))
            {
                FileBasedTranslationMemory tm = new FileBasedTranslationMemory(GetWorkingCopyPath(path));
                if (new CultureCode(tm.SourceLanguage).Equals(sourceCulture) && new CultureCode(tm.TargetLanguage).Equals(targetCulture))
                {
                    providers.Add(tm.LanguageDirection);
                }
            }
            // ProcessSegment ranks by match rate with a stable sort, so this TM being last matters
            // only on ties, where a project TM listed earlier wins.
            providers.Add(tmDir);
            // Replaces the QA data's match lists and the counters, so results from an earlier pass
            // are dropped before any segment is processed.
            InitializeSession(pseudoTmPath, sourceCulture, targetCulture, providers, tmDir, pseudoTmDir, qaData);
            // The project's own TM paths are recorded here, while UsedTMPaths holds the paths of
            // the providers actually searched.
            qaData.ProjectTMPaths = project.GetTranslationMemoryFilePaths().ToList();
            foreach (ProjectFile file in qaData.TargetLanguageFiles?[targetCode] ?? project.GetTargetLanguageFiles(new Language(targetCode)))
            {
                // Cancellation is checked between files only; a file already under way finishes
                // all its segments.
                if (qaData.IsCancelled)
                {
                    break;
                }
                if (!File.Exists(file.LocalFilePath))
                {
                    continue;
                }
                currentFilePath = file.LocalFilePath;
                List<ISegmentPair> pairs = new List<ISegmentPair>();
                // All segment pairs of a file are parsed into memory before any is processed.
                ProjectFileConversion.ProjectFileHelper.ParseBilingualSegments(file.LocalFilePath, pairs);
                foreach (ISegmentPair pair in pairs)
                {
                    ProcessSegment(pair, sourceCulture, targetCulture, providers, tmDir, pseudoTmDir, qaData, GetPlainText(pair.Source));
                }
            }
            // Example: two matches from a TM named Main and one pseudo-TM match log "TM matches:
            // Main 2; pseudo-TM matches: 1; TM units written: " followed by the write count.
            logger?.LogInfo("TM matches: " + string.Join(", ", tmMatchCounts.Select(c => c.Key + " " + c.Value)) + "; pseudo-TM matches: " + pseudoTmMatchCounts.Values.Sum() + "; TM units written: " + writtenUnitCounts.Values.Sum() + ".");
            // All work has finished synchronously before the completed task is returned.
            return Task.CompletedTask;
        }

        /// <summary>
        /// The project's user-confirmed TM, created when missing.
        /// </summary>
        private ITranslationMemoryLanguageDirection FindProjectTranslationMemory(IProject project)
        {
            // Uses the same "en2de"-style suffix as QaProcessor, so both classes open one file per
            // language pair.
            string suffix = ((System.Globalization.CultureInfo)sourceCulture).TwoLetterISOLanguageName + "2" + ((System.Globalization.CultureInfo)targetCulture).TwoLetterISOLanguageName;
            return OpenOrCreateTranslationMemory(ProjectPaths2.GetUserConfirmedTmPath(project, suffix), sourceCulture, targetCulture, "User confirmed segments").LanguageDirection;
        }

        /// <summary>
        /// A segment confirmed in the editor goes into the project's user-confirmed TM, and its
        /// matches in the QA data take its translation and are marked reviewed (a segment without
        /// one gets its match in the user-confirmed TM).
        /// </summary>
        public void MarkSegmentReviewed(QAData qaData, ISegmentPair segmentPair, IProject project)
        {
            // An explicit project wins, then the QA data's project, then the service's current
            // one.
            project = project ?? qaData?.Project ?? projectContextService.GetProject();
            SetLanguages(project, qaData?.TargetLanguageFiles?.Keys.FirstOrDefault() ?? project.GetProjectInfo().TargetLanguages[0].IsoAbbreviation);
            string sourceText = GetPlainText(segmentPair.Source);
            string targetText = GetPlainText(segmentPair.Target);
            // Nothing is written when either side is empty or whitespace.
            if (string.IsNullOrWhiteSpace(sourceText) || string.IsNullOrWhiteSpace(targetText))
            {
                return;
            }
            ITranslationMemoryLanguageDirection tmDir = FindProjectTranslationMemory(project);
            // The TM is written even when qaData is null; the QA lists are touched only
            // afterwards.
            UpdateTranslationMemory(sourceText, targetText, tmDir);
            if (qaData == null)
            {
                return;
            }
            // An ID that is not an integer parses as 0 and is compared as 0.
            int.TryParse(segmentPair.Properties.Id.Id, out int segmentId);
            // Creates the existing-TM list when it is missing, so a new match can be added to it.
            List<TMMatchItem> matches = qaData.MatchesFromExistingTms ?? (qaData.MatchesFromExistingTms = new List<TMMatchItem>());
            // Matches are picked by segment ID and source text, not by file, from both lists. The
            // items are shared references, so updating them below also updates the pseudo-TM list.
            List<TMMatchItem> own = matches.Concat(qaData.MatchesFromPseudotm ?? new List<TMMatchItem>()).Where(m => m.SegID == segmentId && m.PlainText2Translate == sourceText).ToList();
            if (own.Count == 0)
            {
                // With no match found, a 100 percent entry from the user-confirmed TM stands in
                // for the confirmation, so NotifyQaDataChanged later finds it among the reviewed
                // items. Example: segment 12, "Hello" to "Hallo", adds one item with SegID 12 and
                // MatchRate 100.
                own.Add(new TMMatchItem { PlainText2Translate = sourceText, MatchedSourceText = sourceText, MatchedTargetText = targetText, MatchRate = 100, TMName = tmDir.TranslationProvider.Name, SegID = segmentId });
                matches.AddRange(own);
            }
            // Every match of the segment takes the confirmed text as its translation and becomes
            // Reviewed, whatever its matched target was.
            foreach (TMMatchItem item in own)
            {
                item.Translation = targetText;
                item.CurrentStatus = ItemStatus.Reviewed;
            }
        }

        /// <summary>
        /// Resets the per-pass state and has to run before ProcessSegment, which adds to the lists
        /// and counters created here. UsedTMPaths lists each provider's URI local path, followed by
        /// the pseudo-TM path.
        /// </summary>
        private void InitializeSession(string tmPath, CultureCode sourceLang, CultureCode targetLang, IList<ITranslationProviderLanguageDirection> targetTranslationProviders, ITranslationMemoryLanguageDirection tmDir, ITranslationMemoryLanguageDirection pseudoTmDir, QAData qaData)
        {
            qaData.MatchesFromExistingTms = new List<TMMatchItem>();
            qaData.MatchesFromPseudotm = new List<TMMatchItem>();
            qaData.UsedTMPaths = targetTranslationProviders.Select(td => td.TranslationProvider.Uri.LocalPath).Concat(new[] { tmPath }).ToList();
            tmMatchCounts = new Dictionary<string, int>();
            pseudoTmMatchCounts = new Dictionary<string, int>();
            writtenUnitCounts = new Dictionary<string, int>();
            logger?.LogInfo("TM pass " + sourceLang + " > " + targetLang + " over " + targetTranslationProviders.Count + " TMs and the pseudo-TM " + tmPath + ".");
        }

        /// <summary>
        /// A match that only repeats the segment's own translation at 100 percent is left out.
        /// </summary>
        private void ProcessSegment(ISegmentPair pair, CultureCode sourceLang, CultureCode targetLang, IList<ITranslationProviderLanguageDirection> targetTranslationProviders, ITranslationMemoryLanguageDirection tmDir, ITranslationMemoryLanguageDirection pseudoTmDir, QAData qaData, string sourceText)
        {
            // Segments with a blank source are skipped entirely: no matches and no TM writes.
            if (string.IsNullOrWhiteSpace(sourceText))
            {
                return;
            }
            string targetText = GetPlainText(pair.Target);
            // Line breaks become spaces in the search text, the same flattening
            // ToSingleLinePlainText applies to stored segments.
            string sourcePlain = sourceText.Replace("\n", " ").Replace("\r", " ");
            string sourceXml = System.Security.SecurityElement.Escape(sourcePlain);
            // A non-integer ID becomes 0.
            int.TryParse(pair.Properties.Id.Id, out int id);
            // Each provider gives at most one match. A match that only echoes the current target
            // at 100 percent is dropped before ranking, so a lower-rated, different translation
            // can still win. Example: 100 percent with the same target and 85 percent with another
            // target give the 85 percent match.
            TMMatchItem best = targetTranslationProviders.Select(td => FindBestMatch(td, sourceText, sourcePlain, sourceXml, false))
                .Where(m => m != null && !(m.MatchRate == 100 && m.MatchedTargetText == targetText))
                .OrderByDescending(m => m.MatchRate).FirstOrDefault();
            // The pseudo-TM match is the newest recorded translation of the closest pseudo-TM
            // source.
            TMMatchItem pseudo = FindBestMatch(pseudoTmDir, sourceText, sourcePlain, sourceXml, true);
            // The TM match and the pseudo-TM match are handled alike, each going into its own QA
            // list and counter. The repeated 100 percent check matters for the pseudo match, which
            // was not filtered above.
            foreach (var (match, list, counts) in new[] { (best, qaData.MatchesFromExistingTms, tmMatchCounts), (pseudo, qaData.MatchesFromPseudotm, pseudoTmMatchCounts) })
            {
                if (match == null || (match.MatchRate == 100 && match.MatchedTargetText == targetText))
                {
                    continue;
                }
                match.SdlXliffFilePath = currentFilePath;
                match.SegID = id;
                list.Add(match);
                counts[match.TMName] = (counts.TryGetValue(match.TMName, out int n) ? n : 0) + 1;
            }
            // Matches are recorded even for untranslated segments, but TM writes need a target.
            if (string.IsNullOrWhiteSpace(targetText))
            {
                return;
            }
            // Only segments at Translated or a later confirmation level in the enum go into the
            // user-confirmed TM.
            if (pair.Properties.ConfirmationLevel >= Sdl.Core.Globalization.ConfirmationLevel.Translated)
            {
                UpdateTranslationMemory(sourceText, targetText, tmDir);
            }
            // A pseudo-TM unit's target holds the JSON history as plain text, looked up by
            // flattened source.
            TranslationUnit recorded = pseudoTmDir.GetTranslationUnits().FirstOrDefault(u => ToSingleLinePlainText(u.SourceSegment) == sourceText);
            string history = recorded == null ? null : ToSingleLinePlainText(recorded.TargetSegment);
            // A node is appended only when the newest recorded translation differs from the
            // current target. Example: a history with one node "A" and target "B" becomes "A" then
            // "B", with the segment's concurrency token as the new node's revision; target "A"
            // leaves the history unchanged.
            if (GetLatestPseudoTranslation(history) != targetText)
            {
                UpdateTranslationMemory(sourceText, BuildPseudoTargetJson(targetText, pair.Properties.ConcurrencyToken, history), pseudoTmDir);
            }
        }

        /// <summary>
        /// Adds a unit for the source, or gives the unit with that source the new target.
        /// </summary>
        private void UpdateTranslationMemory(string sourceText, string originalTarget, ITranslationMemoryLanguageDirection tmDir)
        {
            // The first unit whose flattened source equals sourceText exactly.
            TranslationUnit unit = tmDir.GetTranslationUnits().FirstOrDefault(u => ToSingleLinePlainText(u.SourceSegment) == sourceText);
            if (unit == null)
            {
                AddToTranslationMemory(sourceText, sourceText, originalTarget, tmDir);
            }
            else if (ToSingleLinePlainText(unit.TargetSegment) != originalTarget)
            {
                UpdateTranslationUnit(unit, originalTarget, sourceText, ToSingleLinePlainText(unit.TargetSegment), tmDir);
            }
            else
            {
                // An unchanged unit returns before counting, so writtenUnitCounts counts real
                // writes only.
                return;
            }
            string name = tmDir.TranslationProvider.Name;
            writtenUnitCounts = writtenUnitCounts ?? new Dictionary<string, int>();
            writtenUnitCounts[name] = (writtenUnitCounts.TryGetValue(name, out int n) ? n : 0) + 1;
        }

        /// <summary>
        /// The unit holding the given source and target: the first argument is the unit's source.
        /// </summary>
        internal void AddTranslationUnit(string source, string target, ITranslationMemoryLanguageDirection tmDir)
        {
            // Segments are built with the pass's cultures, so SetLanguages must have run.
            TranslationUnit unit = new TranslationUnit(new Segment(sourceCulture), new Segment(targetCulture));
            unit.SourceSegment.Add(source);
            unit.TargetSegment.Add(target);
            tmDir.AddTranslationUnit(unit);
        }

        /// <summary>
        /// The target a unit gets: the new target when there is one, else the segment's target.
        /// </summary>
        internal string BuildTargetText(string sourcePlain, string targetPlain, string newTarget)
        {
            // Example: newTarget "" with targetPlain "Hallo" gives "Hallo"; newTarget "Servus"
            // gives "Servus".
            return string.IsNullOrEmpty(newTarget) ? targetPlain : newTarget;
        }

        /// <summary>
        /// The AI translation of the newest node of a pseudo-target, or null.
        /// </summary>
        private static string GetLatestPseudoTranslation(string json)
        {
            try
            {
                // Blank input, JSON that deserializes to null, an empty list or a malformed string
                // all give null. Null never equals the non-empty target ProcessSegment compares it
                // with, so a node is then appended.
                return string.IsNullOrWhiteSpace(json) ? null : JsonConvert.DeserializeObject<List<PseudoTargetStringNode>>(json)?.LastOrDefault()?.AITranslation;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private void SetLanguages(IProject project, string targetCode)
        {
            sourceCulture = new CultureCode(project.GetProjectInfo().SourceLanguage);
            targetCulture = new CultureCode(targetCode);
        }

        private string GetPlainText(ISegment seg)
        {
            if (seg == null)
            {
                return string.Empty;
            }
            // A null segment reads as an empty string, which callers treat as blank.
            return new PlainTextExtractor(seg).Text();
        }

        /// <summary>
        /// The best match of one TM for the segment's plain source; in the pseudo-TM (isPseudoTm) the
        /// unit's target is a pseudo-target, whose newest translation is the match.
        /// </summary>
        private TMMatchItem FindBestMatch(ITranslationProviderLanguageDirection direction, string sourceText, string sourcePlain, string sourceXml, bool isPseudoTm)
        {
            // Asks for a single result and takes the provider's best match for the flattened
            // source.
            SearchResult best = direction.SearchText(new SearchSettings { MaxResults = 1 }, sourcePlain).BestMatch;
            if (best == null)
            {
                return null;
            }
            string target = ToSingleLinePlainText(best.TranslationUnit.TargetSegment);
            if (isPseudoTm)
            {
                // A pseudo-TM target that is not a valid history, or that has no nodes, yields
                // null and so no match.
                target = GetLatestPseudoTranslation(target);
            }
            if (string.IsNullOrEmpty(target))
            {
                return null;
            }
            return new TMMatchItem
            {
                PlainText2Translate = sourceText,
                MatchedSourceText = ToSingleLinePlainText(best.TranslationUnit.SourceSegment),
                MatchedTargetText = target,
                Translation = target,
                MatchRate = best.MatchPercent,
                TMName = direction.TranslationProvider.Name,
                CurrentStatus = ItemStatus.TranslatedUnreviewed
            };
        }

        private void AddToTranslationMemory(string source, string sourcePlain, string targetPlain, ITranslationMemoryLanguageDirection tmDir)
        {
            if (tmDir == null)
            {
                return;
            }
            // With an empty new target, BuildTargetText returns targetPlain, so the unit's target
            // is the given text unchanged.
            string xmlTarget = BuildTargetText(sourcePlain, targetPlain, string.Empty);
            AddTranslationUnit(source, xmlTarget, tmDir);
        }

        private void UpdateTranslationUnit(TranslationUnit tu, string newTarget, string savedSrcPlain, string savedTgtPlain, ITranslationMemoryLanguageDirection tmDir)
        {
            // newTarget is non-empty on this path, so it replaces the whole old target.
            string xml = BuildTargetText(savedSrcPlain, savedTgtPlain, newTarget);
            tu.TargetSegment.Clear();
            tu.TargetSegment.Add(xml);
            tmDir.UpdateTranslationUnit(tu);
        }

        private string BuildPseudoTargetJson(string aiTranslation, string sysRev, string existingJson)
        {
            List<PseudoTargetStringNode> nodes = new List<PseudoTargetStringNode>();
            if (!string.IsNullOrWhiteSpace(existingJson))
            {
                // Malformed JSON is swallowed and the list stays empty, so the history restarts
                // with just the new node.
                try
                {
                    nodes = JsonConvert.DeserializeObject<List<PseudoTargetStringNode>>(existingJson);
                }
                catch { }
            }
            // The node starts with the constructor's default revision, then takes sysRev, which
            // ProcessSegment passes as the segment's concurrency token.
            PseudoTargetStringNode node = new PseudoTargetStringNode();

            node.AITranslation = aiTranslation;
            node.SystemRevision = sysRev;

            nodes.Add(node);

            return JsonConvert.SerializeObject(nodes);
        }

        /// <summary>
        /// A copy of a project TM in the temporary folder, refreshed when the TM is newer, so that
        /// searching it leaves the project's file alone.
        /// </summary>
        private string GetWorkingCopyPath(string fullPath)
        {
            // One folder per TM path, so the copy keeps the TM's file name (its name in the matches).
            string folder = Path.Combine(Path.GetTempPath(), "LANVELIO AI", "TMs", Math.Abs(StringComparer.OrdinalIgnoreCase.GetHashCode(fullPath)).ToString());
            Directory.CreateDirectory(folder);
            string copy = Path.Combine(folder, Path.GetFileName(fullPath));
            // The copy is refreshed when it is missing or older than the source by UTC last-write
            // time; a newer copy is kept as it is.
            if (!File.Exists(copy) || File.GetLastWriteTimeUtc(copy) < File.GetLastWriteTimeUtc(fullPath))
            {
                File.Copy(fullPath, copy, true);
            }
            return copy;
        }

        private string ToSingleLinePlainText(Segment seg)
        {
            if (seg == null)
            {
                return string.Empty;
            }
            // Flattens line breaks so segments compare equal with text flattened the same way.
            return seg.ToPlain().Replace("\n", " ").Replace("\r", " ");
        }

        internal static FileBasedTranslationMemory OpenOrCreateTranslationMemory(string path, CultureCode sourceCode, CultureCode targetCode, string desc, bool createNew = false)
        {
            // Unless createNew is set, an existing file is opened as it is, with whatever
            // languages it holds.
            if (!createNew && File.Exists(path))
            {
                return new FileBasedTranslationMemory(path);
            }
            // A new TM gets word-based source and target fuzzy indexes and all built-in
            // recognizers. It is saved at once, so the file exists for later opens.
            FileBasedTranslationMemory tm = new FileBasedTranslationMemory(path, desc, sourceCode, targetCode, FuzzyIndexes.SourceWordBased | FuzzyIndexes.TargetWordBased, Sdl.LanguagePlatform.Core.Tokenization.BuiltinRecognizers.RecognizeAll);
            tm.Save();
            return tm;
        }
    }
}
