/*
 * Collects translatable segment pairs from bilingual paragraph units as they stream through, and
 * passes them in batches to a caller-supplied async callback. A batch is sent when adding the next
 * segment would go over the character limit, or when the segment count reaches the worker's batch
 * size. Any segments still pending when the file completes go out as the final batch. Each send
 * copies and clears the pending list, resets the character tally, numbers the batch and waits for
 * the callback's task to finish. Batches are therefore handled one at a time, in document order.
 */
using System;
using System.Collections.Generic;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Sdl.FileTypeSupport.Framework.NativeApi;
using System.Threading.Tasks;

namespace TranslationBatching
{
    /// <summary>
    /// Processes bilingual content in batches for efficient translation
    /// </summary>
    partial class BatchTranslationProcessor : Sdl.FileTypeSupport.Framework.BilingualApi.AbstractBilingualContentProcessor
    {
        
        private string SourceFilePath { get; set; }
        
        private string CurrentFileName { get; set; }
        
        private int _maxBatchCharacters;
        
        private readonly LANVELIO.AI.PrimeTranslate.Models.QAData _qaData;
        private readonly Dictionary<string, string> _metadata;
        
        /// <summary>
        /// Called once per batch with the QA data, the batch info, the item and properties
        /// factories, the batch's segments and the metadata dictionary.
        /// </summary>
        private readonly System.Func<LANVELIO.AI.PrimeTranslate.Models.QAData, LANVELIO.AI.PrimeTranslate.Services.Translation.BatchProgressInfo, 
                                   Sdl.FileTypeSupport.Framework.BilingualApi.IDocumentItemFactory, 
                                   Sdl.FileTypeSupport.Framework.NativeApi.IPropertiesFactory, 
                                   List<Sdl.FileTypeSupport.Framework.BilingualApi.ISegmentPair>, 
                                   Dictionary<string, string>, 
                                   Task> _translateBatchCallback;
                                   
        private readonly System.Globalization.CultureInfo _sourceLanguage;
        private readonly System.Globalization.CultureInfo _targetLanguage;
        
        /// <summary>
        /// Holds only the segments of the batch still being filled; SendBatch empties it after
        /// every send.
        /// </summary>
        private readonly List<Sdl.FileTypeSupport.Framework.BilingualApi.ISegmentPair> _allSegments;
        /// <summary>
        /// A value of zero or less turns off the count limit, leaving only the character limit.
        /// </summary>
        private readonly int _batchSize;
        
        private global::TranslationDtos.TranslationBridge.TranslationStartPayload _startPayload;
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public BatchTranslationProcessor(
            LANVELIO.AI.PrimeTranslate.Models.QAData qaData, 
            string sourceFile, 
            global::TranslationDtos.TranslationBridge.TranslationStartPayload req,
            Dictionary<string, string> metadata,
            System.Globalization.CultureInfo sourceLanguage,
            System.Globalization.CultureInfo targetLanguage,
            System.Func<LANVELIO.AI.PrimeTranslate.Models.QAData, LANVELIO.AI.PrimeTranslate.Services.Translation.BatchProgressInfo, 
                Sdl.FileTypeSupport.Framework.BilingualApi.IDocumentItemFactory,
                Sdl.FileTypeSupport.Framework.NativeApi.IPropertiesFactory,
                List<Sdl.FileTypeSupport.Framework.BilingualApi.ISegmentPair>,
                Dictionary<string, string>,
                Task> translateBatchCallback)
        {
            _qaData = qaData;
            SourceFilePath = sourceFile;
            CurrentFileName = System.IO.Path.GetFileName(sourceFile);
            _startPayload = req;
            _metadata = metadata;
            _sourceLanguage = sourceLanguage;
            _targetLanguage = targetLanguage;
            _translateBatchCallback = translateBatchCallback;
            _allSegments = new List<ISegmentPair>();
            // A batch closes at the worker's segment count or at the configured characters per request.
            _batchSize = global::Translation.Workflow.QaTranslationWorker.MaxBatchSize;
            // Falls back to 50000 when qaData, its AIConfiguration or the configured value is
            // null.
            _maxBatchCharacters = qaData?.AIConfiguration?.MaxCharsPerRequest ?? 50000;
        }

