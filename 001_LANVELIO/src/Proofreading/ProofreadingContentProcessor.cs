/*
 * Walks the paragraph units of one bilingual file, turns the target of each segment pair into
 * plain text and collects pair and text side by side. When the pending pairs reach the batch size
 * or their text reaches the character limit, FinishAsync copies and clears them and awaits the
 * sendBatch callback with a batch number counted from 1. FileComplete sends whatever is left, and
 * the caller is blocked until each batch has been handed on.
 */
using Newtonsoft.Json;
using Sdl.Core.Globalization;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Sdl.FileTypeSupport.Framework.NativeApi;
using Sdl.LanguagePlatform.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using LANVELIO.AI.PrimeTranslate.Models;
using LANVELIO.AI.PrimeTranslate.Services.Translation;
using SegmentConversion;
using SegmentTagging2;
using TranslationDtos;

namespace Proofreading
{
    internal partial class ProofreadingContentProcessor : AbstractBilingualContentProcessor
    {
        private int _currentBatchLength;
        private string _currentFileId;
        private readonly QAData _qaData;
        private readonly CultureInfo _culture;
        private readonly CultureCode _cultureCode;
        /// <summary>
        /// Callback that receives each batch, together with the file path and this processor's
        /// factories.
        /// </summary>
        private readonly Func<QAData, BatchProgressInfo, string, IDocumentItemFactory, IPropertiesFactory, List<ISegmentPair>, List<string>, Task> _sendBatch;
        private readonly string _instruction;
        private readonly List<ISegmentPair> _pendingSegmentPairs;
        private readonly List<string> _pendingTexts;
        private readonly string _fileName;
        private readonly int _batchSize;
        private readonly TranslationBridge.ProofreadingStartPayload _startPayload;
        private readonly int _maxBatchLength;
        private int _batchNo;

        /// <summary>
        /// Collects the segment pairs of one file with their current target text and hands them
        /// on in batches of batchSize pairs (or fewer once their text reaches the QA data's
        /// characters per request).
        /// </summary>
        public ProofreadingContentProcessor(QAData qaData, string filePath, CultureInfo culture, int batchSize, TranslationBridge.ProofreadingStartPayload startPayload, Func<QAData, BatchProgressInfo, string, IDocumentItemFactory, IPropertiesFactory, List<ISegmentPair>, List<string>, Task> sendBatch)
        {
            _qaData = qaData;
            _currentFileId = filePath;
            _fileName = System.IO.Path.GetFileName(filePath);
            _culture = culture;
            _batchSize = batchSize;
            // With no QA data, no AI configuration or a limit of zero or less, the
            // null-conditional comparison is false, and int.MaxValue leaves the batch size as the
            // only limit.
            _maxBatchLength = qaData?.AIConfiguration?.MaxCharsPerRequest > 0 ? qaData.AIConfiguration.MaxCharsPerRequest : int.MaxValue;
            _startPayload = startPayload;
            _sendBatch = sendBatch;
            _pendingSegmentPairs = new List<ISegmentPair>();
            _pendingTexts = new List<string>();
        }

        public override void ProcessParagraphUnit(IParagraphUnit paragraphUnit)
        {
            // Structure units are not collected but are still passed on below.
            if (!paragraphUnit.IsStructure)
            {
                foreach (ISegmentPair pair in paragraphUnit.SegmentPairs)
                {
                    string text = GetPlainText(pair.Target, _culture);
                    _pendingSegmentPairs.Add(pair);
                    _pendingTexts.Add(text);
                    _currentBatchLength += text.Length;
                    // Checked after the text is added, so a batch can go over the limit: with a
                    // limit of 2000, texts of 1900 and 300 go out together as 2200. A batch size
                    // of zero or less sends every pair alone.
                    if (_pendingSegmentPairs.Count >= _batchSize || _currentBatchLength >= _maxBatchLength)
                    {
                        // ProcessParagraphUnit is synchronous, so it waits here for the batch to
                        // be sent, and an exception from the callback surfaces here.
                        Task.Run(FinishAsync).GetAwaiter().GetResult();
                    }
                }
            }
            base.ProcessParagraphUnit(paragraphUnit);
        }

        /// <summary>
        /// Hands the pending pairs on as one batch.
        /// </summary>
        private async Task FinishAsync()
        {
            // The callback gets its own copies, so clearing and refilling the pending lists cannot
            // change a batch it is still working on.
            var pairs = new List<ISegmentPair>(_pendingSegmentPairs);
            var texts = new List<string>(_pendingTexts);
            _pendingSegmentPairs.Clear();
            _pendingTexts.Clear();
            _currentBatchLength = 0;
            var progress = new BatchProgressInfo { BatchNo = ++_batchNo, FileName = _fileName };
            await _sendBatch(_qaData, progress, _currentFileId, ItemFactory, ItemFactory?.PropertiesFactory, pairs, texts);
        }

        public override void FileComplete()
        {
            if (_pendingSegmentPairs.Count > 0)
            {
                Task.Run(FinishAsync).GetAwaiter().GetResult();
            }
            base.FileComplete();
        }

        public static string GetPlainText(ISegment segment, CultureInfo culture)
        {
            if (segment == null)
                return string.Empty;
            Segment displaySegment = new SegmentConverter(segment, culture).GetSegment();
            Language language = new Language(culture);
            // Tabs become spaces, so a\tb comes back as "a b"; whether blanks separate words
            // follows the culture's language.
            return new SegmentTagger(displaySegment, language.UseBlankAsWordSeparator).GetPlainText().Replace("\t", " ");
        }
    }
}
