/*
 * Tests the IxlaRen non-translatable list. Terms in a NonTranslatableData are found in segments by
 * a NonTranslationHandler for a language code, and each hit reports its text and start position.
 * The tests also check word boundaries by language and positions in change-tracked segments. They
 * check saving and loading through the resource handler, and changes that are pending until
 * ApplyChanges commits the ChangeSet, including deletions kept with timestamps when the data is
 * server-side.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxlaRen.AutoTranslators;
using IxlaRen.Core_Structures;
using Xunit;

namespace IxlaRen.Tests
{
    public class NonTranslatableTests
    {
        /// <summary>
        /// Uses a fresh handler and discards its highlights; only the hits are returned.
        /// </summary>
        private static List<NonTranslatableHit> Lookup(NonTranslatableData data, string langCode, Segment segment)
        {
            List<Highlight> highlights = new List<Highlight>();
            return new NonTranslationHandler(data, langCode).Lookup(segment, ref highlights);
        }

        [Fact]
        public void ListedWordsAreFoundInASegment()
        {
            NonTranslatableData data = new NonTranslatableData { new NonTranslatableDataItem("IxlaRen"), new NonTranslatableDataItem("New York City") };
            List<Highlight> highlights = new List<Highlight>();

            // Matching ignores case: "ixlaren" is found for the term IxlaRen, and S1 keeps the
            // segment's spelling.
            List<NonTranslatableHit> hits = new NonTranslationHandler(data, "eng").Lookup(SegmentBuilder.CreateFromString("Install ixlaren in New York City."), ref highlights);

            // "Install " is 8 characters, so the first hit starts at 8. Adding "ixlaren" (7) and "
            // in " (4) gives 19 for "New York City".
            Assert.Equal(new[] { "ixlaren@8", "New York City@19" }, hits.OrderBy(h => h.StartPosInSegment.Value).Select(h => h.S1 + "@" + h.StartPosInSegment));
            Assert.Equal(2, highlights.Count);
            // A null highlight list is created by the handler, with one entry for the one hit.
            List<Highlight> created = null;
            new NonTranslationHandler(data, "eng").Lookup(SegmentBuilder.CreateFromString("Install IxlaRen."), ref created);
            Assert.Single(created);
        }

        [Fact]
        public void WordBoundariesAndSuffixLimitDependOnLanguage()
        {
            NonTranslatableData data = new NonTranslatableData { new NonTranslatableDataItem("cat") };

            // "cats" counts as a hit for "cat". Neither "catapults" nor "bobcat" does.
            Assert.Single(Lookup(data, "eng", SegmentBuilder.CreateFromString("two cats")));
            Assert.Empty(Lookup(data, "eng", SegmentBuilder.CreateFromString("catapults and bobcat")));
            // In Japanese text without spaces, "Trados" is found between the other characters.
            Assert.Single(Lookup(new NonTranslatableData { new NonTranslatableDataItem("Trados") }, "jpn", SegmentBuilder.CreateFromString("これはTradosです")));
        }

        [Fact]
        public void HitsInATrackedSegmentPointAtChangeTrackedPositions()
        {
            SegmentBuilder builder = new SegmentBuilder();
            // The change-tracked run "old " still counts toward positions, so the hit starts at 4.
            builder.AppendString("old ", new SegmentBuilder.ChangeTrackInfo("editor", TimeStamp.UtcNow, true));
            builder.AppendString("IxlaRen here");
            NonTranslatableData data = new NonTranslatableData { new NonTranslatableDataItem("IxlaRen") };

            NonTranslatableHit hit = Lookup(data, "eng", builder.ToSegment()).Single();

            Assert.Equal(4, hit.StartPosInSegment.Value);
            Assert.Equal("IxlaRen", hit.S1);
        }

        [Fact]
        public void ListSavesLoadsAndTakesIncrementalChanges()
        {
            NonTranslatableResourceHandler resources = new NonTranslatableResourceHandler();
            NonTranslatableData data = (NonTranslatableData)resources.CreateEmptyResourceObject();
            data.AddNew("IxlaRen");
            data.AddNew("Trados");
            // Added items are pending until ApplyChanges. Contains finds them only when its second
            // argument is true.
            Assert.True(data.Contains("Trados", true));
            Assert.False(data.Contains("Trados"));

            // The ChangeSet is committed before saving, so both items are written.
            resources.ApplyChanges(data.ChangeSet, data);
            StringWriter writer = new StringWriter();
            resources.SaveDataContent(writer, data);
            NonTranslatableData loaded = resources.LoadDataContent(new StringReader(writer.ToString()));

            Assert.Equal(new[] { "IxlaRen", "Trados" }, loaded.Select(i => i.Data));
            // Deleting is pending too, so the item is gone only from the view that includes
            // changes, until ApplyChanges commits it.
            loaded.OnItemDeleted(loaded[1]);
            Assert.False(loaded.Contains("Trados", true));
            resources.ApplyChanges(loaded.ChangeSet, loaded);
            writer = new StringWriter();
            resources.SaveDataContent(writer, loaded);
            Assert.Equal(new[] { "IxlaRen" }, resources.LoadDataContent(new StringReader(writer.ToString())).Select(i => i.Data));
        }

        [Fact]
        public void ServerSideListsKeepDeletionsWithTimestamps()
        {
            NonTranslatableResourceHandler resources = new NonTranslatableResourceHandler();
            NonTranslatableData data = new NonTranslatableData { new NonTranslatableDataItem("IxlaRen") };
            // Once the data is on the server side, a removal is kept as an item marked Deleted. It
            // carries the timestamp that ApplyChanges returns, and the flag can no longer be
            // turned off.
            data.DataIsOnServerSide = true;
            IncrementalChangeData<NonTranslatableDataItem> changes = new IncrementalChangeData<NonTranslatableDataItem>();
            changes.RemoveItem(new NonTranslatableDataItem("IxlaRen"));

            DateTime stamp = resources.ApplyChanges(changes, data);
            StringWriter writer = new StringWriter();
            resources.SaveDataContent(writer, data);
            NonTranslatableData loaded = resources.LoadDataContent(new StringReader(writer.ToString()));

            Assert.True(loaded.DataIsOnServerSide);
            Assert.True(loaded.Single().Deleted);
            Assert.Equal(stamp, loaded.Single().Timestamp);
            Assert.Throws<ArgumentException>(() => data.DataIsOnServerSide = false);
        }

        [Fact]
        public void LoadingRejectsAnotherRootElement()
        {
            // Loading wraps the error, so the root-element message is read from InnerException.
            Exception error = Assert.ThrowsAny<Exception>(() => new NonTranslatableResourceHandler().LoadDataContent(new StringReader("<autoTrans/>")));
            Assert.Equal("Invalid root element", error.InnerException.Message);
        }
    }
}
