/*
 * Declares async load and save of a string-to-string expert dictionary at a path; save takes the
 * whole dictionary.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Localization
{
    internal interface IExpertDictionaryStore
    {
        Task<Dictionary<string, string>> LoadExpertDictionaryAsync(string path);
        Task SaveExpertDictionaryAsync(string path, Dictionary<string, string> dictionary);
    }
}
