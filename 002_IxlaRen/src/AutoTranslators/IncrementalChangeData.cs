/*
 * Gathers a timestamped change set in two append-only lists; an item passed to both AddNew and
 * RemoveItem lands in both lists, since nothing here cancels the pair.
 */
using System;
using System.Collections.Generic;

namespace IxlaRen.AutoTranslators
{
    /// <summary>
    /// A change set of items to add and items to remove.
    /// </summary>
    [Serializable]
    public class IncrementalChangeData<T> : IDataWithTimestamp
    {
        public List<T> NewList { get; } = new List<T>();
        public List<T> DeleteList { get; } = new List<T>();
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Hands out the change set itself as the payload.
        /// </summary>
        public object Data
        {
            get { return this; }
        }

        public bool HasChanges
        {
            get { return NewList.Count > 0 || DeleteList.Count > 0; }
        }

        public void AddNew(T item)
        {
            NewList.Add(item);
        }

        public void RemoveItem(T item)
        {
            DeleteList.Add(item);
        }
    }
}
