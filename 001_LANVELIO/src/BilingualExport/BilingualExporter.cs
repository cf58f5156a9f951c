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

		public async System.Threading.Tasks.Task<string> ExportBilingualAsync(string inputPath, string outputPath, LANVELIO.AI.PrimeTranslate.Services.Export.BilingualExportOptions options)
		{
			return string.Empty;
		}
	}
}
