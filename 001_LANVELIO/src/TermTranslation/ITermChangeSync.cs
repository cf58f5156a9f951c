/*
 * Declares an asynchronous contract for applying a set of term changes to translatable files
 * through a store.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using ITranslationFileStore = TranslationDtos.TranslationBridge;

namespace TermTranslation
{
    internal interface ITermChangeSync
    {
         /// <summary>
         /// The store type is the TranslationBridge alias, and the file DTO is nested in it.
         /// </summary>
         Task ApplyTermChanges(IEnumerable<LANVELIO.AI.PrimeTranslate.Services.Terms.TermChangeItem> termChanges, IList<ITranslationFileStore.TranslatableFileDto> files, ITranslationFileStore fileStore);
    }
}
