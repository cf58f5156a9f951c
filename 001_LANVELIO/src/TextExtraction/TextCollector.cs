using System.Text;

using LANVELIO.AI.PrimeTranslate;
using Sdl.FileTypeSupport.Framework.BilingualApi;

namespace TextExtraction
{
    /// <summary>
    /// Collects document text during parsing. GetText returns what has been appended so far, or an
    /// empty string if nothing was.
    /// </summary>
    internal class TextCollector : AbstractBilingualContentProcessor
    {
        private readonly StringBuilder text;

        public TextCollector()
        {
            this.text = new StringBuilder();
        }

        /// <summary>
        /// Each text unit gives one line: its source text and its target text, split by a tab.
        /// </summary>
        public override void ProcessParagraphUnit(IParagraphUnit paragraphUnit)
        {
            if (!paragraphUnit.IsStructure)
            {
                this.text.AppendLine(new PlainTextExtractor(paragraphUnit.Source).Text() + "\t" + (paragraphUnit.Target == null ? "" : new PlainTextExtractor(paragraphUnit.Target).Text()));
            }
            base.ProcessParagraphUnit(paragraphUnit);
        }

        public string GetText()
        {
            return this.text.ToString();
        }
    }
}
