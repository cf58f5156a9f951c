using System.Text;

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

        public string GetText()
        {
            return this.text.ToString();
        }
    }
}
