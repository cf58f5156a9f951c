/*
 * Walks a segment's markup tree and joins only its text nodes. Tags and markers drop out, while
 * the text inside tag pairs, other markers, comment markers and locked content is kept. Callers
 * pass the visitor to AcceptVisitor on a segment and then read Text.
 */
using System.Text;
using Sdl.FileTypeSupport.Framework.BilingualApi;

namespace LANVELIO.AI.PrimeTranslate.Integration
{
    /// <summary>
    /// Extracts plain text content from a segment.
    /// </summary>
    internal class SegmentPlainTextVisitor : IMarkupDataVisitor
    {
        /// <summary>
        /// Accumulates across every visit and is never cleared, so a reused visitor returns the
        /// text of every segment it has seen.
        /// </summary>
        private readonly StringBuilder _builder;

        public SegmentPlainTextVisitor()
        {
            _builder = new StringBuilder();
        }

        public string Text => _builder.ToString();

        public void VisitText(IText text)
        {
            if (text == null)
            {
                return;
            }

            // For example, a text node "Hello " followed by a tag pair around "world" yields
            // "Hello world", and the tag itself adds nothing.
            _builder.Append(text.Properties.Text);
        }

        public void VisitTagPair(ITagPair tagPair)
        {
            if (tagPair == null)
            {
                return;
            }

            foreach (var child in tagPair)
            {
                child.AcceptVisitor(this);
            }
        }

        /// <summary>
        /// Placeholders add no characters, so the text on either side of one is joined directly.
        /// </summary>
        public void VisitPlaceholderTag(IPlaceholderTag tag)
        {
        }

        public void VisitSegment(ISegment segment)
        {
            if (segment == null)
            {
                return;
            }

            foreach (var item in segment)
            {
                item.AcceptVisitor(this);
            }
        }

        public void VisitOtherMarker(IOtherMarker marker)
        {
            if (marker == null)
            {
                return;
            }

            foreach (var child in marker)
            {
                child.AcceptVisitor(this);
            }
        }

        public void VisitLockedContent(ILockedContent lockedContent)
        {
            if (lockedContent == null)
            {
                return;
            }

            foreach (var item in lockedContent.Content)
            {
                item.AcceptVisitor(this);
            }
        }

        public void VisitLocationMarker(ILocationMarker location)
        {
        }

        public void VisitCommentMarker(ICommentMarker commentMarker)
        {
            if (commentMarker == null)
            {
                return;
            }

            foreach (var child in commentMarker)
            {
                child.AcceptVisitor(this);
            }
        }

        /// <summary>
        /// Revision markers are not descended into, so any text inside them is left out of Text.
        /// </summary>
        public void VisitRevisionMarker(IRevisionMarker revisionMarker)
        {
        }
    }
}
