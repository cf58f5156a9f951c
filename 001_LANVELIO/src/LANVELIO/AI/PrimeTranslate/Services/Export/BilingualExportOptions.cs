/*
 * Carries the layout, color, source position and fast-mode choices for a bilingual export.
 */
using LANVELIO.AI.PrimeTranslate.Models;

#nullable disable
namespace LANVELIO.AI.PrimeTranslate.Services.Export
{
  internal class BilingualExportOptions
  {
    public BilingualLayoutMode LayoutMode { get; set; }

    public BilingualColorMode ColorMode { get; set; }

    public BilingualSourcePos SourcePos { get; set; }

    public bool EnableFastMode { get; set; }
  }
}
