// Stand-in for the Trados Studio SDK assembly Sdl.LanguagePlatform.Core: the segments (text and tags) that
// translation memories store, and the recognizer flags a translation memory is created with.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Sdl.LanguagePlatform.Core
{
    public abstract class SegmentElement
    {
    }

    public class Text : SegmentElement
    {
        public Text(string value)
        {
            Value = value;
        }

        public string Value { get; set; }

        public override string ToString() => Value;
    }

    public enum TagType
    {
        Start,
        End,
        Standalone,
        TextPlaceholder,
        LockedContent
    }

    /// <summary>An inline tag; a start and its end tag share an Anchor.</summary>
    public class Tag : SegmentElement
    {
        public Tag()
        {
        }

        public Tag(TagType type, string tagId, int anchor)
        {
            Type = type;
            TagID = tagId;
            Anchor = anchor;
        }

        public TagType Type { get; set; }
        public string TagID { get; set; }
        public int Anchor { get; set; }

        /// <summary>Text the tag stands for, such as the value of a text placeholder.</summary>
        public string TextEquivalent { get; set; }

        public override string ToString() => Type == TagType.End ? "</" + Anchor + ">" : Type == TagType.Start ? "<" + Anchor + ">" : "<" + Anchor + "/>";
    }

    /// <summary>A sequence of text runs and tags in one culture.</summary>
    public class Segment
    {
        public Segment()
        {
        }

        public Segment(CultureInfo culture)
        {
            Culture = culture;
        }

        public CultureInfo Culture { get; set; }

        public List<SegmentElement> Elements { get; } = new List<SegmentElement>();

        public IEnumerable<Tag> Tags => Elements.OfType<Tag>();

        /// <summary>Appends text, joining it to a text run that ends the segment.</summary>
        public void Add(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;
            if (Elements.Count > 0 && Elements[Elements.Count - 1] is Text last)
                last.Value += text;
            else
                Elements.Add(new Text(text));
        }

        public void Add(Tag tag) => Elements.Add(tag);

        public void Add(SegmentElement element)
        {
            if (element is Text text)
                Add(text.Value);
            else
                Elements.Add(element);
        }

        public void Clear() => Elements.Clear();

        /// <summary>The segment's text with the tags left out, except text placeholders, which give their text.</summary>
        public string ToPlain()
        {
            var builder = new StringBuilder();
            foreach (var element in Elements)
            {
                if (element is Text text)
                    builder.Append(text.Value);
                else if (element is Tag tag && tag.Type == TagType.TextPlaceholder)
                    builder.Append(tag.TextEquivalent);
            }
            return builder.ToString();
        }

        public Segment Duplicate()
        {
            var copy = new Segment(Culture);
            foreach (var element in Elements)
                copy.Elements.Add(element is Text text ? new Text(text.Value) : element is Tag tag ? new Tag(tag.Type, tag.TagID, tag.Anchor) { TextEquivalent = tag.TextEquivalent } : element);
            return copy;
        }

        public override string ToString() => string.Concat(Elements.Select(e => e.ToString()));
    }
}

namespace Sdl.LanguagePlatform.Core.Tokenization
{
    /// <summary>Which kinds of placeables a translation memory recognizes.</summary>
    [Flags]
    public enum BuiltinRecognizers
    {
        RecognizeNone = 0,
        RecognizeDates = 1,
        RecognizeTimes = 2,
        RecognizeNumbers = 4,
        RecognizeAcronyms = 8,
        RecognizeVariables = 16,
        RecognizeMeasurements = 32,
        RecognizeAll = 63
    }
}
