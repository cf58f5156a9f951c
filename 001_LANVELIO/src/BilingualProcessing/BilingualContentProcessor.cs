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
using VhN9Y1IPEtHpXKH3xhY.iv4bGrI8JM9SqGPLX9u;
using wx5TE8WBTVgKMF2TKo8;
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
        }

        public override void ProcessParagraphUnit(IParagraphUnit paragraphUnit) { }

        /// <summary>
        /// Segments still queued below the batch size are translated here. This must happen before
        /// base.FileComplete, so the file is completed downstream only after the last batch has
        /// run.
        /// </summary>
        public override void FileComplete()
        {
            if (_sentenceQueue.Count > 0)
                Task.Run(() => RunBatchAsync()).GetAwaiter().GetResult();

            base.FileComplete();
        }

        private async Task SendBatchAsync(bool lastbatch = false) { }
        private async Task FlushAsync() { }
        private async System.Threading.Tasks.Task RunBatchAsync() { }
    }
}
