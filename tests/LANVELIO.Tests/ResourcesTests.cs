/*
 * The tests drive the Files-view panel with page messages and follow the picked resource files to
 * where they are used: the shared QA data from ProjectTasks, the targets of a translation started
 * after the project is reactivated, and the export folder. PickAsync sends one pickResourceFiles
 * message and hands back the single resourceFiles reply. ForgetPicks runs in each finally block,
 * because the QA data outlives a test and would otherwise carry one test's picks into the requests
 * of later tests. The last test writes a dictionary through the expert dictionary store and reads
 * it back from the same path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using AiService;
using ApiKeyStorage;
using LANVELIO.AI.PrimeTranslate.Models;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sdl.Desktop.IntegrationApi;
using Sdl.Desktop.IntegrationApi.Extensions;
using Sdl.FileTypeSupport.Framework.Core.Utilities;
using Sdl.ProjectAutomation.FileBased;
using Sdl.TranslationStudioAutomation.IntegrationApi;
using Sdl.TranslationStudioAutomation.IntegrationApi.Internal;
using Translation.WebPanel;
using Xunit;
using static LANVELIO.Tests.TestSupport;

namespace LANVELIO.Tests
{
    /// <summary>
    /// The user's glossary, expert, few-shot and modification files picked through the page, in
    /// the QA data and, in a later session too, in the next translation request; the expert
    /// dictionary; the resource export.
    /// </summary>
    public class ResourcesTests
    {
        /// <summary>
        /// Fails the test on any posted error; Single also fails it when the panel posts no
        /// resourceFiles reply or more than one, so callers can read the kept files straight from
        /// the returned message.
        /// </summary>
        private static async Task<JObject> PickAsync(WebPanelControl panel, string kind, params string[] files)
        {
            List<JObject> posted = await SendAsync(panel, "pickResourceFiles", new { Kind = kind, Files = files });
            Assert.DoesNotContain(posted, m => (string)m["type"] == "error");
            return posted.Single(m => (string)m["type"] == "resourceFiles");
        }

        /// <summary>
        /// The picked lists are taken back out of the shared QA data, so later tests do not send them.
        /// </summary>
        private static void ForgetPicks(QAData qaData, params string[] files)
        {
            // Glossary terms are matched by TermbaseName, which holds the glossary's path, as the
            // first test checks; the null-conditional chain lets this run even when a list was
            // never created, for instance when a test fails before its first pick.
            qaData?.UserTermsFromTextFile?.RemoveAll(t => files.Contains(t.TermbaseName));
            qaData?.UserFewshotExamplesFilePaths?.RemoveAll(files.Contains);
            qaData?.UserModificationsFilePaths?.RemoveAll(files.Contains);
            qaData?.ExpertFiles?.RemoveAll(e => files.Contains(e.FilePath));
        }

        [Fact]
        public async Task PickedFilesGoIntoTheQaDataTheNextTranslationAndTheExport()
        {
            string folder = Path.Combine(Path.GetTempPath(), "lanvelio-tests", Guid.NewGuid().ToString("N"));
            // Two lines, but only the tab-separated one becomes a term: the Single lookup below
            // fails if the line without a tab yields a term as well.
            string glossary = WriteFile(folder, "glossary.tsv", "PrimeTranslate\tPrimeÜbersetzer\nno translation\n");
            string fewshot = WriteFile(folder, "fewshot.txt", "could not be opened => konnte nicht geöffnet werden\n");
            string modification = WriteFile(folder, "modification.txt", "Fenster => Dialog\n");
            string expert = WriteFile(folder, "expert.csv", "new messages,neue Nachrichten\n");
            // A bilingual expert file with one unit; its target text is expected back in the
            // translated targets further down.
            string bilingualExpert = WriteFile(folder, "expert.sdlxliff", "<xliff version=\"1.2\"><file original=\"expert.txt\" source-language=\"en-US\" target-language=\"de-DE\"><body><trans-unit id=\"1\"><source><seg id=\"1\">to keep your changes</seg></source><target><seg id=\"1\">um Ihre Änderungen zu behalten</seg></target></trans-unit></body></file></xliff>");
            using (new TestSettings())
            using (var service = StartAiService(false))
            {
                FileBasedProject project = OpenSampleCopy();
                WebPanelControl panel = CreatePanel();
                // StartAiService was told not to save the address, so the panel learns it only
                // from this message.
                await SendAsync(panel, "connectServer", new { ServiceUrl = service.BaseUrl });
                try
                {
                    JObject reply = await PickAsync(panel, "glossary", glossary);
                    Assert.Equal("glossary", (string)reply["payload"]["Kind"]);
                    Assert.Equal(new[] { glossary }, reply["payload"]["Files"].ToObject<string[]>());
                    await PickAsync(panel, "fewshot", fewshot);
                    await PickAsync(panel, "modification", modification);
                    await PickAsync(panel, "expert", expert, bilingualExpert);

                    QAData qaData = Composition.AppState.ProjectTasks.GetQaData();
                    ExtractedTerm term = qaData.UserTermsFromTextFile.Single(t => t.TermbaseName == glossary);
                    Assert.Equal(("PrimeTranslate", "PrimeÜbersetzer", TermOrigin.UserFile), (term.Term, term.Translation, term.Origin));
                    Assert.Contains(fewshot, qaData.UserFewshotExamplesFilePaths);
                    Assert.Contains(modification, qaData.UserModificationsFilePaths);
                    // Only the CSV expert file is checked here; the bilingual one shows up through
                    // the translation below.
                    Assert.Contains(qaData.ExpertFiles, e => e.FilePath == expert && e.Enabled);

                    // A later session: the picks come from the saved QA data.
                    Projects.Activate(null);
                    Projects.Activate(project);

                    // Only Welcome.txt.sdlxliff is chosen, so IsSingleFile is true.
                    List<JObject> posted = await SendAsync(panel, "startTranslation", new { IsSingleFile = true, Files = new[] { new { Path = project.GetSourceLanguageFiles().First(f => f.Name == "Welcome.txt.sdlxliff").LocalFilePath, Name = "Welcome.txt.sdlxliff", Selected = true } } });
                    Assert.DoesNotContain(posted, m => (string)m["type"] == "error");
                    var targets = BilingualDocument.Load(project.GetTargetLanguageFiles().Single(f => f.Name == "Welcome.txt.sdlxliff").LocalFilePath).SegmentPairs.Select(p => p.Target.ToString()).ToList();
                    // The glossary's term, the few-shot example and the expert file's entry came back from the service.
                    Assert.Contains(targets, t => t.Contains("PrimeÜbersetzer"));
                    Assert.Contains(targets, t => t.Contains("konnte nicht geöffnet werden"));
                    Assert.Contains(targets, t => t.Contains("neue Nachrichten"));
                    Assert.Contains(targets, t => t.Contains("um Ihre Änderungen zu behalten"));

                    string exportFolder = Path.Combine(folder, "export");
                    posted = await SendAsync(panel, "exportResources", new { IncludeExpertFiles = true, TargetPath = exportFolder });
                    Assert.DoesNotContain(posted, m => (string)m["type"] == "error");
                    // Names are sorted before comparing, so the order Directory.GetFiles returns
                    // does not matter; the picked glossary.tsv is not among them, while both
                    // expert files are, with IncludeExpertFiles set.
                    Assert.Equal(new[] { "expert.csv", "expert.sdlxliff", "fewshot.txt", "modification.txt" }, Directory.GetFiles(exportFolder).Select(Path.GetFileName).OrderBy(n => n));
                }
                finally
                {
                    // The QA data is fetched again here, since the try block may have failed
                    // before its own copy was read.
                    ForgetPicks(Composition.AppState.ProjectTasks.GetQaData(), glossary, fewshot, modification, expert, bilingualExpert);
                }
            }
        }

        [Fact]
        public async Task AGlossaryPickedAgainReplacesItsTermsAndOnlyTextFilesAreTaken()
        {
            string folder = Path.Combine(Path.GetTempPath(), "lanvelio-tests", Guid.NewGuid().ToString("N"));
            string glossary = WriteFile(folder, "terms.csv", "alpha,Alpha-DE\nbeta,Beta-DE\n");
            string document = WriteFile(folder, "terms.docx", "not a glossary");
            // A fresh copy becomes the current project; the returned project object is not used.
            OpenSampleCopy();
            WebPanelControl panel = CreatePanel();
            try
            {
                // The .docx is dropped from a glossary pick, so the reply lists only the CSV file.
                JObject reply = await PickAsync(panel, "glossary", glossary, document);
                Assert.Equal(new[] { glossary }, reply["payload"]["Files"].ToObject<string[]>());
                File.WriteAllText(glossary, "gamma,Gamma-DE\n");
                await PickAsync(panel, "glossary", glossary);
                // After the file is rewritten with one line and picked again, only gamma is left
                // for that path: alpha and beta are replaced, not kept alongside it.
                Assert.Equal(new[] { "gamma" }, Composition.AppState.ProjectTasks.GetQaData().UserTermsFromTextFile.Where(t => t.TermbaseName == glossary).Select(t => t.Term));

                // Expert files may have any extension.
                reply = await PickAsync(panel, "expert", document);
                Assert.Equal(new[] { document }, reply["payload"]["Files"].ToObject<string[]>());
            }
            finally
            {
                ForgetPicks(Composition.AppState.ProjectTasks.GetQaData(), glossary, document);
            }
        }

        [Fact]
        public async Task ExpertDictionarySavesAndLoadsBackEqual()
        {
            // The store is read from AppState, so the composition root is set up first.
            Composition.AppState.EnsureInitialized();
            Localization.IExpertDictionaryStore store = Composition.AppState.ExpertDictionaryStore();
            string path = Path.Combine(Path.GetTempPath(), "lanvelio-tests", Guid.NewGuid().ToString("N"), "expert.json");
            // Keys include a non-ASCII letter and embedded quotes, so the round trip also covers
            // characters that need escaping or encoding on the way through the file.
            var dictionary = new Dictionary<string, string> { ["file"] = "Datei", ["Änderungen"] = "changes", ["quote \"x\""] = "Zitat" };

            await store.SaveExpertDictionaryAsync(path, dictionary);

            Assert.Equal(dictionary, await store.LoadExpertDictionaryAsync(path));
            // A path that does not exist loads as an empty dictionary rather than throwing.
            Assert.Empty(await store.LoadExpertDictionaryAsync(path + ".missing"));
        }
    }
}
