using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Sdl.Desktop.IntegrationApi;
using Sdl.Desktop.IntegrationApi.Extensions;
using Sdl.TranslationStudioAutomation.IntegrationApi;
using Sdl.TranslationStudioAutomation.IntegrationApi.Internal;

namespace StudioHost
{
    /// <summary>
    /// Does Studio's part for the LANVELIO plug-in: opens the project folder given as the argument
    /// and makes it current, creates the plug-in's view parts from their ViewPart attributes, shows
    /// their controls, and hands the Files-view panel the page's messages read from standard input
    /// (one JSON object a line), printing what the panel posts back.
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
    }
}
