/*
 * Carries one extracted term and its translation, with its origin, termbase name, SDLXLIFF file
 * path, current status and index in an array.
 */
namespace LANVELIO.AI.PrimeTranslate.Models
{
    internal class ExtractedTerm
    {
        public string Term { get; set; }
        public string Translation { get; set; }
        public TermOrigin Origin { get; set; }
        public string TermbaseName { get; set; }
        public string SdlXliffFilePath { get; set; }
        public ItemStatus CurrentStatus { get; set; }
        public int IndexInArray { get; set; }
    }
}
