/*
 * Declares an async bilingual export from source and target paths, returning a string.
 */
using System.Threading.Tasks;
using LANVELIO.AI.PrimeTranslate.Services.Export;

namespace BilingualExport2
{
    internal interface IBilingualExporter
    {
        Task<string> ExportBilingualAsync(string sourcePath, string targetPath, BilingualExportOptions bilingualOptions);
    }
}
