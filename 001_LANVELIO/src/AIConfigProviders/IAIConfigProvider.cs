/*
 * Declares a synchronous source that hands out the current AIConfig.
 */
using LANVELIO.AI.PrimeTranslate.Models;

namespace AIConfigProviders
{
    internal interface IAIConfigProvider
    {
        AIConfig GetAIConfig();
    }
}
