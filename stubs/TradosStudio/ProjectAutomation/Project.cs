// Stand-in for the Trados Studio SDK assemblies Sdl.ProjectAutomation.Core and Sdl.ProjectAutomation.FileBased:
// a project opened from its project file on disk, with its languages, files, termbases and translation memories.
// The stand-in's project file (<name>.sdlproj) is plain XML of its own:
//   <Project id="GUID" name="Sample">
//     <SourceLanguage>en-US</SourceLanguage> <TargetLanguage>de-DE</TargetLanguage> (one or more)
//     <File name="Welcome.txt.sdlxliff" />  (found as <project folder>/<language>/<name> for each language)
//     <Termbase name="Terms" path="Terms.termbase.xml" enabled="true" />
//     <TermbaseLanguageIndex projectLanguage="en-US" termbaseLanguage="en-US" />  (default: same code)
//     <TranslationMemory path="TMs/Sample.sdltm" />
//   </Project>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Sdl.Core.Globalization;
using Sdl.FileTypeSupport.Framework.Core.Utilities;
using Sdl.FileTypeSupport.Framework.Core.Utilities.BackgroundTaskManager;
using Sdl.ProjectAutomation.Core;

namespace Sdl.ProjectAutomation.Core
{
    public interface IProject
    {
        ProjectInfo GetProjectInfo();
        ProjectFile[] GetSourceLanguageFiles();
        ProjectFile[] GetTargetLanguageFiles();

        /// <summary>The target files of one language (none for a language the project lacks); null gives those of every target language.</summary>
        ProjectFile[] GetTargetLanguageFiles(Language language);

        TermbaseConfiguration GetTermbaseConfiguration();

        /// <summary>Full paths of the project's file-based translation memories.</summary>
        string[] GetTranslationMemoryFilePaths();
    }

    public class ProjectInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string LocalProjectFolder { get; set; }
        public Language SourceLanguage { get; set; }
        public Language[] TargetLanguages { get; set; }
    }

    public class CountData
    {
        public int Characters { get; set; }
    }

    public class AnalysisStatistics
    {
        public CountData Total { get; set; }
    }

    /// <summary>One language version of a project file: the bilingual .sdlxliff in the language's folder.</summary>
    public class ProjectFile
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Language Language { get; set; }
        public string LocalFilePath { get; set; }

        /// <summary>The same full path as LocalFilePath.</summary>
        public string FilePath => LocalFilePath;

        /// <summary>Counted from the source text of the file as it is on disk now.</summary>
        public AnalysisStatistics AnalysisStatistics
        {
            get
            {
                int characters = File.Exists(LocalFilePath)
                    ? BilingualDocument.Load(LocalFilePath).SegmentPairs.Sum(pair => pair.Source.ToString().Length)
                    : 0;
                return new AnalysisStatistics { Total = new CountData { Characters = characters } };
            }
        }
    }

    /// <summary>A termbase the project uses; FilePath is the termbase file.</summary>
    public class Termbase
    {
        public string Name { get; set; }
        public string FilePath { get; set; }
        public bool Enabled { get; set; }
    }

    /// <summary>Which termbase language (its code in the termbase file) serves a project language.</summary>
    public class TermbaseLanguageIndex
    {
        public Language ProjectLanguage { get; set; }
        public string TermbaseLanguage { get; set; }
    }

    public class TermbaseConfiguration
    {
        public List<Termbase> Termbases { get; } = new List<Termbase>();
        public List<TermbaseLanguageIndex> LanguageIndexes { get; } = new List<TermbaseLanguageIndex>();
    }
}

namespace Sdl.ProjectAutomation.FileBased
{
    public class FileBasedProject : IProject
    {
        private readonly XElement root;
        private readonly ProjectInfo info;

