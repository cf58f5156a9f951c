using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        private TranslationBridge translationBridge;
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
        }

        public QAData GetQaData()
        {
            // Returns null until SetQaData has assigned a value.
            return this.qaData;
        }

        private void SetQaData(QAData value)
        {
            this.qaData = value;
        }

        public IProject GetProject()
        {
            // Not cached. Each call asks the event source, so the result follows whichever project
            // is current there.
            return this.projectEventSource.GetProject();
        }

        public void SetProgressReporter(TranslationBridge bridge)
        {
            this.translationBridge = bridge;
        }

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
                    // The list is replaced only when the user confirms. Cancelling keeps the
                    // previous value, which may still be null.
                    if (dialog.ShowDialog() == DialogResult.OK)
                        this.selectedGlossaryFiles = dialog.FileNames.ToList<string>();
                }
            }
        }

        private sealed class GlossaryLookup
        {
            public List<string> glossaryEntries;

            internal bool ContainsGlossaryTerm(string f)
            {
                // List.Contains uses default string equality, which is case-sensitive. It throws
                // if glossaryEntries was never assigned.
                return this.glossaryEntries.Contains(f);
            }

            /// <summary>
            /// Performs the same check as ContainsGlossaryTerm.
            /// </summary>
            internal bool ContainsGlossaryEntry(string f)
            {
                return this.glossaryEntries.Contains(f);
            }
        }

        private sealed class FileFilterHelpers
        {
            /// <summary>
            /// The helper holds no state, so one shared instance serves every caller.
            /// </summary>
            public static readonly FileFilterHelpers Default = new FileFilterHelpers();

            internal bool IsSupportedFileType(string p)
            {
                // Path.GetExtension keeps the leading dot and the comparison ignores case, so
                // "terms.CSV" matches ".csv". A path with no extension never matches.
                return new string[] { ".txt", ".csv", ".tsv" }.Contains<string>(Path.GetExtension(p), (IEqualityComparer<string>)StringComparer.OrdinalIgnoreCase);
            }
        }

        private sealed class ExpertFileDialog
        {
            public List<string> selectedExpertFiles;

            internal void PickExpertFiles()
            {
                using (OpenFileDialog dialog = new OpenFileDialog())
                {
                    // Unlike the glossary, few-shot and modification pickers, this one accepts any
                    // extension.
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

            internal bool MatchesFileName(string ef)
            {
                // Exact, case-sensitive comparison. A null expectedFileName matches only a null
                // argument.
                return ef == this.expectedFileName;
            }
        }

        private sealed class GlossaryCheck
        {
            public List<string> knownGlossaryFiles;

            internal bool ContainsGlossaryFile(string f)
            {
                // Default case-sensitive equality, which throws if knownGlossaryFiles is null.
                // ContainsKnownGlossaryFile below performs the same check.
                return this.knownGlossaryFiles.Contains(f);
            }

            internal bool ContainsKnownGlossaryFile(string f)
            {
                return this.knownGlossaryFiles.Contains(f);
            }
        }

        private sealed class TranslatableFileFactory
        {
            public List<string> sourceFileNames;

            internal TranslationBridge.TranslatableFileDto CreateTranslatableFile(string fileName)
            {
                // Path and Name both carry the same given string; ProjectId and Id always take
                // fixed placeholder values.
                return new TranslationBridge.TranslatableFileDto()
                {
                    Path = fileName,
                    Name = fileName,
                    ProjectId = string.Empty,
                    Id = 0,
                    IsSelected = this.sourceFileNames.Contains<string>(fileName, (IEqualityComparer<string>)StringComparer.Ordinal)
                };
            }
        }

        private sealed class IgnoredFileChecker
        {
            public List<string> ignoredFileNames;

            internal bool IsIgnoredFile(string f)
            {
                // Case-sensitive exact match, which throws if ignoredFileNames is null.
                return this.ignoredFileNames.Contains(f);
            }
        }

        private sealed class ReservedFileChecker
        {
            public List<string> reservedFileNames;

            internal bool IsReservedFile(string f)
            {
                // Case-sensitive exact match, which throws if reservedFileNames is null.
                return this.reservedFileNames.Contains(f);
            }
        }

        private sealed class SaveFileDialog
        {
            public string saveFilter;
            public string savedFilePath;

            internal void PickSaveLocation()
            {
                // The class name shadows System.Windows.Forms.SaveFileDialog, so the framework
                // dialog must be named in full here.
                using (System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog())
                {
                    dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
                    dialog.Filter = this.saveFilter;
                    // On cancel, savedFilePath keeps whatever it held before.
                    if (dialog.ShowDialog() != DialogResult.OK)
                        return;
                    this.savedFilePath = dialog.FileName;
                }
            }
        }
    }
}
