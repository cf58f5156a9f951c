/*
 * Reads and writes the non-translatable word list as XML and merges change sets into it. A
 * server-side list is saved with its deleted items and with each item's timestamp and deleted
 * flag. A local list omits deleted items and writes no attributes. Loading decides from the first
 * rule whether the list is server-side. GetChanges gathers the items stamped after a given time
 * into a change set, and ApplyChanges folds such a set into a list, stamping every change with one
 * new timestamp.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace IxlaRen.AutoTranslators
{
    public class NonTranslatableResourceHandler_Impl
    {
        public NonTranslatableResourceHandler_Impl()
        {
        }

        #region IResourceHandler Members

        public object CreateDefaultResourceObject()
        {
            return new NonTranslatableData();
        }

        public object CreateEmptyResourceObject()
        {
            return new NonTranslatableData();
        }

        public void SaveDataContent(System.IO.TextWriter stream, object data)
        {
            NonTranslatableData list = (NonTranslatableData)data;
            using (XmlWriter writer = XmlWriter.Create(stream))
            {
                writer.WriteStartDocument();
                WriteNewLineWithSpace(writer, 0);
                // The output is a nonTrans root with version 1.0, holding one nonTransRule element
                // per item with the word as its text.
                writer.WriteStartElement("nonTrans");
                writer.WriteAttributeString("version", "1.0");
                foreach (var item in list)
                {
                    if (!list.DataIsOnServerSide && item.Deleted)
                        continue;
                    WriteNewLineWithSpace(writer, 1);

                    writer.WriteStartElement("nonTransRule");
                    if (list.DataIsOnServerSide)
                    {
                        // The round-trip "o" format lets TimeStampHelper.Parse read the value back
                        // exactly.
                        writer.WriteAttributeString("timestamp", TimeStampHelper.ToString(item.Timestamp));
                        writer.WriteAttributeString("deleted", item.Deleted ? "yes" : "no");
                    }
                    writer.WriteValue(item.Data);
                    writer.WriteEndElement();
                }
                WriteNewLineWithSpace(writer, 0);
                writer.WriteEndDocument();
            }
        }

        private void WriteNewLineWithSpace(XmlWriter writer, int spaceCount)
        {
            writer.WriteWhitespace(Environment.NewLine);
            for (int i = 0; i < spaceCount; i++)
                writer.WriteWhitespace("  ");
        }

        public NonTranslatableData LoadDataContent(System.IO.TextReader stream)
        {
            var list = new NonTranslatableData();
            bool dataIsOnServerSide = false;

            using (var reader = new XmlTextReader(stream))
            {
                // With a null resolver the reader fetches no external resources that the document
                // references.
                reader.XmlResolver = null;
                if (!ReadElement(reader) || !reader.Name.Equals("nonTrans"))
                    throw new Exception("Invalid root element");
                while (true)
                {
                    reader.Read();
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "nonTransRule")
                    {
                        DateTime timeStamp = TimeStampHelper.MinTimeStamp;
                        bool deleted = false;
                        string timestampStr = reader.GetAttribute("timestamp");
                        if (timestampStr != null)
                            timeStamp = TimeStampHelper.Parse(timestampStr);
                        // Only the first rule decides server-side mode. If it has a timestamp the
                        // list is switched; otherwise later timestamps still load but the list
                        // stays local. The list is still empty here, so the setter restamps
                        // nothing.
                        if (!dataIsOnServerSide)
                        {
                            dataIsOnServerSide = true;
                            if (timestampStr != null)
                                list.DataIsOnServerSide = true;
                        }
                        string deletedStr = reader.GetAttribute("deleted");
                        if (deletedStr != null)
                            deleted = deletedStr.ToLower(CultureInfo.InvariantCulture) == "yes";
                        reader.Read();
                        // A rule with no text node directly inside it, such as an empty element,
                        // adds no item.
                        if (reader.NodeType == XmlNodeType.Text)
                        {
                            var item = new NonTranslatableDataItem(reader.Value);
                            item.Timestamp = timeStamp;
                            item.Deleted = deleted;
                            list.Add(item);
                        }
                    }
                    if (reader.Name == "nonTrans" && reader.NodeType == XmlNodeType.EndElement)
                        break;
                }
                return list;
            }
        }

        /// <summary>
        /// Moves to the first element node and returns true there; it returns false if an end
        /// element or the end of input comes first.
        /// </summary>
        private bool ReadElement(XmlTextReader reader)
        {
            reader.Read();
            do
            {
                XmlNodeType t = reader.NodeType;
                if (t == XmlNodeType.Element)
                    return true;
                if (t == XmlNodeType.EndElement)
                    return false;
            } while (reader.Read());
            return false;
        }

        #endregion

        #region ISupportOptimisticConcurrency Members

        /// <summary>
        /// Only items stamped later than the original are collected, deleted ones through
        /// RemoveItem and the rest through AddNew. For example, with an original of 10:00, an item
        /// deleted at 10:05 is included and one added at 09:00 is not.
        /// </summary>
        public IDataWithTimestamp GetChanges(DateTime timestampOfOriginal, IDataWithTimestamp data)
        {
            var changeSet = new IncrementalChangeData<NonTranslatableDataItem>();
            foreach (var item in (NonTranslatableData)data)
            {
                if (item.Timestamp > timestampOfOriginal)
                {
                    // This item was added/removed to the collection after the version on which
                    // the user was working, so we should include this change in the changes returned.
                    if (item.Deleted)
                        changeSet.RemoveItem(item);
                    else
                        changeSet.AddNew(item);
                }
            }
            return changeSet;
        }

        public DateTime ApplyChanges(object changeSet, IDataWithTimestamp currentData)
        {
            DateTime newTimeStamp = TimeStampHelper.NewTimeStamp();
            var changes = (IncrementalChangeData<NonTranslatableDataItem>)changeSet;
            var list = (NonTranslatableData)(currentData);
            // Removals run before additions. So on server-side data, a live word named in both
            // lists is first flagged deleted and then revived with the new timestamp.
            foreach (var item in changes.DeleteList)
            {
                // Local data loses the item outright. Server-side data keeps it as a flagged entry
                // whose timestamp GetChanges can see. Removing an unknown or already deleted word
                // changes nothing.
                if (!list.DataIsOnServerSide)
                {
                    if (list.Contains(item.Data))
                    {
                        list.Remove((string)item);
                    }
                }
                else
                {
                    foreach (var curItem in list)
                    {
                        if (item.Data == curItem.Data)
                        {
                            if (curItem.Deleted)
                                break;
                            curItem.Timestamp = newTimeStamp;
                            curItem.Deleted = true;
                            break;
                        }

                    }
                }
            }
            foreach (var item in changes.NewList)
            {
                // The word is added only when no live item has it, since Contains skips deleted
                // items.
                if (!list.DataIsOnServerSide)
                {
                    if (!list.Contains(item.Data))
                    {
                        list.Add(item);
                    }
                }
                else
                {
                    // A live match is left alone and a deleted match is revived with the new
                    // timestamp. An unknown word is appended as the change set's own item object,
                    // stamped first.
                    bool data_exist = false;
                    foreach (var curItem in list)
                    {
                        if (item.Data == curItem.Data)
                        {
                            data_exist = true;
                            if (!curItem.Deleted) break;
                            curItem.Timestamp = newTimeStamp;
                            curItem.Deleted = false;
                            break;
                        }
                    }
                    if (!data_exist)
                    {
                        item.Timestamp = newTimeStamp;
                        list.Add(item);
                    }
                }
            }
            return newTimeStamp;
        }

        #endregion
    }
}
