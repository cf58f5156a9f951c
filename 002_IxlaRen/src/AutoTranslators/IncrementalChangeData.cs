using System;
using System.Collections.Generic;

namespace IxlaRen.AutoTranslators
{
    /// <summary>
    /// A change set of items to add and items to remove. Adding an item that is queued for
    /// removal cancels that removal, and the other way round.
    /// </summary>
    [Serializable]
    public class IncrementalChangeData<T> : IDataWithTimestamp
    {
        public List<T> NewList { get; } = new List<T>();
        public List<T> DeleteList { get; } = new List<T>();
        public DateTime Timestamp { get; set; }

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
            if (!DeleteList.Remove(item))
                NewList.Add(item);
        }

        public void RemoveItem(T item)
        {
            if (!NewList.Remove(item))
                DeleteList.Add(item);
        }
    }
}
