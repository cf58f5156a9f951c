/*
 * Drives the Windows Forms auto-translation settings pages through reflection: private controls
 * are fetched by field name, their text is set, clicks and key presses are raised, and
 * Application.DoEvents processes the queued events before anything is checked. Edits made on a
 * page show up in the AutoTranslationHandler's lists, so most assertions read the handler's data
 * or the controls' state directly. Each test instance saves XDG_CONFIG_HOME and restores it in
 * Dispose, because one test points it at its own folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using IxlaRen.AutoTranslators;
using IxlaRen.UI;
using Xunit;

namespace IxlaRen.Tests
{
    /// <summary>
    /// Drives the auto-translation settings page as a user would (text typed, buttons clicked) under
    /// Mono and Xvfb. Under Mono a MessageBox is a modal MessageBoxForm: a timer records its text and
    /// closes it, so the messages the page reports are checked without a box blocking the test.
    /// </summary>
    public class SettingsScreenTests : IDisposable
    {
        /// <summary>
        /// Message texts are read from the application's own resources, so the assertions follow
        /// whatever language those resources hold.
        /// </summary>
        private static readonly ResourceManager Strings = new ResourceManager("IxlaRen.Properties.Resources", typeof(AutoTranslationControl).Assembly);

        /// <summary>
        /// xUnit creates a new instance for each test and disposes it afterwards, so each test
        /// restores the value that was set before it ran.
        /// </summary>
        private readonly string previousConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previousConfigHome);
        }

        private static T Get<T>(object owner, string field)
        {
            // If the field name does not exist, GetField gives null and the GetValue call fails,
            // so a renamed control breaks the test at this point.
            return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);
        }

        private static void Type(object owner, string textBox, string text, string button)
        {
            Get<TextBox>(owner, textBox).Text = text;
            Get<Button>(owner, button).PerformClick();
            // DoEvents lets the handlers queued by the click run before the caller checks their
            // effects.
            Application.DoEvents();
        }

        /// <summary>Types the text into the box and presses Enter in it.</summary>
        private static void PressEnter(object owner, string textBox, string text)
        {
            TextBox box = Get<TextBox>(owner, textBox);
            box.Text = text;
            // OnKeyDown is protected, so reflection is the only way to raise Enter on the box
            // without a real keyboard.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyEventArgs(Keys.Return) });
            Application.DoEvents();
        }

        /// <summary>Makes the row current and clicks the grid, which fills the editor's text boxes from it.</summary>
        private static void ClickRow(DataGrid grid, int row)
        {
            grid.CurrentRowIndex = row;
            // CurrentRowIndex is set first, so the click handler reads the intended row.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { EventArgs.Empty });
        }

        private static AutoTranslationHandler CreateDefaultHandler()
        {
            AutoTranslationData data = new AutoTranslationData();
            data.CreateDefaultData(new LanguagePair("eng", "ger"));
            // Date and time data from en-US to de-DE is loaded on top of the English to German
            // defaults.
            data.LoadDefaultDateTimeData(new CultureInfo("en-US"), new CultureInfo("de-DE"), new DefaultDateTimePatterns(new CultureInfo("de-DE")), true, false);
            return new AutoTranslationHandler(data, true, "ger");
        }

        /// <summary>
        /// Records the text of every message box (and runs the action on every other dialog) that
        /// opens while the timer runs, then closes it.
        /// </summary>
        private static Timer WatchDialogs(List<string> messages, Action<Form> onDialog = null)
        {
            // A Windows Forms timer ticks only while messages are pumped, which happens inside a
            // modal dialog's loop and during DoEvents; 50 ms keeps dialogs short-lived.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // Forms are copied into an array first, because closing one changes
                // Application.OpenForms while it is being enumerated.
                foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (open.GetType().Name == "MessageBoxForm")
                    {
                        // The message box's text is read from its private field, in the order the
                        // boxes appear.
                        messages.Add((string)open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(open));
                        open.Close();
                    }
                    else if (open.Modal && onDialog != null)
                        onDialog(open);
                }
            };
            timer.Start();
            return timer;
        }

        [Fact]
        public void PageEditsReachTheHandlerAndInvalidEntriesAreReported()
        {
            // Saved expressions go to a folder of the test's own.
            string configFolder = Path.Combine(Path.GetTempPath(), "ixlaren-ui-" + Guid.NewGuid().ToString("N"));
            // Under Mono, the per-user application-data folder follows XDG_CONFIG_HOME, which is
            // where the saved-expressions file is later read from.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configFolder);
            AutoTranslationHandler handler = CreateDefaultHandler();
            AutoTranslationControl page = new AutoTranslationControl { Dock = DockStyle.Fill };
            page.AutoTranslationHandler = handler;
            page.Init();
            int changes = 0;
            List<bool> validity = new List<bool>();
            page.ControlChanged += sender => changes++;
            // Each validity report is kept, so validity.Last() is the page's latest verdict.
            page.ContentValidityChanged += valid => validity.Add(valid);
            List<string> messages = new List<string>();

            using (Form form = new Form { ClientSize = new Size(720, 560) })
            using (Timer timer = WatchDialogs(messages, dialog =>
            {
                // The saved-expressions editor: select the new expression, name it, save with OK.
                Get<ListView>(dialog, "lstExprs").Items[0].Selected = true;
                // The name typed here is the one the menu and the saved file are later checked
                // for.
                Get<TextBox>(dialog, "txtName").Text = "Weight";
                Get<Button>(dialog, "btnChange").PerformClick();
                Get<Button>(dialog, "btnOK").PerformClick();
            }))
            {
                form.Controls.Add(page);
                form.Show();
                Application.DoEvents();
                TabControl tabs = Get<TabControl>(page, "tabControl");
                ATSettingsControl rules = Get<ATSettingsControl>(page, "autoTranslateRulesControl");
                // The page has four tabs: rules, custom lists, translation pairs and conversions,
                // selected below by the indexes 0 to 3.
                Assert.Equal(4, tabs.TabPages.Count);
                Assert.NotEmpty(Get<ListBox>(rules, "lstMain").Items);

                Type(rules, "txtMain", @"(\d+) kg", "btnMainAdd");
                Type(rules, "txtChild", "$1 Kilogramm", "btnChildAdd");
                // FindName gives the index of the new pattern in the handler's list, and its
                // container holds the replacement added through the child box.
                ListContainer added = (ListContainer)handler.AutoTranslateList.List[handler.AutoTranslateList.FindName(@"(\d+) kg")];
                Assert.Equal("$1 Kilogramm", added.List[0]);
                Assert.True(changes > 0 && validity.Last());
                Assert.Empty(messages);

                // The unclosed group makes this pattern an invalid regular expression; it is
                // reported once, only after the replacement is added, and the child list turns
                // red.
                Type(rules, "txtMain", @"(\d+ lb", "btnMainAdd");
                Type(rules, "txtChild", "$1 Pfund", "btnChildAdd");
                Assert.Equal(Color.Red, Get<ListBox>(rules, "lstChild").BackColor);
                Assert.False(validity.Last());
                Assert.Equal(new[] { Strings.GetString("Msg_InvalidRegex") }, messages);
                // Deleting the selected invalid pattern makes the page valid again.
                Get<Button>(rules, "btnMainDel").PerformClick();
                Assert.True(validity.Last());

                tabs.SelectedIndex = 1;
                Application.DoEvents();
                ATSettingsControl customLists = Get<ATSettingsControl>(page, "regexExtensionControl");
                // The first name of the handler's translation source is typed again, so adding it
                // clashes with an existing name and the main list turns red.
                Type(customLists, "txtMain", (string)handler.TranslationSource.Names[0], "btnMainAdd");
                Assert.Equal(Color.Red, Get<ListBox>(customLists, "lstMain").BackColor);
                Assert.Equal(Strings.GetString("Msg_NameConflict"), messages.Last());

                // A selected expression is saved through the editor and then listed in the menu.
                tabs.SelectedIndex = 0;
                Application.DoEvents();
                TextBox match = Get<TextBox>(rules, "txtMain");
                // The match text is selected, so the added saved expression is made from that
                // selection.
                match.Text = @"\d+ kg";
                match.SelectAll();
                ContextMenuStrip menu = Get<ContextMenuStrip>(rules, "ctxmenuRegExps");
                // Mono's ToolStripItem.PerformClick does not raise ItemClicked, so the menu raises it.
                ToolStripItem addEntry = menu.Items.Cast<ToolStripItem>().First(item => item.Text == Strings.GetString("str_name_addregexpr"));
                typeof(ToolStrip).GetMethod("OnItemClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(menu, new object[] { new ToolStripItemClickedEventArgs(addEntry) });
                // After the dialog callback names the expression and saves it, the new entry is
                // listed first in the menu.
                Assert.Equal("Weight", menu.Items[0].Text);
                // The file sits under the redirected folder, so the expression saved through the
                // dialog is read back from there.
                Assert.Contains("Weight", File.ReadAllText(Path.Combine(configFolder, ATSettingsControl.gGCTFolderName, ATSettingsControl.gMyRegularExpressionsFileName)));
            }
        }

        [Fact]
        public void RulesEditorKeepsItsLimitsWhenEnterIsPressed()
        {
            ListContainer patterns = new ListContainer();
            foreach (string[] rule in new[] { new[] { "a", "1", "2" }, new[] { "b", "1" } })
            {
                ListContainer pattern = new ListContainer { Name = rule[0] };
                foreach (string replacement in rule.Skip(1))
                    pattern.Add(replacement);
                patterns.Add(pattern, pattern.Name);
            }
            // Both limits are two: "a" already has two replacements and is full, "b" has one.
            ATSettingsControl rules = new ATSettingsControl { MaxMainElement = 2, MaxChildElement = 2 };
            List<string> messages = new List<string>();

            using (Form form = new Form { ClientSize = new Size(600, 320) })
            using (Timer timer = WatchDialogs(messages))
            {
                form.Controls.Add(rules);
                form.Show();
                // "a" is selected and its replacements are full.
                rules.MainList = patterns;
                Application.DoEvents();
                // Add is disabled for the full list, so Enter is the only way left to try adding.
                Assert.False(Get<Button>(rules, "btnChildAdd").Enabled);

                // Enter adds nothing to a full replacement list nor to a full pattern list.
                PressEnter(rules, "txtChild", "3");
                PressEnter(rules, "txtMain", "c");
                Assert.Equal(new object[] { "1", "2" }, ((ListContainer)patterns.List[0]).List.ToArray());
                Assert.Equal(new object[] { "a", "b" }, patterns.Names.ToArray());
                // Each refused Enter reports once that the list is full, and neither list changes.
                Assert.Equal(new[] { Strings.GetString("Msg_ListFull"), Strings.GetString("Msg_ListFull") }, messages);

                // A pattern with room left takes replacements again.
                Get<ListBox>(rules, "lstMain").SelectedIndex = 1;
                // "b" holds one of its two allowed replacements, so Add is enabled again.
                Assert.True(Get<Button>(rules, "btnChildAdd").Enabled);
            }
        }

        [Fact]
        public void PairAndConversionTablesRefuseAChangedDuplicateSourceAndHandleDeletes()
        {
            AutoTranslationHandler handler = CreateDefaultHandler();
            AutoTranslationControl page = new AutoTranslationControl { Dock = DockStyle.Fill };
            page.AutoTranslationHandler = handler;
            page.Init();
            List<string> messages = new List<string>();

            using (Form form = new Form { ClientSize = new Size(720, 560) })
            using (Timer timer = WatchDialogs(messages))
            {
                form.Controls.Add(page);
                form.Show();
                Application.DoEvents();
                TabControl tabs = Get<TabControl>(page, "tabControl");

                // Translation pairs: the first month's source changed to the second's.
                tabs.SelectedIndex = 2;
                Application.DoEvents();
                ATSettingsControlEx pairs = Get<ATSettingsControlEx>(page, "lang2Control");
                ListBox groups = Get<ListBox>(pairs, "lstMain");
                // The group name is looked up in the list box, so the test does not depend on the
                // order of the groups.
                groups.SelectedIndex = groups.Items.IndexOf("#GALDENIAenMONS#");
                ListContainer months = (ListContainer)pairs.MainList1.List[pairs.MainList1.FindName("#GALDENIAenMONS#")];
                // Clicking row 0 fills the source and destination boxes from the first pair of the
                // group.
                ClickRow(pairs.dataGrid, 0);
                Type(pairs, "txtSource", (string)months.List[1], "btnChange");
                // The changed source would duplicate another entry, so the change is refused with
                // one message.
                Assert.Equal(new[] { Strings.GetString("Msg_SameItem") }, messages);
                // The refused edit leaves the first value of the group as it was.
                Assert.Equal("January", months.List[0]);
                // Deleting both pairs of a group leaves it empty in the handler.
                groups.SelectedIndex = groups.Items.IndexOf("#GALDENIAenTDSG#");
                // Each Delete removes the current pair; two presses empty a group that holds two
                // pairs.
                Get<Button>(pairs, "btnDel").PerformClick();
                Get<Button>(pairs, "btnDel").PerformClick();
                Assert.Empty(((ListContainer)handler.TranslationSource.List[handler.TranslationSource.FindName("#GALDENIAenTDSG#")]).List);

                // Conversions: the first rule's source changed to the second's.
                tabs.SelectedIndex = 3;
                Application.DoEvents();
                ConvControl conversions = Get<ConvControl>(page, "convControl");
                ClickRow(conversions.dataGrid, 0);
                Type(conversions, "txtSource", "°F", "btnChange");
                // The refused conversion change adds a second message to the one from the pairs
                // tab.
                Assert.Equal(new[] { Strings.GetString("Msg_SameItem"), Strings.GetString("Msg_SameItem") }, messages);
                Assert.Equal("inch", ((MetricConverter)conversions.MetricConverterList[0]).Source);

                // Deleting the first of three rules leaves the other two editable.
                Get<Button>(conversions, "btnDel").PerformClick();
                // Three rules minus the deleted first one leave two.
                Assert.Equal(2, conversions.MetricConverterList.Count);
                Assert.True(Get<Button>(conversions, "btnChange").Enabled && Get<Button>(conversions, "btnDel").Enabled);
                // With no rules from the host, Delete has nothing to remove.
                conversions.MetricConverterList = new ArrayList();
                Get<Button>(conversions, "btnDel").PerformClick();
                Assert.Empty(conversions.MetricConverterList);
            }
        }

        [Fact]
        public void PairGroupsLoadedWithEmptyDestinationsAreShown()
        {
            AutoTranslationData loaded = new AutoTranslationResourceHandler().LoadDataContent(new StringReader("<autoTrans><translationPairs>"
                + "<translationPair><name>#d#</name><pairs><pair source=\"Sunday\" destination=\"\"/></pairs></translationPair>"
                + "<translationPair><name>#e#</name><pairs><pair source=\"Monday\" destination=\"\"/><pair source=\"Tuesday\" destination=\"\"/></pairs></translationPair>"
                + "</translationPairs><conversions/></autoTrans>"));
            AutoTranslationControl page = new AutoTranslationControl { Dock = DockStyle.Fill };
            page.AutoTranslationHandler = new AutoTranslationHandler(loaded, true, "ger");
            page.Init();

            using (Form form = new Form { ClientSize = new Size(720, 560) })
            {
                form.Controls.Add(page);
                form.Show();
                Get<TabControl>(page, "tabControl").SelectedIndex = 2;
                Application.DoEvents();
                ATSettingsControlEx pairs = Get<ATSettingsControlEx>(page, "lang2Control");
                ListBox groups = Get<ListBox>(pairs, "lstMain");
                groups.SelectedIndex = groups.Items.IndexOf("#e#");
                // Each row gives its source followed by an empty destination, in file order.
                Assert.Equal(new object[] { "Monday", "", "Tuesday", "" }, Get<DataTable>(pairs, "dataTable1").Rows.Cast<DataRow>().SelectMany(row => row.ItemArray));
                groups.SelectedIndex = groups.Items.IndexOf("#d#");
                // Selecting another group reloads the table with only that group's rows.
                Assert.Equal(new object[] { "Sunday", "" }, Get<DataTable>(pairs, "dataTable1").Rows.Cast<DataRow>().SelectMany(row => row.ItemArray));
            }
        }

        [Fact]
        public void PreviewFormShowsTheRulesResultForTypedText()
        {
            AutoTranslationData data = new AutoTranslationData();
            data.CreateDefaultData(new LanguagePair("eng", "ger"));
            ListContainer rule = new ListContainer { Name = @"(\d+) kg" };
            // Besides the default data, the handler gets one kg rule.
            rule.Add("$1 Kilogramm");
            data.AutoTranslateList.Add(rule, rule.Name);
            AutoTranslationHandler handler = new AutoTranslationHandler(data, true, "ger");
            using (AutoTranslationPreviewForm preview = new AutoTranslationPreviewForm(handler))
            {
                preview.Show();
                Get<RichTextBox>(preview, "richTextBox").Text = "5 inch wide, 3 kg heavy";
                Get<Button>(preview, "btnPreview").PerformClick();
                // The default data turns 5 inch into 5 × 2.54 = 12.7 cm, written with the German
                // decimal comma, and the added rule turns "3 kg" into "3 Kilogramm".
                Assert.Equal("12,7 cm wide, 3 Kilogramm heavy", Get<RichTextBox>(preview, "richTextBox1").Text);
            }
        }
    }
}
