/*
 * Declares one async call that turns a GPT task info object into a translation response.
 */
using System.Threading.Tasks;
using LANVELIO.AI.PrimeTranslate.Models;

namespace GptTaskExecution
{
    internal interface ITranslationClient
    {
        Task<PrimeAITranslateResponse> TranslateAsync(PrimeAITranslatorGPTTaskInfo primeAITranslatorGPTTaskInfo);
    }
}
