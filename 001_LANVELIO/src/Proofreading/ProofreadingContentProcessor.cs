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
        private readonly Func<QAData, BatchProgressInfo, string, IDocumentItemFactory, IPropertiesFactory, List<ISegmentPair>, List<string>, Task> _sendBatch;
        private readonly string _instruction;
        private readonly List<ISegmentPair> _pendingSegmentPairs;
        private readonly List<string> _pendingTexts;
        private readonly string _fileName;
        private readonly int _batchSize;
        private readonly TranslationBridge.ProofreadingStartPayload _startPayload;

        /// <summary>
        /// Sends the segment pairs still pending before the base class completes the file.
        /// </summary>
        public override void FileComplete()
        {
            if (_pendingSegmentPairs.Count > 0)
            {
                // Runs the flush on the thread pool and blocks until it ends, because FileComplete
                // is synchronous; GetResult rethrows the flush's own exception rather than an
                // AggregateException.
                Task.Run(FinishAsync).GetAwaiter().GetResult();
            }
            base.FileComplete();
        }

        /// <summary>
        /// Returns an empty string for a null segment.
        /// </summary>
        public static string GetPlainText(ISegment segment, CultureInfo culture)
        {
            if (segment == null)
                return string.Empty;
            Segment displaySegment = new SegmentConverter(segment, culture).GetSegment();
            Language language = new Language(culture);
            // Tabs become single spaces, so "a\tb" yields "a b".
            return new SegmentTagger(displaySegment, language.UseBlankAsWordSeparator).GetPlainText().Replace("\t", " ");
        }
    }
}
