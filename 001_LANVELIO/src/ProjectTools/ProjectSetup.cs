/*
 * Turns the enabled expert files of a QA data set into one JSON string of expert knowledge, and
 * derives a project name, folder and file paths for a language pair. PrepareProject must run
 * first: it stores both cultures and sets ProjectFolder, and every name and path helper reads
 * those through GetLanguagePairCode. Called earlier, they throw on the null cultures. Bilingual
 * files go through TextCollector, which yields one tab-separated source and target line per text
 * unit.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

using LANVELIO.AI.PrimeTranslate.Models;

using TextExtraction;

using Sdl.Core.Globalization;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Sdl.FileTypeSupport.Framework.Core.Utilities;
using Sdl.FileTypeSupport.Framework.Core.Utilities.IntegrationApi;
using Sdl.LanguagePlatform.TranslationMemoryApi;
using Sdl.ProjectAutomation.Core;
using Sdl.ProjectAutomation.FileBased;

using Directory = System.IO.Directory;
using File = System.IO.File;
using Path = System.IO.Path;

namespace ProjectTools
{
    internal partial class ProjectSetup
    {
        /// <summary>
        /// Both cultures are set by PrepareProject and read by GetLanguagePairCode, which every
        /// name and path below depends on.
        /// </summary>
        private CultureInfo sourceCulture;
        private CultureInfo targetCulture;

        public string ProjectFolder { get; private set; }

        private string GetProjectName()
        {
            // For example, English to German gives "Expert en2de".
            return "Expert " + this.GetLanguagePairCode();
        }

        /// <summary>
        /// Builds the expert knowledge sent with a task: the text of each enabled expert file of
        /// the QA data, in priority order, as ExpertKnowledgeData JSON. Plain-text files are read as
        /// they are; bilingual files through the file-type manager.
        /// </summary>
        public string PrepareProject(QAData qaData, CultureInfo source, CultureInfo target)
        {
            this.sourceCulture = source;
            this.targetCulture = target;
            this.ProjectFolder = this.GetDefaultProjectFolder();
            var knowledge = new ExpertKnowledgeData();
            // A null QA data set or file list gives an empty list, which yields JSON with no user
            // files. Files missing on disk are skipped without error. Equal priorities keep their
            // list order, because OrderBy is a stable sort.
            foreach (var item in (qaData?.ExpertFiles ?? new System.Collections.Generic.List<ExpertFileItem>()).Where(e => e.Enabled && File.Exists(e.FilePath)).OrderBy(e => e.Priority))
            {
                // The extension is lowercased so that ".SDLXLIFF" also takes the bilingual branch
                // below.
                string extension = Path.GetExtension(item.FilePath).ToLowerInvariant();
                knowledge.UserFiles.Add(new UserFileItem
                {
                    Extension = extension,
                    FileName = Path.GetFileName(item.FilePath),
                    TextData = extension == ".sdlxliff" ? this.ExtractText(item.FilePath) : File.ReadAllText(item.FilePath),
                    SourceCultureName = source.Name,
                    TargetCultureName = target.Name
                });
            }
            // Default Newtonsoft settings are used here, not JsonHelper's, so null members are
            // written out.
            return Newtonsoft.Json.JsonConvert.SerializeObject(knowledge);
        }

        private string GetProjectFilePath()
        {
            string projectName = this.GetProjectName();
            return Path.Combine(this.ProjectFolder, projectName + ".sdlproj");
        }

        private string GetTmPath()
        {
            string projectName = this.GetProjectName();
            return Path.Combine(this.ProjectFolder, "TMs", projectName + ".sdltm");
        }

        private string GetTargetFilePath(string filePath)
        {
            // For example, target de-DE and a.docx give <folder>\de-DE\a.docx.sdlxliff.
            return Path.Combine(this.ProjectFolder, targetCulture.Name, Path.GetFileName(filePath) + ".sdlxliff");
        }

        private string GetDefaultProjectFolder()
        {
            var documentsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            // This resolves to Documents\LANVELIO AI\Projects\<project name> under the user's
            // profile.
            return documentsFolder + System.IO.Path.DirectorySeparatorChar.ToString() + "LANVELIO AI\\Projects\\" + this.GetProjectName();
        }

        private string GetLanguagePairCode()
        {
            // The two-letter names drop the region, so en-US and en-GB both give "en"; en-US to
            // de-DE gives "en2de".
            return sourceCulture.TwoLetterISOLanguageName + "2" + targetCulture.TwoLetterISOLanguageName;
        }

        private string ExtractText(string filePath)
        {
            var collector = new TextCollector();
            var manager = DefaultFileTypeManager.CreateInstance(true);
            var converter = manager.GetConverterToDefaultBilingual(filePath, filePath, null);
            converter.AddBilingualProcessor(collector);
            // Parse pushes every paragraph unit through the collector, so its text is complete
            // only after this returns.
            converter.Parse();
            return collector.GetText();
        }

        /// <summary>
        /// Returns null for any name the runtime cannot map to an encoding, instead of throwing.
        /// </summary>
        private Codepage GetCodepage(string name)
        {
            try
            {
                return new Codepage(Encoding.GetEncoding(name));
            }
            catch
            {
                // ignored
            }

            return null;
        }
    }
}
