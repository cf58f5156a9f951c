/*
 * Covers the QA pass and the page's term workflow through the composition root's bridge, then the
 * termbase lookup and the reviewer of confirmed segments on their own. Bridge messages go through
 * a local SendAsync that fails on any posted error; the no-key test calls SendToBridgeAsync
 * directly so it can read the error. The QA test chains startQa, getQaData, termTranslationChange
 * and syncTermChanges. Along the way it checks comments written into the targets, TM matches,
 * termbase terms, the saved QA file, and the rewritten Settings target. The last two tests build
 * their inputs by hand: one from an inline termbase file, one from a QAData holding a single
 * match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using AiService;
using ApiKeyStorage;
using Composition;
using LANVELIO.AI.PrimeTranslate;
using LANVELIO.AI.PrimeTranslate.Models;
using LANVELIO.AI.PrimeTranslate.Services.Terms;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProjectPaths;
using QualityAssurance;
using Sdl.Core.Globalization;
using Sdl.Desktop.IntegrationApi;
using Sdl.Desktop.IntegrationApi.Extensions;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Sdl.FileTypeSupport.Framework.Core.Utilities;
using Sdl.LanguagePlatform.TranslationMemoryApi;
using Sdl.ProjectAutomation.FileBased;
using Sdl.TranslationStudioAutomation.IntegrationApi;
using Sdl.TranslationStudioAutomation.IntegrationApi.Internal;
using TermbaseLookup;
using Translation.WebPanel;
using Xunit;
using static LANVELIO.Tests.TestSupport;

namespace LANVELIO.Tests
{
    /// <summary>
    /// The QA pass and the page's term changes through the bridge, over a copy of the sample project,
    /// with the AI service stand-in; then the termbase lookup's rules and the confirmed-segment review.
    /// </summary>
    public class QaTests
    {
        /// <summary>
        /// One page message through the bridge of the composition root, off the test's thread; it posts no error.
        /// </summary>
        private static async Task<List<JObject>> SendAsync(string type, object payload)
        {
            // Every message posted for the request is returned, and any of type error fails the
            // test here.
            List<JObject> posted = await SendToBridgeAsync(type, payload);
            Assert.DoesNotContain(posted, m => (string)m["type"] == "error");
            return posted;
        }

        [Fact]
        public async Task QaPassFlagsMissingTermsFindsTmMatchesAndTermbaseTermsSavesQaDataAndSyncsTermChanges()
        {
            using (new TestSettings())
            using (StartAiService(true))
            {
                // Welcome's segment 1 keeps "Trados Studio" in its target, its segment 2 names it in the source only.
                FileBasedProject project = OpenSampleCopy(changeCopy: copy =>
                {
                    string file = Path.Combine(copy, "de-DE", "Welcome.txt.sdlxliff");
                    // Plain string replacement over the raw XLIFF. The first pattern ends in the
                    // closing seg and target tags, so only that target changes.
                    File.WriteAllText(file, File.ReadAllText(file).Replace("PrimeTranslate</g>.</seg></target>", "PrimeTranslate</g> für Trados Studio.</seg></target>")
                        .Replace("to keep your changes.", "to keep your changes in Trados Studio."));
                });
                await SendAsync("startQa", new { });
                // getQaData posts a single message whose payload carries the QA data as JSON,
                // which is converted back to the model.
                QAData qaData = JObject.FromObject((await SendAsync("getQaData", new { })).Single()["payload"]["qaData"]).ToObject<QAData>();

                // The service finds "Trados Studio", "Klicken Sie", "Öffnen Sie" and "Fenster Einstellungen" in the
                // targets; a term is missing only where the source has it and the target lacks it. Ids are per file:
                // Settings' segment 2, with no target, leaves Welcome's segment 2 its own result and comment.
                string welcome = project.GetTargetLanguageFiles().Single(f => f.Name == "Welcome.txt.sdlxliff").LocalFilePath;
                string settings = project.GetTargetLanguageFiles().Single(f => f.Name == "Settings.txt.sdlxliff").LocalFilePath;
                // Collects every comment marker in the targets of both files as "file #id: text".
                // Exactly one must exist.
                Assert.Equal(new[] { "Welcome.txt.sdlxliff #2: Missing terminology: Trados Studio" }, new[] { welcome, settings }
                    .SelectMany(f => BilingualDocument.Load(f).SegmentPairs.SelectMany(p => p.Target.OfType<ICommentMarker>().Select(c => Path.GetFileName(f) + " #" + p.Properties.Id.Id + ": " + c.Comment))));
                // Both dictionaries must cover the same keys, so every QA object has segment
                // tokens and every set of tokens has a QA object.
                Assert.Equal(qaData.QAObjects.Keys.OrderBy(k => k), qaData.SegmentTokens.Keys.OrderBy(k => k));

                // Welcome's segment 4 has an exact 100 match from the SampleProject TM, while
                // Settings' segment 4 gets only a fuzzy match between 70 and 98.
                TMMatchItem opened = qaData.MatchesFromExistingTms.Single(m => m.SdlXliffFilePath == welcome && m.SegID == 4);
                Assert.Equal(100, opened.MatchRate);
                Assert.Equal("Die Datei konnte nicht geöffnet werden.", opened.MatchedTargetText);
                Assert.Equal("SampleProject", opened.TMName);
                TMMatchItem saved = qaData.MatchesFromExistingTms.Single(m => m.SdlXliffFilePath == settings && m.SegID == 4);
                Assert.InRange(saved.MatchRate, 70, 98);
                Assert.Equal(99, qaData.MatchesFromExistingTms.Single(m => m.SdlXliffFilePath == welcome && m.SegID == 1).MatchRate);

                // No two termbase terms may differ only in case: the count of distinct lowercased
                // terms must equal the count of entries.
                Assert.Equal(qaData.UserTermsFromMultiTerm.Select(t => t.Term.ToLowerInvariant()).Distinct().Count(), qaData.UserTermsFromMultiTerm.Count);
                Assert.Equal("speichern", qaData.UserTermsFromMultiTerm.Single(t => t.Term == "save").Translation);
                Assert.Equal("Einstellungen", qaData.UserTermsFromMultiTerm.Single(t => t.Term == "Settings").Translation);
                // The term "language" is reported with MultiTerm as its origin.
                Assert.Equal(TermOrigin.MultiTerm, qaData.UserTermsFromMultiTerm.Single(t => t.Term == "language").Origin);

                QAData loaded = await new QaClient(AppState.ProjectEvents()).LoadQaDataAsync();
                // Comparing the serialized JSON checks the loaded data field by field against what
                // the project tasks hold, without relying on QAData equality.
                Assert.Equal(JsonConvert.SerializeObject(AppState.ProjectTasks.GetQaData()), JsonConvert.SerializeObject(loaded));
                Assert.True(File.Exists(ProjectPaths2.GetQaDataPath(project)));

                // Changes the term's translation on the page first, then asks for a sync. In the
                // Settings file, named by its full path, Einstellungen is replaced by Optionen in
                // the target.
                await SendAsync("termTranslationChange", new { Term = "Settings", Translation = "Optionen" });
                await SendAsync("syncTermChanges", new
                {
                    Changes = new[] { new { Source = "Settings", OldTranslations = new[] { "Einstellungen" }, NewTranslation = "Optionen" } },
                    Files = new[] { new { FullPath = settings, DisplayName = "Settings.txt.sdlxliff" } }
                });

                Assert.Equal("Öffnen Sie das Fenster Optionen.", BilingualDocument.Load(settings).SegmentPairs.First().Target.ToString());
                QAData changed = await new QaClient(AppState.ProjectEvents()).LoadQaDataAsync();
                // After a reload, the saved QA data carries the new translation.
                Assert.Equal("Optionen", changed.UserTermsFromMultiTerm.Single(t => t.Term == "Settings").Translation);
            }
        }

        [Fact]
        public async Task QaPassWithoutKeyStopsWithTheActivationMessage()
        {
            using (new TestSettings())
            {
                OpenSampleCopy();

                // No key is saved in this scope and no service is started, so startQa must post
                // exactly one error, carrying the activation message.
                List<JObject> posted = await SendToBridgeAsync("startQa", new { });

                Assert.Equal(PluginResources.str_info_activatefirst, (string)posted.Single(m => (string)m["type"] == "error")["payload"]["message"]);
            }
        }

        [Fact]
        public void TermbaseLookupFindsLongestPhrasesFirstCjkByCharacterAndMergesDuplicateEntries()
        {
            // The termbase has six entries: two overlapping English phrases, two overlapping
            // Chinese terms, and two entries for "save". The first "save" entry has a preferred
            // and a forbidden German term.
            FileBasedProject project = OpenSampleCopy(changeCopy: copy => File.WriteAllText(Path.Combine(copy, "Terms.termbase.xml"), @"<Termbase name=""Rules"">
  <Entry id=""1""><Term language=""en-US"">new message</Term><Term language=""de-DE"">neue Nachricht</Term></Entry>
  <Entry id=""2""><Term language=""en-US"">message</Term><Term language=""de-DE"">Nachricht</Term></Entry>
  <Entry id=""3""><Term language=""en-US"">数据库</Term><Term language=""de-DE"">Datenbank</Term></Entry>
  <Entry id=""4""><Term language=""en-US"">数据</Term><Term language=""de-DE"">Daten</Term></Entry>
  <Entry id=""5""><Term language=""en-US"">save</Term><Term language=""de-DE"" status=""Preferred"">speichern</Term><Term language=""de-DE"" status=""Forbidden"">sichern</Term></Entry>
  <Entry id=""6""><Term language=""en-US"">save</Term><Term language=""de-DE"">abspeichern</Term></Entry>
</Termbase>"));
            var lookup = new TermbaseLookup2(project);

            // The text has "Save" capitalized, "new message" twice (once with three spaces), and
            // the longer Chinese term. The list passed in starts empty.
            List<TermEntry> entries = lookup.GetTermEntries(new CultureCode("en-US"), new CultureCode("de-DE"), "Save the new message to the 数据库, then save the new   message again.", new List<TermEntry>(), "a.sdlxliff");

            // Only the longest phrases are found: "new message" wins over "message", and 数据库 over
            // its prefix 数据, matched by character since the text has no spaces between them.
            // Repeated matches give one entry each, and the ordinal sort puts the Chinese term
            // last.
            Assert.Equal(new[] { "new message", "save", "数据库" }, entries.Select(e => e.Text).OrderBy(t => t, StringComparer.Ordinal));
            TermEntry save = entries.Single(e => e.Text == "save");
            // The two "save" entries merge into one, with their German terms in termbase order and
            // each term keeping its own status flag.
            Assert.Equal(new[] { "speichern", "sichern", "abspeichern" }, save.Terms.Select(t => t.Text));
            Assert.True(save.Terms[0].IsPreferred);
            Assert.True(save.Terms[1].IsForbidden);
            // Every entry carries the file path passed in.
            Assert.All(entries, e => Assert.Equal("a.sdlxliff", e.SDLXliffFilePath));
            // A target language the termbase lacks gives no entries.
            Assert.Empty(lookup.GetTermEntries(new CultureCode("en-US"), new CultureCode("it-IT"), "save", new List<TermEntry>(), "a.sdlxliff"));
        }

        [Fact]
        public void ConfirmedSegmentGoesIntoTheUserConfirmedTmAndIsMarkedReviewed()
        {
            // Makes sure the shared state exists before the reviewer is taken from it, since this
            // test sends no bridge message.
            AppState.EnsureInitialized();
            FileBasedProject project = OpenSampleCopy();
            string welcome = project.GetTargetLanguageFiles().Single(f => f.Name == "Welcome.txt.sdlxliff").LocalFilePath;
            ISegmentPair pair = BilingualDocument.Load(welcome).SegmentPairs.Single(p => p.Properties.Id.Id == "2");
            // A single TM match keyed by segment 2's plain source, at rate 80, with no translation
            // or status set yet.
            var qaData = new QAData { MatchesFromExistingTms = new List<TMMatchItem> { new TMMatchItem { PlainText2Translate = pair.Source.ToString(), SegID = 2, MatchRate = 80 } } };

            // Called twice: the Single below requires exactly one unit with this source, so the
            // repeat must not add a second unit.
            AppState.SegmentReviewer().MarkSegmentReviewed(qaData, pair, project);
            AppState.SegmentReviewer().MarkSegmentReviewed(qaData, pair, project);

            // The user-confirmed TM for en2de is read straight from its file.
            var units = new FileBasedTranslationMemory(ProjectPaths2.GetUserConfirmedTmPath(project, "en2de")).GetTranslationUnits();
            Assert.Equal(pair.Target.ToString(), units.Single(u => u.SourceSegment.ToPlain() == pair.Source.ToString()).TargetSegment.ToPlain());
            // The match in the passed QAData is updated in place: its status becomes Reviewed and
            // its translation becomes the segment's target.
            Assert.Equal(ItemStatus.Reviewed, qaData.MatchesFromExistingTms.Single().CurrentStatus);
            Assert.Equal(pair.Target.ToString(), qaData.MatchesFromExistingTms.Single().Translation);
        }
    }
}
