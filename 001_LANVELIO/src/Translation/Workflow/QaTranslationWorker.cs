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
using LANVELIO.AI.PrimeTranslate.Models;
using LANVELIO.AI.PrimeTranslate.Services.Translation;

namespace Translation.Workflow
{
    internal class QaTranslationWorker : TranslationWorkflow.ITranslationWorkflow
    {


        #region Constructor and Members

        /// <summary>
        /// Static fields are shared by every instance of this worker.
        /// </summary>
        public static int MaxBatchSize = 0;
        public static int MaxRetryCount = 0;


        public static int DefaultTimeoutSeconds = 0;

        private readonly GptTaskExecution.ITranslationClient translationClient;
        private readonly Networking.IProjectEventSource projectEvents;
        private readonly Diagnostics.ILogger logger;
        private readonly Localization.IExpertDictionaryStore expertDictionaryStore;
        private TranslationDtos.TranslationBridge.TranslationStartPayload currentPayload;
        private TranslationPlugin.ProjectTranslationHandler translationHandler;
        private PrimeTranslatePlugin.PrimeAiTranslator translator;
        private Language sourceLanguage;
        private Language targetLanguage;
        private List<TMMatchItem> tmMatches;
        #endregion


        #region ctor
        public QaTranslationWorker(GptTaskExecution.ITranslationClient translationClient, Networking.IProjectEventSource projectEvents, Diagnostics.ILogger logger, Localization.IExpertDictionaryStore expertDictionaryStore)
        {
            this.translationClient = translationClient;
            this.projectEvents = projectEvents;
            this.logger = logger;
            this.expertDictionaryStore = expertDictionaryStore;
        }
        #endregion


        #region Main Translation Flow

        public async Task StartTranslationAsync(QAData qaData, TranslationDtos.TranslationBridge.TranslationStartPayload payload, TranslationPlugin.ProjectTranslationHandler controller)
        {
            // Stored before the loop so that later prompt building uses this payload's language
            // names.
            this.currentPayload = payload;
            this.translationHandler = controller;

            var ProjectList = ValidationHelper.JE4oTbJsL7(payload);
            
            foreach (var kvp in ProjectList)
            {
                var project = kvp.Item1;
                var projectFilePath = kvp.Item2;

                // Custom terms are set up for each project before any of its outputs are
                // generated.
                ProjectMonolingualTranslationWorker.InitializeCustomTerms(project);

                // Each project starts with a fresh glossary.
                var glossaryUsed = new Dictionary<string, string>();
                await SaveGlossaryAsync(project, projectFilePath, qaData, glossaryUsed);
            }

        }

        #endregion


        #region Plugin Entry Points

        public static void LogMessage(string text, bool generatefolder = false)
        {
        }

        #endregion



        #region Main Translation Flow


        public async Task SaveGlossaryAsync(FileBasedProject project, string projectFilePath, QAData qaData, Dictionary<string, string> glossaryUsed)
        {
            // Every step below runs once for each source-language file.
            foreach (var pfile in project.GetSourceLanguageFiles())
            {
                // When a segment cap is set, prepared pairs are cleared so that each file starts
                // from an empty list.
                if (qaData.tablesegmentcap > 0)
                {
                    qaData.PreparedSegmentPairsList.Clear();
                }

#pragma warning disable CS0618 // Type or member is obsolete
                    foreach (var msg in FilesQHelpers.llkwc9nbNK)
                    {
                        ErrorLogger.LogMessage("******++++++ Translation Task Event Handler: " +
                                               $" Code: {msg.Code}, Name: {msg.Name}, Description: {msg.Description}, Source: {msg.Source}, ErrorLevel: {msg.ErrorLevel}, Line: {msg.LineNumberInFile}, File: {msg.FileName}");
                    }
                
#pragma warning restore CS0618 // Type or member is obsolete

                ErrorLogger.LogMessage("Enter GenerateTTranslationFile");
                ProjectMonolingualTranslationWorker.GenerateTranslationFile(qaData, project);

                // Both PDF flags can be set, which gives two passes: false here ignores the
                // segment cap, and true below takes it into account.
                if (qaData.isgeneratepdfsnosegmentcap)
                {
                    ErrorLogger.LogMessage("Enter CreatePdfOfFilesRegardlessSegmentCap");
                    PdfConversionService.DhaVmyyLCRO(project, qaData, pfile.FilePath, false);
                }

                if (qaData.isgeneratepdfsnotsegmentcap)
                {
                    ErrorLogger.LogMessage("EnInter CreatePdfOfFilesConsideringSegmentCap");
                    PdfConversionService.DhaVmyyLCRO(project, qaData, pfile.FilePath, true);
                }

                if (qaData.iscopyterms)
                {
                    ErrorLogger.LogMessage("Enter ExtractUpdatedTermsAndSaveToExcel");
                    // Extract and save updated terms
                    TerminologyProcessorHelper.GetUpdatedTermsFromFile(pfile.FilePath, qaData.strVendor);

                }
            }

            return;
        }


       

