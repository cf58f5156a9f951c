/*
 * Serializes auto-translation settings to XML and reads them back into an AutoTranslationData.
 * SaveDataContent writes four sections in a fixed order under an autoTrans root: match/replace
 * rules, named custom lists, named translation pairs, and unit conversions. LoadDataContent walks
 * the XML with one forward-only XmlTextReader and hands each section to a reader method. That
 * method consumes nodes up to the section's end tag and then assigns a freshly built container to
 * the data. In each ListContainer used here, an entry is a nested ListContainer whose Name is the
 * key and whose first list element, when present, is a '|'-joined string; saving splits that
 * string into child elements and loading joins them again.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Globalization;
using System.Resources;
using IxlaRen.Core_Structures;

namespace IxlaRen.AutoTranslators
{
   /// <summary>
   /// Has no fields; all state lives in the writer, reader and data passed to each call, so the
   /// Read methods cooperate only through the reader's current position.
   /// </summary>
   public class AutoTranslationResourceHandler_Impl
    {
        public AutoTranslationResourceHandler_Impl()
        {
        }
        
        #region Load/Save methods
        /// <summary>
        /// Expects data to be an AutoTranslationData. Before each start and end tag,
        /// WriteNewLineWithSpace is called with the tag's nesting depth, which gives the indented
        /// layout; the section readers pass over those whitespace nodes because they only act on
        /// elements.
        /// </summary>
        public void SaveDataContent(TextWriter stream, object data)
        {
            AutoTranslationData _AutoTranslationData = data as AutoTranslationData;
            // The writer is created with default formatting, which adds no indentation, so all
            // line breaks and spaces come from WriteNewLineWithSpace.
            XmlTextWriter result = new XmlTextWriter(stream);

            try
            {
                result.WriteStartDocument();
                WriteNewLineWithSpace(result, 0); //0 spaces because it is start of document
                result.WriteStartElement("autoTrans");
                result.WriteAttributeString("version", "1.0");
                WriteNewLineWithSpace(result, 1);
                result.WriteStartElement("autoTransRules");
                foreach (ListContainer lc in _AutoTranslationData.AutoTranslateList.List)
                {
                    WriteNewLineWithSpace(result, 2);
                    result.WriteStartElement("autoTransRule");
                    WriteNewLineWithSpace(result, 3);
                    result.WriteStartElement("matchRule");
                    result.WriteValue(lc.Name);
                    result.WriteEndElement();
                    WriteNewLineWithSpace(result, 3);
                    result.WriteStartElement("replaceRule");
                    // Only the first entry of a rule's nested list is written as its replacement.
                    // An empty nested list gives an empty replaceRule, which loads back as a rule
                    // with no replacement.
                    if (lc.List.Count > 0)
                    {
                        result.WriteValue(lc.List[0]);
                    }
                    result.WriteEndElement();
                    WriteNewLineWithSpace(result, 2);
                    result.WriteEndElement();
                }
                WriteNewLineWithSpace(result, 1);
                result.WriteEndElement();
                WriteNewLineWithSpace(result, 1);
                result.WriteStartElement("customLists");
                foreach (ListContainer lc in _AutoTranslationData.RegexExtensionNames.List)
                {
                    WriteNewLineWithSpace(result, 2);
                    result.WriteStartElement("customList");
                    WriteNewLineWithSpace(result, 3);
                    result.WriteStartElement("name");
                    result.WriteValue(lc.Name);
                    result.WriteEndElement();
                    WriteNewLineWithSpace(result, 3);
                    result.WriteStartElement("items");
                    if (lc.List.Count > 0)
                    {
                        // The stored '|'-joined string becomes one item per piece, so "km|mi"
                        // gives two item elements; an empty string still yields a single empty
                        // item.
                        string[] items = ((string)lc.List[0]).Split(new char[] { '|' });
                        foreach (string item in items)
                        {
                            WriteNewLineWithSpace(result, 4);
                            result.WriteStartElement("item");
                            result.WriteValue(item);
                            result.WriteEndElement();
                        }
                    }
                    WriteNewLineWithSpace(result, 3);
                    result.WriteEndElement();
                    WriteNewLineWithSpace(result, 2);
                    result.WriteEndElement();
                }
                WriteNewLineWithSpace(result, 1);
                result.WriteEndElement();
                WriteNewLineWithSpace(result, 1);
                result.WriteStartElement("translationPairs");
                // Sources and destinations are matched by position, so TranslationDest must hold
                // at least as many entries as TranslationSource, each at the same index as its
                // source.
                for (int i = 0; i < _AutoTranslationData.TranslationSource.List.Count; i++)
                {
                    ListContainer lcSource = (ListContainer)_AutoTranslationData.TranslationSource.List[i];
                    ListContainer lcDest = (ListContainer)_AutoTranslationData.TranslationDest.List[i];
                    WriteNewLineWithSpace(result, 2);
                    result.WriteStartElement("translationPair");
                    WriteNewLineWithSpace(result, 3);
                    result.WriteStartElement("name");
                    result.WriteValue(lcSource.Name);
                    result.WriteEndElement();
                    WriteNewLineWithSpace(result, 3);
                    result.WriteStartElement("pairs");
                    // Only the source count is checked. A destination container with no entry
                    // reads as one empty piece.
                    if (lcSource.List.Count > 0)
                    {
                        // Pieces are paired by index: sources "a|b" with destinations "x|y" give
                        // the pairs a/x and b/y.
                        string[] sources = ((string)lcSource.List[0]).Split(new char[] { '|' });
                        string[] destinations = (lcDest.List.Count > 0 ? (string)lcDest.List[0] : string.Empty).Split(new char[] { '|' }); //Assumption: Both lists have same amount of elements
                        for (int j = 0; j < sources.Length; j++)
                        {
                            WriteNewLineWithSpace(result, 4);
                            result.WriteStartElement("pair");
                            result.WriteAttributeString("source", sources[j]);
                            result.WriteAttributeString("destination", destinations[j]);
                            result.WriteEndElement();
                        }
                    }
                    WriteNewLineWithSpace(result, 3);
                    result.WriteEndElement();
                    WriteNewLineWithSpace(result, 2);
                    result.WriteEndElement();
                }
                WriteNewLineWithSpace(result, 1);
                result.WriteEndElement();
                WriteNewLineWithSpace(result, 1);
                result.WriteStartElement("conversions");
                foreach (MetricConverter mc in _AutoTranslationData.MetricsConverterList)
                {
                    // Both separators come from the current culture and are read again for each
                    // converter.
                    string decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                    string groupSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator;
                    WriteNewLineWithSpace(result, 2);
                    result.WriteStartElement("conversion");
                    result.WriteAttributeString("source", mc.Source);
                    result.WriteAttributeString("destination", mc.Dest);
                    // The file always uses ',' as the decimal mark. Under a culture whose decimal
                    // separator is '.', a scale of 2.54 is written as "2,54", and ReadConversions
                    // turns the comma back into the reading culture's separator.
                    result.WriteAttributeString("scale", mc.Scale.ToString().Replace(groupSeparator, "").Replace(decimalSeparator, ","));
                    result.WriteAttributeString("offset", mc.Offset.ToString().Replace(groupSeparator, "").Replace(decimalSeparator, ","));
                    // bool.ToString gives "True" or "False", which bool.TryParse in
                    // ReadConversions accepts.
                    result.WriteAttributeString("sourceUnitBeforeValue", mc.SourceInversion.ToString());
                    result.WriteAttributeString("destinationUnitBeforeValue", mc.TargetInversion.ToString());
                    result.WriteEndElement();
                }
                WriteNewLineWithSpace(result, 1);
                result.WriteEndElement();
                WriteNewLineWithSpace(result, 0); //0 spaces because it is end of document

                result.WriteEndDocument();
            }
            finally
            {
                result.Close();
            }
        }

	    /// <summary>
	    /// Writes a line break and then two spaces per level, so level 3 gives a newline and six
	    /// spaces. WriteWhitespace emits them as whitespace nodes rather than as text content.
	    /// </summary>
	    private void WriteNewLineWithSpace(XmlTextWriter writer, int spaceCount)
	    {
	        writer.WriteWhitespace(Environment.NewLine);
            for (int i = 0; i < spaceCount; i++)
	        {
                writer.WriteWhitespace("  ");
	        }
	    }
        
        /// <summary>
        /// Creates an AutoTranslationData from a TextReader that provides XML data.
        /// </summary>
        /// <param name="stream">A TextReader that provides the data to load from.</param>
        /// <returns>The loaded data. </returns>
        public AutoTranslationData LoadDataContent(TextReader stream)
        {
            // The four list containers are preset, so a file missing one of the list sections
            // still gives empty, non-null containers. MetricsConverterList is not preset here; in
            // this class only ReadConversions assigns it.
            AutoTranslationData data = new AutoTranslationData();
            bool metricsConversionLoaded = false;
            data.AutoTranslateList = new ListContainer();
            data.RegexExtensionNames = new ListContainer();            
            data.TranslationSource = new ListContainer();
            data.TranslationDest = new ListContainer();

            XmlTextReader reader = new XmlTextReader(stream);
            // A null resolver keeps the reader from resolving external resources, such as a
            // referenced DTD, while parsing.
            reader.XmlResolver = null;
            try
            {
                // ReadElement skips the declaration and any other leading nodes. A document with
                // no element at all ends here with an exception.
                if (!ReadElement(reader))
                    throw new Exception("Invalid root element");

                // The root name is compared exactly, so case matters.
                if (!reader.Name.Equals("autoTrans"))
                    throw new Exception("Invalid root element");

                // Each section reader returns positioned on its own end tag, or on the section
                // itself when it is empty, and the next Read moves past it. Unknown elements are stepped over node by node. A section that
                // appears twice keeps only its last occurrence, because each reader assigns a
                // fresh container. An empty root written self-closing has no sections to read.
                if (!reader.IsEmptyElement)
                do
                {
                    reader.Read();
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            case "autoTransRules":
                                ReadAutoTransRules(reader, ref data);
                                break;
                            case "customLists":
                                ReadCustomLists(reader, ref data);
                                break;
                            case "translationPairs":
                                ReadTranslationLists(reader, ref data);
                                break;
                            case "conversions":
                                ReadConversions(reader, ref data);
                                // The flag is set even for an empty conversions section.
                                metricsConversionLoaded = true;
                                break;
                        }
                    }
                }
                while (!(reader.Name.Equals("autoTrans") && reader.NodeType == XmlNodeType.EndElement));

                // Only the presence of a conversions element decides this, not its content. A file
                // with an empty conversions section returns an empty converter list, and
                // CreateDefaultData is not called.
                if (metricsConversionLoaded)
                {
                    return data;
                }

                data.CreateDefaultData(null);
                return data;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                reader.Close();
            }
            
        }
        /// <summary>
        /// Runs with the reader on the autoTransRules start tag and collects rules into a new
        /// container, ignoring other elements. AutoTranslateList is replaced only once the section
        /// end tag is reached.
        /// </summary>
        private void ReadAutoTransRules(XmlTextReader reader, ref AutoTranslationData atd)
        {
            ListContainer lcList = new ListContainer();
            // A section written empty and self-closing has no end tag to stop at.
            if (!reader.IsEmptyElement)
            do
            {
                reader.Read();
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name.Equals("autoTransRule"))
                    {
                        ReadAutoTransRule(reader, ref lcList);
                    }
                }
            }
            while (!(reader.Name.Equals("autoTransRules") && reader.NodeType == XmlNodeType.EndElement));
            atd.AutoTranslateList = lcList;
        }
        /// <summary>
        /// Runs on an autoTransRule start tag and stops on its end tag. The value of matchRule or
        /// replaceRule is taken only from the node right after its start tag. When that node is not
        /// text, as with an empty element, a comment or a child element, the value stays empty.
        /// </summary>
        private void ReadAutoTransRule(XmlTextReader reader, ref ListContainer lc)
        {
            string match = string.Empty;
            string replace = string.Empty;
            do
            {
                reader.Read();
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name.Equals("matchRule"))
                    {
                        reader.Read();
                        if (reader.NodeType == XmlNodeType.Text)
                        {
                            match = reader.Value;
                        }
                    }
                    else if (reader.Name.Equals("replaceRule"))
                    {
                        reader.Read();
                        if (reader.NodeType == XmlNodeType.Text)
                        {
                            replace = reader.Value;
                        }
                    }
                }
            }
            while (!(reader.Name.Equals("autoTransRule") && reader.NodeType == XmlNodeType.EndElement));

            // A rule without match text is dropped. A rule without a replacement still gets a
            // nested container, only with no entry. Names is filled at the same position as List,
            // so the two stay parallel for FindName and RemoveAt.
            if (!match.Equals(string.Empty))
            {
                ListContainer lcNested = new ListContainer();
                if (!replace.Equals(string.Empty))
                {
                    lcNested.Add(replace);
                }
                lcNested.Name = match;
                lc.List.Add(lcNested);
                lc.Names.Add(match);
            }
        }
        /// <summary>
        /// Works like ReadAutoTransRules and replaces RegexExtensionNames with the lists read.
        /// </summary>
        private void ReadCustomLists(XmlTextReader reader, ref AutoTranslationData atd)
        {
            ListContainer lcList = new ListContainer();
            if (!reader.IsEmptyElement)
            do
            {
                reader.Read();
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name.Equals("customList"))
                    {
                        ReadCustomList(reader, ref lcList);
                    }
                }
            }
            while (!(reader.Name.Equals("customLists") && reader.NodeType == XmlNodeType.EndElement));
            atd.RegexExtensionNames = lcList;
        }
        /// <summary>
        /// Gathers the text of each item element into one '|'-joined string. An item with no text
        /// adds nothing, so "a||b" saved as three items loads back as "a|b".
        /// </summary>
        private void ReadCustomList(XmlTextReader reader, ref ListContainer lc)
        {
            string name = string.Empty;
            string items = string.Empty;
            do
            {
                reader.Read();
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name.Equals("name"))
                    {
                        reader.Read();
                        if (reader.NodeType == XmlNodeType.Text)
                        {
                            name = reader.Value;
                        }
                    }
                    else if (reader.Name.Equals("items") && !reader.IsEmptyElement)
                    {
                        do
                        {
                            reader.Read();
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                if (reader.Name.Equals("item"))
                                {
                                    reader.Read();
                                    if (reader.NodeType == XmlNodeType.Text)
                                    {
                                        items = items + "|" + reader.Value;
                                    }
                                }
                            }
                        }
                        while (!(reader.Name.Equals("items") && reader.NodeType == XmlNodeType.EndElement));
                        // Trim removes every '|' at both ends: items "a" and "b" build "|a|b",
                        // which becomes "a|b".
                        items = items.Trim(new char[] { '|' });
                    }
                }
            }
            while (!(reader.Name.Equals("customList") && reader.NodeType == XmlNodeType.EndElement));

            // A list without a name is dropped. A named list with no items is kept with an empty
            // nested list.
            if (!name.Equals(string.Empty))
            {
                ListContainer lcNested = new ListContainer();
                if (!items.Equals(string.Empty))
                {
                    lcNested.Add(items);
                }
                lcNested.Name = name;
                lc.List.Add(lcNested);
                lc.Names.Add(name);
            }
        }
        /// <summary>
        /// The source and destination containers are built in step, so the pair at index i in
        /// TranslationSource belongs with index i in TranslationDest, which SaveDataContent relies
        /// on.
        /// </summary>
        private void ReadTranslationLists(XmlTextReader reader, ref AutoTranslationData atd)
        {
            ListContainer lcSource = new ListContainer();
            ListContainer lcDest = new ListContainer();
            if (!reader.IsEmptyElement)
            do
            {
                reader.Read();
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name.Equals("translationPair"))
                    {
                        ReadTranslationPair(reader, ref lcSource, ref lcDest);
                    }
                }
            }
            while (!(reader.Name.Equals("translationPairs") && reader.NodeType == XmlNodeType.EndElement));
            atd.TranslationSource = lcSource;
            atd.TranslationDest = lcDest;
        }
        private void ReadTranslationPair(XmlTextReader reader, ref ListContainer source, ref ListContainer dest)
        {
            string name = string.Empty;
            string srcs = string.Empty;
            string dests = string.Empty;
            do
            {
                reader.Read();
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name.Equals("name"))
                    {
                        reader.Read();
                        if (reader.NodeType == XmlNodeType.Text)
                        {
                            name = reader.Value;
                        }
                    }
                    else if (reader.Name.Equals("pairs") && !reader.IsEmptyElement)
                    {
                        do
                        {
                            reader.Read();
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                if (reader.Name.Equals("pair"))
                                {
                                    // A pair lacking either attribute is skipped on both sides,
                                    // which keeps the two joined strings the same length in
                                    // pieces. An attribute that is present but empty, as in
                                    // destination="", is kept.
                                    string attrsrc = reader.GetAttribute("source");
                                    string attrdest = reader.GetAttribute("destination");
                                    if (attrsrc != null && attrdest != null) 
                                    {
                                        srcs = srcs + "|" + attrsrc;
                                        dests = dests + "|" + attrdest;
                                    }
                                }
                            }
                        }
                        while (!(reader.Name.Equals("pairs") && reader.NodeType == XmlNodeType.EndElement));
                        // Only the leading '|' of each join is dropped, so empty pieces keep
                        // their places on both sides.
                        srcs = srcs.Length > 0 ? srcs.Substring(1) : srcs;
                        dests = dests.Length > 0 ? dests.Substring(1) : dests;
                    }
                }
            }
            while (!(reader.Name.Equals("translationPair") && reader.NodeType == XmlNodeType.EndElement));

            // Both containers get an entry under the same name, even when one joined string is
            // empty. A destination is kept whenever there are sources, so a single pair with an
            // empty destination keeps it as "".
            if (!name.Equals(string.Empty))
            {
                ListContainer lcNestedSource = new ListContainer();
                if (!srcs.Equals(string.Empty))
                {
                    lcNestedSource.Add(srcs);
                }
                lcNestedSource.Name = name;
                source.List.Add(lcNestedSource);
                source.Names.Add(name);

                ListContainer lcNestedDest = new ListContainer();
                if (!srcs.Equals(string.Empty) || !dests.Equals(string.Empty))
                {
                    lcNestedDest.Add(dests);
                }
                lcNestedDest.Name = name;
                dest.List.Add(lcNestedDest);
                dest.Names.Add(name);
            }
        }

        /// <summary>
        /// Replaces MetricsConverterList with the conversions read, even when the section is empty.
        /// </summary>
        private void ReadConversions(XmlTextReader reader, ref AutoTranslationData atd)
        {
            atd.MetricsConverterList = new ArrayList(); //needed if resource file wasnt found/ default constructor was not invoked 
            if (!reader.IsEmptyElement)
            do
            {
                reader.Read();
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name.Equals("conversion"))
                    {
                        string userDecimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator.ToString();

                        string src = reader.GetAttribute("source");
                        string dest = reader.GetAttribute("destination");                        
                        string scaleAttribute = reader.GetAttribute("scale");
                        string offsetAttribute = reader.GetAttribute("offset");
                        // The file's ',' decimal mark is turned into the current culture's
                        // separator before parsing. "2,54" becomes "2.54" under a culture using
                        // '.', and stays "2,54" under one using ','.
                        string scale = scaleAttribute != null ? scaleAttribute.Replace(",", userDecimalSeparator) : null;
                        string offset = offsetAttribute != null ? offsetAttribute.Replace(",", userDecimalSeparator) : null;
                        string correct_unit_format_source = reader.GetAttribute("sourceUnitBeforeValue");
                        string correct_unit_format_target = reader.GetAttribute("destinationUnitBeforeValue");
                        double scaleValue;
                        double offsetValue;
                        bool sourceUnitBeforeValue;
                        bool targetUnitBeforeValue;
                        // A conversion that is missing any of the six attributes, or has any value
                        // that fails to parse, is left out without error.
                        if (src != null && dest != null && scale != null && offset != null && correct_unit_format_source != null && correct_unit_format_target != null &&
                            double.TryParse(scale, out scaleValue) && double.TryParse(offset, out offsetValue) && bool.TryParse(correct_unit_format_source, out sourceUnitBeforeValue) && bool.TryParse(correct_unit_format_target, out targetUnitBeforeValue))
                        {
                            MetricConverter mc = new MetricConverter(src, dest, scaleValue, offsetValue, sourceUnitBeforeValue, targetUnitBeforeValue);
                            atd.MetricsConverterList.Add(mc);
                        }                        
                    }
                }
            }
            while (!(reader.Name.Equals("conversions") && reader.NodeType == XmlNodeType.EndElement));
        }

        /// <summary>
        /// Advances to the first element node and reports whether one was found. An end tag or the
        /// end of input before any element gives false.
        /// </summary>
        private bool ReadElement(XmlTextReader reader)
        {
            reader.Read();
            while (true)
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.XmlDeclaration:
                        reader.Read();
                        continue;
                    case XmlNodeType.Element:
                        return true;
                    case XmlNodeType.EndElement:
                        return false;
                    default:
                        if (reader.Read()) continue;
                        return false;
                }
            }
        }
        #endregion
        /// <summary>
        /// Returns a bare AutoTranslationData without calling CreateDefaultData on it, unlike
        /// LoadDataContent when a file has no conversions section.
        /// </summary>
        public object CreateDefaultResourceObject()
        {
            return new AutoTranslationData();
        }

    }
}
