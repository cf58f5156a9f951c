using LANVELIO.AI.PrimeTranslate.Models;
using LANVELIO.AI.PrimeTranslate.Services.Export;
using System;
using System.Threading.Tasks;
using BilingualExport2;

namespace BilingualExport
{
	internal class BilingualExporter : BilingualExport2.IBilingualExporter
	{
		private readonly Diagnostics.ILogger logger;

		public BilingualExporter(Diagnostics.ILogger logger)
		{
			// A null logger is rejected here, so later code can use it without checks.
			this.logger = logger ?? throw new System.ArgumentNullException("logger");
		}

		/// <summary>
		/// Runs the bilingual file through BilingualMarkupProcessor, which puts each unit's source
		/// into its target as the options say; the converter writes the result to outputPath. Returns
		/// the bilingual text, one unit a line.
		/// </summary>
		public async System.Threading.Tasks.Task<string> ExportBilingualAsync(string inputPath, string outputPath, LANVELIO.AI.PrimeTranslate.Services.Export.BilingualExportOptions options)
		{
			options = options ?? new BilingualExportOptions();
			var processor = new BilingualMarkup.BilingualMarkupProcessor
			{
				Options = options,
				AddSpacing = options.LayoutMode == BilingualLayoutMode.ParagraphByParagraph,
				AddMarkers = options.ColorMode != BilingualColorMode.None
			};
			var converter = Sdl.FileTypeSupport.Framework.Core.Utilities.IntegrationApi.DefaultFileTypeManager.CreateInstance(true).GetConverterToDefaultBilingual(inputPath, outputPath, null);
			converter.AddBilingualProcessor(processor);
			await Task.Run(() => converter.Parse());
			logger.LogInfo("Bilingual text of " + inputPath + " written to " + outputPath + ".");
			return processor.GetText();
		}
	}
}
