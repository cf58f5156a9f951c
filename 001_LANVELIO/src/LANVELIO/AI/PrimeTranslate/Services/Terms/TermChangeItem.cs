/*
 * Holds one term change: the source term, the translations it had, and the one replacing them. The
 * old-translation list starts empty, so callers can add to it at once, though the setter may
 * replace it, even with null.
 */
using System.Collections.Generic;

namespace LANVELIO.AI.PrimeTranslate.Services.Terms
{
    internal class TermChangeItem
    {
        private string source;

        private List<string> oldTranslations;

        private string newTranslation;

        public TermChangeItem()
        {
            oldTranslations = new List<string>();
        }

        public string Source
        {
            get { return source; }
            set
            {
                source = value;
            }
        }

        public List<string> OldTranslations
        {
            get { return oldTranslations; }
            set
            {
                oldTranslations = value;
            }
        }

        public string NewTranslation
        {
            get { return newTranslation; }
            set
            {
                newTranslation = value;
            }
        }
    }
}
