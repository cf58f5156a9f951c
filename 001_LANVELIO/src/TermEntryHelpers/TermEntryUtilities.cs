using LANVELIO.AI.PrimeTranslate.Services.Terms;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace TermEntryHelpers;

internal class TermEntryUtilities
{
    private static readonly string defaultHash;

    public static List<TermEntry> RemoveDuplicateTerms(List<TermEntry> entries)
    {
        return null;
    }

    private static void MergeTerms(TermEntry target, TermEntry source)
    {
    }

    static TermEntryUtilities()
    {
        defaultHash = "4832cb3345c57d27b1c914fad7d9b0abcc4adf9e3f7c8fcd";
    }

    private sealed class TextMatchPredicate
    {
        public TermEntry target;

        internal bool MatchesText(TermEntry t)
        {
            // string.Equals is ordinal and case-sensitive; two entries whose Text is null count as
            // a match.
            return string.Equals(t.Text, target.Text);
        }
    }
}