        /// <summary>
        /// Starts at 0 and is pre-incremented in SendBatch, so batches are numbered 1, 2, 3 and so
        /// on.
        /// </summary>
        private int _batchNo;

        /// <summary>
        /// Sum of the source text lengths of the segments in _allSegments.
        /// </summary>
        private int _pendingCharacters;
        
        /// <summary>
        /// Process a paragraph unit, adding it to the current batch or 
        /// processing the batch if maximum size is reached
        /// </summary>
        /// <param name="paragraphUnit">The paragraph unit to process</param>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void ProcessParagraphUnit(IParagraphUnit paragraphUnit)
        {
            // Structure units add nothing to a batch but still reach the base call below.
            if (!paragraphUnit.IsStructure)
            {
                foreach (ISegmentPair pair in paragraphUnit.SegmentPairs)
                {
                    if (!ShouldTranslate(pair))
                    {
                        continue;
                    }
                    int characters = pair.Source.ToString().Length;
                    // With a limit of 50000, 49000 pending and a 2000-character segment, the
                    // pending batch is sent first and this segment starts the next one. The Count
                    // check means an oversized segment is never preceded by an empty send; it
                    // forms a batch of its own.
                    if (_allSegments.Count > 0 && _pendingCharacters + characters > _maxBatchCharacters)
                    {
                        SendBatch(false);
                    }
                    _allSegments.Add(pair);
                    _pendingCharacters += characters;
                    // Checked after adding, so with a batch size of 20 the 20th segment triggers
                    // the send.
                    if (_batchSize > 0 && _allSegments.Count >= _batchSize)
                    {
                        SendBatch(false);
                    }
                }
            }
            base.ProcessParagraphUnit(paragraphUnit);
        }

        private void SendBatch(bool lastBatch)
        {
            // The callback gets its own list, so the Clear below does not empty it; the segment
            // pair objects themselves are shared.
            var batch = new List<ISegmentPair>(_allSegments);
            _allSegments.Clear();
            _pendingCharacters = 0;
            var info = new LANVELIO.AI.PrimeTranslate.Services.Translation.BatchProgressInfo { BatchNo = ++_batchNo, FileName = CurrentFileName, LastBatch = lastBatch };
            // The callback starts on a thread-pool thread, and GetResult blocks this thread until
            // the returned task completes, rethrowing any exception it ends with.
            System.Threading.Tasks.Task.Run(() => _translateBatchCallback(_qaData, info, ItemFactory, ItemFactory.PropertiesFactory, batch, _metadata)).GetAwaiter().GetResult();
        }

        private Task ProcessFinalBatchAsync()
        {
            // Marks the remaining segments as the last batch; the send is synchronous, so an
            // already-completed task is returned.
            SendBatch(true);
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Process the remaining batch when file processing is complete
        /// </summary>
        public override void FileComplete()
        {
            // Nothing is sent when no segments are pending. This includes a file with no
            // translatable segments, and a file whose last segment filled a batch exactly; in that
            // case no batch with LastBatch set is sent for it.
            if (_allSegments.Count > 0)
            {
                System.Threading.Tasks.Task.Run(() => ProcessFinalBatchAsync()).GetAwaiter().GetResult();
            }
            
            base.FileComplete();
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool ShouldTranslate(ISegmentPair pair)
        {
            // Locked, reviewed and exact-match segments are left as they are where the user's options say so.
            var options = global::Translation.Workflow.QaTranslationWorker.UserSettings.Options;
            // A missing target or a source that is empty or only whitespace always excludes the
            // pair. A null TranslationOrigin makes the match comparison false, so such pairs are
            // not skipped as exact matches.
            return pair.Target != null
                && !(options.IgnoreLocked && pair.Properties.IsLocked)
                && !(options.IgnoreReviewed && pair.Properties.ConfirmationLevel >= Sdl.Core.Globalization.ConfirmationLevel.ApprovedTranslation)
                && !(options.IgnoreExactMatches && pair.Properties.TranslationOrigin?.MatchPercent >= 100)
                && pair.Source.ToString().Trim().Length > 0;
        }

    }
}
