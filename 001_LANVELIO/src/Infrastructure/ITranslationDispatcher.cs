using System.Threading.Tasks;
using LANVELIO.AI.PrimeTranslate.Models;
using PrimeTranslatePlugin;

namespace Infrastructure
{
    internal interface ITranslationDispatcher
    {
         Task DispatchTranslationAsync(QAData qaData, bool doWeToSetFont, string targetFont, PrimeAiTranslator iResourcesTarget);

         /// <summary>
         /// needConfirmation defaults to true, so callers that omit it pass true.
         /// </summary>
         Task DispatchQaDataAsync(QAData qaData, bool needConfirmation = true);
    }
}
