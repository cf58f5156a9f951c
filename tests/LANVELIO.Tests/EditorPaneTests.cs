using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Composition;
using LANVELIO.AI.PrimeTranslate.Models;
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
    /// L9: the editor pane as Studio creates it, driven by the stand-in's editor controller.
    /// </summary>
    public class EditorPaneTests
    {
        [Fact]
        public void L9_EditorPaneFollowsTheActiveDocumentAndMarksAConfirmedSegmentReviewed() => OnPaneThread(FollowActiveDocument);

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
            AppState.CacheStore().SaveQaDataAsync(new QAData { AIExtractedTerms = new List<ExtractedTerm> { new ExtractedTerm { Term = "save", Translation = "speichern" }, new ExtractedTerm { Term = "open", Translation = "öffnen" } } }).GetAwaiter().GetResult();
            settings.SetActiveSegmentPair("3");
            Assert.Contains("en-US: Save the file before you close the window.", shown.Text);
            Assert.Contains("Term: save -> speichern [UnTranslated]", shown.Text);
            Assert.DoesNotContain("Term: open", shown.Text);

            editor.Activate(welcome);
            welcome.ConfirmSegment("2", "Klicken Sie auf Speichern.");
            Assert.Contains("de-DE: Klicken Sie auf Speichern.", shown.Text);
            Assert.Contains("Click Save to keep your changes. -> Klicken Sie auf Speichern. [Reviewed]", shown.Text);

            QAData saved = AppState.CacheStore().LoadQaDataAsync().GetAwaiter().GetResult();
            TMMatchItem reviewed = saved.MatchesFromExistingTms.Single(m => m.SegID == 2);
            Assert.Equal(ItemStatus.Reviewed, reviewed.CurrentStatus);
            Assert.Equal("Klicken Sie auf Speichern.", reviewed.Translation);
            var units = new FileBasedTranslationMemory(ProjectPaths2.GetUserConfirmedTmPath(project, "en2de")).GetTranslationUnits();
            Assert.Equal("Klicken Sie auf Speichern.", units.Single(u => u.SourceSegment.ToPlain() == "Click Save to keep your changes.").TargetSegment.ToPlain());
        }
    }
}
