/*
 * Declares async load and save of the QAData object.
 */
using System.Threading.Tasks;
using LANVELIO.AI.PrimeTranslate.Models;

namespace ProjectModel
{
    internal interface IQaDataStore
    {
        Task<QAData> LoadQaDataAsync();
        Task SaveQaDataAsync(QAData qaData);
    }
}
