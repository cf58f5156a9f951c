using System.Threading.Tasks;
using LANVELIO.AI.PrimeTranslate.Models;
using PrimeTranslatePlugin;

namespace Infrastructure
{
    internal interface ITranslationDispatcher
    {
         Task DispatchTranslationAsync(QAData qaData, bool bilingual, string domains, PrimeAiTranslator translator);

         /// <summary>
         /// autosave defaults to true, so callers that omit it pass true.
         /// </summary>
         Task DispatchQaDataAsync(QAData qaData, bool autosave = true);
    }
}
