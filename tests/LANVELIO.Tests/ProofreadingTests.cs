/*
 * Drives proofreading end to end through the web panel bridge. It uses a project copy whose German
 * targets were altered to contain English words, a locally started AI service, and the project's
 * terms. Each test instance owns one TestSettings and one AiServiceHost, both created as fields
 * and disposed in Dispose. Messages go through a local SendAsync that fails on any posted error,
 * while the error-path test hooks MessagePostedToPage directly so it can read the errors.
 * Revisions are checked in the getRevisions payload, in the files written beside each target, in
 * the kept tracking file after completion, and in the editor's filtered view.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using AiService;
using ApiKeyStorage;
using Composition;
using LANVELIO.AI.PrimeTranslate.Models;
using LANVELIO.AI.PrimeTranslate.Utilities;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProjectPaths;
using RevisionIndexing;
using RevisionStorage;
using RevisionTracking;
using Sdl.Desktop.IntegrationApi;
using Sdl.Desktop.IntegrationApi.Extensions;
using Sdl.FileTypeSupport.Framework.BilingualApi;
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
    /// Proofreading through the bridge over a copy of the sample project, with the AI service
    /// stand-in; the revision markup rules and the error paths.
    /// </summary>
    public class ProofreadingTests : IDisposable
    {
        /// <summary>
        /// Maps English source words to German terms. The copy passes these to the project, so the
        /// run has terms that replace the English words planted in the targets.
        /// </summary>
        private static readonly Dictionary<string, string> ProjectTerms = new Dictionary<string, string> { ["welcome"] = "Willkommen", ["save"] = "Speichern", ["window"] = "Fenster" };

        /// <summary>
        /// Field initializers run in declaration order, so these settings exist before the service
        /// below is started.
        /// </summary>
        private readonly TestSettings testSettings = new TestSettings();

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own started service.
        /// The true argument is passed as given.
        /// </summary>
        private readonly AiServiceHost service = StartAiService(true);

        public void Dispose()
        {
            // Stops the service before disposing the settings, the reverse of their creation
            // order.
            service.Dispose();
            testSettings.Dispose();
        }

        /// <summary>
        /// A copy of the sample project in which the translator left some English words in the targets;
        /// the project's kept terms (glossary used) translate them.
        /// </summary>
        private static FileBasedProject OpenSampleCopy() => TestSupport.OpenSampleCopy(ProjectTerms, copy =>
        {
            // In the Welcome targets, "Willkommen bei" becomes "Welcome bei" in segment 1, and the
            // tagged "Speichern" becomes "save" in segment 2. These are the words proofreading
            // must revise back.
            Replace(Path.Combine(copy, "de-DE", "Welcome.txt.sdlxliff"), ("Willkommen bei", "Welcome bei"), (">Speichern</g>", ">save</g>"));
            // In the Settings target, "Fenster" becomes "window".
            Replace(Path.Combine(copy, "de-DE", "Settings.txt.sdlxliff"), ("das Fenster", "das window"));
        });

        private static void Replace(string path, params (string Old, string New)[] changes)
        {
            // Applies the replacements in order to the running text, so a later pair sees the
            // result of earlier ones. An Old string that is not found leaves the text unchanged.
            File.WriteAllText(path, changes.Aggregate(File.ReadAllText(path), (text, change) => text.Replace(change.Old, change.New)));
        }

        /// <summary>
        /// Hides TestSupport.SendAsync so every call in this class also asserts that no error was
        /// posted.
        /// </summary>
        private static async Task<List<JObject>> SendAsync(WebPanelControl panel, string type, object payload = null)
        {
            List<JObject> posted = await TestSupport.SendAsync(panel, type, payload);
            Assert.DoesNotContain(posted, m => (string)m["type"] == "error");
            return posted;
        }

        private static object StartPayload(FileBasedProject project)
        {
            // Lists every target file of the project as selected, with IsSingleFile false.
            return new { IsSingleFile = false, Files = project.GetTargetLanguageFiles().Select(f => new { Path = f.LocalFilePath, Name = f.Name, Selected = true }) };
        }

        private static string PathOf(FileBasedProject project, string name) => project.GetTargetLanguageFiles().Single(f => f.Name == name).LocalFilePath;

        /// <summary>
        /// Reloads the file from disk on each call, so it sees what completeProofreading wrote.
        /// Single throws if the id is absent or repeated.
        /// </summary>
        private static ISegmentPair Pair(string path, string id) => BilingualDocument.Load(path).SegmentPairs.Single(p => p.Properties.Id.Id == id);

        [Fact]
        public async Task ProofreadingThroughTheBridgeTracksRevisionsAppliesAcceptedOnesAndFiltersTheEditor()
        {
            FileBasedProject project = OpenSampleCopy();
            string welcome = PathOf(project, "Welcome.txt.sdlxliff"), settings = PathOf(project, "Settings.txt.sdlxliff");
            WebPanelControl panel = CreatePanel();
            // Clears proofreading state left by an earlier test, because the handler is reached
            // through the static AppState.
            await SendAsync(panel, "resetProofreading");

            await SendAsync(panel, "startProofreading", StartPayload(project));
            JArray revisions = (JArray)(await SendAsync(panel, "getRevisions")).Single(m => (string)m["type"] == "revisions")["payload"]["revisions"];

            // Keys each revision by file name and segment id, for example Welcome.txt.sdlxliff#2,
            // so the comparison below does not depend on order.
            var markup = revisions.ToDictionary(r => (string)r["SdlXliffFileName"] + "#" + (string)r["SegmentID"], r => (string)r["RevisionTrackings"]);
            // Each markup puts the removed text in del before the added text in ins. Tag pairs
            // appear as tgN-M elements around, not inside, the changed words. Only the three
            // segments with planted English words get revisions.
            Assert.Equal(new Dictionary<string, string>
            {
                ["Settings.txt.sdlxliff#1"] = "Öffnen Sie das <del>window</del><ins>Fenster</ins> <tg1-1>Einstellungen</tg1-1>.",
                ["Welcome.txt.sdlxliff#1"] = "<del>Welcome</del><ins>Willkommen</ins> bei <tg1-1>PrimeTranslate</tg1-1>.",
                ["Welcome.txt.sdlxliff#2"] = "Klicken Sie auf <tg2-1><del>save</del><ins>Speichern</ins></tg2-1>, um Ihre Änderungen zu behalten.",
            }, markup);
            // The same markups are also written beside the Welcome file, in segment order.
            Assert.Equal(new[] { "1", "2" }, RevisionFileStore.Load(welcome).Select(r => r.SegmentID));
            Assert.Equal(new[] { markup["Welcome.txt.sdlxliff#1"], markup["Welcome.txt.sdlxliff#2"] }, RevisionFileStore.Load(welcome).Select(r => r.RevisionTrackings));

            // The page adds "jetzt" to segment 2 and marks it Reviewed, and sets segment 1 to
            // UnTranslated. After completion, only segment 2 is changed in the file. Segment 1 and
            // the Settings segment, which were never marked Reviewed, keep their English words.
            await SendAsync(panel, "revisedTranslationChange", new { SdlXliffFilePath = welcome, SegmentID = "2", RevisedSegment = "Klicken Sie jetzt auf <tg2-1>Speichern</tg2-1>, um Ihre Änderungen zu behalten." });
            await SendAsync(panel, "revisedStatusChange", new { SdlXliffFilePath = welcome, SegmentID = "2", CurrentStatus = "Reviewed" });
            await SendAsync(panel, "revisedStatusChange", new { SdlXliffFilePath = welcome, SegmentID = "1", CurrentStatus = "UnTranslated" });
            await SendAsync(panel, "completeProofreading");

            ISegmentPair accepted = Pair(welcome, "2");
            Assert.Equal("Klicken Sie jetzt auf Speichern, um Ihre Änderungen zu behalten.", accepted.Target.ToString());
            // The revised text's tg2-1 becomes a real tag pair again, carrying its original id 2.
            Assert.Equal("2", accepted.Target.OfType<ITagPair>().Single().StartTagProperties.TagId);
            Assert.Equal("Welcome bei PrimeTranslate.", Pair(welcome, "1").Target.ToString());
            Assert.Equal("Öffnen Sie das window Einstellungen.", Pair(settings, "1").Target.ToString());
            // The kept tracking file for de-DE holds all three revisions, whether accepted or not.
            // The true argument is passed as given.
            var kept = new RevisionIndex(RevisionFileStore.Read(ProjectPaths2.GetModTrackingsPath(project, null, new CultureInfo("de-DE"))), true);
            Assert.Equal(3, kept.Revisions.Count);
            // A kept revision is looked up by the segment id together with that segment's plain
            // source text.
            RevisionTrackingService.RevisionTrackingInfo keptRevision = kept.FindRevision(RevisionIndex.GetKey("2", Proofreading.ProofreadingContentProcessor.GetPlainText(Pair(welcome, "2").Source, new CultureInfo("en-US"))));
            Assert.Equal(ItemStatus.Reviewed, keptRevision.CurrentStatus);
            // The kept markup is computed against the original target, so the page's added "jetzt
            // " shows as an insertion beside the save/Speichern change.
            Assert.Equal("Klicken Sie <ins>jetzt </ins>auf <tg2-1><del>save</del><ins>Speichern</ins></tg2-1>, um Ihre Änderungen zu behalten.", keptRevision.RevisionTrackings);

            var document = new StudioDocument(project, project.GetTargetLanguageFiles().Single(f => f.Name == "Welcome.txt.sdlxliff"));
            // For the Welcome document, the editor receives revisions for segments 1 and 2.
            // Segment 1's new target is the proofread text, even though the file itself still
            // reads "Welcome bei".
            var editorRevisions = await AppState.ProofreadingWorker().GetRevisionsForEditorAsync(null, new CultureInfo("en-US"), new CultureInfo("de-DE"), document.ItemFactory, document.ItemFactory.PropertiesFactory, document.SegmentPairs.ToList());
            Assert.Equal(new[] { "1", "2" }, editorRevisions.Select(r => r.SegID));
            Assert.Equal("Willkommen bei PrimeTranslate.", editorRevisions[0].NewTargetSegment.ToString());
            // The editor pane lists the open document's revisions and filters the editor to them.
            EditorController editor = Controller<EditorController>();
            IStudioDocument open = null;
            // Closes every open document and opens Welcome on the pane's thread. The returned
            // control's text is what the pane shows.
            var shown = OnPaneThread(() =>
            {
                editor.GetDocuments().ToList().ForEach(editor.Close);
                open = editor.Open(project, project.GetTargetLanguageFiles().Single(f => f.Name == "Welcome.txt.sdlxliff"));
            });
            Assert.Contains("Revision #1 [UnTranslated]: " + markup["Welcome.txt.sdlxliff#1"], shown.Text);
            Assert.Contains("Revision #2 [Reviewed]: " + keptRevision.RevisionTrackings, shown.Text);
            // With revisions present, the opened document is filtered to the revised segments.
            Assert.Equal(new[] { "1", "2" }, open.FilteredSegmentPairs.Select(p => p.Properties.Id.Id));
            // Closes the document on the pane's thread so the next test starts with it closed.
            OnPaneThread(() => editor.Close(open));
        }

        [Fact]
        public async Task PauseHoldsTheRunUntilResumeAndRevisionsKeptBesideTheFilesAreReadBackAfterAReset()
        {
            FileBasedProject project = OpenSampleCopy();
            WebPanelControl panel = CreatePanel();
            await SendAsync(panel, "resetProofreading");
            // Pausing before the start makes the start request wait. The request is not awaited
            // yet, so the test can observe it while it is still pending.
            await SendAsync(panel, "pauseProofreading");

            Task<List<JObject>> run = SendAsync(panel, "startProofreading", StartPayload(project));
            // Half a second later the run must still be incomplete, with nothing written beside
            // the Welcome file.
            await Task.Delay(500);
            Assert.False(run.IsCompleted);
            Assert.Empty(RevisionFileStore.Load(PathOf(project, "Welcome.txt.sdlxliff")));
            await SendAsync(panel, "resumeProofreading");
            await run;
            // Once resumed and finished, the in-memory handler holds all three revisions.
            Assert.Equal(3, ((TranslationSync.TranslationSyncHandler)AppState.Proofreading).RevisionTrackings.Count);

            // Reset empties the in-memory list but leaves the files written beside the targets.
            await SendAsync(panel, "resetProofreading");
            Assert.Empty(((TranslationSync.TranslationSyncHandler)AppState.Proofreading).RevisionTrackings);
            // As in a new session: nothing was completed, and the editor and the page read the revisions kept beside the files.
            var document = new StudioDocument(project, project.GetTargetLanguageFiles().Single(f => f.Name == "Welcome.txt.sdlxliff"));
            Assert.Equal(new[] { "1", "2" }, (await AppState.ProofreadingWorker().GetRevisionsForEditorAsync(null, new CultureInfo("en-US"), new CultureInfo("de-DE"), document.ItemFactory, document.ItemFactory.PropertiesFactory, document.SegmentPairs.ToList())).Select(r => r.SegID));
            JArray revisions = (JArray)(await SendAsync(panel, "getRevisions")).Single(m => (string)m["type"] == "revisions")["payload"]["revisions"];
            // The page's list is sorted here because its order is not part of the check.
            Assert.Equal(new[] { "Settings.txt.sdlxliff#1", "Welcome.txt.sdlxliff#1", "Welcome.txt.sdlxliff#2" }, revisions.Select(r => (string)r["SdlXliffFileName"] + "#" + (string)r["SegmentID"]).OrderBy(k => k));
        }

        [Theory]
        [InlineData("Klicken Sie auf", "Klicken Sie jetzt auf", "Klicken Sie <ins>jetzt </ins>auf")]
        [InlineData("Öffnen Sie das Fenster", "Öffnen Sie Fenster", "Öffnen Sie <del>das </del>Fenster")]
        [InlineData("Willkommen bei <tg1-1>X</tg1-1>", "Willkommen im <tg1-1>X</tg1-1>", "Willkommen <del>bei</del><ins>im</ins> <tg1-1>X</tg1-1>")]
        [InlineData("A <tg1-1>B</tg1-1>", "A B", "A <del><tg1-1></del>B<del></tg1-1></del>")]
        [InlineData("gleich", "gleich", "gleich")]
        public void RevisionMarkupMarksDeletionsBeforeInsertionsAndKeepsTagsWhole(string before, string after, string expected)
        {
            // Each case diffs before against after into nodes, and the nodes must rebuild the
            // expected markup. In the fourth case a removed tag pair is deleted as whole tags,
            // <tg1-1> and </tg1-1>, while the inner B is kept. The unchanged last case gives plain
            // text.
            List<RevisionInfoNode> nodes = RevisionTrackingService.GetRevisionNodes(before, after);
            Assert.Equal(expected, RevisionTrackingService.BuildRevisionMarkup(nodes));
            // Parsing the markup must give back an equal node sequence, so markup and nodes
            // convert both ways.
            Assert.Equal(nodes, RevisionTrackingService.ParseRevisionMarkup(expected));
            // Joining the non-insert nodes restores before, and joining the non-delete nodes gives
            // after. For example, "Klicken Sie auf" and "Klicken Sie jetzt auf" split into
            // "Klicken Sie ", an inserted "jetzt ", and "auf".
            Assert.Equal(before, string.Concat(nodes.Where(n => n.RevType != RevisionTypeEnum.Rev_Insert).Select(n => n.Text)));
            Assert.Equal(after, string.Concat(nodes.Where(n => n.RevType != RevisionTypeEnum.Rev_Delete).Select(n => n.Text)));
        }

        [Fact]
        public async Task ProofreadingWithoutChosenFilesOrWithoutKeyIsReportedAsAnError()
        {
            FileBasedProject project = OpenSampleCopy();
            WebPanelControl panel = CreatePanel();
            var posted = new List<JObject>();
            // Subscribes to the panel directly so that errors are collected rather than failing
            // the test.
            panel.MessagePostedToPage += json => posted.Add(JObject.Parse(json));

            // IsSingleFile true with an empty file list gives the select-files error.
            await panel.ReceivePageMessageAsync(JsonConvert.SerializeObject(new { type = "startProofreading", payload = new { IsSingleFile = true, Files = new object[0] } }));
            Assert.Equal(LANVELIO.AI.PrimeTranslate.PluginResources.str_error_selectfiles, (string)posted.Single(m => (string)m["type"] == "error")["payload"]["message"]);

            posted.Clear();
            // Deletes the whole config key tree under the current user, without throwing if it is
            // missing, and then saves only the service URL. The service is reachable, but no key
            // is stored.
            Registry.CurrentUser.DeleteSubKeyTree(AiConfigProvider.RegistryKeyPath, false);
            AiConfigProvider.SaveServiceUrl(service.BaseUrl);
            await panel.ReceivePageMessageAsync(JsonConvert.SerializeObject(new { type = "startProofreading", payload = StartPayload(project) }));
            Assert.Equal(LANVELIO.AI.PrimeTranslate.PluginResources.str_info_activatefirst, (string)posted.Single(m => (string)m["type"] == "error")["payload"]["message"]);
            // When the start fails, no revisions are written beside the Welcome file.
            Assert.Empty(RevisionFileStore.Load(PathOf(project, "Welcome.txt.sdlxliff")));
        }
    }
}
