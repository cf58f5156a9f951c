using System;
using System.Threading.Tasks;
using LANVELIO.AI.PrimeTranslate.Models;
using Sdl.Core.Globalization;
using Sdl.LanguagePlatform.Core;
using Sdl.LanguagePlatform.TranslationMemory;
using Sdl.LanguagePlatform.TranslationMemoryApi;
using Sdl.ProjectAutomation.FileBased;

namespace App.QaProcessing
{
    internal class QaProcessor : Storage.IQaDataNotifier
    {
        private readonly Networking.IProjectEventSource projectContextService;

        private readonly Diagnostics.ILogger logger;

        /// <summary>
        /// Both dependencies are required. A null argument throws ArgumentNullException at
        /// construction, so the error shows up here instead of at first use.
        /// </summary>
        public QaProcessor(Networking.IProjectEventSource projectContextService, Diagnostics.ILogger logger)
        {
            this.projectContextService = (projectContextService ?? throw new ArgumentNullException("projectContextService"));
            this.logger = (logger ?? throw new ArgumentNullException("logger"));
        }

        /// <summary>
        /// Completes synchronously with an already finished task, so awaiting it never yields.
        /// </summary>
        public Task NotifyQaDataChanged(QAData qaData)
        {
            return Task.CompletedTask;
        }

        private FileBasedTranslationMemory LoadTranslationMemory(string path, CultureCode sourceCode, CultureCode targetCode, string desc)
        {
            return null;
        }

        private void ApplyMatch(ITranslationMemoryLanguageDirection tmDir, ITranslationMemoryLanguageDirection tbDir, TMMatchItem source)
        {
        }
    }
}
