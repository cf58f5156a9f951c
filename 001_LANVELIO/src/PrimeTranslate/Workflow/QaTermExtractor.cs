/*
 * Runs an AI terminology check over a file-based project's bilingual files and writes the results
 * back into them. DispatchTranslationAsync reads the translatable segments of the first target
 * language and sends their texts to the translation client for term extraction, in batches when
 * the RPM setting is on. It also looks up termbase entries for the source texts, then stores one
 * QA status and one source/target token per segment in the QAData dictionaries under a "file
 * path|segment id" key. DispatchQaDataAsync later rescans all target languages, refreshes the
 * tokens and passes the stored statuses to the segment writer, so it writes only segments that
 * already have a status. Each dictionary is written under a lock on itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Sdl.Core.Globalization;
using Sdl.LanguagePlatform.Core;
using Sdl.LanguagePlatform.TranslationMemory;
using Sdl.LanguagePlatform.TranslationMemoryApi;
using Sdl.Desktop.IntegrationApi;
using Sdl.Desktop.IntegrationApi.Extensions;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Sdl.FileTypeSupport.Framework.Core;
using Sdl.FileTypeSupport.Framework.Core.Utilities.BackgroundTaskManager;
using Sdl.FileTypeSupport.Framework.IntegrationApi;
using Sdl.ProjectAutomation.Core;
using Sdl.ProjectAutomation.FileBased;
using Sdl.TranslationStudioAutomation.IntegrationApi;
using Sdl.Terminology.TerminologyProvider.Core;
using LANVELIO.AI.PrimeTranslate.Models;
using LANVELIO.AI.PrimeTranslate.Services.Translation;
using LANVELIO.AI.PrimeTranslate.Services.Analysis;
using LANVELIO.AI.PrimeTranslate.Services.Terms;
using Diagnostics;
using Infrastructure;
using Networking;
using PrimeTranslatePlugin;
using ProjectTools;
using TermbaseLookup;
using TermEntryHelpers;

namespace PrimeTranslate.Workflow
{
    /// <summary>
    /// QA service: extracts terminology from the target language using AI,
    /// then checks each segment's target against missing terminology.
    /// </summary>
    internal class QaTermExtractor : ITranslationDispatcher
    {
        public static int BatchLimit;
        public static int RetryLimit;

        private readonly IProjectEventSource _projectEvents;
        private readonly ITranslationClient _translationClient;
        private readonly ILogger _logger;
        private readonly string _workingFolder;
        private bool _isBusy;
        private IProject _project;
        private CultureInfo _sourceCulture;
        private CultureInfo _targetCulture;
        private PrimeAiTranslator _translator;

        /// <summary>
        /// Keeps the injected services; term extraction goes through the translation client.
        /// </summary>
        public QaTermExtractor(
            IProjectEventSource projectEvents,
            ITranslationClient translationClient,
            ILogger logger)
        {
            _projectEvents = projectEvents;
            _translationClient = translationClient;
            _logger = logger;
        }

        /// <summary>
        /// Check translations against target terminology.
        /// Project-aware: first extracts terminology from the target language using AI.
        /// </summary>
        public async Task DispatchTranslationAsync(QAData qaData, bool bilingual,
            string domains, PrimeAiTranslator translator)
        {
            // Any failure in scanning, extraction, lookup or storing is logged and rethrown, so a
            // failure inside the segment loop leaves the entries already stored for earlier
            // segments.
            try
            {
                _translator = translator;

                // Step 1: Scan project content to build segment info
                var segmentPairs = ScanSegmentInfo(qaData);

                // Step 2: Extract terminology from target language using AI
                var aiTerms = await ExtractTargetTerminologyAsync(qaData, segmentPairs, bilingual, domains);
                // The AI terms are stored on the QA data before the termbase lookup, so they are
                // kept even if the lookup throws.
                qaData.AIExtractedTerms = aiTerms;
                // Termbase entries go to a separate list on the QA data; the missing-term check
                // below uses only the AI terms.
                LookupTermbaseTerms(qaData, segmentPairs);

                // Step 3: For each segment, check target against terminology
                foreach (var info in segmentPairs)
                {
                    // Every scanned segment gets a fresh status. A segment with no missing terms
                    // therefore still gets an entry with MissingTerminology unset, which replaces
                    // any earlier result for it.
                    var qaStatus = new PrimeAIQAStatus();

                    // Check missing terminology using AI-extracted terms from target language
                    if (aiTerms != null && aiTerms.Count > 0 && !string.IsNullOrWhiteSpace(info.TargetText))
                    {
                        // A term counts as missing when its lower-cased text appears in the
                        // lower-cased source but nowhere in the lower-cased target, so a hit inside
                        // a longer word still counts as present. Terms come from the whole project,
                        // so a segment is checked only against the terms its source holds. With
                        // terms "API key" and "endpoint", the source "Set the API key endpoint" and
                        // the target "Set the endpoint", the status reads "Missing terminology: API
                        // key". A null term text becomes "", which every string contains, so it is
                        // never reported.
                        var missingTerms = aiTerms.Where(t =>
                            info.SourceText.ToLower().Contains(t.Term?.ToLower() ?? "") &&
                            !info.TargetText.ToLower().Contains(t.Term?.ToLower() ?? ""))
                            .Select(t => t.Term)
                            .Where(t => !string.IsNullOrEmpty(t))
                            .Distinct()
                            .ToList();

                        if (missingTerms.Count > 0)
                            qaStatus.MissingTerminology = "Missing terminology: " + string.Join(", ", missingTerms);
                    }

                    // Build token (compute before storing to avoid lock overhead)
                    var token = PrimeAI_TokenHashService.BuildPrimeAITokenFromSegment(info.SourceText, info.TargetText);

                    // Thread-safe store
                    lock (qaData.QAObjects)
                    {
                        // The upsert keeps a single entry per segment. Ids are taken per file, so
                        // the key holds the file path too.
                        if (qaData.QAObjects.ContainsKey(info.SegmentId))
                            qaData.QAObjects[info.SegmentId] = qaStatus;
                        else
                            qaData.QAObjects.Add(info.SegmentId, qaStatus);
                    }
                    // The token is built from the same source and target texts the check used and
                    // is stored under the same key, one per segment.
                    lock (qaData.SegmentTokens)
                    {
                        if (qaData.SegmentTokens.ContainsKey(info.SegmentId))
                            qaData.SegmentTokens[info.SegmentId] = token;
                        else
                            qaData.SegmentTokens.Add(info.SegmentId, token);
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is logged under its own label, and the bare throw rethrows it with
                // its original stack trace.
                CYRALOR.JUICE.Logr.Logger.LogEx("PrimeAI Error  QA check", ex);
                throw;
            }
        }

        /// <summary>
        /// Refreshes tokens and then writes the stored QA statuses into the files. It adds no
        /// statuses, so only segments that already have a QAObjects entry are written.
        /// </summary>
        public async Task DispatchQaDataAsync(QAData qaData, bool autosave = true)
        {
            // Null QA data or a null status dictionary ends the call without scanning or writing.
            if (qaData?.QAObjects == null) return;

            try
            {
                // Scan project content to build segment info with file paths for proper writeback
                var scannedInfo = ScanAllSegmentInfo(qaData);

                // With no segments found, nothing is written and the autosave flag has no effect.
                if (scannedInfo.Count == 0) return;

                foreach (var info in scannedInfo)
                {
                    // A segment with a blank source or target keeps whatever token it had, but its
                    // status entry, if any, is still written below.
                    if (!string.IsNullOrWhiteSpace(info.TargetText) && !string.IsNullOrWhiteSpace(info.SourceText))
                    {
                        // The token is built from the texts as they read now, so a segment edited
                        // since the QA pass gets a token from its new texts.
                        var token = PrimeAI_TokenHashService.BuildPrimeAITokenFromSegment(info.SourceText, info.TargetText);

                        lock (qaData.SegmentTokens)
                        {
                            if (qaData.SegmentTokens.ContainsKey(info.SegmentId))
                                qaData.SegmentTokens[info.SegmentId] = token;
                            else
                                qaData.SegmentTokens.Add(info.SegmentId, token);
                        }
                    }
                }

                // Persist results using the same writeback engine as TM Optimize
                await WriteBackToSegmentAsync(qaData, scannedInfo, autosave);
            }
            catch (Exception ex)
            {
                // The exception is rethrown after logging so the caller sees a failed writeback.
                CYRALOR.JUICE.Logr.Logger.LogEx("PrimeAI Error  QA check and store", ex);
                throw;
            }
        }

        /// <summary>
        /// Scans project content to extract SegmentId, FilePath, source, and target per segment.
        /// </summary>
        private List<SegmentInfo> ScanAllSegmentInfo(QAData qaData)
        {
            // Unlike ScanSegmentInfo, this walks every target language, checks no cancellation and
            // keeps segments whose texts are both blank. The two scans can therefore return
            // different lists for the same project.
            var results = new List<SegmentInfo>();

            foreach (var targetLanguage in qaData.TargetLanguageFiles.Keys)
            {
                foreach (var file in qaData.TargetLanguageFiles[targetLanguage])
                {
                    FileBasedProject fileBasedProject = qaData.Project as FileBasedProject;
                    var bilingualContentHandler = fileBasedProject.GetBilingualContentHandler(file.Id);

                    // A file that yields no bilingual handler is skipped.
                    if (bilingualContentHandler == null) continue;

                    // A handler hands out readers in turn, and each reader returns content blocks.
                    // The block's property id is needed to resolve the source and target
                    // references of its segments.
                    while (bilingualContentHandler.HasMoreContent)
                    {
                        var contentReader = bilingualContentHandler.GetContentReader();

                        while (contentReader.HasMoreContent)
                        {
                            var content = contentReader.GetContent(CalculationOptions.DefaultCalculationOptions);

                            foreach (var item in content)
                            {
                                var contentProperties = content.ContentProperties;
                                var contentPropertyId = contentProperties.PropertyId;

                                // Tags are passed over; only translatable segments produce a
                                // record.
                                if (item is Tag)
                                    continue;

                                if (item is ITranslatableSegment segment)
                                {
                                    // The source reference is unwrapped through its native handler
                                    // and then read as segment pair properties. If only that last
                                    // cast fails, the source text becomes empty.
                                    var sourceSegment = ((bilingualContentHandler.GetSourceSegmentReference(segment, contentPropertyId)
                                        as INativeBilingualContentHandlerAccessor)
                                        .NativeBilingualContentHandler as ISegmentPairProperties);

                                    ISegmentPairProperties targetSegment = bilingualContentHandler.GetTargetSegmentReference(segment, contentPropertyId)
                                        as ISegmentPairProperties;

                                    // A segment without target properties is left out entirely,
                                    // even when its source has text.
                                    if (targetSegment == null) continue;

                                    // For a file at "a.sdlxliff" and segment id "12" the key is
                                    // "a.sdlxliff|12"; the concurrency token is copied from the
                                    // target segment.
                                    results.Add(new SegmentInfo
                                    {
                                        FilePath = file.LocalFilePath,
                                        SegmentId = file.LocalFilePath + "|" + segment.Properties.Id,
                                        SourceText = sourceSegment?.GetNormalizedText() ?? "",
                                        TargetText = targetSegment.GetNormalizedText() ?? "",
                                        ConcurrencyToken = targetSegment.ConcurrencyToken
                                    });
                                }
                            }
                        }
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Persist QA results to segments using the same writeback engine as TM Optimize.
        /// </summary>
        private async Task WriteBackToSegmentAsync(QAData qaData, List<SegmentInfo> scannedInfo, bool autosave)
        {
            // The placeable-tag option picks the writer: either one single-file call per segment
            // that has a status, or one multi-file call.
            if (qaData.OptimizePlaceableTags == false)
            {
                // Starts empty and gains each file path after a write to that file; the same list
                // goes to every call.
                List<string> sourceFiles = new List<string>();
                // Progress advances once per scanned segment, including segments skipped for
                // lacking a status, until cancellation breaks the loop.
                var monitor = new TaskProgressMonitor(false, qaData);

                foreach (var info in scannedInfo)
                {
                    if (qaData.IsCancelled) break;
                    monitor.UpdateProgress();

                    // Only segments with a stored status trigger a write, but the whole status
                    // dictionary is passed to the writer, not just this segment's entry.
                    if (!qaData.QAObjects.ContainsKey(info.SegmentId)) continue;

                    var project = qaData.Project;
                    // A new writer is made for each segment, so several segments of one file lead
                    // to several calls for the same path.
                    var singleFileWriter = new PrimeAI_WriteSegmentToFile(project);

                    // The return value is discarded; only an exception stops the loop.
                    _ = await singleFileWriter.WriteSegmentToSingleFile(
                        qaData.QAObjects,
                        qaData,
                        autosave,
                        info.FilePath,
                        sourceFiles,
                        false,
                        "optimize");

                    if (!sourceFiles.Contains(info.FilePath))
                        sourceFiles.Add(info.FilePath);
                }
            }
            else if (qaData.OptimizePlaceableTags == true)
            {
                var monitor = new TaskProgressMonitor(false, qaData);

                foreach (var info in scannedInfo)
                {
                    if (qaData.IsCancelled) break;
                    monitor.UpdateProgress();

                    // The first segment with a stored status triggers one multi-file write with
                    // the whole dictionary. If no segment has a status, nothing is written.
                    if (!qaData.QAObjects.ContainsKey(info.SegmentId)) continue;

                    _ = await PrimeAI_WriteSegmentToFile.WriteSegmentToMultiFile(
                        qaData.QAObjects,
                        qaData,
                        autosave);

                    break; // WriteSegmentToMultiFile handles all segments
                }
            }
        }

        /// <summary>
        /// Builds the segment list for the QA pass from the first target language in the
        /// dictionary's key order. It skips segments whose source and target are both blank and
        /// stops early on cancellation.
        /// </summary>
        private List<SegmentInfo> ScanSegmentInfo(QAData qaData)
        {
            var segmentPairs = new List<SegmentInfo>();

            foreach (var targetLanguage in qaData.TargetLanguageFiles.Keys)
            {
                foreach (var file in qaData.TargetLanguageFiles[targetLanguage])
                {
                    // A cancel request breaks the file loop, and the break after it ends the
                    // language loop, so a partial list is returned.
                    if (qaData.IsCancelled) break;

                    var fileBasedProject = qaData.Project as FileBasedProject;
                    // A project that is not file based yields no segments.
                    if (fileBasedProject == null) continue;

                    var bilingualContentHandler = fileBasedProject.GetBilingualContentHandler(file.Id);
                    if (bilingualContentHandler == null) continue;

                    while (bilingualContentHandler.HasMoreContent)
                    {
                        // Cancelling here ends only this file's reading; the check at the top of
                        // the file loop then stops the rest.
                        if (qaData.IsCancelled) break;

                        var contentReader = bilingualContentHandler.GetContentReader();
                        while (contentReader.HasMoreContent)
                        {
                            var content = contentReader.GetContent(CalculationOptions.DefaultCalculationOptions);
                            foreach (var item in content)
                            {
                                var contentProperties = content.ContentProperties;
                                var contentPropertyId = contentProperties.PropertyId;

                                if (item is Tag) continue;

                                if (item is ITranslatableSegment segment)
                                {
                                    var sourceSegment = ((bilingualContentHandler.GetSourceSegmentReference(segment, contentPropertyId)
                                        as INativeBilingualContentHandlerAccessor)
                                        .NativeBilingualContentHandler as ISegmentPairProperties);

                                    ISegmentPairProperties targetSegment = bilingualContentHandler.GetTargetSegmentReference(segment, contentPropertyId)
                                        as ISegmentPairProperties;

                                    if (targetSegment == null) continue;

                                    var sourceText = sourceSegment?.GetNormalizedText() ?? "";
                                    var targetText = targetSegment.GetNormalizedText() ?? "";

                                    // A segment is kept if either side has text, so an
                                    // untranslated segment with a source reaches extraction with
                                    // an empty target.
                                    if (string.IsNullOrWhiteSpace(sourceText) && string.IsNullOrWhiteSpace(targetText))
                                        continue;

                                    segmentPairs.Add(new SegmentInfo
                                    {
                                        FilePath = file.LocalFilePath,
                                        SegmentId = file.LocalFilePath + "|" + segment.Properties.Id,
                                        SourceText = sourceText,
                                        TargetText = targetText,
                                        ConcurrencyToken = targetSegment.ConcurrencyToken
                                    });
                                }
                            }
                        }
                    }
                }

                // Only process first target language for QA
                break;
            }

            return segmentPairs;
        }

        /// <summary>
        /// Asks the translation client for terms. It sends one request over all segments, or, when
        /// the config turns on the RPM limit, one request per batch with a pause after each.
        /// </summary>
        private async Task<List<ExtractedTerm>> ExtractTargetTerminologyAsync(
            QAData qaData,
            List<SegmentInfo> segmentPairs,
            bool bilingual,
            string domains)
        {
            try
            {
                var config = _translationClient?.GetConfig();
                // A missing config or terminology section means the single-request path.
                var isExtractTermsRPMActive = config?.Terminology?.ExtractTermsRPMActive ?? false;

                string combinedContent;

                if (bilingual)
                {
                    // Bilingual mode sends numbered source/target pairs; otherwise only the target
                    // texts are sent, joined by a "---" line.
                    combinedContent = FormatBilingualPairs(segmentPairs);
                }
                else
                {
                    // For targets "A", "" and "B" the content is "A\n---\n\n---\nB", so an empty
                    // target still adds a separator.
                    combinedContent = string.Join("\n---\n", segmentPairs.Select(s => s.TargetText));
                }

                if (isExtractTermsRPMActive)
                {
                    // The configured limit is used as the number of segments per request; zero or
                    // less puts everything in one batch.
                    var maxRPM = config?.Terminology?.MaximumRPMLimit ?? 0;
                    var allTerms = new List<ExtractedTerm>();
                    // With 250 segments and a limit of 100, the batches hold 100, 100 and 50
                    // segments, so three requests are made.
                    var batches = CreateSegmentBatches(segmentPairs, maxRPM);

                    foreach (var batch in batches)
                    {
                        // Each batch is formatted on its own, so bilingual numbering restarts at
                        // [0] in every request.
                        var batchContent = bilingual
                            ? FormatBilingualPairs(batch)
                            : string.Join("\n---\n", batch.Select(s => s.TargetText));

                        var batchTerms = await _translationClient?.ExtractTermsWithAIAsync(
                            sourceText: batchContent,
                            domains: domains,
                            bilingual: bilingual);

                        // A batch with no result list adds nothing, and the loop goes on.
                        if (batchTerms?.ExtractedTermList != null)
                            allTerms.AddRange(batchTerms.ExtractedTermList);

                        // The pause follows every batch, the last one included, and is one second
                        // when unset. Three batches with a 2-second setting add 6 seconds.
                        var delaySeconds = config?.Terminology?.RpmLimitDelaySeconds ?? 1;
                        await Task.Delay(delaySeconds * 1000);
                    }

                    // Terms with null or empty text are dropped on this path only; the
                    // single-request path returns the list as received.
                    return allTerms.Where(t => !string.IsNullOrEmpty(t.Term)).ToList();
                }
                else
                {
                    var result = await _translationClient?.ExtractTermsWithAIAsync(
                        sourceText: combinedContent,
                        domains: domains,
                        bilingual: bilingual);

                    // A null result or null list becomes an empty list, which turns off the
                    // missing-term check.
                    return result?.ExtractedTermList ?? new List<ExtractedTerm>();
                }
            }
            catch (Exception ex)
            {
                CYRALOR.JUICE.Logr.Logger.LogEx("PrimeAI Error  extract target terms", ex);
                // Extraction failures are logged and rethrown, so the QA pass fails instead of
                // reporting no missing terms.
                throw;
            }
        }

        /// <summary>
        /// Two pairs become "[0] Source: s0", "    Target: t0" and a blank line, then the same
        /// three lines for [1]. An empty list gives an empty string.
        /// </summary>
        private string FormatBilingualPairs(List<SegmentInfo> segmentPairs)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < segmentPairs.Count; i++)
            {
                sb.AppendLine($"[{i}] Source: {segmentPairs[i].SourceText}");
                sb.AppendLine($"    Target: {segmentPairs[i].TargetText}");
                sb.AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Slices the list into consecutive runs of maxRPM segments with Skip and Take, and the
        /// last run holds the remainder. With a positive limit, an empty input gives no batches and
        /// so no request.
        /// </summary>
        private List<List<SegmentInfo>> CreateSegmentBatches(List<SegmentInfo> segmentPairs, int maxRPM)
        {
            var batches = new List<List<SegmentInfo>>();

            if (maxRPM <= 0)
            {
                // The whole list is the only batch, so even an empty input yields one empty batch
                // and one request.
                batches.Add(segmentPairs);
                return batches;
            }

            for (int i = 0; i < segmentPairs.Count; i += maxRPM)
            {
                var batch = segmentPairs.Skip(i).Take(maxRPM).ToList();
                batches.Add(batch);
            }

            return batches;
        }

        /// <summary>
        /// The entries of the project's termbases for each segment's source, merged once each,
        /// become the QA data's MultiTerm terms; the translation is the preferred target term, or
        /// else the first that is not forbidden.
        /// </summary>
        private void LookupTermbaseTerms(QAData qaData, List<SegmentInfo> segmentPairs)
        {
            // The project's source language and the first target language key set the lookup
            // direction, the same first key the QA scan walks.
            var sourceLanguage = new CultureCode(qaData.Project.GetProjectInfo().SourceLanguage);
            var targetLanguage = new CultureCode(qaData.TargetLanguageFiles.Keys.First());
            var lookup = new TermbaseLookup2(qaData.Project);
            var entries = new List<TermEntry>();
            foreach (var info in segmentPairs)
            {
                // The list is passed into each call and the returned list is kept, so entries
                // build up across segments; each source text goes with its file path.
                entries = lookup.GetTermEntries(sourceLanguage, targetLanguage, info.SourceText, entries, info.FilePath);
            }
            // After duplicates are removed, an entry with neither a preferred nor a non-forbidden
            // term gets a null translation.
            qaData.UserTermsFromMultiTerm = TermEntryUtilities.RemoveDuplicateTerms(entries).Select(entry => new ExtractedTerm
            {
                Term = entry.Text,
                Translation = (entry.Terms.FirstOrDefault(t => t.IsPreferred) ?? entry.Terms.FirstOrDefault(t => !t.IsForbidden))?.Text,
                Origin = TermOrigin.MultiTerm,
                TermbaseName = entry.TermbaseName,
                SdlXliffFilePath = entry.SDLXliffFilePath
            }).ToList();
        }

        /// <summary>
        /// Hands the QA data and the two culture fields to ProjectSetup and returns its result.
        /// </summary>
        private string PrepareProject(QAData qaData)
        {
            return new ProjectSetup().PrepareProject(qaData, _sourceCulture, _targetCulture);
        }

        #region Supporting Types

        /// <summary>
        /// One translatable segment as read by either scan: its file, composite key, normalized
        /// source and target text, and the target segment's concurrency token.
        /// </summary>
        private class SegmentInfo
        {
            public string FilePath { get; set; }
            public string SegmentId { get; set; }
            public string SourceText { get; set; }
            public string TargetText { get; set; }
            /// <summary>
            /// Both scans replace this initial value with the target segment's token.
            /// </summary>
            public string ConcurrencyToken { get; set; } = "7bf425df3026efffeb623da4b024f02e9c8ae91dd282214f";
        }

        #endregion
    }
}
