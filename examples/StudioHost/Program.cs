using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Sdl.Desktop.IntegrationApi;
using Sdl.Desktop.IntegrationApi.Extensions;
using Sdl.ProjectAutomation.FileBased;
using Sdl.TranslationStudioAutomation.IntegrationApi;
using Sdl.TranslationStudioAutomation.IntegrationApi.Internal;

namespace StudioHost
{
    /// <summary>
    /// Does Studio's part for the LANVELIO plug-in: opens the project folder given as the argument
    /// and makes it current, creates the plug-in's view parts from their ViewPart attributes, shows
    /// their controls, and hands the Files-view panel the page's messages read from standard input
    /// (one JSON object a line), printing what the panel posts back. Other lines are editor commands,
    /// done through the editor controller as Studio does them, printing what the editor pane shows:
    ///   open &lt;target file name&gt;          opens the file in the editor, makes it active, goes to its first segment
    ///   segment &lt;id&gt;                      makes the segment of the active document active
    ///   confirm &lt;id&gt; [target text]        confirms the segment (sets its target when a text is given)
    ///   close                              closes the active document
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: StudioHost.exe <project folder>");
                return 2;
            }
            var projects = ApplicationHost<SdlTradosStudioApplication>.Application.GetController<ProjectsController>();
            var project = projects.Open(args[0]);
            Console.WriteLine("project: " + project.FilePath);

            Assembly plugin = Assembly.Load("LANVELIO.AI.PrimeTranslate");
            var parts = plugin.GetTypes()
                .Where(t => t.GetCustomAttribute<ViewPartAttribute>() != null)
                .Select(t => AbstractViewPartController.Create(t))
                .ToList();

            var form = new Form { Text = "StudioHost - " + project.GetProjectInfo().Name, Width = 1200, Height = 850 };
            Control panel = null;
            Control editorPane = null;
            foreach (var part in parts)
            {
                var layout = part.GetType().GetCustomAttribute<ViewPartLayoutAttribute>();
                var control = (Control)part.Control;
                control.Dock = DockStyle.Top;
                control.Height = layout.LocationByType == typeof(FilesController) ? 450 : 300;
                form.Controls.Add(control);
                Console.WriteLine("view part: " + part.GetType().GetCustomAttribute<ViewPartAttribute>().Id + " -> " + control.GetType().Name);
                if (control.GetType().GetMethod("ReceivePageMessageAsync") != null)
                {
                    panel = control;
                }
                else
                {
                    editorPane = control;
                }
            }
            panel.GetType().GetEvent("MessagePostedToPage").AddEventHandler(panel, new Action<string>(json => Console.WriteLine("page <- " + json)));
            MethodInfo receive = panel.GetType().GetMethod("ReceivePageMessageAsync");

            form.Shown += (sender, e) =>
            {
                Console.WriteLine("window shown");
                new Thread(() =>
                {
                    string line;
                    while ((line = Console.In.ReadLine()) != null)
                    {
                        if (line.Trim().Length == 0)
                        {
                            continue;
                        }
                        if (!line.TrimStart().StartsWith("{"))
                        {
                            form.Invoke(new Action(() => RunEditorCommand(project, line.Trim())));
                            Console.WriteLine("editor pane: " + string.Join(Environment.NewLine + "  ", editorPane.Controls.OfType<TextBox>().First().Lines));
                            continue;
                        }
                        Console.WriteLine("page -> " + line);
                        var task = (Task)form.Invoke(new Func<object>(() => receive.Invoke(panel, new object[] { line })));
                        task.Wait();
                    }
                    form.BeginInvoke(new Action(form.Close));
                }) { IsBackground = true }.Start();
            };
            Application.Run(form);
            return 0;
        }

        private static void RunEditorCommand(FileBasedProject project, string line)
        {
            var editor = ApplicationHost<SdlTradosStudioApplication>.Application.GetController<EditorController>();
            string[] words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            Console.WriteLine("editor -> " + line);
            if (words[0] == "open")
            {
                var document = editor.Open(project, project.GetTargetLanguageFiles().First(f => f.Name == words[1] || f.Name == words[1] + ".sdlxliff"));
                document.SetActiveSegmentPair(document.SegmentPairs.First().Properties.Id.Id);
            }
            else if (words[0] == "segment")
            {
                editor.ActiveDocument.SetActiveSegmentPair(words[1]);
            }
            else if (words[0] == "confirm")
            {
                ((StudioDocument)editor.ActiveDocument).ConfirmSegment(words[1], words.Length > 2 ? words[2] : null);
            }
            else if (words[0] == "close")
            {
                editor.Close(editor.ActiveDocument);
            }
        }
    }
}
