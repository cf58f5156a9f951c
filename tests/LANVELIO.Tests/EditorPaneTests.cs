using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using Composition;
using LANVELIO.AI.PrimeTranslate.Models;
using Newtonsoft.Json.Linq;
using PrimeTranslateUi;
using ProjectPaths;
using Sdl.Desktop.IntegrationApi;
using Sdl.Desktop.IntegrationApi.Extensions;
using Sdl.LanguagePlatform.TranslationMemoryApi;
using Sdl.ProjectAutomation.FileBased;
using Sdl.TranslationStudioAutomation.IntegrationApi;
using Sdl.TranslationStudioAutomation.IntegrationApi.Internal;
using Xunit;
using static LANVELIO.Tests.TestSupport;

// The tests share the one Studio application of the process (its current project and open documents).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LANVELIO.Tests
{
    /// <summary>
    /// The editor pane as Studio creates it, driven by the stand-in's editor controller.
    /// </summary>
    public class EditorPaneTests
    {
        [Fact]
        public void EditorPaneFollowsTheActiveDocumentAndMarksAConfirmedSegmentReviewed() => OnPaneThread(FollowActiveDocument);

        /// <summary>
        /// A page message through the bridge, waited for on the pane's thread without its context.
        /// </summary>
        private static List<JObject> ToBridge(string type, object payload) => Task.Run(() => SendToBridgeAsync(type, payload)).GetAwaiter().GetResult();

        private void FollowActiveDocument()
        {
            FileBasedProject project = OpenSampleCopy();
            TextBox shown = Pane.Value.Controls.OfType<TextBox>().Single();
            EditorController editor = Controller<EditorController>();

            var welcome = (StudioDocument)editor.Open(project, project.GetTargetLanguageFiles().Single(f => f.Name == "Welcome.txt.sdlxliff"));
            welcome.SetActiveSegmentPair("1");
            Assert.Contains("en-US: Welcome to PrimeTranslate.", shown.Text);
            Assert.Contains("de-DE: Willkommen bei PrimeTranslate.", shown.Text);

            var settings = (StudioDocument)editor.Open(project, project.GetTargetLanguageFiles().Single(f => f.Name == "Settings.txt.sdlxliff"));
            // QA data written since the pane loaded it is read again; the terms the segment's source holds are shown.
            AppState.QaDataStore().SaveQaDataAsync(new QAData { AIExtractedTerms = new List<ExtractedTerm> { new ExtractedTerm { Term = "save", Translation = "speichern" }, new ExtractedTerm { Term = "open", Translation = "öffnen" } } }).GetAwaiter().GetResult();
            settings.SetActiveSegmentPair("3");
            Assert.Contains("en-US: Save the file before you close the window.", shown.Text);
            Assert.Contains("Term: save -> speichern [UnTranslated]", shown.Text);
            Assert.DoesNotContain("Term: open", shown.Text);

            // The Files-view page holds the QA data too; a change made there after the editor's keeps the editor's mark.
            ToBridge("getQaData", null);
            editor.Activate(welcome);
            welcome.ConfirmSegment("2", "Klicken Sie auf Speichern.");
            Assert.Contains("de-DE: Klicken Sie auf Speichern.", shown.Text);
            Assert.Contains("Click Save to keep your changes. -> Klicken Sie auf Speichern. [Reviewed]", shown.Text);
            ToBridge("termStatusChange", new { Term = "save", CurrentStatus = "Reviewed" });
            JToken shownOnPage = ToBridge("getQaData", null).Single(m => (string)m["type"] == "qaData")["payload"]["qaData"];
            Assert.Equal((int)ItemStatus.Reviewed, (int)shownOnPage["MatchesFromExistingTms"].Single(m => (int)m["SegID"] == 2)["CurrentStatus"]);

            QAData saved = AppState.QaDataStore().LoadQaDataAsync().GetAwaiter().GetResult();
            TMMatchItem reviewed = saved.MatchesFromExistingTms.Single(m => m.SegID == 2);
            Assert.Equal(ItemStatus.Reviewed, reviewed.CurrentStatus);
            Assert.Equal("Klicken Sie auf Speichern.", reviewed.Translation);
            Assert.Equal(ItemStatus.Reviewed, saved.AIExtractedTerms.Single(t => t.Term == "save").CurrentStatus);
            var units = new FileBasedTranslationMemory(ProjectPaths2.GetUserConfirmedTmPath(project, "en2de")).GetTranslationUnits();
            Assert.Equal("Klicken Sie auf Speichern.", units.Single(u => u.SourceSegment.ToPlain() == "Click Save to keep your changes.").TargetSegment.ToPlain());
        }
    }
}
