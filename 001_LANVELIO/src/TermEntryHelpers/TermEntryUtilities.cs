using LANVELIO.AI.PrimeTranslate.Services.Terms;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace TermEntryHelpers;

internal class TermEntryUtilities
{
    private static readonly string defaultHash;

    /// <summary>
    /// One entry per source text, in the order first met; the target terms of later duplicates
    /// are merged into the first.
    /// </summary>
    public static List<TermEntry> RemoveDuplicateTerms(List<TermEntry> entries)
    {
        List<TermEntry> result = new List<TermEntry>();
        foreach (TermEntry entry in entries)
        {
            TermEntry first = result.Find(new TextMatchPredicate { target = entry }.MatchesText);
            if (first == null)
            {
                result.Add(entry);
            }
            else if (!ReferenceEquals(first, entry))
            {
                MergeTerms(first, entry);
            }
        }
        return result;
    }

    /// <summary>
    /// Adds the source's target terms that the target lacks (a term found in both keeps a
    /// forbidden or preferred mark from either), and keeps the higher score.
    /// </summary>
    private static void MergeTerms(TermEntry target, TermEntry source)
    {
        foreach (TermEntry term in source.Terms)
        {
            TermEntry same = target.Terms.Find(new TextMatchPredicate { target = term }.MatchesText);
            if (same == null)
            {
                target.Terms.Add(term);
            }
            else
            {
                same.IsForbidden |= term.IsForbidden;
                same.IsPreferred |= term.IsPreferred;
            }
        }
        target.Score = Math.Max(target.Score, source.Score);
        if (target.ConceptHash == defaultHash)
        {
            target.ConceptHash = source.ConceptHash;
        }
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
