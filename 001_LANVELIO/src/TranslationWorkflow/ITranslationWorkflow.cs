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
        Task StartTranslationAsync(QAData qaData, TranslationBridge.TranslationStartPayload payload, ProjectTranslationHandler evtArgsTTprogress);
        /// <summary>
        /// The languages here are Sdl.Core.Globalization.Language, not CultureInfo as in
        /// LoadEditorRevisionsAsync.
        /// </summary>
        Task ApplyLanguagePairAsync(QAData qaData, PrimeAiTranslator iResourcesTarget, Language langACultureInfo, Language langBCultureInfo, Dictionary<string, string> dictFileId2DoneFlag);
        /// <summary>
        /// Takes the same arguments as IProofreadingWorkflow.GetRevisionsForEditorAsync.
        /// </summary>
        Task<List<RevisionTrackingService.RevisionTrackingInfo4EditorView>> LoadEditorRevisionsAsync(QAData qaData, CultureInfo idCtSrc, CultureInfo idCtTgt, IDocumentItemFactory idif, IPropertiesFactory ipf, List<ISegmentPair> tus);
    }
}
