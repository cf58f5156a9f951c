using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using AiService;
using ApiKeyStorage;
using Composition;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrimeTranslateUi;
using ProjectPaths;
using Sdl.Desktop.IntegrationApi;
using Sdl.Desktop.IntegrationApi.Extensions;
using Sdl.ProjectAutomation.FileBased;
using Sdl.TranslationStudioAutomation.IntegrationApi;
using Sdl.TranslationStudioAutomation.IntegrationApi.Internal;
using Translation.WebPanel;

namespace LANVELIO.Tests
{
    /// <summary>
    /// The setup the LANVELIO tests share: the user's settings under a key of the test's own, the AI
    /// service stand-in, a copy of the sample project opened through the Studio stand-in, the Files-view
    /// panel as Studio creates it and the page's messages sent to it or to the bridge.
    /// </summary>
    internal static class TestSupport
    {
        public static T Controller<T>() where T : class => ApplicationHost<SdlTradosStudioApplication>.Application.GetController<T>();

        public static ProjectsController Projects => Controller<ProjectsController>();

        /// <summary>
        /// The user's settings (API key, service URL) under a key of the test's own, removed at the end:
        /// AiConfigProvider.RegistryKeyPath redirects where they are kept.
        /// </summary>
        public sealed class TestSettings : IDisposable
        {
            private readonly string previousPath = AiConfigProvider.RegistryKeyPath;

            public TestSettings()
            {
                AiConfigProvider.RegistryKeyPath = previousPath + " test " + Guid.NewGuid().ToString("N");
            }

            public void Dispose()
            {
                Registry.CurrentUser.DeleteSubKeyTree(AiConfigProvider.RegistryKeyPath, false);
                AiConfigProvider.RegistryKeyPath = previousPath;
            }
        }

        /// <summary>
        /// The AI service stand-in started on a free port, with a test key stored; its address is stored
        /// too where the test does not pass it through the page.
        /// </summary>
        public static AiServiceHost StartAiService(bool saveServiceUrl)
        {
            var service = new AiServiceHost();
            service.Start(0);
            AiConfigProvider.SaveApiKey("test-key-" + Guid.NewGuid().ToString("N"));
            if (saveServiceUrl)
            {
                AiConfigProvider.SaveServiceUrl(service.BaseUrl);
            }
            return service;
        }

        /// <summary>
        /// A copy of the sample project with its own project id, so that tests may change it.
        /// </summary>
        public static string CopySampleProject()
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
            return copy;
        }

        /// <summary>
        /// A copy of the sample project opened as the current one; changeCopy may change the copy's files
        /// before it is opened, and termsUsed are the project's kept terms of an earlier run (glossary used).
        /// </summary>
        public static FileBasedProject OpenSampleCopy(IDictionary<string, string> termsUsed = null, Action<string> changeCopy = null)
        {
            string copy = CopySampleProject();
            changeCopy?.Invoke(copy);
            FileBasedProject project = Projects.Open(copy);
            if (termsUsed != null)
            {
                File.WriteAllText(ProjectPaths2.GetGlossaryUsedPath(project), JsonConvert.SerializeObject(termsUsed));
            }
            return project;
        }

        public static WebPanelControl CreatePanel()
        {
            Type viewPart = typeof(AppState).Assembly.GetTypes().Single(t => t.GetCustomAttribute<ViewPartAttribute>()?.Id == "LANVELIO.AI.PrimeTranslate.ViewPart");
            // Creating the control installs the WinForms context, whose message loop Studio runs, not the test.
            SynchronizationContext context = SynchronizationContext.Current;
            var panel = (WebPanelControl)AbstractViewPartController.Create(viewPart).Control;
            SynchronizationContext.SetSynchronizationContext(context);
            return panel;
        }

        /// <summary>
        /// One page message to the panel; what the panel posts back to the page meanwhile.
        /// </summary>
        public static async Task<List<JObject>> SendAsync(WebPanelControl panel, string type, object payload = null)
        {
            var posted = new List<JObject>();
            Action<string> handler = json => posted.Add(JObject.Parse(json));
            panel.MessagePostedToPage += handler;
            await panel.ReceivePageMessageAsync(JsonConvert.SerializeObject(new { type, payload }));
            panel.MessagePostedToPage -= handler;
            return posted;
        }

        /// <summary>
        /// One page message through the bridge of the composition root, off the test's thread; what the
        /// bridge posts back to the page meanwhile.
        /// </summary>
        public static async Task<List<JObject>> SendToBridgeAsync(string type, object payload)
        {
            AppState.EnsureInitialized();
            var posted = new List<JObject>();
            Action<string> handler = json => posted.Add(JObject.Parse(json));
            AppState.Bridge.PostToPage += handler;
            await Task.Run(() => AppState.Bridge.HandlePageMessageAsync(JsonConvert.SerializeObject(new { type, payload })));
            AppState.Bridge.PostToPage -= handler;
            return posted;
        }

        /// <summary>
        /// The editor pane as Studio creates it (one per process), on a thread of its own that runs its message loop.
        /// </summary>
        public static readonly Lazy<PrimeTranslateControl> Pane = new Lazy<PrimeTranslateControl>(() =>
        {
            Type viewPart = typeof(PrimeTranslateControl).Assembly.GetTypes().Single(t => t.GetCustomAttribute<ViewPartAttribute>()?.Id == "LANVELIO_PRIMETRANS_EDITORPANE");
            PrimeTranslateControl pane = null;
            var created = new ManualResetEventSlim();
            var thread = new Thread(() => { pane = (PrimeTranslateControl)AbstractViewPartController.Create(viewPart).Control; pane.CreateControl(); created.Set(); System.Windows.Forms.Application.Run(); }) { IsBackground = true };
            thread.Start();
            created.Wait();
            return pane;
        });

        /// <summary>
        /// Runs test steps on the pane's thread, as Studio raises the editor's events on it.
        /// </summary>
        public static System.Windows.Forms.TextBox OnPaneThread(Action steps)
        {
            Pane.Value.Invoke(steps);
            return Pane.Value.Controls.OfType<System.Windows.Forms.TextBox>().Single();
        }

        public static string WriteFile(string folder, string name, string text)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }
    }
}
