using LANVELIO.AI.PrimeTranslate.Models;
using TranslationDtos;

namespace LANVELIO.AI.PrimeTranslate.Services.Analysis
{
    /// <summary>
    /// Counts the segments a QA writeback has handled, out of the segments with a QA result; when
    /// asked to report, the count goes to the page's progress bar.
    /// </summary>
    internal class TaskProgressMonitor
    {
        private readonly bool reportToPage;
        private readonly int total;

        public TaskProgressMonitor(bool reportToPage, QAData qaData)
        {
            this.reportToPage = reportToPage;
            total = qaData?.QAObjects?.Count ?? 0;
        }

        public int Processed { get; private set; }

        public void UpdateProgress()
        {
            Processed++;
            if (reportToPage && total > 0)
            {
                Composition.AppState.Bridge?.ReportProgress(Processed + " / " + total, new TranslationBridge.ProgressInfoDto { Progress01 = System.Math.Min(1.0, (double)Processed / total) });
            }
        }
    }
}
