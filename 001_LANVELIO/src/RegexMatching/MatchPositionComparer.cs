/*
 * Orders regex matches by where they start in the input, so sorting a list of matches puts them
 * left to right.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using LANVELIO.AI.PrimeTranslate.Models;
using LANVELIO.AI.PrimeTranslate.Utilities;

using Serialization;

using Sdl.Core.Globalization;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Sdl.FileTypeSupport.Framework.Core.Utilities;
using Sdl.LanguagePlatform.Core;
using Sdl.LanguagePlatform.Core.Tokenization;
using Sdl.LanguagePlatform.TranslationMemory;
using Sdl.LanguagePlatform.TranslationMemoryApi;
using Sdl.ProjectAutomation.Core;
using Sdl.ProjectAutomation.FileBased;
using Sdl.Terminology.TerminologyProvider.Core;

namespace RegexMatching
{
    internal class MatchPositionComparer : IComparer<Match>
    {
        public int Compare(Match x, Match y)
        {
            // Only the start index is compared. Two matches at the same position compare equal
            // whatever their lengths, and a null match throws.
            return x.Index.CompareTo(y.Index);
        }
    }
}
