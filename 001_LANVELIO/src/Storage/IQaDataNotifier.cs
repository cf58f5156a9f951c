/*
 * Declares an async notification that passes the changed QAData instance.
 */
using System.Threading.Tasks;
using LANVELIO.AI.PrimeTranslate.Models;

namespace Storage
{
    internal interface IQaDataNotifier
    {
        Task NotifyQaDataChanged(QAData qaData);
    }
}
