/*
 * Holds the words that auto-translation must leave as they are, together with a change set of
 * pending additions and removals. New words go into the change set rather than into the list, and
 * the resource handler's ApplyChanges later merges that set into a list. Each item carries a
 * timestamp and a Deleted flag. Once the list is marked as server-side data, a removal becomes a
 * flag instead of dropping the item. Queries skip flagged items and can also consult the pending
 * change set.
 */
using System;
using System.Collections.Generic;
using IxlaRen.Core_Structures;

namespace IxlaRen.AutoTranslators
{
    /// <summary>
    /// A new item's Timestamp starts at DateTime.MinValue, which equals
    /// TimeStampHelper.MinTimeStamp and marks it as not yet stamped.
    /// </summary>
    [Serializable()]
    public class NonTranslatableDataItem
    {
        private string _data;

        public string Data
        {
            get { return _data; }
            set { _data = value; }
        }

        public DateTime Timestamp { get; set; }
        public bool Deleted { get; set; }

        public NonTranslatableDataItem(string data)
        {
            Data = data;
        }

        /// <summary>
        /// Lets an item stand where a string is expected, as ApplyChanges does with (string)item; a
        /// null item throws here because Data is read directly.
        /// </summary>
        public static implicit operator string(NonTranslatableDataItem i)
        {
            return i.Data;
        }
    }

    [Serializable()]
    public class NonTranslatableData : List<NonTranslatableDataItem>, IxlaRen.Core_Structures.ISupportChangeSet, IDataWithTimestamp
    {
        /// <summary>
        /// AddNew and OnItemDeleted write to this set, and Contains reads it when
        /// checkChangeListToo is true.
        /// </summary>
        private IncrementalChangeData<NonTranslatableDataItem> changeSet = new IncrementalChangeData<NonTranslatableDataItem>();
        private bool dataIsOnServerSide = false;

        public bool HasChanges
        {
            get { return changeSet != null && changeSet.HasChanges; }
        }

        public DateTime Timestamp { get; set; }

        #region IDataWithTimestamp & ISupportChangeSet Members

        public object Data
        {
            get { return this; }
        }

        public object ChangeSet
        {
            get { return changeSet; }
        }

        /// <summary>
        /// Gets/sets a flag indicating whether this list should be treated as part of database data or not.
        /// </summary>
        /// <value>true if it is database data otherwise false.</value>
        public bool DataIsOnServerSide
        {
            get { return dataIsOnServerSide; }
            // Accepts only true, and only the first switch does any work: items still at
            // MinTimeStamp get a fresh timestamp and are undeleted, so they count as live server
            // data. Setting true again changes nothing.
            set
            {
                if (!value)
                    throw new ArgumentException("This can only be set to true.");
                if (dataIsOnServerSide == false)
                {
                    dataIsOnServerSide = true;
                    // and all items which were MinTimeStamp until now need to get new timestamps
                    foreach (var item in this)
                    {
                        if (item.Timestamp == TimeStampHelper.MinTimeStamp)
                        {
                            item.Timestamp = TimeStampHelper.NewTimeStamp();
                            item.Deleted = false;
                        }
                    }
                }
            }
        }

        #endregion

        #region Query methods

        public bool Contains(string word)
        {
            return this.Contains(word, false);
        }

        /// <summary>
        /// Matching uses ordinal, case-sensitive equality, and deleted list items never count. With
        /// the flag set, a pending addition also counts, and a pending removal overrides both and
        /// gives false. For example, "foo" that is live in the list and also in DeleteList gives
        /// false.
        /// </summary>
        public bool Contains(string word, bool checkChangeListToo)
        {
            bool contained = false;
            for (int i = 0; i < Count; i++)
            {
                NonTranslatableDataItem item = base[i];
                if (item.Deleted)
                    continue;
                if (item.Data == word)
                {
                    contained = true;
                    break;
                }
            }
            if (checkChangeListToo && changeSet != null)
            {
                for (int i = 0; i < changeSet.NewList.Count; i++)
                {
                    var item = changeSet.NewList[i];
                    if (item.Data == word)
                    {
                        contained = true;
                        break;
                    }
                }
                for (int i = 0; i < changeSet.DeleteList.Count; i++)
                {
                    var item = changeSet.DeleteList[i];
                    if (item.Data == word)
                        return false;
                }
                return contained;
            }
            else
            {
                return contained;
            }
        }

        #endregion Query methods

        #region Manipulation methods

        /// <summary>
        /// Only the change set records the word; the list stays unchanged until the change set is
        /// applied.
        /// </summary>
        public void AddNew(string word)
        {
            NonTranslatableDataItem item = new NonTranslatableDataItem(word);
            this.OnNewItem(item);
        }

        /// <summary>
        /// Drops the first item with matching text, even a deleted one, and does nothing when there
        /// is none; neither the change set nor any Deleted flag is touched.
        /// </summary>
        public void Remove(string item)
        {
            int index = -1;
            for (int i = 0; i < Count; i++)
            {
                if (base[i].Data == item)
                {
                    index = i;
                    break;
                }
            }
            if (index < 0)
                return;
            this.RemoveAt(index);
        }

        public void OnNewItem(NonTranslatableDataItem item)
        {
            changeSet.AddNew(item);
        }

        /// <summary>
        /// The item stays in the list, flagged, and is also passed to the change set's RemoveItem.
        /// </summary>
        public void OnItemDeleted(NonTranslatableDataItem item)
        {
            item.Deleted = true;
            changeSet.RemoveItem(item);
        }

        #endregion Manipulation methods
    }
}
