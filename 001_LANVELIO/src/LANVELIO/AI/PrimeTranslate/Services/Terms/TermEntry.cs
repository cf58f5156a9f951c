/*
 * Holds one term found in a termbase and, for a source term, its target-language terms in Terms,
 * so a single source entry carries all of its translations. Every property is a plain get/set over
 * a backing field. The constructor gives each entry an empty Terms list and a fixed ConceptHash.
 * In the lookup these are filled in, tagged with a file path and scored, and entries with the same
 * text are then merged.
 */
using Sdl.Core.Globalization;
using System.Collections.Generic;

namespace LANVELIO.AI.PrimeTranslate.Services.Terms
{
    public class TermEntry
    {
        private string text;
        private string termbaseName;
        /// <summary>
        /// Set by the lookup, after the search, to the path passed in for the segment.
        /// </summary>
        private string sdlXliffFilePath;
        private CultureCode language;
        private string status;
        /// <summary>
        /// Set when Status equals "Forbidden", ignoring case.
        /// </summary>
        private bool isForbidden;
        /// <summary>
        /// Set when Status equals "Preferred", ignoring case.
        /// </summary>
        private bool isPreferred;
        /// <summary>
        /// For a source entry these are its target terms; a target term keeps the empty list from
        /// the constructor.
        /// </summary>
        private List<TermEntry> terms;
        /// <summary>
        /// The search result's score; merging two entries with the same text keeps the higher one.
        /// </summary>
        private int score;
        private string conceptHash;

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
            }
        }
        public string TermbaseName
        {
            get
            {
                return termbaseName;
            }
            set
            {
                termbaseName = value;
            }
        }
        public string SDLXliffFilePath
        {
            get
            {
                return sdlXliffFilePath;
            }
            set
            {
                sdlXliffFilePath = value;
            }
        }
        public CultureCode Language
        {
            get
            {
                return language;
            }
            set
            {
                language = value;
            }
        }
        public string Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
            }
        }
        public bool IsForbidden
        {
            get
            {
                return isForbidden;
            }
            set
            {
                isForbidden = value;
            }
        }
        public bool IsPreferred
        {
            get
            {
                return isPreferred;
            }
            set
            {
                isPreferred = value;
            }
        }
        public List<TermEntry> Terms
        {
            get
            {
                return terms;
            }
            set
            {
                terms = value;
            }
        }
        public int Score
        {
            get
            {
                return score;
            }
            set
            {
                score = value;
            }
        }
        public string ConceptHash
        {
            get
            {
                return conceptHash;
            }
            set
            {
                conceptHash = value;
            }
        }

        public TermEntry()
        {
            // Every new entry starts with this same fixed value until a caller assigns another.
            ConceptHash = "ef8299c8614f758d983083e0d5ad52f09646d3766215fafd";
            // Terms is non-null from construction on, so code can iterate it or add to it without
            // a check, unless a caller later assigns null.
            Terms = new List<TermEntry>();
        }
    }
}
