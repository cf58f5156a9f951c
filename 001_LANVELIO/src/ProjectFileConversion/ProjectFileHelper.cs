/*
 * Static helpers that read the segment pairs of a bilingual file and resolve the target languages
 * and target files of a Studio project. Parsing runs through the default file type manager and
 * SegmentPairProcessor. The language lookups match project target files by their local path.
 */
using System.Collections.Generic;
using System.Linq;
using Sdl.Core.Globalization;
using Sdl.Desktop.IntegrationApi;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Sdl.FileTypeSupport.Framework.Core.Utilities.IntegrationApi;
using Sdl.ProjectAutomation.Core;
using Sdl.TranslationStudioAutomation.IntegrationApi;
using Sdl.TranslationStudioAutomation.IntegrationApi.Internal;
using BilingualProcessing;

namespace ProjectFileConversion
{
    internal class ProjectFileHelper
    {
        public static void ProcessCommandLine(string[] args)
        {
        }

        public static void ParseBilingualSegments(string filePath, List<ISegmentPair> segmentPairs)
        {
            // The same path is given as both input and output. The processor must be attached
            // before Parse, which pushes each paragraph unit through it and so fills segmentPairs.
            var converter = DefaultFileTypeManager.CreateInstance(true).GetConverterToDefaultBilingual(filePath, filePath, null);
            SegmentPairProcessor processor = new SegmentPairProcessor(segmentPairs);
            converter.AddBilingualProcessor(processor);
            converter.Parse();
        }

        public static CultureCode GetTargetCultureForFile(IProject project, string filePath)
        {
            // Matching uses exact string equality on LocalFilePath, so a path that differs only in
            // case or separators falls back to the first project target language.
            var targetFile = project.GetTargetLanguageFiles().FirstOrDefault(f => f.LocalFilePath == filePath);
            CultureCode result = new CultureCode(project.GetProjectInfo().TargetLanguages[0]);
            if (targetFile != null)
            {
                result = new CultureCode(targetFile.Language);
            }
            return result;
        }

        public static Language GetTargetLanguageForFile(IProject project, string filePath)
        {
            var targetFile = project.GetTargetLanguageFiles().FirstOrDefault(f => f.LocalFilePath == filePath);
            // Performs the same lookup as GetTargetCultureForFile but returns the Language itself
            // rather than a CultureCode.
            Language result = project.GetProjectInfo().TargetLanguages[0];
            if (targetFile != null)
            {
                return targetFile.Language;
            }
            return result;
        }

        public static Language GetProjectTargetLanguage(IProject project)
        {
            return null;
        }

        public static ProjectFile[] GetProjectTargetFiles(IProject project)
        {
            // Returns null when the running Studio application has no files controller or when
            // there is no project.
            if (ApplicationHost<SdlTradosStudioApplication>.Application.GetController<FilesController>() == null || project == null)
            {
                return null;
            }
            return project.GetTargetLanguageFiles(GetProjectTargetLanguage(project));
        }

        public static List<string> FilterFilePaths(IProject project, List<string> filePaths)
        {
            return null;
        }

        public static string NormalizeFilePath(string filePath)
        {
            return null;
        }
    }
}
