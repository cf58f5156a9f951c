/*
 * Maps string keys to string values with two parallel arrays, Index and Value, searched linearly
 * with ordinal, case-sensitive string equality. Add and Extend grow both arrays by one slot per
 * new key. The remaining methods treat a value as a separator-joined list, '|' unless another
 * separator is given. They read it with GetValueByIndex, rework its pieces and store the result
 * back through SetValueByIndex.
 */
using System;
using System.Text.RegularExpressions;

namespace IxlaRen.AutoTranslators
{
    //StrDict searches are linear

    public class StrDict
    {
        private string[] Index;
        private string[] Value;

        public StrDict()
        {
            Index = new string[0];
            Value = new string[0];
        }

        /// <summary>
        /// Adding to an existing key appends the text with no separator: Add("k", "a") then
        /// Add("k", "b") leaves "ab", so callers that want a list must supply the separator
        /// themselves.
        /// </summary>
        public void Add(string index, string value)
        {
            bool ready = false;
            for (int i = 0; i <= Index.GetUpperBound(0); i++)
            {
                if (Index[i] == index)
                {
                    Value[i] += value;
                    ready = true;
                }
            }
            if (!ready)
            {
                Extend(ref Index);
                Extend(ref Value);
                Index[Index.GetUpperBound(0)] = index;
                Value[Value.GetUpperBound(0)] = value;
            }
        }

        /// <summary>
        /// A missing key gives the empty string, so it cannot be told apart from a key holding "".
        /// </summary>
        public string GetValueByIndex(string index)
        {
            string value = "";
            for (int i = 0; i <= Index.GetUpperBound(0); i++)
            {
                if (Index[i] == index)
                {
                    value = Value[i];
                }
            }
            return value;
        }
        /// <summary>
        /// Does nothing when the key is absent and never adds a key.
        /// </summary>
        public void SetValueByIndex(string index, string value)
        {
            for (int i = 0; i <= Index.GetUpperBound(0); i++)
            {
                if (Index[i] == index)
                {
                    Value[i] = value;
                }
            }
        }
        
        /// <summary>
        /// Grows by one slot, also when the last slot holds null, so Index and Value stay the same
        /// length.
        /// </summary>
        private void Extend(ref string[] myArray)
        {
            string[] tmp = new string[myArray.Length + 1];
            for (int i = 0; i <= myArray.GetUpperBound(0); i++)
            {
                tmp[i] = myArray[i];
            }
            myArray = tmp;
        }
        /// <summary>
        /// Returns a new array, so changing it does not change the keys. It is built by growing one
        /// slot per key.
        /// </summary>
        public string[] GetIndexArray()
        {
            string[] array = new string[0];

            for (int i = 0; i <= Index.GetUpperBound(0); i++)
            {
                Extend(ref array);
                array[array.GetUpperBound(0)] = Index[i];
            }
            return array;
        }

        public string[] GetValueArrayByIndex(string index)
        {
            return GetValueArrayByIndex(index, '|');
        }
        public string[] GetValueArrayByIndex(string index, char separator)
        {
            return GetValueByIndex(index).Split(new char[] { separator });
        }

        public void EscapeSeparatedValueList(string index)
        {
            EscapeSeparatedValueList(index, '|');
        }
        /// <summary>
        /// Each piece is escaped on its own and the pieces are joined again, so separators stay
        /// unescaped: "a.b|c+" becomes "a\.b|c\+". For a missing key, the empty result is passed to
        /// SetValueByIndex, which ignores it.
        /// </summary>
        public void EscapeSeparatedValueList(string index, char separator)
        {
            string SeparatedValueList = GetValueByIndex(index);
            string EscapedSeparatedValueList = null;

            foreach (string valuetoescape in SeparatedValueList.Split(new char[] { separator }))
            {
                string escapedvaluetoescape = Regex.Escape(valuetoescape);
                EscapedSeparatedValueList = (EscapedSeparatedValueList == null) ? escapedvaluetoescape : EscapedSeparatedValueList + separator.ToString() + escapedvaluetoescape;
            }
            SetValueByIndex(index, EscapedSeparatedValueList);
        }

