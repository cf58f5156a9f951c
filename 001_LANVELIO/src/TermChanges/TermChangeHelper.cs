using LANVELIO.AI.PrimeTranslate.Models;
using LANVELIO.AI.PrimeTranslate.Services.Terms;

using Newtonsoft.Json;

namespace TermChanges
{
    internal static class TermChangeHelper
    {
    }
}
