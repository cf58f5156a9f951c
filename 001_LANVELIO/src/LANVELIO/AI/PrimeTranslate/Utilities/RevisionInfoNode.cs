/*
 * Holds one revision entry: a revision type paired with its text, as a mutable value type whose
 * properties only read and write the two backing fields.
 */
using LANVELIO.AI.PrimeTranslate.Models;
using LANVELIO.AI.PrimeTranslate.Services;

using Sdl.Core.Globalization;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Sdl.LanguagePlatform.Core;
using Sdl.LanguagePlatform.TranslationMemoryApi;
using Sdl.ProjectAutomation.FileBased;

namespace LANVELIO.AI.PrimeTranslate.Utilities
{
    internal struct RevisionInfoNode
    {
        private RevisionTypeEnum revType;
        private string text;

        public RevisionTypeEnum RevType
        {
            get => revType;
            set => revType = value;
        }

        public string Text
        {
            get => text;
            set => text = value;
        }

        /// <summary>
        /// The call to this() zeroes both fields first, which lets the body assign through the
        /// properties instead of the fields directly.
        /// </summary>
        public RevisionInfoNode(RevisionTypeEnum revtype, string txt) : this()
        {
            this.RevType = revtype;
            this.Text = txt;
        }
    }
}