        #endregion
        #region Internal Segment Processing

        private async Task TranslateBatchAsync(QAData qaData, BatchProgressInfo batchinfo, IDocumentItemFactory itmfactory, IPropertiesFactory ipropfactory, List<ISegmentPair> batchSegmentPairs, Dictionary<string, string> glossaryUsed)
        {
        }

        private async Task TranslateTmMatchesAsync(QAData qaData, List<TMMatchItem> batchSegmentPairs, Dictionary<string, string> glossaryUsed)
        {
            try
            {
                SupHelpers.Tlbjvw68khBslv360V1(qaData);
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
        public async Task<List<RevisionTracking.RevisionTrackingService.RevisionTrackingInfo4EditorView>> LoadEditorRevisionsAsync(QAData qaData, CultureInfo cisrc, CultureInfo targetCulture, IDocumentItemFactory itmfactory, IPropertiesFactory ipropfactory, List<ISegmentPair> batchSegmentPairs)
        {
            var SourceRevInfo = new List<RevisionTracking.RevisionTrackingService.RevisionTrackingInfo4EditorView>();

            try
            {
                SupHelpers.Tlbjvw68khBslv360V1(qaData);

                var strxml = qaData.xmlTranslText;

                ErrorLogger.LogMessage("Test for strxml " + (String.IsNullOrEmpty(strxml)));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error found in the Process flow");
            }

            return SourceRevInfo;
        }
        #endregion
    /// <summary>
    /// A segment counts as empty when it is null or none of its items is a text item with
    /// non-whitespace content, so a segment holding only tags or placeholders is empty.
    /// </summary>
    private bool IsSegmentEmpty(ISegment source) => source == null || !((IEnumerable<IAbstractMarkupData>)source).Any<IAbstractMarkupData>((Func<IAbstractMarkupData, bool>)(item => item is IText text && !string.IsNullOrWhiteSpace(text.Properties.Text)));





        #region Additional Methods

        /// <summary>
        /// Stores the translator and the language pair for later calls on this instance.
        /// </summary>
        public async Task ApplyLanguagePairAsync(QAData qaData, PrimeTranslatePlugin.PrimeAiTranslator controller3, Language srcLang, Language tgtLang, Dictionary<string, string> glossaryUsed)
        {
            this.translator = controller3;
            this.sourceLanguage = srcLang;
            this.targetLanguage = tgtLang;
        }

        private string FormatTranslationPairs(QAData qaData)
        {
            try
            {

                // Gives one "source => target" line per TM pair, or an empty string when the list
                // is null or empty.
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
            // Blank or whitespace-only text returns an empty string before the payload is read, so
            // no prompt is built for it.
            if (string.IsNullOrWhiteSpace(qaData.Text)) return string.Empty;
            string text = qaData.Text;
            if (excludeTags)
            {
                // Removes anything between angle brackets, e.g. "<b>Hi</b> there" becomes "Hi
                // there".
                string pattern = @"<[^>]+>";
                text = Regex.Replace(text, pattern, string.Empty);
            }
            // Reads the language names from the payload stored by StartTranslationAsync, so that
            // call has to come first. Example: "Translate this text in English to German:\nHi
            // there".
            return $"Translate this text in {currentPayload.SourceLanguageName} to {currentPayload.TargetLanguageName}:\n{text}";
        }

        #endregion

        /// <summary>
        /// Needs the language pair set by ApplyLanguagePairAsync, because it reads both languages'
        /// CultureInfo.
        /// </summary>
        private string BuildProjectSetupText(QAData qaData) => InstanceHolder025.JLyo2WT9IM(new ProjectTools.ProjectSetup(), qaData, sourceLanguage.CultureInfo, targetLanguage.CultureInfo, InstanceHolder025.DDOX95pGvm);
    }
}
