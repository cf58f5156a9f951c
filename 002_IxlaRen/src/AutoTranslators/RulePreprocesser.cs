/*
 * Turns lists of segmentation rules, each a main pattern with optional child patterns, into lists
 * of compiled Regex objects. When extension names are given, CreateRegexList first wraps each #…#
 * span in parentheses with insertBrackets. preProcess then expands every extension name into each
 * of its aliases through replaceAll, or deletes it through removeAll when it has none, and keeps
 * only variants with no name left. ConcatTransform, ConcatTransformChildList and SplitTransform
 * convert between item lists and pipe-joined strings. The last two public methods screen main
 * patterns for a quantified group that holds its own * or +.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;


namespace IxlaRen.AutoTranslators
{
    [Serializable]
    public class RulePreprocesser
    {

        /// <summary>
        /// Each output entry is a ListContainer whose Name is the main Regex and whose items are
        /// child Regexes. An invalid pattern makes the Regex constructor throw, which ends the
        /// whole call.
        /// </summary>
        public ListContainer CreateRegexList(ListContainer matchPatterns, ListContainer regexExtensionNames, bool caseSensitiveAbbr, RegexOptions regexOptions)
        {
            ListContainer outputRegexList = new ListContainer();
            outputRegexList.Name = matchPatterns.Name;

            // With extensions, every expanded main variant is paired with the expansions of one
            // child at a time. A main that expands to 2 variants, with 3 children, gives 6
            // entries, all keyed by the rule's original name.
            if (regexExtensionNames.Names.Count != 0)
            {
                //if we are using regExtensions
                ArrayList processionResult = new ArrayList();
                ArrayList replacementResult = new ArrayList();
                ListContainer listItem = new ListContainer();

                for (int i = 0; i < matchPatterns.List.Count; i++)
                {
                    ListContainer segmentationRule = (ListContainer)matchPatterns.List[i];
                    //segmentationRule.Name - main string with abbrs
                    //segment.List - all children strings with abbrs

                    processionResult = preProcess(insertBrackets(segmentationRule.Name.ToString()), regexExtensionNames, caseSensitiveAbbr);
                    
                    if (segmentationRule.List.Count != 0)
                    {
                        for (int childListID = 0; childListID < segmentationRule.List.Count; childListID++)
                        {
                            //handling child rules
                            replacementResult = preProcess(insertBrackets(segmentationRule.List[childListID].ToString()), regexExtensionNames, caseSensitiveAbbr);
                            //handling main rules
                            for (int mainRuleId = 0; mainRuleId < processionResult.Count; mainRuleId++)
                            {
                                listItem = new ListContainer();
                                listItem.Name = new Regex(processionResult[mainRuleId].ToString(), regexOptions);
                                for (int childRuleId = 0; childRuleId < replacementResult.Count; childRuleId++)
                                {
                                    listItem.Add(new Regex(replacementResult[childRuleId].ToString(), regexOptions));
                                }

                                outputRegexList.Add(listItem, segmentationRule.Name);
                            }
                        }
                    }
                    else
                    {//if segment has no segment extension
                        
                        // Without children, each main variant becomes an entry with no child
                        // Regexes.
                        for (int processionResultId = 0; processionResultId < processionResult.Count; processionResultId++)
                        {
                            listItem = new ListContainer();
                            listItem.Name = new Regex((string)processionResult[processionResultId], regexOptions);

                            outputRegexList.Add(listItem, segmentationRule.Name);
                        }
                    }
                }

                return outputRegexList;
            }

            //if we are not using regExtensions
            for (int i = 0; i < matchPatterns.List.Count; i++)
            {
                ListContainer segment = (ListContainer)matchPatterns.List[i];
                ListContainer regL = new ListContainer();
                regL.Name = new Regex(segment.Name.ToString(), regexOptions);


                for (int j = 0; j < segment.List.Count; j++)
                {
                    regL.Add(new Regex(segment.List[j].ToString(), regexOptions)); //replace each segmentRule with regex
                }
                // Here the key is the main Regex object, whereas the branch above keys by the
                // rule's name string.
                outputRegexList.Add(regL, regL.Name);
            }

            return outputRegexList;
        }

        /// <summary>
        /// Every extension works on one shared list: replaceAll appends to it and removeAll edits
        /// it in place, and both return that same list, so each later name is expanded within the
        /// variants made so far. After each name, entries containing no name at all are copied to
        /// the result once each, in first-seen order. With at least one extension listed, an
        /// expression that uses no name comes back as the only item.
        /// </summary>
        private ArrayList preProcess(string expression, ListContainer regexExtensionNames, bool caseSensAbbr)
        {
            ArrayList finalRes = new ArrayList();
            ArrayList replacementRes = new ArrayList();
            ArrayList expressionHolder = new ArrayList();
            expressionHolder.Add(expression);
            
            for (int i = 0; i < regexExtensionNames.List.Count; i++)
                //for each abbr
            {
                ListContainer abbrContainer = (ListContainer)regexExtensionNames.List[i];
                //abbrContainer.Name - abbr name

                if(abbrContainer.List.Count !=0) replacementRes = replaceAll(expressionHolder, (string)abbrContainer.Name, abbrContainer.List, caseSensAbbr);
                else replacementRes = removeAll(expressionHolder, (string)abbrContainer.Name);

                for (int repResId = 0; repResId < replacementRes.Count; repResId++)
                {
                    if (isFullyPreProcessed((string) replacementRes[repResId], regexExtensionNames))
                    {
                        if (!finalRes.Contains(replacementRes[repResId])) finalRes.Add(replacementRes[repResId]);
                    }
                }
            }

            return finalRes;
        }

        /// <summary>
        /// Deletes each "(" + name + ")" from every expression in place. A bare name without those
        /// parentheses stays, so the expression never counts as fully processed.
        /// </summary>
        private ArrayList removeAll(ArrayList expressions, string regexName)
        {
            for (int i = 0; i < expressions.Count; i++)
            {
                string oldExpression = (string) expressions[i];
                expressions[i] = oldExpression.Replace("(" + regexName + ")", "");

            }

            return expressions;
        }

        /// <summary>
        /// Walks the list while it grows. Each expression gets one new entry per alias with the
        /// first occurrence of the name replaced, and the walk stops at the first expression
        /// lacking the name. With case sensitivity on, name N, aliases a and b, and "pNqN", it
        /// appends "paqN", "pbqN", then "paqa", "paqb", "pbqa", "pbqb", and stops at "paqa". If the
        /// first expression lacks N, nothing is added.
        /// </summary>
        private ArrayList replaceAll(ArrayList expressions, string oldValue, ArrayList newValues, bool caseSensAbbr)
        //expressions[0] - full mainRule
        //oldValue - abbr name
        //newValues[] - list of aliases
        {
            int pos = 0;
            
            for (int i = 0; i < expressions.Count; i++)
            //for each expression (main of child)
            {
                string oldExpression = (string)expressions[i];
                
                for (int j = 0; j < newValues.Count; j++)
                //for each child rule
                {
                    string newValue = (string)newValues[j];
                    newValue = replaceRegex(newValue);
                    
                    // The wrapping "(?i)…(?-i)" makes only the alias ignore case, and the rest of
                    // the pattern stays case-sensitive.
                    if (!caseSensAbbr) newValue = "(?i)" + newValue + "(?-i)";
                    
                    pos = oldExpression.IndexOf(oldValue);
                    
                    if (pos == -1) return expressions;
                    
                    string newExpression = oldExpression.Substring(0, pos) + newValue + oldExpression.Substring(pos + oldValue.Length, oldExpression.Length - (pos + oldValue.Length));
                    
                    expressions.Add(newExpression);
                }
            }
            replaceAll(expressions, oldValue, newValues, true);
            
            return expressions;
        }

        /// <summary>
        /// True only when no extension name, from any container, occurs as a substring.
        /// </summary>
        private bool isFullyPreProcessed(string processionResult, ListContainer regexExtensionNames)
        {
            for (int i = 0; i < regexExtensionNames.List.Count; i++)
            {
                ListContainer abbrContainer = (ListContainer)regexExtensionNames.List[i];
                if (processionResult.IndexOf(abbrContainer.Name.ToString()) != -1) return false;
            }

            return true;
        }

        private string DeescapePipes(string input)
        {
            return input.Replace(@"\|", "|");
        }

        /// <summary>
        /// Reverse of ConcatTransform. With brackets, items split only at ")|(" and each part loses
        /// its outer parentheses: "(a)|(b\|c)" gives "a" and "b|c". An item without ")|(" is kept
        /// whole and only unescaped: "b\|c" gives "b|c". Without brackets, the split is at every
        /// "|" not preceded by a backslash: "a|b\|c" gives "a" and "b|c".
        /// </summary>
        public ListContainer SplitTransform(ListContainer mainList, bool brackets)
        {
            ListContainer outputPatterns = new ListContainer();
            ListContainer outputList = new ListContainer();

            for (int i = 0; i < mainList.List.Count; i++)
            {
                ListContainer concatenatedSegment = (ListContainer) mainList.List[i];
                outputList = new ListContainer();
                outputList.Name = concatenatedSegment.Name;



                for (int j = 0; j < concatenatedSegment.List.Count; j++)
                {
                    String concatenatedString = concatenatedSegment.List[j].ToString();
                    ArrayList pipePositions = new ArrayList();

                    if (brackets)
                    {
                        // k runs from 1 to Length - 2 so both neighbours exist; a ")|(" therefore
                        // needs text on each side.
                        for (int k = 1; k < concatenatedString.Length - 1; k++)
                        {
                            if (concatenatedString[k-1] == ')' && concatenatedString[k] == '|' && concatenatedString[k+1]=='(')
                                pipePositions.Add(k);
                        }

                        if (pipePositions.Count > 0)
                        {
                            int lastPos = -1;
                            
                            for (int k = 0; k < pipePositions.Count; k++)
                            {
                                int pipePos = (int)pipePositions[k];
                                // Skips the "(" after the previous split and the ")" before this
                                // one. In "(a)|(b)" the split is at 3: the first part starts at 1
                                // with length 1, giving "a", and the last starts at 5 with length
                                // 7 - 3 - 3 = 1, giving "b".
                                outputList.Add(DeescapePipes(concatenatedString.Substring(lastPos + 2, (pipePos - lastPos) - 3)));
                                lastPos = pipePos;
                            }
                            outputList.Add(DeescapePipes(concatenatedString.Substring(lastPos + 2, concatenatedString.Length - lastPos - 3)));
                        }
                        else
                        {
                            outputList.Add(DeescapePipes(concatenatedString));
                        }

                    }

                    else
                    {
                        //finding not escaped pipes, at either end too, so "a|" gives "a" and ""
                        for (int k = 0; k < concatenatedString.Length; k++)
                        {
                            if (concatenatedString[k] == '|' && (k == 0 || concatenatedString[k-1] != '\\'))
                                pipePositions.Add(k);
                        }


                        if (pipePositions.Count > 0)
                        {
                            int lastPos = -1;
                            for (int k = 0; k < pipePositions.Count; k++)
                            {
                                int pipePos = (int)pipePositions[k];
                                // Each piece is the text strictly between two splits, so "a||b"
                                // yields "a", "" and "b".
                                outputList.Add(DeescapePipes(concatenatedString.Substring(lastPos + 1, pipePos - lastPos - 1)));
                                lastPos = pipePos;
                            }
                            outputList.Add(DeescapePipes(concatenatedString.Substring(lastPos + 1, concatenatedString.Length - lastPos - 1)));
                        }
                        else
                        {
                            outputList.Add(DeescapePipes(concatenatedString));
                        }
                    }
                }
                // Each entry yields one container that holds the pieces of all its items, under
                // the entry's name.
                outputPatterns.Add(outputList, outputList.Name);
            }

            return outputPatterns;
        }

        /// <summary>
        /// A "\|" already in an item becomes "\\|", and DeescapePipes turns that back into "\|".
        /// The split also skips that pipe because a backslash precedes it, so escaped pipes survive
        /// a concat-then-split round trip.
        /// </summary>
        private string EscapePipes(string input)
        {
            return input.Replace("|",@"\|");
        }

        /// <summary>
        /// Joins the items of one list with "|" after escaping pipes inside them. Parentheses are
        /// added only with brackets and at least two items, so ["a", "b|c"] gives "(a)|(b\|c)"
        /// while ["a"] gives "a". An empty list yields a container with no item.
        /// </summary>
        public ListContainer ConcatTransformChildList(ListContainer childList, bool brackets)
        {
            ListContainer outputList = new ListContainer();
            outputList.Name = childList.Name;
            string result = "";
            for (int i = 0; i < childList.List.Count; i++)
            {
                string itemStr = EscapePipes(childList.List[i].ToString());
                if (childList.List.Count >= 2 && brackets)
                    result = result + "(" + itemStr + ")" + "|";
                else
                    result = result + itemStr + "|";
            }

            if (result.Length != 0)
            {
                // Drops the trailing separator.
                result = result.Substring(0, result.Length - 1);
                outputList.Add(result);
            }

            return outputList;
        }

        /// <summary>
        /// Applies the joining of ConcatTransformChildList to each entry of mainList. An entry with
        /// no items still gets an empty container under its name.
        /// </summary>
        public ListContainer ConcatTransform(ListContainer mainList, bool brackets)
        {
            ListContainer outputPatterns = new ListContainer();
            ListContainer outputList = new ListContainer();

            for (int i = 0; i < mainList.List.Count; i++)
            {
                ListContainer segment = (ListContainer)mainList.List[i];
                outputList = new ListContainer();
                outputList.Name = segment.Name;

                string result = "";
                for (int j = 0; j < segment.List.Count; j++)
                {
                    string itemStr = EscapePipes(segment.List[j].ToString());
                    if (segment.List.Count >= 2 && brackets)
                        result = result + "(" + itemStr+ ")" + "|";
                    else
                        result = result + itemStr + "|";
                }

                if (result.Length != 0)
                {
                    result = result.Substring(0, result.Length - 1);
                    outputList.Add(result);
                }
                outputPatterns.Add(outputList, outputList.Name);
            }

            return outputPatterns;
        }

        /// <summary>
        /// Backslash-escapes each listed character, so "a.b" becomes "a\.b". A character written
        /// between # signs stays a regex operator: "#.#" ends as "." after the three replacements.
        /// Characters outside the list, such as |, ^ and \, pass through unchanged.
        /// </summary>
        private string replaceRegex(string input)
        {
            string output = input;
            ArrayList notAllowedChar = new ArrayList(new string[] { "+", "-", ".", "?", "!", "*", ":", ",", ";","$", ")", "(", "}", "{", "]", "[" });
            foreach(string symbol in notAllowedChar)
            {
                output = output.Replace(symbol, @"\"+symbol);
                output = output.Replace("#" + @"\" + symbol + "#", "#" + symbol + "#");
                output = output.Replace("#" + symbol + "#", symbol);
            }

            return output;
        }

        /// <summary>
        /// With start true, inserts "(" before pos; otherwise inserts ")" after pos. "a#x#b" with
        /// pos 1 and start true gives "a(#x#b".
        /// </summary>
        private string replaceHashAt(string input, int pos, bool start)
        {
            if(start)
                return input.Substring(0, pos) + "(" + input.Substring(pos, input.Length - pos);
            else
                return input.Substring(0, pos + 1) + ")" + input.Substring(pos + 1, input.Length - pos - 1);
        }

        /// <summary>
        /// Pairs each # with the next one, in order, and no # can be escaped. An odd count of #
        /// throws.
        /// </summary>
        private void findHashPairs(string input, ref ArrayList startList, ref ArrayList endList)
        {
            bool wasLeft = true;
            for (int i = 0; i < input.Length; i++)
            {
                if (input[i]=='#' & wasLeft)
                {
                    startList.Add(i);
                    wasLeft = !wasLeft;
                }
                else if ((input[i] == '#') && (!wasLeft))
                {
                    endList.Add(i);
                    wasLeft = !wasLeft;
                }

            }

            if (! wasLeft)
            {
                throw new Exception("Invalid segmentation rule, even number of # characters occur.");
            }
        }

        /// <summary>
        /// Wraps each #…# span in parentheses unless it already sits directly between "(" and ")".
        /// Indexes come from the unchanged input, and additions counts the characters inserted so
        /// far. "a#x#b#y#" becomes "a(#x#)b(#y#)", since the second pair's start 5 and end 7 are
        /// shifted by 2 and 3.
        /// </summary>
        private string insertBrackets(string input)
        {
            string output = input;

            ArrayList starts = new ArrayList();
            ArrayList ends = new ArrayList();
            findHashPairs(input, ref starts, ref ends);

            int additions = 0;
            for (int i = 0; i < starts.Count; i++)
            {
                int start = (int)starts[i];
                int end = (int)ends[i];
                
                // The start and end checks come first, so reading the neighbours never goes past
                // either end of the string.
                if ((start == 0) || (end == input.Length - 1) || (input[start - 1] != '(') || (input[end + 1] != ')'))
                {
                    //wstaw na start
                    output = replaceHashAt(output, start + additions, true);
                    additions += 1;
                    //wstaw na end
                    output = replaceHashAt(output, end + additions, false);
                    additions += 1;

                }
            }

            return output;
        }


        /// <summary>
        /// Index of an opening parenthesis and of its closing one.
        /// </summary>
        private struct pair
        {
            public int pos1;
            public int pos2;
        }

        /// <summary>
        /// Pairs each unescaped "(" with its closing ")" using a stack. A ")" with no open "(" is
        /// ignored, and unclosed "(" are dropped. A "(" at index 0 has no backslash before it.
        /// </summary>
        private void findPairs(string input, ArrayList pairs)
        {
            ArrayList find = new ArrayList();

            for (int i = 0; i < input.Length; i++)
            {
                if (input[i] == '(')
                {
                    if (i == 0 || input[i - 1].ToString() != @"\")
                    {
                        find.Add(i);
                        continue;
                    }
                }
                if (input[i] == ')')
                {
                    if (i != 0 && input[i - 1].ToString() != @"\")
                    {
                        int last = find.Count - 1;
                        pair p = new pair();
                        if ((last >= 0) && (last <= find.Count - 1))
                        {
                            p.pos1 = (int)find[last];
                            p.pos2 = i;
                            // Pairs are recorded in closing order, so "(a(b))" yields (2,4) and
                            // then (0,5).
                            pairs.Add(p);

                            find.RemoveAt(last);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records each index whose single character equals a forbidden string, ignoring case. An
        /// entry longer than one character can never match.
        /// </summary>
        private void findNotAllowed(string input, string[] notAllowed, ArrayList notAllowedList)
        {
            for (int i = 0; i < input.Length; i++)
            {
                for (int j = 0; j < notAllowed.Length; j++)
                {
                    if (input[i].ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture) == notAllowed[j].ToLower(System.Globalization.CultureInfo.InvariantCulture))
                    {
                        notAllowedList.Add(i);
                    }
                }
            }
        }

        /// <summary>
        /// Rejects a group followed directly by a forbidden character when the group's inside
        /// contains any forbidden string. "(a+)*" fails, because the * at 4 follows the pair (0,3)
        /// whose inside "a+" has a +. "(ab)*" and "a+" pass.
        /// </summary>
        private bool isSegmentationRuleAllowed(string input, string[] notAllowed)
        {
            ArrayList pairPositions = new ArrayList();
            pair p = new pair();
            ArrayList notAllowedPositions = new System.Collections.ArrayList();

            findNotAllowed(input, notAllowed, notAllowedPositions);
            findPairs(input, pairPositions);
            for (int i = 0; i < notAllowedPositions.Count; i++)
            {
                int pos = (int)notAllowedPositions[i];

                bool isInAnyPair = false;

                for (int j = 0; j < pairPositions.Count; j++)
                {
                    if (isInAnyPair) break;
                    p = (pair)pairPositions[j];

                    // Only a group whose ")" sits directly before the character counts, so
                    // "(a+)b*" passes.
                    if (p.pos2 == pos - 1) isInAnyPair = true;
                }

                if (isInAnyPair)
                {
                    string sub = input.Substring(p.pos1 + 1, p.pos2 - p.pos1 - 1);
                    for (int j = 0; j < notAllowed.Length; j++ )
                    {
                        if (sub.IndexOf(notAllowed[j]) != -1) return false;
                    }

                }
            }

            return true;
        }
        

        /// <summary>
        /// Checks only each rule's main pattern, not its children, and stops at the first failure.
        /// </summary>
        public bool IsEverySegmentationRuleAllowed(ListContainer input)
        {
            string[] notAllowed = {"*", "+"};
            for(int i=0; i<input.List.Count; i++)
            {
                ListContainer segmentRule = (ListContainer) input.List[i];
                if (!isSegmentationRuleAllowed(segmentRule.Name.ToString(), notAllowed))
                {
                    return false;
                }
            }
            
            return true;
        }

        public void RemoveNotAllowedSegmentationRules(ListContainer input)
        {
            string[] notAllowed = { "*", "+" };
            // Walks backwards so RemoveAt does not shift the entries still to be checked.
            for (int i = input.List.Count - 1; i >= 0; i--)
            {
                ListContainer segmentRule = (ListContainer) input.List[i];
                if (!isSegmentationRuleAllowed(segmentRule.Name.ToString(), notAllowed))
                {
                    input.RemoveAt(i);
                }
            }
        }
    }
}
