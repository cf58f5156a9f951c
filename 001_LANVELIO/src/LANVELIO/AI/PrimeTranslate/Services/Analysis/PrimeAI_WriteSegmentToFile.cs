using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LANVELIO.AI.PrimeTranslate.Models;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Sdl.FileTypeSupport.Framework.Core.Utilities.IntegrationApi;
using Sdl.ProjectAutomation.Core;

namespace LANVELIO.AI.PrimeTranslate.Services.Analysis
{
    /// <summary>
    /// Writes QA results into the bilingual files: each segment with a result gets its missing
    /// terminology as a comment (an earlier comment of the same task is replaced, and a segment
    /// with nothing missing loses it). Without autosave the files are only counted, not changed.
    /// </summary>
    internal class PrimeAI_WriteSegmentToFile
    {
        private readonly IProject project;

        public PrimeAI_WriteSegmentToFile(IProject project)
        {
            this.project = project;
        }

        /// <summary>
        /// One file; a file among handledFiles was written already and is skipped. Returns the
        /// number of segments with a QA result in the file.
        /// </summary>
        public Task<int> WriteSegmentToSingleFile(Dictionary<string, PrimeAIQAStatus> qaObjects, QAData qaData, bool autosave, string filePath, List<string> handledFiles, bool onSource, string taskName)
        {
            if (handledFiles.Contains(filePath) || !File.Exists(filePath))
            {
                return Task.FromResult(0);
            }
            var processor = new QaCommentProcessor(qaObjects, autosave, onSource, "LANVELIO AI " + taskName, filePath);
            var converter = DefaultFileTypeManager.CreateInstance(true).GetConverterToDefaultBilingual(filePath, filePath, null);
            converter.AddBilingualProcessor(processor);
            converter.Parse();
            return Task.FromResult(processor.Count);
        }

        /// <summary>
        /// Every target file of the QA data.
        /// </summary>
        public static async Task<int> WriteSegmentToMultiFile(Dictionary<string, PrimeAIQAStatus> qaObjects, QAData qaData, bool autosave)
        {
            var writer = new PrimeAI_WriteSegmentToFile(qaData.Project);
            var handledFiles = new List<string>();
            int count = 0;
            foreach (ProjectFile file in qaData.TargetLanguageFiles.Values.SelectMany(files => files))
            {
                count += await writer.WriteSegmentToSingleFile(qaObjects, qaData, autosave, file.LocalFilePath, handledFiles, false, "optimize");
                handledFiles.Add(file.LocalFilePath);
            }
            return count;
        }

        private class QaCommentProcessor : AbstractBilingualContentProcessor
        {
            private readonly Dictionary<string, PrimeAIQAStatus> qaObjects;
            private readonly bool apply;
            private readonly bool onSource;
            private readonly string author;
            private readonly string filePath;

            public QaCommentProcessor(Dictionary<string, PrimeAIQAStatus> qaObjects, bool apply, bool onSource, string author, string filePath)
            {
                this.qaObjects = qaObjects;
                this.apply = apply;
                this.onSource = onSource;
                this.author = author;
                this.filePath = filePath;
            }

            public int Count { get; private set; }

            public override void ProcessParagraphUnit(IParagraphUnit paragraphUnit)
            {
                foreach (ISegmentPair pair in paragraphUnit.SegmentPairs)
                {
                    PrimeAIQAStatus status;
                    lock (qaObjects)
                    {
                        if (!qaObjects.TryGetValue(filePath + "|" + pair.Properties.Id.Id, out status)) continue;
                    }
                    Count++;
                    ISegment segment = onSource ? pair.Source : pair.Target;
                    if (!apply || segment == null) continue;
                    foreach (ICommentMarker old in segment.OfType<ICommentMarker>().Where(c => c.Author == author).ToList())
                    {
                        segment.Remove(old);
                    }
                    if (!string.IsNullOrEmpty(status?.MissingTerminology))
                    {
                        segment.Add(ItemFactory.CreateCommentMarker(status.MissingTerminology, author));
                    }
                }
                base.ProcessParagraphUnit(paragraphUnit);
            }
        }
    }
}
