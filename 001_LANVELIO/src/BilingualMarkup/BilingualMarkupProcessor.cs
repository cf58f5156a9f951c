using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LANVELIO.AI.PrimeTranslate;
using LANVELIO.AI.PrimeTranslate.Models;
using LANVELIO.AI.PrimeTranslate.Services.Export;
using Sdl.FileTypeSupport.Framework.BilingualApi;

namespace BilingualMarkup
{
    internal class BilingualMarkupProcessor : AbstractBilingualContentProcessor
    {
        private static string processorId = "EXMPDG";
        private static string processorName = "Example Bilingual DocGen";
        public static string emptyText = string.Empty;
        public static string lineBreak = "\n";
        public static string markerStart = "\u3010";
        public static string markerEnd = "\u3011";
        private bool addSpacing;
        private bool addMarkers;
        private readonly StringBuilder documentText = new StringBuilder();

        /// <summary>
        /// Layout, colour and source position of the bilingual text.
        /// </summary>
        public BilingualExportOptions Options { get; set; } = new BilingualExportOptions();

        /// <summary>
        /// The bilingual text so far: each unit's target with its source put in, one unit a line.
        /// </summary>
        public string GetText()
        {
            return documentText.ToString();
        }

        /// <summary>
        /// Between source and target: a tab side by side, else a line break, with an empty line
        /// between them when AddSpacing is on.
        /// </summary>
        private string GetSeparator()
        {
            if (Options.LayoutMode == BilingualLayoutMode.SideBySide)
            {
                return "\t";
            }
            return AddSpacing ? lineBreak + lineBreak : lineBreak;
        }

        public bool AddSpacing
        {
            get
            {
                return addSpacing;
            }
            set
            {
                addSpacing = value;
            }
        }

        public bool AddMarkers
        {
            get
            {
                return addMarkers;
            }
            set
            {
                addMarkers = value;
            }
        }

        private string ExtractText(IParagraph paragraph)
        {
            // A null paragraph gives an empty string, which InsertText then skips.
            if (paragraph == null)
            {
                return string.Empty;
            }
            return new PlainTextExtractor(paragraph).Text();
        }

        private void InsertText(string text, ISegment targetSegment, ISegment sourceSegment, bool option)
        {
            // Blank or whitespace-only text inserts nothing.
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }
            // option: the text goes before the segment's content, else after it.
            try
            {
                targetSegment.Insert(option ? 0 : targetSegment.Count, ItemFactory.CreateText(ItemFactory.PropertiesFactory.CreateTextProperties(text)));
            }
            catch (Exception)
            {
            }
        }

        public override void ProcessParagraphUnit(IParagraphUnit paragraphUnit)
        {
            // Every unit reaches the base call, structure units included. Only content units get
            // the extra processing.
            base.ProcessParagraphUnit(paragraphUnit);
            if (paragraphUnit.IsStructure)
            {
                return;
            }
            this.AddSourceToTarget(paragraphUnit);
        }

        /// <summary>
        /// Puts the unit's source text into its target, before the first target segment or after
        /// the last one as SourcePos says, with the layout's separator; AddMarkers marks the side
        /// the colour option highlights. A unit with no target text gets its source alone.
        /// </summary>
        private void AddSourceToTarget(IParagraphUnit paragraphUnit)
        {
            List<ISegmentPair> pairs = paragraphUnit.SegmentPairs.ToList();
            if (pairs.Count == 0)
            {
                return;
            }
            string source = ExtractText(paragraphUnit.Source);
            bool hasTarget = !string.IsNullOrWhiteSpace(ExtractText(paragraphUnit.Target));
            if (AddMarkers && Options.ColorMode == BilingualColorMode.HighlightSource)
            {
                source = markerStart + source + markerEnd;
            }
            if (AddMarkers && hasTarget && Options.ColorMode == BilingualColorMode.HighlightTarget)
            {
                InsertText(markerStart, pairs[0].Target, pairs[0].Source, true);
                InsertText(markerEnd, pairs[pairs.Count - 1].Target, pairs[pairs.Count - 1].Source, false);
            }
            if (Options.SourcePos == BilingualSourcePos.SourceBeforeTarget)
            {
                InsertText(hasTarget ? source + GetSeparator() : source, pairs[0].Target, pairs[0].Source, true);
            }
            else
            {
                InsertText(hasTarget ? GetSeparator() + source : source, pairs[pairs.Count - 1].Target, pairs[pairs.Count - 1].Source, false);
            }
            documentText.Append(ExtractText(paragraphUnit.Target)).Append(lineBreak);
            if (AddSpacing)
            {
                documentText.Append(lineBreak);
            }
        }
    }
}
