/*
 * ApplyToFile filters the changes, then a single converter parse streams every paragraph unit
 * through TermChangeProcessor, which edits target text items in place and counts segments. The
 * converter's output path is the input path. WholeWords builds the boundary-aware pattern used
 * both for the source test and for each replacement.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using LANVELIO.AI.PrimeTranslate;
using LANVELIO.AI.PrimeTranslate.Models;
using LANVELIO.AI.PrimeTranslate.Services.Terms;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Sdl.FileTypeSupport.Framework.Core.Utilities.IntegrationApi;

using Newtonsoft.Json;

namespace TermChanges
{
    /// <summary>
    /// Writes changed term translations into a bilingual file: in each segment whose source holds
    /// the term (whole words, letter case ignored), every old translation in the target's text
    /// becomes the new translation. The file is saved only when a target changed.
    /// </summary>
    internal static class TermChangeHelper
    {
        /// <summary>
        /// Returns the number of target segments changed.
        /// </summary>
        public static int ApplyToFile(string filePath, IEnumerable<TermChangeItem> changes)
        {
            // Changes with an empty term or an empty new translation are dropped; an empty pattern
            // would match every segment.
            var processor = new TermChangeProcessor(changes.Where(c => !string.IsNullOrEmpty(c.Source) && !string.IsNullOrEmpty(c.NewTranslation)).ToList());
            var converter = DefaultFileTypeManager.CreateInstance(true).GetConverterToDefaultBilingual(filePath, filePath, null);
            converter.AddBilingualProcessor(processor);
            converter.Parse();
            return processor.ChangedSegments;
        }

        private static Regex WholeWords(string text)
        {
            // A guard is added only where the text starts or ends with a word character. For
            // example, "cat" becomes (?<!\w)cat(?!\w) and so misses "concat", while "C++" becomes
            // (?<!\w)C\+\+ with no trailing guard.
            return new Regex((Regex.IsMatch(text, @"^\w") ? @"(?<!\w)" : "") + Regex.Escape(text) + (Regex.IsMatch(text, @"\w$") ? @"(?!\w)" : ""), RegexOptions.IgnoreCase);
        }

        private class TermChangeProcessor : AbstractBilingualContentProcessor
        {
            private readonly List<TermChangeItem> changes;

            public TermChangeProcessor(List<TermChangeItem> changes)
            {
                this.changes = changes;
            }

            public int ChangedSegments { get; private set; }

            public override void ProcessParagraphUnit(IParagraphUnit paragraphUnit)
            {
                // Segments without a target are skipped and are not counted.
                foreach (ISegmentPair pair in paragraphUnit.SegmentPairs.Where(p => p.Target != null))
                {
                    string source = new PlainTextExtractor(pair.Source).Text();
                    bool changed = false;
                    foreach (TermChangeItem change in changes.Where(c => WholeWords(c.Source).IsMatch(source)))
                    {
                        // Empty old translations, and ones equal to the new translation, are
                        // skipped: the first would match everywhere and the second would change
                        // nothing.
                        foreach (string old in (change.OldTranslations ?? new List<string>()).Where(o => !string.IsNullOrEmpty(o) && o != change.NewTranslation))
                        {
                            // Each text item is searched on its own, so only an old translation
                            // held whole within one item is replaced.
                            foreach (IText text in pair.Target.AllSubItems.OfType<IText>())
                            {
                                // Doubling "$" makes Replace insert it literally; for example,
                                // "$5" is not read as group 5.
                                string replaced = WholeWords(old).Replace(text.Properties.Text, change.NewTranslation.Replace("$", "$$"));
                                changed |= replaced != text.Properties.Text;
                                text.Properties.Text = replaced;
                            }
                        }
                    }
                    // A segment counts once, however many replacements were made in it.
                    ChangedSegments += changed ? 1 : 0;
                }
                // Passing the unit on lets the converter write the edited content out.
                base.ProcessParagraphUnit(paragraphUnit);
            }
        }
    }
}
