/*
 * Declares the translation flow. It starts translation from a payload with a project handler,
 * applies a source and target language pair together with the glossary used, and loads revisions
 * for the editor view.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using LANVELIO.AI.PrimeTranslate.Models;
using Sdl.Core.Globalization;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Sdl.FileTypeSupport.Framework.NativeApi;
using PrimeTranslatePlugin;
using RevisionTracking;
using TranslationPlugin;
using TranslationDtos;

namespace TranslationWorkflow
{
    internal interface ITranslationWorkflow
    {
        Task StartTranslationAsync(QAData qaData, TranslationBridge.TranslationStartPayload payload, ProjectTranslationHandler translationHandler);
        Task ApplyLanguagePairAsync(QAData qaData, PrimeAiTranslator translator, Language sourceLanguage, Language targetLanguage, Dictionary<string, string> glossaryUsed);
        /// <summary>
        /// Has the same parameters and result as IProofreadingWorkflow.GetRevisionsForEditorAsync,
        /// so one implementation could back both.
        /// </summary>
        Task<List<RevisionTrackingService.RevisionTrackingInfo4EditorView>> LoadEditorRevisionsAsync(QAData qaData, CultureInfo sourceCulture, CultureInfo targetCulture, IDocumentItemFactory itemFactory, IPropertiesFactory propertiesFactory, List<ISegmentPair> segmentPairs);
    }
}
