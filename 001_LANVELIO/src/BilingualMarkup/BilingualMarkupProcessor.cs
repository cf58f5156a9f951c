using System;
using LANVELIO.AI.PrimeTranslate;
using Sdl.FileTypeSupport.Framework.BilingualApi;

namespace BilingualMarkup
{
    internal class BilingualMarkupProcessor : AbstractBilingualContentProcessor
    {
        private static string processorId = "EXMPDG";
        private static string processorName = "Example Bilingual DocGen";
        public static string emptyText = string.Empty;
        public static string lineBreak = "\n";
        private bool addSpacing;
        private bool addMarkers;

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
            return SingletonHolder152.Instance(new PlainTextExtractor(paragraph));
        }

        private void InsertText(string text, ISegment targetSegment, ISegment sourceSegment, bool option)
        {
            // Blank or whitespace-only text inserts nothing.
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }
            text += lineBreak;
            try
            {
                // Position 0 puts the text and its line break before the segment's existing
                // content.
                targetSegment.Insert(0, ItemFactory.CreateText(ItemFactory.PropertiesFactory.CreateTextProperties(text)));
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
            StateHolder159.Instance(this, paragraphUnit);
        }
    }
}
