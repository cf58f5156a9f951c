/*
 * Declares the export flow: start it, list translatable files as bridge DTOs, then export the
 * chosen paths with bilingual options to a string result, given a WinForms WebView2 control.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LANVELIO.AI.PrimeTranslate.Services.Export;
using Microsoft.Web.WebView2.WinForms;
using TranslationDtos;

namespace ExportWorkflow
{
    internal interface IExportWorkflow
    {
        Task StartAsync();
        Task<string> ExportToFileAsync(IList<string> filePaths, BilingualExportOptions bilingualOptions, WebView2 webView);
        Task<IList<TranslationBridge.TranslatableFileDto>> GetTranslatableFilesAsync();
    }
}
