/*
 * Checks the deployed web views against the plug-in: each page exists and carries a title resource
 * key that PluginResources defines, and every message name the pages post has a route in
 * TranslationBridge. Both checks read the files from the same folder the control loads them from.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using LANVELIO.AI.PrimeTranslate;
using TranslationDtos;
using Translation.WebPanel;
using Xunit;

namespace LANVELIO.Tests
{
    public class WebViewsTests
    {
        // Where PrimeTranslateControl.GetViewUri looks: Web/Views beside the plug-in assembly (CodeBase: xunit runs a shadow copy).
        private static readonly string ViewsFolder = Path.Combine(Path.GetDirectoryName(new Uri(typeof(TranslationBridge).Assembly.CodeBase).LocalPath), "Web", "Views");

        [Fact]
        public void EachPurposeHasItsPageAndEveryMessageThePagesPostIsABridgeRoute()
        {
            // The start page is checked on its own, since it is not in the list below.
            Assert.True(File.Exists(Path.Combine(ViewsFolder, WebPanelControl.StartPage)));
            foreach (string[] page in new[] { new[] { "translate.html", "str_name_translatepage" }, new[] { "proofread.html", "str_name_proofreadpage" },
                new[] { "qa.html", "str_name_qapage" }, new[] { "bildoc.html", "str_name_bildocpage" },
                new[] { "connect.html", "str_name_connectserver" }, new[] { "subscribe.html", "str_name_subscribewithkey" } })
            {
                // The lookup only finds static non-public properties, so a public or instance
                // property with this name would fail here.
                Assert.NotNull(typeof(PluginResources).GetProperty(page[1], BindingFlags.Static | BindingFlags.NonPublic));
                // This is a plain text match, so the attribute must use double quotes and the
                // exact key.
                Assert.Contains("data-title=\"" + page[1] + "\"", File.ReadAllText(Path.Combine(ViewsFolder, page[0])));
            }

            // The names the pages post: post('name', ...), fileBox('request', ...) and data-message="name".
            string[] posted = Directory.GetFiles(ViewsFolder).Where(f => f.EndsWith(".html") || f.EndsWith(".js"))
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"(?:post|fileBox)\('(\w+)'|data-message=""(\w+)""").Cast<Match>())
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).Distinct().ToArray();
            // This guards against the pattern matching nothing, which would make the route check
            // below pass trivially.
            Assert.Contains("startTranslation", posted);
            // No dependencies are passed, and only the route names are read.
            string[] routes = new TranslationBridge(null, null, null, null, null, null, null).Routes.ToArray();
            // Except removes duplicates and ignores routes that no page posts. For example, if the
            // pages post {start, foo} and the routes are {start, stop}, only foo remains.
            string[] notRouted = posted.Except(routes).ToArray();
            Assert.True(notRouted.Length == 0, "Posted by the pages but not routed by the bridge: " + string.Join(", ", notRouted));
        }
    }
}
