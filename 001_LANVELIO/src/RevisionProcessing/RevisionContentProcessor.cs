using static RevisionTracking.RevisionTrackingService;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Sdl.FileTypeSupport.Framework.NativeApi;
using LANVELIO.AI.PrimeTranslate.Models;
using LANVELIO.AI.PrimeTranslate.Services.Translation;
using RevisionIndexing;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace RevisionProcessing
{
    internal partial class RevisionContentProcessor : AbstractBilingualContentProcessor
    {
        private string _currentFileName;
        private string _currentText;
        private readonly string _filePath;
        private int _currentBatchLength;
        private readonly List<RevisionTrackingInfo> _revisions;
        public RevisionIndex Index;
        private readonly Func<List<string>, BatchProgressInfo, IDocumentItemFactory, IPropertiesFactory, List<ISegmentPair>, Task> _sendBatch;
        private readonly CultureInfo _sourceCulture;
        private readonly CultureInfo _targetCulture;
        private readonly List<ISegmentPair> _pendingSegmentPairs;
        private readonly List<string> _pendingTexts;
        private readonly int _batchSize;

        /// <summary>
        /// Pairs still pending at the end of the file are sent before base.FileComplete runs.
        /// </summary>
        public override void FileComplete()
        {
            if (_pendingSegmentPairs.Count > 0)
            {
                // FinishAsync runs on the thread pool and is waited on synchronously because this
                // override cannot be async; GetResult rethrows the original exception.
                Task task = Task.Run(FinishAsync);
                task.GetAwaiter().GetResult();
            }
            base.FileComplete();
        }
    }
}
