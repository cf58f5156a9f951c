/*
 * The tests create the plug-in's view parts the way the host does, by reflection over every type
 * in AppState's assembly that carries ViewPartAttribute. They then check what comes of it: the two
 * parts and their controls, the start-up log line, project-change events, and the files list the
 * panel sends when the page asks for it. Each test opens its own copy of the sample project, which
 * becomes the current project.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using Composition;
using Events;
using LANVELIO.AI.PrimeTranslate.Integration;
using Newtonsoft.Json.Linq;
using PrimeTranslateUi;
using Sdl.Desktop.IntegrationApi;
using Sdl.Desktop.IntegrationApi.Extensions;
using Sdl.TranslationStudioAutomation.IntegrationApi;
using Sdl.TranslationStudioAutomation.IntegrationApi.Internal;
using Translation.WebPanel;
using TranslationDtos;
using Xunit;
using static LANVELIO.Tests.TestSupport;

namespace LANVELIO.Tests
{
    /// <summary>
    /// The plug-in started as Studio starts it, over the sample project of the host example.
    /// </summary>
    public class StartTests
    {
        private static List<AbstractViewPartController> CreateViewParts()
        {
            return typeof(AppState).Assembly.GetTypes()
                .Where(t => t.GetCustomAttribute<ViewPartAttribute>() != null)
                .Select(AbstractViewPartController.Create)
                .ToList();
        }

        [Fact]
        public void ViewPartsStartThroughTheCompositionRootLogAndFollowTheCurrentProject()
        {
            var first = Projects.Open(CopySampleProject());
            List<AbstractViewPartController> parts = CreateViewParts();

            // Sorted by name, so the comparison does not depend on the order GetTypes returns.
            Assert.Equal(new[] { typeof(LANVELIOEditorViewPart), typeof(LANVELIOViewPart) }, parts.Select(p => p.GetType()).OrderBy(t => t.Name));
            Assert.Contains(parts, p => p.Control is WebPanelControl);
            Assert.Contains(parts, p => p.Control is PrimeTranslateControl);
            // The log file is named by the current date in yyyyMMdd form under the documents
            // folder.
            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "LANVELIO AI", "Logs", DateTime.Now.ToString("yyyyMMdd") + ".log");
            Assert.Contains("[INFO] LANVELIO AI PrimeTranslate plugin initialized.", File.ReadAllText(log));

            var changes = new List<PairEventArgs>();
            EventHandler<PairEventArgs> handler = (sender, e) => changes.Add(e);
            // Registered after the first project is open, so only the switch to the second one is
            // recorded: one event whose key is the old project id and whose value is the new one.
            AppState.ProjectEvents().AddProjectChangedHandler(handler);
            var second = Projects.Open(CopySampleProject());
            AppState.ProjectEvents().RemoveProjectChangedHandler(handler);

            PairEventArgs change = Assert.Single(changes);
            Assert.Equal(first.GetProjectInfo().Id.ToString(), change.Key);
            Assert.Equal(second.GetProjectInfo().Id.ToString(), change.Value);
            Assert.Equal(change.Value, AppState.ProjectEvents().GetProjectId());
        }

        [Fact]
        public async Task FilesListMessageReturnsTheProjectFilesNewestFirst()
        {
            var project = Projects.Open(CopySampleProject());
            var files = project.GetSourceLanguageFiles().Select(f => f.LocalFilePath).ToList();
            Assert.True(files.Count > 1);
            for (int i = 0; i < files.Count; i++)
            {
                // Each file gets a write time one hour later than the one before, so the last file
                // is the newest; with three files the expected order is the third, second, first.
                File.SetLastWriteTimeUtc(files[i], new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddHours(i));
            }
            var panel = (WebPanelControl)CreateViewParts().Single(p => p is LANVELIOViewPart).Control;
            var posted = new List<string>();
            panel.MessagePostedToPage += posted.Add;

            await panel.ReceivePageMessageAsync("{\"type\":\"" + TranslationBridge.MessageNames.GetTranslatableFiles + "\",\"payload\":{}}");

            JObject answer = JObject.Parse(Assert.Single(posted));
            Assert.Equal(TranslationBridge.MessageNames.TranslatableFiles, (string)answer["type"]);
            Assert.Equal(Enumerable.Reverse(files), answer["payload"]["files"].Select(f => (string)f["FullPath"]));
        }
    }
}
