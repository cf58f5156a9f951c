/*
 * Logs the input and output paths of a bilingual export at debug level, then hands the export to
 * the exporter held by the application's composition state and returns its string result
 * unchanged.
 */
using LANVELIO.AI.PrimeTranslate.Services;
using LANVELIO.AI.PrimeTranslate.Services.Export;
using Sdl.Desktop.IntegrationApi;
using System;
using System.Threading.Tasks;

namespace BilingualExport
{
    class ExportProcessor
    {
        private readonly TranslationLogging.TranslationLogger _logger;
        /// <summary>
        /// A null logger is rejected at construction, so the Log call in ExportToStringAsync never
        /// meets a null field.
        /// </summary>
        public ExportProcessor(TranslationLogging.TranslationLogger logger)
            : base() => _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        public async Task<string> ExportToStringAsync(
            string inputFile,
            string outputFile,
            BilingualExportOptions options)
        {
            // The same job as BilingualExporter.ExportBilingualAsync: the composition root's exporter does it.
            _logger.Log(TranslationLogging.LogLevel.Debug, "Export " + inputFile + " to " + outputFile);
            return await Composition.AppState.BilingualExporter().ExportBilingualAsync(inputFile, outputFile, options);
        }
    }
}
