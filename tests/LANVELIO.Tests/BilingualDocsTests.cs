/*
 * Exercises bilingual export through the web panel's message bridge, and the project converter,
 * against a fresh copy of the sample project. Each export goes through ExportAsync, which posts
 * one startBilingualExport message and returns every message the panel posted back to the page.
 * The tests then read the written .bil.txt document and the jobs file from disk. The service test
 * shrinks GptFileExporter.PartSize, a static that other code also reads, and restores it in
 * finally. FileChunker is checked on its own for part sizes, validation and the trailing empty
 * part.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AiService;
using ApiKeyStorage;
using FileChunks;
using GptFileExport;
using LANVELIO.AI.PrimeTranslate;
using Newtonsoft.Json.Linq;
using ProjectBackupTasks;
using ProjectPaths;
using Sdl.FileTypeSupport.Framework.Core.Utilities;
using Sdl.ProjectAutomation.FileBased;
using Translation.WebPanel;
using Xunit;
using static LANVELIO.Tests.TestSupport;

namespace LANVELIO.Tests
{
    /// <summary>
    /// Bilingual documents of the sample project's files, made here (fast mode) or by the AI
    /// service stand-in from an upload in parts; the project converter.
    /// </summary>
    public class BilingualDocsTests
    {
        /// <summary>
        /// Finds a target-language file by its exact name. Single throws if the project has none or
        /// several with that name, so a renamed sample file fails here rather than in a later
        /// assertion.
        /// </summary>
        private static string TargetFile(FileBasedProject project, string name) => project.GetTargetLanguageFiles().Single(f => f.Name == name).LocalFilePath;

        /// <summary>
        /// The file list holds only the given path, and all four options come from the caller. The
        /// returned list includes any error messages, and callers check for those themselves.
        /// </summary>
        private static async Task<List<JObject>> ExportAsync(WebPanelControl panel, string file, string layout, string color, string sourcePos, bool fastMode)
        {
            return await SendAsync(panel, "startBilingualExport", new { FileIds = new[] { file }, Options = new { LayoutMode = layout, ColorMode = color, SourcePos = sourcePos, EnableFastMode = fastMode } });
        }

        /// <summary>
        /// Reads the jobs file fresh from disk on each call, so it checks what the export
        /// persisted. The path must equal a BilingualDocPath entry exactly.
        /// </summary>
        private static void AssertListedInJobs(string document)
        {
            JObject jobs = JObject.Parse(File.ReadAllText(ProjectPaths2.GetBilJobsPath()));
            Assert.Contains(jobs["GeneratedDocs"], d => (string)d["BilingualDocPath"] == document);
        }

        [Fact]
        public async Task FastModeWritesEachSourceNextToItsTargetInTheChosenLayout()
        {
            FileBasedProject project = OpenSampleCopy();
            WebPanelControl panel = CreatePanel();
            // A pair inside a pair and a commented word give their text once, in order.
            string welcome = TargetFile(project, "Welcome.txt.sdlxliff");
            // The edit is made on disk in the copy before the export reads it. The last assertion
            // of this test confirms the export does not write back to the project's file.
            File.WriteAllText(welcome, File.ReadAllText(welcome).Replace("The file could not be opened.</seg></source>",
                "The <g id=\"5\" open=\"&lt;b&gt;\" close=\"&lt;/b&gt;\">file <g id=\"6\" open=\"&lt;i&gt;\" close=\"&lt;/i&gt;\">could</g></g> <mrk mtype=\"x-comment\" comment=\"check\" author=\"me\">not</mrk> be opened.</seg></source>"));

            // With fast mode true, no service is started or connected here. ParagraphByParagraph
            // with HighlightTarget and TargetBeforeSource selects the layout checked below: each
            // target is bracketed and followed by a blank line and then its source.
            List<JObject> posted = await ExportAsync(panel, welcome, "ParagraphByParagraph", "HighlightTarget", "TargetBeforeSource", true);

            Assert.DoesNotContain(posted, m => (string)m["type"] == "error");
            // The document goes into a LANVELIO Bilingual Docs folder under the project folder;
            // here Welcome.txt.sdlxliff gives Welcome.txt.bil.txt.
            string document = Path.Combine(project.GetProjectInfo().LocalProjectFolder, "LANVELIO Bilingual Docs", "Welcome.txt.bil.txt");
            // Exactly one bilingualExportResult must be posted, and its payload result is the
            // document's full path.
            Assert.Equal(document, (string)posted.Single(m => (string)m["type"] == "bilingualExportResult")["payload"]["result"]);
            // The progress text is the resource format string filled with the file's name, not its
            // path.
            Assert.Contains(posted, m => (string)m["type"] == "progress" && (string)m["payload"]["message"] == string.Format(PluginResources.str_fmt_genbildoc, "Welcome.txt.sdlxliff"));
            // Target first and marked, an empty line, then its source; the untranslated unit has its source alone.
            Assert.Equal("【Willkommen bei PrimeTranslate.】\n\nWelcome to PrimeTranslate.\n\n"
                + "【Klicken Sie auf Speichern, um Ihre Änderungen zu behalten. 】\n\nClick Save to keep your changes. You have  new messages.\n\n"
                + "The file could not be opened.\n\n", File.ReadAllText(document));
            AssertListedInJobs(document);
            // The project's own file is left as it was.
            Assert.Equal("Willkommen bei PrimeTranslate.", BilingualDocument.Load(TargetFile(project, "Welcome.txt.sdlxliff")).SegmentPairs.First().Target.ToString());
        }

        [Fact]
        public async Task TheServiceMakesTheDocumentFromAnUploadInParts()
        {
            // Saves the static part size and sets it to 16 bytes, so even the small sample file is
            // uploaded in several parts. The finally block puts the old value back because the
            // static outlives this test.
            int partSize = GptFileExporter.PartSize;
            GptFileExporter.PartSize = 16;
            try
            {
                using (new TestSettings())
                using (var service = StartAiService(false))
                {
                    FileBasedProject project = OpenSampleCopy();
                    WebPanelControl panel = CreatePanel();
                    // Points the panel at the locally started service's address. The export below
                    // uses fast mode false, so it depends on this connection.
                    await SendAsync(panel, "connectServer", new { ServiceUrl = service.BaseUrl });

                    // SideBySide with ColorMode None puts each target, a tab and its source on one
                    // line, with no brackets.
                    List<JObject> posted = await ExportAsync(panel, TargetFile(project, "Welcome.txt.sdlxliff"), "SideBySide", "None", "TargetBeforeSource", false);

                    Assert.DoesNotContain(posted, m => (string)m["type"] == "error");
                    string document = Path.Combine(project.GetProjectInfo().LocalProjectFolder, "LANVELIO Bilingual Docs", "Welcome.txt.bil.txt");
                    // Unlike the fast-mode output, the untranslated third unit here has its source
                    // text on both sides of the tab.
                    Assert.Equal("Willkommen bei PrimeTranslate.\tWelcome to PrimeTranslate.\n"
                        + "Klicken Sie auf Speichern, um Ihre Änderungen zu behalten. \tClick Save to keep your changes. You have  new messages.\n"
                        + "The file could not be opened.\tThe file could not be opened.\n", File.ReadAllText(document));
                    AssertListedInJobs(document);
                    // A successful service export leaves no .int.txt file beside the target file.
                    Assert.False(File.Exists(Path.ChangeExtension(TargetFile(project, "Welcome.txt.sdlxliff"), ".int.txt")));

                    // With the service gone the upload fails; the file is left pending neither here nor in the jobs file, so it is exported again.
                    service.Stop();
                    // After Stop, the same export request posts an error.
                    Assert.Contains(await ExportAsync(panel, TargetFile(project, "Welcome.txt.sdlxliff"), "SideBySide", "None", "TargetBeforeSource", false), m => (string)m["type"] == "error");
                    // The jobs file is read again from disk, and no PendingJobs entry may name
                    // this target file after the failed upload.
                    Assert.DoesNotContain(JObject.Parse(File.ReadAllText(ProjectPaths2.GetBilJobsPath()))["PendingJobs"], j => (string)j["SourceFilePath"] == TargetFile(project, "Welcome.txt.sdlxliff"));
                    // The retry uses fast mode true, so it succeeds without the stopped service.
                    Assert.DoesNotContain(await ExportAsync(panel, TargetFile(project, "Welcome.txt.sdlxliff"), "SideBySide", "None", "TargetBeforeSource", true), m => (string)m["type"] == "error");
                }
            }
            finally
            {
                // Runs even when an assertion throws, so a failure cannot leave later exports
                // using 16-byte parts.
                GptFileExporter.PartSize = partSize;
            }
        }

        [Fact]
        public async Task WithoutAKeyTheServiceJobStopsWithTheActivationMessage()
        {
            using (new TestSettings())
            {
                FileBasedProject project = OpenSampleCopy();

                // No connectServer is sent and no key is saved in this scope. The service-mode
                // export must then post exactly one error, whose message is the activation
                // resource string.
                List<JObject> posted = await ExportAsync(CreatePanel(), TargetFile(project, "Welcome.txt.sdlxliff"), "SideBySide", "None", "SourceBeforeTarget", false);

                Assert.Equal(PluginResources.str_info_activatefirst, (string)posted.Single(m => (string)m["type"] == "error")["payload"]["message"]);
                // The failed job must not create the output folder at all.
                Assert.False(Directory.Exists(Path.Combine(project.GetProjectInfo().LocalProjectFolder, "LANVELIO Bilingual Docs")));
            }
        }

        [Fact]
        public void FileChunkerPartsReassembleToTheFileAndAChangedPartIsFound()
        {
            // Writes 40 ASCII characters, so 40 bytes, into a fresh temp folder named by a GUID,
            // so that runs never share the file.
            string path = WriteFile(Path.Combine(Path.GetTempPath(), "lanvelio-tests", Guid.NewGuid().ToString("N")), "upload.txt", "0123456789abcdefghijklmnopqrstuvwxyzABCD");
            // With 16-byte parts, 40 bytes gives three parts: 16, 16, and the remaining 8.
            int count = FileChunker.CountFileParts(path, 16);
            List<byte[]> parts = Enumerable.Range(0, count).Select(i => FileChunker.ReadFilePart(path, i, 16)).ToList();

            Assert.Equal(new[] { 16, 16, 8 }, parts.Select(p => p.Length));
            Assert.True(FileChunker.ValidateParts(path, parts));
            // Flipping the lowest bit of the second part's first byte leaves all sizes unchanged,
            // yet validation must fail. This shows that ValidateParts compares content and not
            // only lengths.
            parts[1][0] ^= 1;
            Assert.False(FileChunker.ValidateParts(path, parts));
            // An exact multiple ends with an empty part.
            Assert.Empty(FileChunker.ReadFilePart(path, FileChunker.CountFileParts(path, 8) - 1, 8));
        }

        [Fact]
        public async Task ConverterConvertsTheFirstBilingualFileAndRestoresTheBackups()
        {
            using (new TestSettings())
            {
                // Saves a random key so the converter's key check passes; each run uses a
                // different value.
                AiConfigProvider.SaveApiKey("test-key-" + Guid.NewGuid().ToString("N"));
                FileBasedProject project = OpenSampleCopy();
                string target = TargetFile(project, "Welcome.txt.sdlxliff");
                // The Settings file is taken from the source-language files, not the targets.
                string source = project.GetSourceLanguageFiles().Single(f => f.Name == "Settings.txt.sdlxliff").LocalFilePath;
                string original = File.ReadAllText(source);
                // A .backup copy beside the source file holds the real content, while the file
                // itself is overwritten with "changed". The assertions below require the converter
                // to put the backup content back.
                File.WriteAllText(source + ".backup", original);
                File.WriteAllText(source, "changed");
                // The project file is backed up and overwritten in the same way.
                File.Copy(project.FilePath, project.FilePath + ".backup");
                File.WriteAllText(project.FilePath, "changed");

                // The list mixes a notes.txt entry, the Welcome target and the Settings target.
                // The two null arguments are passed as given.
                await new BilingualProjectConverter(project, new[] { "notes.txt", target, TargetFile(project, "Settings.txt.sdlxliff") }, null, null).ExecuteAsync();

                string converted = Path.Combine(Path.GetDirectoryName(target), "Welcome.txt.bil.sdlxliff");
                // The converted file sits next to the target with a .bil.sdlxliff ending. Its
                // first target holds the source text, a tab, and then the old target.
                Assert.Equal("Welcome to PrimeTranslate.\tWillkommen bei PrimeTranslate.", BilingualDocument.Load(converted).SegmentPairs.First().Target.ToString());
                // Only the first bilingual file in the list is converted, so no
                // Settings.txt.bil.sdlxliff appears.
                Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(target), "Settings.txt.bil.sdlxliff")));
                // Both the source file and the project file must again match their backup content.
                Assert.Equal(original, File.ReadAllText(source));
                Assert.Equal(File.ReadAllText(project.FilePath + ".backup"), File.ReadAllText(project.FilePath));
            }
        }
    }
}
