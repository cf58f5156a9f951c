/*
 * Runs AI translation over the selected target files of one or more SDL file-based projects, then
 * writes out each project's glossary, translation file, PDFs and term exports.
 * StartTranslationAsync walks the projects: for each one it translates the chosen files and then
 * calls SaveGlossaryAsync with the glossary entries the service reported. Each file is parsed by a
 * bilingual converter whose batch processor is given TranslateBatchAsync as its callback. That
 * callback builds the prompt data, calls the translation client, writes the targets and adds each
 * pair to a per-file translation memory. The language pair, project, file id and progress are kept
 * in instance fields, so they must be set before a file is parsed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Sdl.Core.Globalization;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Sdl.FileTypeSupport.Framework.NativeApi;
using Sdl.ProjectAutomation.FileBased;
using LANVELIO.AI.PrimeTranslate;
using LANVELIO.AI.PrimeTranslate.Models;
using LANVELIO.AI.PrimeTranslate.Services.Translation;

namespace Translation.Workflow
{
    /// <summary>
    /// Each project and file overwrites the per-run fields below, so one instance carries the state
    /// of one run at a time.
    /// </summary>
    internal class QaTranslationWorker : TranslationWorkflow.ITranslationWorkflow
    {


        #region Constructor and Members

        public static int MaxBatchSize = 0;
        public static int MaxRetryCount = 0;


        public static int DefaultTimeoutSeconds = 0;

        private readonly GptTaskExecution.ITranslationClient translationClient;
        private readonly Networking.IProjectEventSource projectEvents;
        private readonly Diagnostics.ILogger logger;
        private readonly Localization.IExpertDictionaryStore expertDictionaryStore;
        /// <summary>
        /// Set by StartTranslationAsync; BuildPrompt reads the language names from it.
        /// </summary>
        private TranslationDtos.TranslationBridge.TranslationStartPayload currentPayload;
        private TranslationPlugin.ProjectTranslationHandler translationHandler;
        private PrimeTranslatePlugin.PrimeAiTranslator translator;
        /// <summary>
        /// The language pair is set per target file by ApplyLanguagePairAsync and read by the batch
        /// callback and BuildProjectSetupText.
        /// </summary>
        private Language sourceLanguage;
        private Language targetLanguage;
        private List<TMMatchItem> tmMatches;
        /// <summary>
        /// Project, file id and progress are set per file by TranslateFilesAsync;
        /// TranslateBatchAsync uses them to pick the translation memory and to report progress.
        /// </summary>
        private FileBasedProject currentProject;
        private string currentFileId;
        private double currentProgress;

        /// <summary>
        /// The user's AI configuration and editor options; the options decide which segments a run
        /// leaves as they are.
        /// </summary>
        public static LANVELIO.AI.PrimeTranslate.Integration.EditorUserSettingsPayload UserSettings = new LANVELIO.AI.PrimeTranslate.Integration.EditorUserSettingsPayload();
        #endregion


        #region ctor
        /// <summary>
        /// Stores the injected services; translationClient is the one TranslateBatchAsync calls for
        /// each batch.
        /// </summary>
        public QaTranslationWorker(GptTaskExecution.ITranslationClient translationClient, Networking.IProjectEventSource projectEvents, Diagnostics.ILogger logger, Localization.IExpertDictionaryStore expertDictionaryStore)
        {
            this.translationClient = translationClient;
            this.projectEvents = projectEvents;
            this.logger = logger;
            this.expertDictionaryStore = expertDictionaryStore;
        }
        #endregion


        #region Main Translation Flow

        /// <summary>
        /// Each project gets a fresh glossary dictionary, so one project's reported terms never
        /// reach another project's saved glossary. Custom terms are loaded first because
        /// UserTermPairs merges them into every batch's term list. The final report sets progress
        /// to 1.0 and gives the total file count across all projects.
        /// </summary>
        public async Task StartTranslationAsync(QAData qaData, TranslationDtos.TranslationBridge.TranslationStartPayload payload, TranslationPlugin.ProjectTranslationHandler translationHandler)
        {
            this.currentPayload = payload;
            this.translationHandler = translationHandler;

            var projects = ValidationHelper.GetProjects(payload);
            int fileCount = 0;
            
            foreach (var entry in projects)
            {
                var project = entry.Item1;
                var projectFilePath = entry.Item2;

                ProjectMonolingualTranslationWorker.InitializeCustomTerms(project);

                var glossaryUsed = new Dictionary<string, string>();
                fileCount += await TranslateFilesAsync(project, qaData, payload, glossaryUsed);
                await SaveGlossaryAsync(project, projectFilePath, qaData, glossaryUsed);
            }
            await translationHandler.ReportProgress(string.Format(PluginResources.str_fmt_allfilescompleted, fileCount), new TranslationDtos.TranslationBridge.ProgressInfoDto { Progress01 = 1.0, Indeterminate = false });

        }

        #endregion


        #region Plugin Entry Points

        /// <summary>
        /// Passes the text to ErrorLogger.
        /// </summary>
        public static void LogMessage(string text, bool generatefolder = false)
        {
            ErrorLogger.LogMessage(text);
        }

        /// <summary>
        /// Runs each chosen file's target files through the batch processor, which sends the
        /// batches to TranslateBatchAsync; the converter saves the file. Returns the files done.
        /// </summary>
        private async Task<int> TranslateFilesAsync(FileBasedProject project, QAData qaData, TranslationDtos.TranslationBridge.TranslationStartPayload payload, Dictionary<string, string> glossaryUsed)
        {
            this.currentProject = project;
            // Selection is matched by bare file name, ignoring folders and case, so a selected
            // name picks up the target file of that name in every target language of the project.
            var chosen = payload.Files.Where(f => f.Selected).Select(f => System.IO.Path.GetFileName(f.Path)).ToList();
            var targetFiles = project.GetTargetLanguageFiles().Where(f => chosen.Contains(f.Name, StringComparer.OrdinalIgnoreCase)).ToList();
            for (int i = 0; i < targetFiles.Count; i++)
            {
                var file = targetFiles[i];
                // This must run before the processor is built, because its constructor arguments
                // and TranslateBatchAsync read sourceLanguage and targetLanguage.
                await ApplyLanguagePairAsync(qaData, this.translator, project.GetProjectInfo().SourceLanguage, file.Language, glossaryUsed);
                this.currentFileId = file.Id.ToString();
                // This is progress at the start of the file. With 4 files, the third starts at 2/4
                // = 0.5, its batch reports repeat 0.5, and the report after parsing raises it to
                // 0.75.
                this.currentProgress = (double)i / targetFiles.Count;
                var processor = new TranslationBatching.BatchTranslationProcessor(qaData, file.LocalFilePath, payload, glossaryUsed, sourceLanguage.CultureInfo, targetLanguage.CultureInfo, TranslateBatchAsync);
                // The converter reads from and writes to the same local path, so the translated
                // targets replace the file in place.
                var converter = Sdl.FileTypeSupport.Framework.Core.Utilities.IntegrationApi.DefaultFileTypeManager.CreateInstance(true).GetConverterToDefaultBilingual(file.LocalFilePath, file.LocalFilePath, FileTypeMessages.OnMessage);
                converter.AddBilingualProcessor(processor);
                // Parsing, which drives the batch processor, runs on the thread pool and is
                // awaited before the file is reported done.
                await Task.Run(() => converter.Parse());
                await translationHandler.ReportProgress(string.Format(PluginResources.str_fmt_filecompleted, file.Name), new TranslationDtos.TranslationBridge.ProgressInfoDto { Progress01 = (double)(i + 1) / targetFiles.Count, Indeterminate = false });
            }
            return targetFiles.Count;
        }

        #endregion



        #region Main Translation Flow


        /// <summary>
        /// For each source file, it clears the prepared segment pairs when a table segment cap is
        /// set and logs the file-type messages gathered during conversion. It then writes the
        /// glossary JSON and the translation file, and makes PDFs and term exports as the flags
        /// ask. The two PDF flags are independent, so with both set two PDFs are made: one ignoring
        /// the segment cap and one applying it.
        /// </summary>
        public async Task SaveGlossaryAsync(FileBasedProject project, string projectFilePath, QAData qaData, Dictionary<string, string> glossaryUsed)
        {
            foreach (var sourceFile in project.GetSourceLanguageFiles())
            {
                if (qaData.tablesegmentcap > 0)
                {
                    qaData.PreparedSegmentPairsList.Clear();
                }

#pragma warning disable CS0618 // Type or member is obsolete
                    foreach (var msg in FileTypeMessages.Messages)
                    {
                        ErrorLogger.LogMessage("******++++++ Translation Task Event Handler: " +
                                               $" Code: {msg.Code}, Name: {msg.Name}, Description: {msg.Description}, Source: {msg.Source}, ErrorLevel: {msg.ErrorLevel}, Line: {msg.LineNumberInFile}, File: {msg.FileName}");
                    }
                
#pragma warning restore CS0618 // Type or member is obsolete

                ErrorLogger.LogMessage("Enter GenerateTTranslationFile");
                // The glossary goes to one project-level path as indented JSON, for example
                // {"cat": "Katze"}, and each source file rewrites it with the same dictionary.
                System.IO.File.WriteAllText(ProjectPaths.ProjectPaths2.GetGlossaryUsedPath(project), Newtonsoft.Json.JsonConvert.SerializeObject(glossaryUsed, Newtonsoft.Json.Formatting.Indented));
                ProjectMonolingualTranslationWorker.GenerateTranslationFile(qaData, project);

                if (qaData.isgeneratepdfsnosegmentcap)
                {
                    ErrorLogger.LogMessage("Enter CreatePdfOfFilesRegardlessSegmentCap");
                    PdfConversionService.CreatePdf(project, qaData, sourceFile.FilePath, false);
                }

                if (qaData.isgeneratepdfsnotsegmentcap)
                {
                    ErrorLogger.LogMessage("EnInter CreatePdfOfFilesConsideringSegmentCap");
                    PdfConversionService.CreatePdf(project, qaData, sourceFile.FilePath, true);
                }

                if (qaData.iscopyterms)
                {
                    ErrorLogger.LogMessage("Enter ExtractUpdatedTermsAndSaveToExcel");
                    // Extract and save updated terms
                    TerminologyProcessorHelper.GetUpdatedTermsFromFile(sourceFile.FilePath, qaData.strVendor);

                }
            }

            return;
        }


       

        #endregion
        #region Internal Segment Processing

        /// <summary>
        /// Sends one batch to the service with the project's terms, examples, expert knowledge and
        /// norms; each result goes into its target segment with the source's tags, and the pair
        /// into the secondary TM.
        /// </summary>
        private async Task TranslateBatchAsync(QAData qaData, BatchProgressInfo batchInfo, IDocumentItemFactory itemFactory, IPropertiesFactory propertiesFactory, List<ISegmentPair> batchSegmentPairs, Dictionary<string, string> glossaryUsed)
        {
            // Every batch of a file reports the file's starting progress, so progress does not
            // advance between batches.
            await translationHandler.ReportProgress(string.Format(PluginResources.str_fmt_translatingbatch, batchInfo.BatchNo, batchInfo.FileName), new TranslationDtos.TranslationBridge.ProgressInfoDto { Progress01 = currentProgress, Indeterminate = false });
            // Each source is reduced to plain text. Results are matched to these entries by index,
            // so this list's order is the order the service's answers must follow.
            var sources = batchSegmentPairs.Select(p => new SegmentTagging2.SegmentTagger(new SegmentConversion.SegmentConverter(p.Source, sourceLanguage.CultureInfo).GetSegment()).GetPlainText()).ToList();
            // The run's own AI settings win, and the user's saved settings are used only when the
            // run has none.
            AIConfig config = qaData.AIConfiguration ?? UserSettings.AIConfiguration;
            // Terms are sent one "term => translation" per line. Few-shot examples are the TM
            // pairs followed by the example files' contents, with blank entries dropped. The user
            // prompt is the norms followed by the user specifications, skipping blank ones. The
            // temperature uses the invariant culture, so 0.7 is sent as "0.7" even under a culture
            // that writes "0,7". The sources are sent as a JSON array such as ["Hello","Bye"].
            var taskInfo = new PrimeAITranslatorGPTTaskInfo
            {
                GPTTaskType = "Translation",
                SourceLangCode = sourceLanguage.CultureInfo.Name,
                TargetLangCode = targetLanguage.CultureInfo.Name,
                UserTerms = string.Join(Environment.NewLine, UserTermPairs(qaData).Select(t => t.Key + " => " + t.Value)),
                FewShotExamples = string.Join(Environment.NewLine, new[] { FormatTranslationPairs(qaData) }.Concat(ReadResourceFiles(qaData.UserFewshotExamplesFilePaths)).Where(t => t.Length > 0)),
                ModificationExamples = string.Join(Environment.NewLine, ReadResourceFiles(qaData.UserModificationsFilePaths)),
                ExpertKnowledgeData = BuildProjectSetupText(qaData),
                UserPrompt = string.Join(Environment.NewLine, new[] { qaData.Norms?.ToPromptString(), config.UserSpecifications }.Where(t => !string.IsNullOrWhiteSpace(t))),
                Temperature = config.Temperature.ToString(CultureInfo.InvariantCulture),
                AIModelName = config.ModelName,
                ThinkingLevel = config.ThinkingLevel,
                Text2Process = Newtonsoft.Json.JsonConvert.SerializeObject(sources)
            };
            PrimeAITranslateResponse response = await translationClient.TranslateAsync(taskInfo);
            // Results are paired with segments by position, so a count mismatch stops the batch
            // before any target in it is written.
            if (response.Translation.Count != batchSegmentPairs.Count)
            {
                throw new InvalidOperationException("The service answered " + response.Translation.Count + " translations for " + batchSegmentPairs.Count + " segments.");
            }
            // The translation memory is keyed by the current file id, so each file's pairs go to
            // that file's memory.
            var tm = new TranslationMemoryCaching.FileBasedTranslationMemoryCache().GetOrCreateTranslationMemory(currentProject, sourceLanguage.CultureInfo, targetLanguage.CultureInfo, currentFileId);
            for (int i = 0; i < batchSegmentPairs.Count; i++)
            {
                ISegmentPair pair = batchSegmentPairs[i];
                // A non-empty result from the tag check is only logged; the translation is still
                // written.
                string tagCheck = Parsing.TagParser.RestoreTags(sources[i], qaData.Text, response.Translation[i]);
                if (!string.IsNullOrEmpty(tagCheck))
                {
                    ErrorLogger.LogMessage("Tag check of segment " + pair.Properties.Id.Id + ": " + tagCheck);
                }
                RevisionProcessing.RevisionContentProcessor.WriteTarget(pair.Target, response.Translation[i], targetLanguage.CultureInfo, itemFactory, pair.Source);
                // Written targets are marked as draft with an "nmt" origin at 0 percent match.
                pair.Properties.ConfirmationLevel = ConfirmationLevel.Draft;
                pair.Properties.TranslationOrigin = new TranslationOrigin { OriginType = "nmt", MatchPercent = 0 };
                // The memory unit is built from the string form of the source and of the target
                // just written, in the pair's cultures.
                var sourceSegment = new Sdl.LanguagePlatform.Core.Segment(sourceLanguage.CultureInfo);
                sourceSegment.Add(pair.Source.ToString());
                var targetSegment = new Sdl.LanguagePlatform.Core.Segment(targetLanguage.CultureInfo);
                targetSegment.Add(pair.Target.ToString());
                tm.AddTranslationUnit(new Sdl.LanguagePlatform.TranslationMemory.TranslationUnit(sourceSegment, targetSegment));
            }
            // Only lines with "=>" after at least one character count. "cat => Katze" gives key
            // "cat" and value "Katze", while "=> x" and lines without an arrow are skipped. A
            // later line with the same key replaces the earlier value.
            foreach (string line in response.Glossary)
            {
                int arrow = line.IndexOf("=>", StringComparison.Ordinal);
                if (arrow > 0)
                {
                    glossaryUsed[line.Substring(0, arrow).Trim()] = line.Substring(arrow + 2).Trim();
                }
            }
        }

        /// <summary>
        /// The user's terms with a translation (text files, MultiTerm, AI extraction, then the
        /// project's custom terms).
        /// </summary>
        internal static IEnumerable<KeyValuePair<string, string>> UserTermPairs(QAData qaData)
        {
            // Null term lists count as empty, and terms lacking either text or translation are
            // dropped.
            var terms = (qaData.UserTermsFromTextFile ?? new List<ExtractedTerm>()).Concat(qaData.UserTermsFromMultiTerm ?? new List<ExtractedTerm>()).Concat(qaData.AIExtractedTerms ?? new List<ExtractedTerm>())
                .Where(t => !string.IsNullOrWhiteSpace(t.Term) && !string.IsNullOrWhiteSpace(t.Translation))
                .Select(t => new KeyValuePair<string, string>(t.Term, t.Translation));
            // Keys are compared ignoring case and the first entry wins, so text-file terms beat
            // MultiTerm, AI and custom terms. For example, "Pump" from a text file hides "pump"
            // from the custom terms.
            return terms.Concat(ProjectMonolingualTranslationWorker.CustomTerms).GroupBy(t => t.Key, StringComparer.OrdinalIgnoreCase).Select(g => g.First());
        }

        private static IEnumerable<string> ReadResourceFiles(List<string> paths)
        {
            // A null list counts as empty and missing paths are skipped. Files are read and
            // trimmed only when the result is enumerated.
            return (paths ?? new List<string>()).Where(System.IO.File.Exists).Select(p => System.IO.File.ReadAllText(p).Trim());
        }

        /// <summary>
        /// A failure is logged and shown in an error dialog, and is not rethrown to the caller.
        /// </summary>
        private async Task TranslateTmMatchesAsync(QAData qaData, List<TMMatchItem> batchSegmentPairs, Dictionary<string, string> glossaryUsed)
        {
            try
            {
                TranslationXmlBuilder.BuildTranslationXml(qaData);
            }
            catch (Exception ex)
            {
                ErrorLogger.LogMessage("Error calling The Translation Task  proceeds: " + ex.Message);
                MessageBox.Show(
                    "Error Translating TMX using Andromeda Translation Storm, please see the log in the file %localappdata%\\Andromeda\\LogString.log",
                    "Andromeda Translation Storm Operation",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        
        #endregion

        #region Query TM
        /// <summary>
        /// Builds the translation XML and logs whether the resulting text is empty.
        /// </summary>
        public async Task<List<RevisionTracking.RevisionTrackingService.RevisionTrackingInfo4EditorView>> LoadEditorRevisionsAsync(QAData qaData, CultureInfo sourceCulture, CultureInfo targetCulture, IDocumentItemFactory itemFactory, IPropertiesFactory propertiesFactory, List<ISegmentPair> batchSegmentPairs)
        {
            var revisions = new List<RevisionTracking.RevisionTrackingService.RevisionTrackingInfo4EditorView>();

            try
            {
                TranslationXmlBuilder.BuildTranslationXml(qaData);

                var strxml = qaData.xmlTranslText;

                ErrorLogger.LogMessage("Test for strxml " + (String.IsNullOrEmpty(strxml)));
            }
            catch (Exception ex)
            {
                // A failure shows a generic dialog and the method still returns the list.
                MessageBox.Show("Error found in the Process flow");
            }

            return revisions;
        }
        #endregion
    /// <summary>
    /// A segment counts as empty when it is null or has no text item with non-whitespace text, so a
    /// segment holding only tags is empty.
    /// </summary>
    private bool IsSegmentEmpty(ISegment segment) => segment == null || !segment.Any(item => item is IText text && !string.IsNullOrWhiteSpace(text.Properties.Text));





        #region Additional Methods

        /// <summary>
        /// Only stores its arguments; the batch callback and BuildProjectSetupText read them later.
        /// </summary>
        public async Task ApplyLanguagePairAsync(QAData qaData, PrimeTranslatePlugin.PrimeAiTranslator translator, Language srcLang, Language tgtLang, Dictionary<string, string> glossaryUsed)
        {
            this.translator = translator;
            this.sourceLanguage = srcLang;
            this.targetLanguage = tgtLang;
        }

        private string FormatTranslationPairs(QAData qaData)
        {
            try
            {

                // Each TM entry becomes one "source => target" line. A null or empty list, or any
                // error, gives an empty string.
                return qaData.TMList != null && qaData.TMList.Any()
                    ? string.Join(Environment.NewLine,
                        qaData.TMList.Select(x => $"{x.SourceSegment} => {x.TargetSegment}"))
                    : string.Empty;
            }
            catch (Exception ex)
            {
                ErrorLogger.LogMessage("Error in FormatTranslationPairs: " + ex.Message);
                return string.Empty;
            }
        }

        private string BuildPrompt(QAData qaData, bool excludeTags = false)
        {
            if (string.IsNullOrWhiteSpace(qaData.Text)) return string.Empty;
            string text = qaData.Text;
            if (excludeTags)
            {
                // Removes anything in angle brackets, so "a <b>bold</b> word" becomes "a bold
                // word".
                string pattern = @"<[^>]+>";
                text = Regex.Replace(text, pattern, string.Empty);
            }
            // Reads the language names from currentPayload, so this needs StartTranslationAsync to
            // have run first.
            return $"Translate this text in {currentPayload.SourceLanguageName} to {currentPayload.TargetLanguageName}:\n{text}";
        }

        #endregion

        /// <summary>
        /// Builds the expert-knowledge text for the current language pair, so
        /// ApplyLanguagePairAsync must have set it first.
        /// </summary>
        private string BuildProjectSetupText(QAData qaData) => new ProjectTools.ProjectSetup().PrepareProject(qaData, sourceLanguage.CultureInfo, targetLanguage.CultureInfo);
    }
}
