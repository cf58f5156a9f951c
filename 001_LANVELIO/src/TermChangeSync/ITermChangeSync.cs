using System.Collections.Generic;
using System.Threading.Tasks;
using TranslationDtos;
using LANVELIO.AI.PrimeTranslate.Services.Terms;

namespace TermChangeSync
{
    internal interface ITermChangeSync
    {
        /// <summary>
        /// Takes the term changes as a sequence, plus the file list and the bridge they report to.
        /// </summary>
        Task SyncTermChangesAsync(IEnumerable<TermChangeItem> changes, IList<TranslationBridge.TranslatableFileDto> files, TranslationBridge bridge);
    }
}
