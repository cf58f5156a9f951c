/*
 * Makes a bilingual copy of the first listed .sdlxliff file that belongs to the project, and then
 * puts back the project file and the source-language files from their .backup copies. ExecuteAsync
 * goes through the files in order, skipping other extensions, and checks for the API key before
 * each candidate. It stops at the first file that ConvertSdlxliffAsync converts. The restoring
 * runs only after such a conversion: if none converts, the method returns without restoring
 * anything. Restore failures are swallowed, so one failed copy does not stop the others.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LANVELIO.AI.PrimeTranslate;
using LANVELIO.AI.PrimeTranslate.Services.Export;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Sdl.ProjectAutomation.Core;
using Sdl.ProjectAutomation.FileBased;
using TranslationDtos;

namespace ProjectBackupTasks
{
    internal partial class BilingualProjectConverter
    {
        private IList<string> files;
        private TranslationBridge translationBridge;
        private FileBasedProject project;
        private string parameter;

        /// <summary>
        /// The parameter is optional JSON for the export options; translationBridge may be null,
        /// and then no progress is reported.
        /// </summary>
        public BilingualProjectConverter(FileBasedProject project, IList<string> files, TranslationBridge translationBridge, string parameter)
        {
            this.project = project;
            this.files = files;
            this.translationBridge = translationBridge;
            this.parameter = parameter;
        }

        public async Task ExecuteAsync()
        {
            string sdlxliffPath = null;
            // The loop leaves by return when the list runs out, or by break on the first converted
            // file.
            using (IEnumerator<string> enumerator = files.GetEnumerator())
            {
                string file;
                while (true)
                {
                    if (!enumerator.MoveNext())
                    {
                        return;
                    }
                    file = enumerator.Current;
                    if (!file.EndsWith(".sdlxliff", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    // Runs before each candidate, so a missing key stops the process before any
                    // export.
                    await EnsureAuthorizedAsync().ConfigureAwait(continueOnCapturedContext: false);
                    sdlxliffPath = await ConvertSdlxliffAsync(file).ConfigureAwait(false);
                    if (sdlxliffPath != null)
                    {
                        break;
                    }
                }
            }
            // A failed project-file restore is ignored so that the source files below are still
            // restored.
            try
            {
                string projectFilePath = project.FilePath;
                await RestoreProjectFileAsync(projectFilePath).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception)
            {
            }
            // Only source-language files are restored here; target-language files are left as the
            // export left them.
            foreach (ProjectFile item in project.GetSourceLanguageFiles())
            {
                string localFilePath = item.LocalFilePath;
                if (localFilePath == null)
                {
                    continue;
                }
                RestoreBackup(item);
            }
        }

        /// <summary>
        /// Converting needs the user's API key, as every job of the service does; the licence is
        /// asked when none is stored.
        /// </summary>
        private Task EnsureAuthorizedAsync()
        {
            ApiKeyStorage.AiConfigProvider.RequireApiKey();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Converts a project file into its bilingual form beside it, as .bil.sdlxliff: each unit's
        /// source put into its target, with the options the parameter gives as JSON. Null when the
        /// file is not one of the project's files.
        /// </summary>
        private async Task<string> ConvertSdlxliffAsync(string sdlxliffPath)
        {
            BackupFileMatcher matcher = new BackupFileMatcher { targetFilePath = sdlxliffPath };
            // Source files come before target files, and a full-path match anywhere in the list is
            // preferred over a match by name alone.
            ProjectFile[] projectFiles = project.GetSourceLanguageFiles().Concat(project.GetTargetLanguageFiles()).ToArray();
            // Both matches are ordinal and case-sensitive. A name-only match takes the first file
            // with that name, so a source file wins over a target file of the same name.
            ProjectFile projectFile = projectFiles.FirstOrDefault(matcher.MatchesFullPath) ?? projectFiles.FirstOrDefault(matcher.MatchesFileName);
            if (projectFile == null || !File.Exists(projectFile.LocalFilePath))
            {
                return null;
            }
            translationBridge?.ReportProgress(string.Format(PluginResources.str_fmt_genbildoc, projectFile.Name), new TranslationBridge.ProgressInfoDto { Progress01 = 0, Indeterminate = true });
            // A blank parameter gives the default options; JSON that does not parse throws out of
            // ExecuteAsync.
            BilingualExportOptions options = string.IsNullOrWhiteSpace(parameter) ? new BilingualExportOptions() : JsonConvert.DeserializeObject<BilingualExportOptions>(parameter);
            // The exporter is taken from the shared app state, which must be initialized first.
            Composition.AppState.EnsureInitialized();
            string bilingualPath = GetBilingualPath(projectFile.LocalFilePath);
            await Composition.AppState.BilingualExporter().ExportBilingualAsync(projectFile.LocalFilePath, bilingualPath, options).ConfigureAwait(false);
            translationBridge?.ReportProgress(string.Format(PluginResources.str_fmt_filecompleted, Path.GetFileName(bilingualPath)), new TranslationBridge.ProgressInfoDto { Progress01 = 1, Indeterminate = false });
            return bilingualPath;
        }

        private Task RestoreProjectFileAsync(string projectFilePath)
        {
            // Nothing happens if there is no backup; otherwise the backup overwrites the project
            // file.
            if (File.Exists(projectFilePath + ".backup"))
            {
                File.Copy(projectFilePath + ".backup", projectFilePath, true);
            }
            return Task.CompletedTask;
        }

        private void RestoreBackup(ProjectFile projectFile)
        {
            string text = projectFile.LocalFilePath + ".backup";
            if (!File.Exists(text))
            {
                return;
            }
            try
            {
                File.Copy(text, projectFile.LocalFilePath, overwrite: true);
            }
            catch (Exception)
            {
            }
        }

        private string GetBilingualPath(string filePath)
        {
            // A blank path is returned as it is, with no .bil added.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return filePath;
            }
            string extension = Path.GetExtension(filePath);
            string fileName = Path.GetFileNameWithoutExtension(filePath);
            // For example, C:\p\de\a.docx.sdlxliff gives extension .sdlxliff and name a.docx, so
            // the result is C:\p\de\a.docx.bil.sdlxliff.
            return Path.Combine(Path.GetDirectoryName(filePath), fileName + ".bil" + extension);
        }

        private sealed class BackupFileMatcher
        {
            public string targetFilePath;

            /// <summary>
            /// Only the last path component is compared, so files in different folders with the
            /// same name match.
            /// </summary>
            internal bool MatchesFileName(ProjectFile pf)
            {
                return Path.GetFileName(pf.LocalFilePath).Equals(Path.GetFileName(targetFilePath), StringComparison.Ordinal);
            }

            internal bool MatchesFullPath(ProjectFile pf)
            {
                return pf.LocalFilePath.Equals(targetFilePath, StringComparison.Ordinal);
            }
        }
    }
}