        public void UnEscapeSeparatedValueList(string index)
        {
            UnEscapeSeparatedValueList(index, '|');
        }
        /// <summary>
        /// Reverses EscapeSeparatedValueList piece by piece with Regex.Unescape.
        /// </summary>
        public void UnEscapeSeparatedValueList(string index, char separator)
        {
            string SeparatedValueList = GetValueByIndex(index);
            string UnEscapedSeparatedValueList = null;

            foreach (string valuetoescape in SeparatedValueList.Split(new char[] { separator }))
            {
                string escapedvaluetoescape = Regex.Unescape(valuetoescape);
                UnEscapedSeparatedValueList = (UnEscapedSeparatedValueList == null) ? escapedvaluetoescape : UnEscapedSeparatedValueList + separator.ToString() + escapedvaluetoescape;
            }
            SetValueByIndex(index, UnEscapedSeparatedValueList);
        }

        public void SortSeparatedValuesByLength(string index)
        {
            SortSeparatedValuesByLength(index, '|');
        }
        /// <summary>
        /// Bubble sort, longest first. It swaps only when the left piece is strictly shorter, so
        /// pieces of equal length keep their order: "ab|abcd|c" becomes "abcd|ab|c".
        /// </summary>
        public void SortSeparatedValuesByLength(string index, char separator)
        {
            //we need to sort, because: "Steamworks|Steam" reduces "SteamworksShared" to "workses" when we replace the term but not explicit, just out of its match, not out. If we replace the longest of the two first, then there is no match left
            string[] valuearray = GetValueArrayByIndex(index, separator);
            for (int h = 0; h <= valuearray.Length - 1; h++)
            {
                for (int k = 0; k <= valuearray.Length - 2; k++)
                {
                    if (valuearray[k].Length < valuearray[k + 1].Length)
                    {
                        string kTemp = valuearray[k];
                        valuearray[k] = valuearray[k + 1];
                        valuearray[k + 1] = kTemp;
                    }
                }
            }
            string SortedValueList = null;
            foreach (string valuetosort in valuearray)
            {
                SortedValueList = (SortedValueList == null) ? valuetosort : SortedValueList + separator.ToString() + valuetosort;
            }
            SetValueByIndex(index, SortedValueList);
        }

        public void SortSeparatedValuesAndTiedValuesByLength(string index, ref string tiedvaluelist)
        {
            SortSeparatedValuesAndTiedValuesByLength(index, ref tiedvaluelist, '|');
        }
        /// <summary>
        /// Sorts the key's pieces as SortSeparatedValuesByLength does and applies every swap to
        /// tiedvaluelist too, so piece i of each list stays paired. tiedvaluelist must split into
        /// at least as many pieces as the key's value. Extra pieces keep their positions at the
        /// end.
        /// </summary>
        public void SortSeparatedValuesAndTiedValuesByLength(string index, ref string tiedvaluelist, char separator)
        {
            string[] valuearray = GetValueArrayByIndex(index, separator);
            string[] tiedvaluearray = tiedvaluelist.Split(new char[] { separator });

            for (int h = 0; h <= valuearray.Length - 1; h++)
            {
                for (int k = 0; k <= valuearray.Length - 2; k++)
                {
                    if (valuearray[k].Length < valuearray[k + 1].Length)
                    {
                        string kTemp = valuearray[k];
                        valuearray[k] = valuearray[k + 1];
                        valuearray[k + 1] = kTemp;
                        kTemp = tiedvaluearray[k];
                        tiedvaluearray[k] = tiedvaluearray[k + 1];
                        tiedvaluearray[k + 1] = kTemp;
                    }
                }
            }
            string SortedValueList = null;
            foreach (string valuetosort in valuearray)
            {
                SortedValueList = (SortedValueList == null) ? valuetosort : SortedValueList + separator.ToString() + valuetosort;
            }
            string SortedTiedValueList = null;
            foreach (string tiedvaluetosort in tiedvaluearray)
            {
                SortedTiedValueList = (SortedTiedValueList == null) ? tiedvaluetosort : SortedTiedValueList + separator.ToString() + tiedvaluetosort;
            }
            SetValueByIndex(index, SortedValueList);
            tiedvaluelist = SortedTiedValueList;
        }
        /// <summary>
        /// True for a present key even when its value is the empty string.
        /// </summary>
        public bool ContainsIndex(string IndexToSearchFor)
        {
            for (int i = 0; i <= Index.GetUpperBound(0); i++)
            {
                if (Index[i] == IndexToSearchFor)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
