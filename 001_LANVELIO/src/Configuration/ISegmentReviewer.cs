/*
 * Declares segment review: an async batch review over QA data with a translator, and a synchronous
 * call that marks one segment pair reviewed within a project.
 */
using System.Threading.Tasks;
using PrimeTranslatePlugin;
using LANVELIO.AI.PrimeTranslate.Models;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Sdl.ProjectAutomation.Core;

namespace Configuration
{
    internal interface ISegmentReviewer
    {
        Task ReviewSegmentsAsync(QAData qaData, PrimeAiTranslator translator);
        void MarkSegmentReviewed(QAData qaData, ISegmentPair segmentPair, IProject project);
    }
}