        /// <summary>Opens the project from its .sdlproj file, or from the folder that holds one.</summary>
        public FileBasedProject(string projectFilePath)
        {
            if (Directory.Exists(projectFilePath))
            {
                var found = Directory.GetFiles(projectFilePath, "*.sdlproj");
                if (found.Length != 1)
                    throw new FileNotFoundException("The folder must hold exactly one .sdlproj file.", projectFilePath);
                projectFilePath = found[0];
            }
            FilePath = Path.GetFullPath(projectFilePath);
            root = XDocument.Load(FilePath).Root;
            info = new ProjectInfo
            {
                Id = (Guid?)root.Attribute("id") ?? DeterministicGuid(FilePath),
                Name = (string)root.Attribute("name") ?? Path.GetFileNameWithoutExtension(FilePath),
                LocalProjectFolder = Path.GetDirectoryName(FilePath),
                SourceLanguage = new Language(root.Element("SourceLanguage").Value.Trim()),
                TargetLanguages = root.Elements("TargetLanguage").Select(e => new Language(e.Value.Trim())).ToArray()
            };
        }

        public string FilePath { get; }

        public ProjectInfo GetProjectInfo() => info;

        public ProjectFile[] GetSourceLanguageFiles() => GetFiles(info.SourceLanguage);

        public ProjectFile[] GetTargetLanguageFiles() => info.TargetLanguages.SelectMany(GetFiles).ToArray();

        public ProjectFile[] GetTargetLanguageFiles(Language language) =>
            language == null ? GetTargetLanguageFiles() : info.TargetLanguages.Contains(language) ? GetFiles(language) : new ProjectFile[0];

        private ProjectFile[] GetFiles(Language language)
        {
            return root.Elements("File").Select(e => (string)e.Attribute("name")).Select(name => new ProjectFile
            {
                Id = DeterministicGuid(info.Id + "/" + language.IsoAbbreviation + "/" + name),
                Name = name,
                Language = language,
                LocalFilePath = Path.Combine(info.LocalProjectFolder, language.IsoAbbreviation, name)
            }).ToArray();
        }

        public ProjectFile GetFile(Guid fileId) =>
            GetSourceLanguageFiles().Concat(GetTargetLanguageFiles()).FirstOrDefault(file => file.Id == fileId);

        public TermbaseConfiguration GetTermbaseConfiguration()
        {
            var configuration = new TermbaseConfiguration();
            foreach (var element in root.Elements("Termbase"))
                configuration.Termbases.Add(new Termbase
                {
                    Name = (string)element.Attribute("name") ?? Path.GetFileNameWithoutExtension((string)element.Attribute("path")),
                    FilePath = ResolvePath((string)element.Attribute("path")),
                    Enabled = (bool?)element.Attribute("enabled") ?? true
                });
            var indexes = root.Elements("TermbaseLanguageIndex").ToList();
            foreach (var language in new[] { info.SourceLanguage }.Concat(info.TargetLanguages))
            {
                var index = indexes.FirstOrDefault(e => new Language((string)e.Attribute("projectLanguage")).Equals(language));
                configuration.LanguageIndexes.Add(new TermbaseLanguageIndex { ProjectLanguage = language, TermbaseLanguage = (string)index?.Attribute("termbaseLanguage") ?? language.IsoAbbreviation });
            }
            return configuration;
        }

        public string[] GetTranslationMemoryFilePaths() =>
            root.Elements("TranslationMemory").Select(e => ResolvePath((string)e.Attribute("path"))).ToArray();

        /// <summary>Reads the segments of one of the project's files, paragraph unit by paragraph unit; null for an unknown id.</summary>
        public BilingualContentHandler GetBilingualContentHandler(Guid fileId)
        {
            var file = GetFile(fileId);
            return file == null || !File.Exists(file.LocalFilePath) ? null : new BilingualContentHandler(BilingualDocument.Load(file.LocalFilePath));
        }

        /// <summary>The same, for a file id given as text (the plug-in keeps file ids as strings).</summary>
        public BilingualContentHandler GetBilingualContentHandler(string fileId) =>
            Guid.TryParse(fileId, out Guid id) ? GetBilingualContentHandler(id) : null;

        private string ResolvePath(string path) => Path.GetFullPath(Path.Combine(info.LocalProjectFolder, path));

        private static Guid DeterministicGuid(string text)
        {
            using (var md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }
    }
}
