/*
 * Writes the segments a user marked as reviewed in the QA data back into translation memories.
 * NotifyQaDataChanged pools the reviewed matches from both match lists. It opens the
 * user-confirmed TM for the language pair and the first project TM that exists. ApplyMatch then
 * adds or retargets one unit per match in each of these TMs. Opening is delegated to TmProcessor's
 * static open-or-create helper, so both classes reach the same TM files through the same path
 * helper and suffix. All work runs synchronously inside the call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LANVELIO.AI.PrimeTranslate.Models;
using Sdl.Core.Globalization;
using Sdl.LanguagePlatform.Core;
using Sdl.LanguagePlatform.TranslationMemory;
using Sdl.LanguagePlatform.TranslationMemoryApi;
using Sdl.ProjectAutomation.Core;
using Sdl.ProjectAutomation.FileBased;
using ProjectPaths;

namespace App.QaProcessing
{
    internal class QaProcessor : Storage.IQaDataNotifier
    {
        private readonly Networking.IProjectEventSource projectContextService;

        private readonly Diagnostics.ILogger logger;

        /// <summary>
        /// Both dependencies are required: a null one throws ArgumentNullException at construction,
        /// so later calls use them without checks.
        /// </summary>
        public QaProcessor(Networking.IProjectEventSource projectContextService, Diagnostics.ILogger logger)
        {
            this.projectContextService = (projectContextService ?? throw new ArgumentNullException("projectContextService"));
            this.logger = (logger ?? throw new ArgumentNullException("logger"));
        }

        /// <summary>
        /// Completes synchronously with an already finished task, so awaiting it never yields.
        /// The reviewed TM matches of the QA data, with their translations, go into the project's
        /// user-confirmed TM and its first project TM.
        /// </summary>
        public Task NotifyQaDataChanged(QAData qaData)
        {
            // A project carried in the QA data takes precedence over the service's current
            // project; with null qaData only the service is asked.
            IProject project = qaData?.Project ?? projectContextService.GetProject();
            // A match counts only when it is Reviewed and both its source text and translation
            // have non-whitespace text. Items from both lists are pooled, so the same source can
            // appear more than once.
            List<TMMatchItem> reviewed = (qaData?.MatchesFromExistingTms ?? new List<TMMatchItem>()).Concat(qaData?.MatchesFromPseudotm ?? new List<TMMatchItem>())
                .Where(m => m.CurrentStatus == ItemStatus.Reviewed && !string.IsNullOrWhiteSpace(m.PlainText2Translate) && !string.IsNullOrWhiteSpace(m.Translation)).ToList();
            if (project == null || reviewed.Count == 0)
            {
                return Task.CompletedTask;
            }
            CultureCode sourceCode = new CultureCode(project.GetProjectInfo().SourceLanguage);
            // qaData is non-null here, because a null qaData leaves reviewed empty and the method
            // returns above. The target is the first key of TargetLanguageFiles, or else the
            // project's first target language.
            CultureCode targetCode = new CultureCode(qaData.TargetLanguageFiles?.Keys.FirstOrDefault() ?? project.GetProjectInfo().TargetLanguages[0].IsoAbbreviation);
            // Example: source en-US and target de-DE give the suffix "en2de", which picks the
            // user-confirmed TM file for that pair.
            string suffix = ((System.Globalization.CultureInfo)sourceCode).TwoLetterISOLanguageName + "2" + ((System.Globalization.CultureInfo)targetCode).TwoLetterISOLanguageName;
            FileBasedTranslationMemory confirmed = LoadTranslationMemory(ProjectPaths2.GetUserConfirmedTmPath(project, suffix), sourceCode, targetCode, "User confirmed segments");
            // Only the first listed TM file that exists on disk is written; when none exists,
            // projectTm stays null and only the confirmed TM is updated. Since the path exists,
            // the open-or-create call just opens it and the null description goes unused.
            string projectTmPath = project.GetTranslationMemoryFilePaths().FirstOrDefault(File.Exists);
            FileBasedTranslationMemory projectTm = projectTmPath == null ? null : LoadTranslationMemory(projectTmPath, sourceCode, targetCode, null);
            foreach (TMMatchItem match in reviewed)
            {
                // Matches are applied in list order, so when two reviewed matches share a source
                // text, the later one's translation is what the TMs keep.
                ApplyMatch(confirmed.LanguageDirection, projectTm?.LanguageDirection, match);
            }
            logger.LogInfo(reviewed.Count + " reviewed segments kept in the project's TMs.");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Opens the TM at the path, or creates it there when there is none.
        /// </summary>
        private FileBasedTranslationMemory LoadTranslationMemory(string path, CultureCode sourceCode, CultureCode targetCode, string desc)
        {
            return App.TmMatchProcessing.TmProcessor.OpenOrCreateTranslationMemory(path, sourceCode, targetCode, desc);
        }

        /// <summary>
        /// Each TM given gets the match's source with its translation: a new unit, or the unit with
        /// that source takes the translation.
        /// </summary>
        private void ApplyMatch(ITranslationMemoryLanguageDirection confirmedTmDir, ITranslationMemoryLanguageDirection projectTmDir, TMMatchItem match)
        {
            // The project TM direction may be null; filtering it out lets one loop serve one or
            // two TMs.
            foreach (ITranslationMemoryLanguageDirection direction in new[] { confirmedTmDir, projectTmDir }.Where(d => d != null))
            {
                // Units are found by exact equality of their plain source with the match's text,
                // and the first hit is taken.
                TranslationUnit unit = direction.GetTranslationUnits().FirstOrDefault(u => u.SourceSegment.ToPlain() == match.PlainText2Translate);
                if (unit == null)
                {
                    unit = new TranslationUnit(new Segment(direction.SourceLanguage), new Segment(direction.TargetLanguage));
                    unit.SourceSegment.Add(match.PlainText2Translate);
                    unit.TargetSegment.Add(match.Translation);
                    direction.AddTranslationUnit(unit);
                }
                else if (unit.TargetSegment.ToPlain() != match.Translation)
                {
                    unit.TargetSegment.Clear();
                    unit.TargetSegment.Add(match.Translation);
                    direction.UpdateTranslationUnit(unit);
                }
            }
        }
    }
}
