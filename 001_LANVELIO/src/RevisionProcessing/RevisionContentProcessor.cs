/*
 * Looks up each segment pair of one file in a revision index by its segment ID and source plain
 * text. It collects the pairs whose revision has status Reviewed, together with the revised text.
 * Pending pairs go to the sendBatch callback, with a batch number counted from 1, each time
 * batchSize of them have gathered and once more at FileComplete, blocking until each batch is
 * handed on. WriteTarget is the static helper that puts such a markup text back into a target
 * segment.
 */
using static RevisionTracking.RevisionTrackingService;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Sdl.FileTypeSupport.Framework.NativeApi;
using LANVELIO.AI.PrimeTranslate.Models;
using LANVELIO.AI.PrimeTranslate.Services.Translation;
using RevisionIndexing;
using Proofreading;
using SegmentConversion;
using SegmentTagging2;
using Sdl.LanguagePlatform.Core;
using System.Linq;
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
        private int _batchNo;

        /// <summary>
        /// Finds the accepted revisions (status Reviewed) of one file's segment pairs and hands the
        /// pairs on with their revised text, in batches of batchSize.
        /// </summary>
        public RevisionContentProcessor(string filePath, List<RevisionTrackingInfo> revisions, CultureInfo sourceCulture, CultureInfo targetCulture, int batchSize, Func<List<string>, BatchProgressInfo, IDocumentItemFactory, IPropertiesFactory, List<ISegmentPair>, Task> sendBatch)
        {
            _filePath = filePath;
            _currentFileName = System.IO.Path.GetFileName(filePath);
            _revisions = revisions;
            // Keys are not normalized, so the segment ID and source text must match exactly, in
            // case and spacing.
            Index = new RevisionIndex(revisions, false);
            _sourceCulture = sourceCulture;
            _targetCulture = targetCulture;
            _batchSize = batchSize;
            _sendBatch = sendBatch;
            _pendingSegmentPairs = new List<ISegmentPair>();
            _pendingTexts = new List<string>();
        }

        public override void ProcessParagraphUnit(IParagraphUnit paragraphUnit)
        {
            if (!paragraphUnit.IsStructure)
            {
                foreach (ISegmentPair pair in paragraphUnit.SegmentPairs)
                {
                    // The source becomes plain text the same way the proofreading path does it,
                    // and the key joins the segment ID and this text with the separator of
                    // RevisionIndex.GetKey.
                    RevisionTrackingInfo revision = Index.FindRevision(RevisionIndex.GetKey(pair.Properties.Id.Id, ProofreadingContentProcessor.GetPlainText(pair.Source, _sourceCulture)));
                    // A pair is skipped, though still passed on below, if it has no revision, if
                    // its source text no longer matches the recorded one, or if its revision is in
                    // any other status.
                    if (revision == null || revision.CurrentStatus != ItemStatus.Reviewed)
                        continue;
                    // A Reviewed revision with no revised text is sent as an empty string.
                    _currentText = revision.RevisedSegment ?? string.Empty;
                    _pendingSegmentPairs.Add(pair);
                    _pendingTexts.Add(_currentText);
                    _currentBatchLength += _currentText.Length;
                    if (_pendingSegmentPairs.Count >= _batchSize)
                    {
                        Task.Run(FinishAsync).GetAwaiter().GetResult();
                    }
                }
            }
            base.ProcessParagraphUnit(paragraphUnit);
        }

        private async Task FinishAsync()
        {
            var pairs = new List<ISegmentPair>(_pendingSegmentPairs);
            var texts = new List<string>(_pendingTexts);
            _pendingSegmentPairs.Clear();
            _pendingTexts.Clear();
            _currentBatchLength = 0;
            // Same copy-then-clear order as the proofreading path, so the callback owns its lists.
            await _sendBatch(texts, new BatchProgressInfo { BatchNo = ++_batchNo, FileName = _currentFileName }, ItemFactory, ItemFactory?.PropertiesFactory, pairs);
        }

        /// <summary>
        /// Writes a markup text (SegmentTagger) into the target segment: its text, and copies of the
        /// tags of tagSource (the target's own when null) where the text names them.
        /// </summary>
        public static void WriteTarget(ISegment target, string markupText, CultureInfo culture, IDocumentItemFactory itemFactory, ISegment tagSource = null)
        {
            // With tagSource null, the converter reads the target's own tags here, before
            // target.Clear below empties it.
            var converter = new SegmentConverter(tagSource ?? target, culture);
            var tagger = new SegmentTagger(converter.GetSegment(), true);
            tagger.GetPlainText();
            // Parses the markup text into a flat list of text and tag elements in the given
            // culture.
            Segment revised = tagger.ParseSegment(markupText, culture);
            target.Clear();
            // The top of the stack is where new content goes: the target, or the innermost tag
            // pair that is still open.
            var containers = new Stack<IAbstractMarkupDataContainer>();
            containers.Push(target);
            foreach (SegmentElement element in revised.Elements)
            {
                if (element is Text text)
                {
                    containers.Peek().Add(itemFactory.CreateText(itemFactory.PropertiesFactory.CreateTextProperties(text.Value)));
                }
                else if (element is Tag tag && tag.Type == TagType.End)
                {
                    // An end tag closes the innermost open pair; the target itself is never
                    // popped, so an unmatched end tag is ignored.
                    if (containers.Count > 1)
                        containers.Pop();
                }
                else if (element is Tag markupTag && converter.GetMarkupItem(markupTag) != null)
                {
                    // Tags the converter cannot map back to a markup item of the tag source are
                    // dropped; the rest are added as clones, so the tag source keeps its own
                    // items.
                    var copy = (IAbstractMarkupData)converter.GetMarkupItem(markupTag).Clone();
                    containers.Peek().Add(copy);
                    if (copy is ITagPair pair)
                    {
                        // The clone of a tag pair comes with its content, which is cleared so that
                        // only the elements that follow in the markup fill it, up to its end tag.
                        pair.Clear();
                        containers.Push(pair);
                    }
                }
            }
        }

        public override void FileComplete()
        {
            // Sends the last, shorter batch; nothing is sent when no pair of the file was
            // collected.
            if (_pendingSegmentPairs.Count > 0)
            {
                Task.Run(FinishAsync).GetAwaiter().GetResult();
            }
            base.FileComplete();
        }
    }
}
