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

// The tests share the one Studio application of the process (its current project and open documents).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LANVELIO.Tests
{
    /// <summary>
    /// L9: the editor pane as Studio creates it, driven by the stand-in's editor controller.
    /// </summary>
    public class EditorPaneTests
    {
        private static T Controller<T>() where T : class => ApplicationHost<SdlTradosStudioApplication>.Application.GetController<T>();

        private static FileBasedProject OpenSampleCopy()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Program.sln")))
            {
                root = Path.GetDirectoryName(root);
            }
            string sample = Path.Combine(root, "examples", "StudioHost", "SampleProject");
            string copy = Path.Combine(Path.GetTempPath(), "lanvelio-tests", Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(copy, file.Substring(sample.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            string projectFile = Directory.GetFiles(copy, "*.sdlproj").Single();
            XDocument document = XDocument.Load(projectFile);
            document.Root.SetAttributeValue("id", Guid.NewGuid());
            document.Save(projectFile);
            return Controller<ProjectsController>().Open(copy);
        }

        /// <summary>
        /// The editor pane as Studio creates it (one per process), on a thread of its own that runs its message loop.
        /// </summary>
        private static readonly Lazy<PrimeTranslateControl> Pane = new Lazy<PrimeTranslateControl>(() =>
        {
            Type viewPart = typeof(PrimeTranslateControl).Assembly.GetTypes().Single(t => t.GetCustomAttribute<ViewPartAttribute>()?.Id == "LANVELIO_PRIMETRANS_EDITORPANE");
            PrimeTranslateControl pane = null;
            var created = new System.Threading.ManualResetEventSlim();
            var thread = new System.Threading.Thread(() => { pane = (PrimeTranslateControl)AbstractViewPartController.Create(viewPart).Control; pane.CreateControl(); created.Set(); Application.Run(); }) { IsBackground = true };
            thread.Start();
            created.Wait();
            return pane;
        });

        /// <summary>
        /// Runs test steps on the pane's thread, as Studio raises the editor's events on it.
        /// </summary>
        internal static TextBox OnPaneThread(Action steps)
        {
            Pane.Value.Invoke(steps);
            return Pane.Value.Controls.OfType<TextBox>().Single();
        }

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
