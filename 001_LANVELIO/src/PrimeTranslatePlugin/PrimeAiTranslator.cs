/*
 * Lets the user pick resource files (glossary, expert, fewshot, modification) through WinForms
 * dialogs and merges them into the QA data of the current project. That QA data is cached in a
 * field, reset to null whenever the project changes, and obtained through EnsureQaDataAsync before
 * each merge. Chosen paths are filtered to existing files and, except for expert files, to
 * .txt/.csv/.tsv. They are then merged without duplicates and the whole QA data is saved in one
 * call. The small nested classes each wrap one dialog or one list-membership test, with their list
 * or path set through a public field before use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Configuration;
using Diagnostics;
using Infrastructure;
using Localization;
using Networking;
using PluginContracts;
using ProjectModel;
using LANVELIO.AI.PrimeTranslate.Models;
using Sdl.ProjectAutomation.Core;
using Storage;
using TranslationDtos;

namespace PrimeTranslatePlugin
{
    internal partial class PrimeAiTranslator : IProjectTaskQueue
    {
        private readonly IQaDataStore qaDataStore;
        private readonly IExpertDictionaryStore expertDictionaryStore;
        private readonly IProjectEventSource projectEventSource;
        private readonly ISegmentReviewer segmentReviewer;
        private readonly IQaDataNotifier qaDataNotifier;
        private readonly ITranslationDispatcher translationDispatcher;
        private readonly ILogger logger;
        /// <summary>
        /// Null until SetProgressReporter hands in a bridge.
        /// </summary>
        private TranslationBridge translationBridge;
        /// <summary>
        /// Cached QA data for the current project; the project-changed handler sets it back to
        /// null.
        /// </summary>
        private QAData qaData;

        public PrimeAiTranslator(
          IQaDataStore qaDataStore,
          IExpertDictionaryStore expertDictionaryStore,
          IProjectEventSource projectEventSource,
          ISegmentReviewer segmentReviewer,
          IQaDataNotifier qaDataNotifier,
          ITranslationDispatcher translationDispatcher,
          ILogger logger)
        {
            this.qaDataStore = qaDataStore;
            this.expertDictionaryStore = expertDictionaryStore;
            this.projectEventSource = projectEventSource;
            this.segmentReviewer = segmentReviewer;
            this.qaDataNotifier = qaDataNotifier;
            this.translationDispatcher = translationDispatcher;
            this.logger = logger;
            // The QA data belongs to the current project: another project loads its own on first use.
            this.projectEventSource?.AddProjectChangedHandler((sender, e) => this.SetQaData(null));
        }

        public QAData GetQaData()
        {
            return this.qaData;
        }

        private void SetQaData(QAData value)
        {
            this.qaData = value;
        }

        public IProject GetProject()
        {
            return this.projectEventSource.GetProject();
        }

        public void SetProgressReporter(TranslationBridge bridge)
        {
            this.translationBridge = bridge;
        }

        /// <summary>
        /// The page's resource picker: the file dialog of the kind (glossary, expert, fewshot,
        /// modification) chooses the files; paths the page already holds are taken as that dialog's
        /// choice. The files join the QA data's lists, a glossary's lines its user terms.
        /// </summary>
        public async Task<List<string>> PickResourceFilesAsync(string kind, List<string> chosenFiles)
        {
            List<string> files;
            // A non-null chosenFiles skips the dialog and is used as its result. A null one opens
            // the dialog, and a cancelled dialog leaves the list null, which then becomes empty
            // below.
            switch (kind)
            {
                case "glossary":
                    GlossaryFileDialog glossaryDialog = new GlossaryFileDialog() { selectedGlossaryFiles = chosenFiles };
                    if (chosenFiles == null)
                        glossaryDialog.PickGlossaryFiles();
                    files = glossaryDialog.selectedGlossaryFiles;
                    break;
                case "expert":
                    ExpertFileDialog expertDialog = new ExpertFileDialog() { selectedExpertFiles = chosenFiles };
                    if (chosenFiles == null)
                        expertDialog.PickExpertFiles();
                    files = expertDialog.selectedExpertFiles;
                    break;
                case "fewshot":
                    FewshotFileDialog fewshotDialog = new FewshotFileDialog() { fewshotFiles = chosenFiles };
                    if (chosenFiles == null)
                        fewshotDialog.PickFewshotFiles();
                    files = fewshotDialog.fewshotFiles;
                    break;
                case "modification":
                    ModificationsFileDialog modificationsDialog = new ModificationsFileDialog() { modificationFiles = chosenFiles };
                    if (chosenFiles == null)
                        modificationsDialog.PickModificationFiles();
                    files = modificationsDialog.modificationFiles;
                    break;
                default:
                    throw new ArgumentException("Unknown resource kind: " + kind);
            }
            // Example: fewshot with "a.txt", "b.docx" and a missing "c.csv" keeps only "a.txt".
            // Expert files skip the extension test because their dialog offers all file types.
            files = (files ?? new List<string>()).Where(f => File.Exists(f) && (kind == "expert" || FileFilterHelpers.Default.IsSupportedFileType(f))).ToList();
            // QA data is fetched and saved even when no file survived the filter, so an empty pick
            // still writes the data back.
            QAData data = await this.EnsureQaDataAsync();
            if (kind == "glossary")
            {
                // A glossary picked again replaces the terms read from it before.
                GlossaryCheck picked = new GlossaryCheck() { knownGlossaryFiles = files };
                data.UserTermsFromTextFile = data.UserTermsFromTextFile ?? new List<ExtractedTerm>();
                // The match works because ReadGlossaryTerms stores each term's source path in
                // TermbaseName. Only an identical path string removes the old terms: a different
                // spelling of the same file leaves them in place.
                data.UserTermsFromTextFile.RemoveAll(t => picked.ContainsGlossaryFile(t.TermbaseName));
                // The glossary files are read while the terms are added, so a read error surfaces
                // here and the save below is not reached.
                data.UserTermsFromTextFile.AddRange(files.SelectMany(ReadGlossaryTerms));
            }
            else if (kind == "expert")
            {
                data.ExpertFiles = data.ExpertFiles ?? new List<ExpertFileItem>();
                foreach (string file in files)
                {
                    FileNameMatcher matcher = new FileNameMatcher() { expectedFileName = file };
                    // Duplicates are found by exact path. Priority is the list count before
                    // adding, so with two entries already present the next new files get priority
                    // 2, then 3, keeping pick order.
                    if (!data.ExpertFiles.Any(e => matcher.MatchesFileName(e.FilePath)))
                        data.ExpertFiles.Add(new ExpertFileItem() { FilePath = file, Enabled = true, Priority = data.ExpertFiles.Count });
                }
            }
            else
            {
                // The conditional both initialises the missing list on the QA data and aliases it,
                // so adding to list changes the stored list.
                List<string> list = kind == "fewshot"
                    ? (data.UserFewshotExamplesFilePaths = data.UserFewshotExamplesFilePaths ?? new List<string>())
                    : (data.UserModificationsFilePaths = data.UserModificationsFilePaths ?? new List<string>());
                // Paths already in the stored list, compared as exact strings, are not added
                // again.
                list.AddRange(files.Where(f => !list.Contains(f)));
            }
            await this.qaDataStore.SaveQaDataAsync(data);
            // Returns only the filtered paths of this pick, not the full merged list.
            return files;
        }

        /// <summary>
        /// One term a line: "term => translation", or the two split by a tab (a comma in .csv files).
        /// </summary>
        private static IEnumerable<ExtractedTerm> ReadGlossaryTerms(string path)
        {
            // A comma separates only in .csv files; .txt and .tsv use a tab.
            char separator = Path.GetExtension(path).Equals(".csv", StringComparison.OrdinalIgnoreCase) ? ',' : '\t';
            foreach (string line in File.ReadAllLines(path))
            {
                // "=>" wins on any line whatever the extension. The split is limited to two parts,
                // so a translation may hold the separator: "cat => Katze, die" gives "cat" and
                // "Katze, die", and the .csv line "a,b,c" gives "a" and "b,c".
                string[] parts = line.Contains("=>") ? line.Split(new[] { "=>" }, 2, StringSplitOptions.None) : line.Split(new[] { separator }, 2);
                // Blank lines and lines with no separator or an empty side are skipped without
                // error.
                if (parts.Length == 2 && parts[0].Trim().Length > 0 && parts[1].Trim().Length > 0)
                    yield return new ExtractedTerm() { Term = parts[0].Trim(), Translation = parts[1].Trim(), Origin = TermOrigin.UserFile, TermbaseName = path };
            }
        }

        /// <summary>
        /// Wraps the glossary open dialog; a cancelled dialog leaves selectedGlossaryFiles as it
        /// was.
        /// </summary>
        private sealed class GlossaryFileDialog
        {
            public List<string> selectedGlossaryFiles;

            internal void PickGlossaryFiles()
            {
                using (OpenFileDialog dialog = new OpenFileDialog())
                {
                    dialog.Filter = "Glossary Files (*.csv;*.txt;*.tsv)|*.csv;*.txt;*.tsv";
                    dialog.Multiselect = true;
                    dialog.Title = "Select User Glossary Files";
                    if (dialog.ShowDialog() == DialogResult.OK)
                        this.selectedGlossaryFiles = dialog.FileNames.ToList<string>();
                }
            }
        }

        private sealed class GlossaryLookup
        {
            public List<string> glossaryEntries;

            /// <summary>
            /// Both lookups test exact membership in glossaryEntries, which must be set first.
            /// </summary>
            internal bool ContainsGlossaryTerm(string term)
            {
                return this.glossaryEntries.Contains(term);
            }

            internal bool ContainsGlossaryEntry(string entry)
            {
                return this.glossaryEntries.Contains(entry);
            }
        }

        private sealed class FileFilterHelpers
        {
            /// <summary>
            /// Stateless shared instance used by the filter in PickResourceFilesAsync.
            /// </summary>
            public static readonly FileFilterHelpers Default = new FileFilterHelpers();

            internal bool IsSupportedFileType(string path)
            {
                // The extension includes the dot and is compared ignoring case, so "Terms.CSV"
                // passes while a name with no extension does not.
                return new string[] { ".txt", ".csv", ".tsv" }.Contains<string>(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase);
            }
        }

        private sealed class ExpertFileDialog
        {
            public List<string> selectedExpertFiles;

            internal void PickExpertFiles()
            {
                using (OpenFileDialog dialog = new OpenFileDialog())
                {
                    // Expert files accept any type, matching the missing extension check at the
                    // filter.
                    dialog.Filter = "All files (*.*)|*.*";
                    dialog.Multiselect = true;
                    dialog.Title = "Select Expert Files";
                    if (dialog.ShowDialog() == DialogResult.OK)
                        this.selectedExpertFiles = dialog.FileNames.ToList<string>();
                }
            }
        }

        private sealed class FewshotFileDialog
        {
            public List<string> fewshotFiles;

            /// <summary>
            /// Cancel leaves fewshotFiles unchanged, so a null list stays null.
            /// </summary>
            internal void PickFewshotFiles()
            {
                using (OpenFileDialog dialog = new OpenFileDialog())
                {
                    dialog.Filter = "User Fewshot Example Files (*.csv;*.txt;*.tsv)|*.csv;*.txt;*.tsv";
                    dialog.Multiselect = true;
                    dialog.Title = "Select User Fewshot Example Files";
                    if (dialog.ShowDialog() == DialogResult.OK)
                        this.fewshotFiles = dialog.FileNames.ToList<string>();
                }
            }
        }

        private sealed class ModificationsFileDialog
        {
            public List<string> modificationFiles;

            /// <summary>
            /// Cancel leaves modificationFiles unchanged; the filter step turns a null into an
            /// empty list.
            /// </summary>
            internal void PickModificationFiles()
            {
                using (OpenFileDialog dialog = new OpenFileDialog())
                {
                    dialog.Filter = "User Modifications Files (*.csv;*.txt;*.tsv)|*.csv;*.txt;*.tsv";
                    dialog.Multiselect = true;
                    dialog.Title = "Select Modifications Example Files";
                    if (dialog.ShowDialog() == DialogResult.OK)
                        this.modificationFiles = dialog.FileNames.ToList<string>();
                }
            }
        }

        private sealed class FileNameMatcher
        {
            public string expectedFileName;

            internal bool MatchesFileName(string fileName)
            {
                // Plain string equality, so case or separator differences between two paths to the
                // same file count as different.
                return fileName == this.expectedFileName;
            }
        }

        private sealed class GlossaryCheck
        {
            public List<string> knownGlossaryFiles;

            /// <summary>
            /// Exact membership against the paths of the current pick; knownGlossaryFiles must be
            /// set.
            /// </summary>
            internal bool ContainsGlossaryFile(string file)
            {
                return this.knownGlossaryFiles.Contains(file);
            }

            internal bool ContainsKnownGlossaryFile(string file)
            {
                return this.knownGlossaryFiles.Contains(file);
            }
        }

        private sealed class TranslatableFileFactory
        {
            public List<string> sourceFileNames;

            internal TranslationBridge.TranslatableFileDto CreateTranslatableFile(string fileName)
            {
                // Path and Name both carry the given name, and Id and ProjectId are left empty.
                // IsSelected is true only when the name matches one of sourceFileNames by ordinal
                // comparison, which needs that list set first.
                return new TranslationBridge.TranslatableFileDto()
                {
                    Path = fileName,
                    Name = fileName,
                    ProjectId = string.Empty,
                    Id = 0,
                    IsSelected = this.sourceFileNames.Contains<string>(fileName, StringComparer.Ordinal)
                };
            }
        }

        private sealed class IgnoredFileChecker
        {
            public List<string> ignoredFileNames;

            internal bool IsIgnoredFile(string fileName)
            {
                // Exact membership in ignoredFileNames, which must be assigned before the call.
                return this.ignoredFileNames.Contains(fileName);
            }
        }

        private sealed class ReservedFileChecker
        {
            public List<string> reservedFileNames;

            internal bool IsReservedFile(string fileName)
            {
                // Exact membership in reservedFileNames, which must be assigned before the call.
                return this.reservedFileNames.Contains(fileName);
            }
        }

        /// <summary>
        /// This nested name hides the WinForms class of the same name, which is why the dialog
        /// below is written fully qualified.
        /// </summary>
        private sealed class SaveFileDialog
        {
            public string saveFilter;
            public string savedFilePath;

            internal void PickSaveLocation()
            {
                using (System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog())
                {
                    dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
                    dialog.Filter = this.saveFilter;
                    // On cancel savedFilePath keeps its previous value, null if it was never set.
                    if (dialog.ShowDialog() != DialogResult.OK)
                        return;
                    this.savedFilePath = dialog.FileName;
                }
            }
        }
    }
}
