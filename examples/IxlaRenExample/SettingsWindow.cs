using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using IxlaRen.AutoTranslators;
using IxlaRen.UI;

namespace IxlaRenExample
{
    /// <summary>
    /// "--settings": shows the auto-translation settings page in a window the way a host program
    /// does, over a handler made from the default data (English source, German target). Edits are
    /// printed as they reach the handler.
    /// </summary>
    internal static class SettingsWindow
    {
        public static int Run()
        {
            AutoTranslationData data = new AutoTranslationData();
            data.CreateDefaultData(new LanguagePair("eng", "ger"));
            CultureInfo target = new CultureInfo("de-DE");
            data.LoadDefaultDateTimeData(new CultureInfo("en-US"), target, new DefaultDateTimePatterns(target), true, false);
            using (AutoTranslationHandler handler = new AutoTranslationHandler(data, true, "ger"))
            using (Form form = new Form { Text = "IxlaRen auto-translation settings", ClientSize = new Size(900, 640) })
            {
                AutoTranslationControl page = new AutoTranslationControl { Dock = DockStyle.Fill };
                // The handler must be set before any edit, and Init makes the page count changes.
                page.AutoTranslationHandler = handler;
                page.Init();
                page.ControlChanged += sender => Console.WriteLine("Changed: " + handler.AutoTranslateList.Names.Count + " rules, "
                    + handler.RegexExtensionNames.Names.Count + " custom lists, " + handler.TranslationSource.Names.Count + " pair groups, "
                    + handler.MetricsConverterList.Count + " conversions");
                page.ContentValidityChanged += valid => Console.WriteLine("Valid: " + valid);
                form.Controls.Add(page);
                Application.Run(form);
                page.Apply();
            }
            return 0;
        }
    }
}
