/*
 * Gathers the segment pairs of a bilingual file as it is parsed and passes them in batches to a
 * translation callback supplied by the caller. ProcessParagraphUnit fills a queue of pairs and a
 * parallel list of their ids and sends a batch whenever the queue reaches the batch size.
 * FileComplete sends the remainder as the last batch, so every ProcessParagraphUnit call has to
 * come before it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Sdl.Desktop.IntegrationApi;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Newtonsoft.Json;
using Sdl.FileTypeSupport.Framework;

using LANVELIO.AI.PrimeTranslate.Services;
using LANVELIO.AI.PrimeTranslate.Services.Translation;
using static RevisionTracking.RevisionTrackingService;
using Formatting = Newtonsoft.Json.Formatting;

namespace BilingualProcessing
{
    class BilingualContentProcessor : AbstractBilingualContentProcessor
    {
        private string _revisionTrackingInfo = string.Empty;
        private string _documentCustomInstructions = string.Empty;
        private int _projectTargetLanguageIndex = -1;
        private readonly List<RevisionTrackingInfo> _changeTrackingData;
        public ProgressReporter Progress;
        private readonly Func<List<string>, BatchProgressInfo, IDocumentItemFactory, Sdl.FileTypeSupport.Framework.NativeApi.IPropertiesFactory, List<ISegmentPair>, System.Threading.Tasks.Task> _translationCallback;
        private readonly CultureInfo _projectSourceCulture;
        private readonly CultureInfo _projectTargetCulture;
        private readonly List<ISegmentPair> _sentenceQueue;
        private readonly List<string> _taskIds;
        private readonly int _batchSize;
        private readonly string _fileId;

        public BilingualContentProcessor(
            List<RevisionTrackingInfo> changeTrackingData,
            string fileId,
            bool revisionAware,
            CultureInfo projectSourceCulture,
            CultureInfo projectTargetCulture,
            Func<List<string>, BatchProgressInfo, IDocumentItemFactory, Sdl.FileTypeSupport.Framework.NativeApi.IPropertiesFactory, List<ISegmentPair>, System.Threading.Tasks.Task> translationCallback)
        {
            // A null list becomes empty, so with revision awareness on no segment matches and
            // nothing is queued.
            _changeTrackingData = changeTrackingData ?? new List<RevisionTrackingInfo>();
            _fileId = fileId;
            _revisionAware = revisionAware;
            _projectSourceCulture = projectSourceCulture;
            _projectTargetCulture = projectTargetCulture;
            _translationCallback = translationCallback;
            _sentenceQueue = new List<ISegmentPair>();
            _taskIds = new List<string>();
            // Uses the worker's maximum batch size when it is positive, otherwise 50; for example,
            // a maximum of 0 gives batches of 50 pairs.
            _batchSize = Translation.Workflow.QaTranslationWorker.MaxBatchSize > 0 ? Translation.Workflow.QaTranslationWorker.MaxBatchSize : 50;
        }

        private readonly bool _revisionAware;
        private int _batchNo;

        /// <summary>
        /// Queues the segment pairs of each text unit; with revision awareness only the segments
        /// that have tracked revisions of this file are queued.
        /// </summary>
        public override void ProcessParagraphUnit(IParagraphUnit paragraphUnit)
        {
            if (!paragraphUnit.IsStructure)
            {
                foreach (ISegmentPair pair in paragraphUnit.SegmentPairs)
                {
                    // With revision awareness on, a pair is kept only when some tracked revision
                    // has the same segment id and a file path equal to this file id, ignoring
                    // case.
                    if (_revisionAware && !_changeTrackingData.Exists(r => r.SegmentID == pair.Properties.Id.Id && string.Equals(r.SdlXliffFilePath, _fileId, StringComparison.OrdinalIgnoreCase)))
                        continue;
                    _sentenceQueue.Add(pair);
                    // Ids are added in step with the queue, so index i of both lists refers to the
                    // same pair.
                    _taskIds.Add(pair.Properties.Id.Id);
                    if (_sentenceQueue.Count >= _batchSize)
                        Task.Run(() => SendBatchAsync()).GetAwaiter().GetResult();
                }
            }
            base.ProcessParagraphUnit(paragraphUnit);
        }

        public override void FileComplete()
        {
            // If the pair count is an exact multiple of the batch size, the queue is already empty
            // here and no batch is sent with LastBatch set.
            if (_sentenceQueue.Count > 0)
                Task.Run(() => RunBatchAsync()).GetAwaiter().GetResult();

            base.FileComplete();
        }

        private async Task SendBatchAsync(bool lastbatch = false)
        {
            // Copies are taken first because FlushAsync clears the shared lists; passing the lists
            // themselves would hand the callback empty lists.
            var batch = new List<ISegmentPair>(_sentenceQueue);
            var taskIds = new List<string>(_taskIds);
            await FlushAsync();
            // Batch numbers start at 1 and rise across the whole file; FileName is the last path
            // part of the file id.
            var info = new BatchProgressInfo { BatchNo = ++_batchNo, FileName = System.IO.Path.GetFileName(_fileId), LastBatch = lastbatch };
            await _translationCallback(taskIds, info, ItemFactory, ItemFactory.PropertiesFactory, batch);
        }

        private Task FlushAsync()
        {
            _sentenceQueue.Clear();
            _taskIds.Clear();
            return Task.CompletedTask;
        }

        private System.Threading.Tasks.Task RunBatchAsync() => SendBatchAsync(true);
    }
}
