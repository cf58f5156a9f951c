/*
 * Holds the state for tagging one segment: the segment, an item factory, the language pair, an
 * index and offset into a list of text items, and revision entries. Publicly it gives access to
 * the active segment and two static names.
 */
using System.Collections.Generic;
using System.Net.Http;

using LANVELIO.AI.PrimeTranslate.Utilities;

using Serialization;

using Sdl.Core.Globalization;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Sdl.LanguagePlatform.Core;
using Sdl.LanguagePlatform.TranslationMemory;
using Sdl.LanguagePlatform.TranslationMemoryApi;
using Sdl.ProjectAutomation.FileBased;
using Sdl.Terminology.TerminologyProvider.Core;

namespace SegmentTagging
{
    internal class SegmentTagger
    {
        public static string ApplicationName = "LANVELIO.AI";
        public static string SegmentLevelKey = "LANVELIO.AI SEGLVL";
        private ISegment segment;
        private IDocumentItemFactory itemFactory;
        private Language sourceLanguage;
        private Language targetLanguage;
        private int index;
        private int offset;
        private List<IText> textItems;

        public ISegment ActiveSegment()
        {
            return this.activeSegment;
        }

        private ISegment activeSegment;

        /// <summary>
        /// The entries are value-type items, so reading one from the list gives a copy; a changed
        /// copy must be stored back by its index.
        /// </summary>
        private List<RevisionInfoNode> revisions;
    }
}
