/*
 * The tests start translations from the page through the panel, against the AI service host and a
 * fresh copy of the sample project whose glossary-used file holds ProjectTerms. Expected predicts
 * each target by putting those terms in place of the matching source words, so the tests can
 * compare every segment, check tags with TagIds and read progress messages with ProgressTexts.
 * Some tests change static worker settings, the batch size or the reviewed-segment option, and
 * restore them in a finally block, since those values are shared with every other test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using AiService;
using ApiKeyStorage;
using LANVELIO.AI.PrimeTranslate;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProjectPaths;
using Sdl.Desktop.IntegrationApi;
using Sdl.Desktop.IntegrationApi.Extensions;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Sdl.FileTypeSupport.Framework.Core.Utilities;
using Sdl.LanguagePlatform.TranslationMemoryApi;
using Sdl.ProjectAutomation.FileBased;
using Sdl.TranslationStudioAutomation.IntegrationApi;
using Sdl.TranslationStudioAutomation.IntegrationApi.Internal;
using Translation.WebPanel;
using Translation.Workflow;
using TranslationDtos;
using TranslationMemoryCaching;
using Xunit;
using static LANVELIO.Tests.TestSupport;

namespace LANVELIO.Tests
{
    /// <summary>
    /// The page's translation start through the bridge, over a copy of the sample project, with the
    /// AI service stand-in.
    /// </summary>
    public class TranslationTests
    {
        // The project's terms of an earlier run: sent as user terms, so the service's results differ from the sources.
        private static readonly Dictionary<string, string> ProjectTerms = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["file"] = "Datei", ["window"] = "Fenster", ["save"] = "Speichern" };

        private static object StartPayload(FileBasedProject project, params string[] names)
        {
            // With no names, every source file is sent; IsSingleFile is true only when exactly one
            // name is given.
            return new { IsSingleFile = names.Length == 1, Files = project.GetSourceLanguageFiles().Where(f => names.Length == 0 || names.Contains(f.Name)).Select(f => new { Path = f.LocalFilePath, Name = f.Name, Selected = true }) };
        }

        /// <summary>
        /// Replaces whole words only, in any case, and the lookup finds capitalized words because
        /// ProjectTerms ignores case: "The file could not be opened." becomes "The Datei could not
        /// be opened."
        /// </summary>
        private static string Expected(string source) => Regex.Replace(source, @"\b(file|window|save)\b", m => ProjectTerms[m.Value], RegexOptions.IgnoreCase);

        private static List<string> ProgressTexts(IEnumerable<JObject> posted) => posted.Where(m => (string)m["type"] == "progress").Select(m => (string)m["payload"]["message"]).ToList();

        /// <summary>
        /// Paired tags count as g plus their id and placeholders as x plus theirs, while text is
        /// skipped, so two segments compare equal when they carry the same tags in the same order.
        /// </summary>
        private static List<string> TagIds(ISegment segment) => segment.AllSubItems.Select(i => i is ITagPair pair ? "g" + pair.StartTagProperties.TagId : i is IPlaceholderTag tag ? "x" + tag.Properties.TagId : null).Where(id => id != null).ToList();

        [Fact]
        public async Task TranslationStartTranslatesTheChosenFilesWithTagsProgressGlossaryAndSecondaryTm()
        {
            using (new TestSettings())
            using (var service = StartAiService(false))
            {
                FileBasedProject project = OpenSampleCopy(ProjectTerms);
                WebPanelControl panel = CreatePanel();
                List<JObject> connected = await SendAsync(panel, "connectServer", new { ServiceUrl = service.BaseUrl });
                Assert.Equal("serverInfo", (string)connected[0]["type"]);
                // Connecting also fills the known models, among them one marked as a thinking
                // model.
                Assert.Contains(AiConfigProvider.KnownModels, m => m.ModelName == "o4-mini" && m.IsThinkingModel);

                List<JObject> posted = await SendAsync(panel, "startTranslation", StartPayload(project));

                Assert.DoesNotContain(posted, m => (string)m["type"] == "error");
                string[] names = { "Settings.txt.sdlxliff", "Welcome.txt.sdlxliff" };
                // The ready message is left out, so only batch and completion messages are
                // compared.
                var progress = ProgressTexts(posted).Where(t => !t.Equals(PluginResources.str_info_ready2trans)).ToList();
                // Per file, in the project's order: one batch and its completion, then the count
                // of files done, here 2.
                var expectedProgress = project.GetSourceLanguageFiles().Where(f => names.Contains(f.Name)).Select(f => f.Name)
                    .SelectMany(name => new[] { string.Format(PluginResources.str_fmt_translatingbatch, 1, name), string.Format(PluginResources.str_fmt_filecompleted, name) })
                    .Concat(new[] { string.Format(PluginResources.str_fmt_allfilescompleted, 2) });
                Assert.Equal(expectedProgress, progress);

                var source = project.GetSourceLanguageFiles().ToDictionary(f => f.Name, f => BilingualDocument.Load(f.LocalFilePath).SegmentPairs.ToList());
                // The project's de-DE translation memory; every translated pair must be found in
                // it below.
                var tm = new FileBasedTranslationMemory(TranslationMemoryPaths.GetPath(project, null, new System.Globalization.CultureInfo("de-DE"))).GetTranslationUnits();
                foreach (var file in project.GetTargetLanguageFiles())
                {
                    var pairs = BilingualDocument.Load(file.LocalFilePath).SegmentPairs.ToList();
                    Assert.Equal(source[file.Name].Count, pairs.Count);
                    foreach (ISegmentPair pair in pairs)
                    {
                        Assert.Equal(Expected(pair.Source.ToString()), pair.Target.ToString());
                        // The target must carry the same tags as the source, in the same order.
                        Assert.Equal(TagIds(pair.Source), TagIds(pair.Target));
                        Assert.Contains(tm, tu => tu.SourceSegment.ToPlain() == pair.Source.ToString() && tu.TargetSegment.ToPlain() == pair.Target.ToString());
                    }
                }
                // The glossary-used file is read after the run and still maps file and window to
                // their terms.
                var glossaryUsed = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(ProjectPaths2.GetGlossaryUsedPath(project)));
                Assert.Equal("Datei", glossaryUsed["file"]);
                Assert.Equal("Fenster", glossaryUsed["window"]);
            }
        }

        [Fact]
        public async Task BatchBoundaryAndLastBatchAtFileCompleteTranslateEverySegment()
        {
            // The old value is kept for the finally block, as every later translation reads the
            // same static.
            int previous = QaTranslationWorker.MaxBatchSize;
            QaTranslationWorker.MaxBatchSize = 3;
            try
            {
                using (new TestSettings())
                using (var service = StartAiService(true))
                {
                    FileBasedProject project = OpenSampleCopy(ProjectTerms);

                    List<JObject> posted = await SendAsync(CreatePanel(), "startTranslation", StartPayload(project, "Welcome.txt.sdlxliff"));

                    // Four segments: three at the boundary, the fourth in the last batch at FileComplete.
                    Assert.Equal(new[]
                    {
                        string.Format(PluginResources.str_fmt_translatingbatch, 1, "Welcome.txt.sdlxliff"),
                        string.Format(PluginResources.str_fmt_translatingbatch, 2, "Welcome.txt.sdlxliff"),
                        string.Format(PluginResources.str_fmt_filecompleted, "Welcome.txt.sdlxliff"),
                        string.Format(PluginResources.str_fmt_allfilescompleted, 1),
                    }, ProgressTexts(posted).Where(t => !t.Equals(PluginResources.str_info_ready2trans)));
                    var pairs = BilingualDocument.Load(project.GetTargetLanguageFiles().Single(f => f.Name == "Welcome.txt.sdlxliff").LocalFilePath).SegmentPairs.ToList();
                    Assert.Equal(4, pairs.Count);
                    Assert.All(pairs, pair => Assert.Equal(Expected(pair.Source.ToString()), pair.Target.ToString()));
                    // The last segment, the one sent in the second batch, shows the term replaced.
                    Assert.Equal("The Datei could not be opened.", pairs.Last().Target.ToString());
                    // Only the chosen file is translated.
                    var other = BilingualDocument.Load(project.GetTargetLanguageFiles().Single(f => f.Name == "Settings.txt.sdlxliff").LocalFilePath).SegmentPairs.ToList();
                    // Settings.txt.sdlxliff was not chosen, so its last target stays empty.
                    Assert.Equal(string.Empty, other.Last().Target.ToString());
                }
            }
            finally
            {
                QaTranslationWorker.MaxBatchSize = previous;
            }
        }

        [Fact]
        public async Task ReviewedSegmentsAreLeftAsTheyAreWhereTheOptionsSaySo()
        {
            // A static option, switched back off in the finally block.
            QaTranslationWorker.UserSettings.Options.IgnoreReviewed = true;
            try
            {
                using (new TestSettings())
                using (var service = StartAiService(true))
                {
                    FileBasedProject project = OpenSampleCopy(ProjectTerms);
                    string target = project.GetTargetLanguageFiles().Single(f => f.Name == "Welcome.txt.sdlxliff").LocalFilePath;
                    // The first segment's status in the raw file is changed to ApprovedTranslation
                    // before the run.
                    File.WriteAllText(target, File.ReadAllText(target).Replace("conf=\"Translated\">Willkommen", "conf=\"ApprovedTranslation\">Willkommen"));

                    await SendAsync(CreatePanel(), "startTranslation", StartPayload(project, "Welcome.txt.sdlxliff"));

                    var pairs = BilingualDocument.Load(target).SegmentPairs.ToList();
                    // The approved segment keeps its existing target, while the next one is
                    // translated.
                    Assert.Equal("Willkommen bei PrimeTranslate.", pairs[0].Target.ToString());
                    Assert.Equal(Expected(pairs[1].Source.ToString()), pairs[1].Target.ToString());
                }
            }
            finally
            {
                QaTranslationWorker.UserSettings.Options.IgnoreReviewed = false;
            }
        }

        [Fact]
        public void TagCheckTellsATargetThatRepeatsTheSourceFromATranslation()
        {
            const string source = "Open the <tg1-1>Settings</tg1-1> window.";
            // A target equal to the source must give a different result from a real translation
            // with the same tag.
            Assert.NotEqual(Parsing.TagParser.RestoreTags(source, string.Empty, source), Parsing.TagParser.RestoreTags(source, string.Empty, "Öffnen Sie das Fenster <tg1-1>Einstellungen</tg1-1>."));
        }

        [Fact]
        public async Task ServiceErrorReachesThePageAsAnErrorMessage()
        {
            using (new TestSettings())
            using (var service = StartAiService(false))
            {
                // An unknown path after the base address, so the service answers with a 404.
                AiConfigProvider.SaveServiceUrl(service.BaseUrl + "nosuchservice/");
                FileBasedProject project = OpenSampleCopy(ProjectTerms);
                string target = project.GetTargetLanguageFiles().First().LocalFilePath;
                string before = File.ReadAllText(target);

                List<JObject> posted = await SendAsync(CreatePanel(), "startTranslation", StartPayload(project));

                // Exactly one error, naming the request that failed.
                JObject error = Assert.Single(posted, m => (string)m["type"] == "error");
                Assert.Equal("startTranslation", (string)error["payload"]["request"]);
                Assert.Contains("404", (string)error["payload"]["message"]);
                Assert.Contains("No such route", (string)error["payload"]["message"]);
                // No completion is posted, and the target file's text is left as it was.
                Assert.DoesNotContain(posted, m => (string)m["type"] == "completed");
                Assert.Equal(before, File.ReadAllText(target));
            }
        }
    }
}
