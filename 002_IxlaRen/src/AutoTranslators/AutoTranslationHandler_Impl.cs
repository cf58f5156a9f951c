/*
 * Turns named rule lists into compiled regular expressions and applies them to a segment's plain
 * text, producing AutoTranslatableHit objects that pair each matched source text with its
 * replacement. PreloadStrDicts first copies rules, custom lists and translation-pair lists from
 * AutoTranslationData into StrDict tables. PreloadRegexs then compiles those rules, expanding each
 * #name# variable into one concrete regex per combination of list values. Lookup hands the private
 * lookup callback to ChangeTrackedLookupExecuter, drops overlapping hits, and reformats date and
 * time results. The StrDicts and regex lists are shared state that UpdateRegexList rebuilds after
 * the source lists change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;


using IxlaRen.UI.MiscLists;

using IxlaRen;
using IxlaRen.Core_Structures;
using IxlaRen.Properties;


namespace IxlaRen.AutoTranslators
{
	public class AutoTranslationHandler_Impl : IDisposable
	{
		private RulePreprocesser rulePreprocesser;

		/// <summary>
		/// Set by performRegexValidation to each key or rule as it is checked, so after an
		/// ArgumentException it still holds the item that failed.
		/// </summary>
		private string stringBeingValidated;

		/// <summary>
		/// Every regex that PreloadRegexs builds from a rule uses these options.
		/// </summary>
		private RegexOptions regexOptions = RegexOptions.Compiled;

		private AutoTranslationData autoTranslationData;

		/// <summary>
		/// Maps each rule's regex text to its replacement text; PreloadRegexs iterates its keys.
		/// </summary>
		private StrDict Rules = new StrDict();

		/// <summary>
		/// Keyed by list names of the form #name#. Sources and targets share keys, and a key's
		/// source and target values line up by position once PreloadStrDicts has sorted them.
		/// </summary>
		private StrDict TranslationPairSources = new StrDict();

		private StrDict TranslationPairTargets = new StrDict();

		/// <summary>
		/// Keyed like the pair tables; a rule variable that names one of these lists is replaced by
		/// the list's own values on both sides.
		/// </summary>
		private StrDict CustomLists = new StrDict();

		/// <summary>
		/// Each regex list is parallel to the ArrayList of replacement strings that follows it:
		/// entry i of the patterns goes with entry i of the replacements. Rules without list
		/// variables go to the General pair.
		/// </summary>
		private List<Regex> regexPatternsGeneral;

		private ArrayList regexReplacePatternsGeneral;

		private List<Regex> regexPatternsCL;

		private ArrayList regexReplacePatternsCL;

		/// <summary>
		/// Holds the expanded rules, one regex per distinct substituted source pattern.
		/// </summary>
		private List<Regex> regexPatternsTP;

		private ArrayList regexReplacePatternsTP;

		/// <summary>
		/// Passed to every metric converter when it builds its replacement; the parameterless
		/// constructor leaves it null.
		/// </summary>
		private string targetLangCode;

		private bool disposed;

		public string StringBeingValidated
		{
			get
			{
				return stringBeingValidated;
			}
			set
			{
				stringBeingValidated = value;
			}
		}

		/// <summary>
		/// doMetricConversion reads this on every lookup, so converter changes take effect at once,
		/// unlike the rule and list properties, which only affect matching after UpdateRegexList.
		/// </summary>
		public ArrayList MetricsConverterList
		{
			get
			{
				return autoTranslationData.MetricsConverterList;
			}
			set
			{
				autoTranslationData.MetricsConverterList = value;
			}
		}

		/// <summary>
		/// Source for the Rules table; edits here reach the compiled regexes only through
		/// UpdateRegexList.
		/// </summary>
		public ListContainer AutoTranslateList
		{
			get
			{
				return autoTranslationData.AutoTranslateList;
			}
			set
			{
				autoTranslationData.AutoTranslateList = value;
			}
		}

		public ListContainer TranslationSource
		{
			get
			{
				return autoTranslationData.TranslationSource;
			}
			set
			{
				autoTranslationData.TranslationSource = value;
			}
		}

		public ListContainer TranslationDest
		{
			get
			{
				return autoTranslationData.TranslationDest;
			}
			set
			{
				autoTranslationData.TranslationDest = value;
			}
		}

		public RulePreprocesser RulePreprocesser
		{
			get
			{
				return rulePreprocesser;
			}
		}

		public RegexOptions RegexOptions
		{
			get
			{
				return regexOptions;
			}
		}

		public ListContainer RegexExtensionNames
		{
			get
			{
				return autoTranslationData.RegexExtensionNames;
			}
			set
			{
				autoTranslationData.RegexExtensionNames = value;
			}
		}

		public AutoTranslationData AutoTranslationData
		{
			get
			{
				return autoTranslationData;
			}
			set
			{
				autoTranslationData = value;
			}
		}

		private IxlaRen.UI.MiscLists.CommonExpsDataTable myRegExpr;

		private AutoTranslationData _dummyAutoTranslationData;

		private RulePreprocesser _dummyRulePreprocesser;

		/// <summary>
		/// The Dummy properties follow the same pattern as the live ones above but use the _dummy
		/// fields; the list accessors go through DummyAutoTranslationData, which no constructor
		/// assigns.
		/// </summary>
		public string DummyStringBeingValidated
		{
			get;
			set;
		}

		public ArrayList DummyMetricsConverterList
		{
			get
			{
				return _dummyAutoTranslationData.MetricsConverterList;
			}
			set
			{
				_dummyAutoTranslationData.MetricsConverterList = value;
			}
		}

		public ListContainer DummyAutoTranslateList
		{
			get
			{
				return _dummyAutoTranslationData.AutoTranslateList;
			}
			set
			{
				_dummyAutoTranslationData.AutoTranslateList = value;
			}
		}

		public ListContainer DummyTranslationSource
		{
			get
			{
				return _dummyAutoTranslationData.TranslationSource;
			}
			set
			{
				_dummyAutoTranslationData.TranslationSource = value;
			}
		}

		public ListContainer DummyTranslationDest
		{
			get
			{
				return _dummyAutoTranslationData.TranslationDest;
			}
			set
			{
				_dummyAutoTranslationData.TranslationDest = value;
			}
		}

		public RulePreprocesser DummyRulePreprocesser
		{
			get
			{
				return _dummyRulePreprocesser;
			}
		}

		public RegexOptions DummyRegexOptions
		{
			get
			{
				return _dummyRegexOptions;
			}
		}

		public ListContainer DummyRegexExtensionNames
		{
			get
			{
				return _dummyAutoTranslationData.RegexExtensionNames;
			}
			set
			{
				_dummyAutoTranslationData.RegexExtensionNames = value;
			}
		}

		public AutoTranslationData DummyAutoTranslationData
		{
			get
			{
				return _dummyAutoTranslationData;
			}
			set
			{
				_dummyAutoTranslationData = value;
			}
		}

		private string _dummyString = string.Empty;

		private RegexOptions _dummyRegexOptions = RegexOptions.Compiled;

		/// <summary>
		/// Builds an empty AutoTranslationData and compiles at once, so the lookup tables start out
		/// matching that empty data.
		/// </summary>
		public AutoTranslationHandler_Impl()
		{
			rulePreprocesser = new RulePreprocesser();
			regexOptions = RegexOptions.Compiled;
			autoTranslationData = new AutoTranslationData();
			PreloadStrDicts();
			PreloadRegexs();
			targetLangCode = null;
		}

		/// <summary>
		/// When preloadRegexs is false, neither the StrDicts are refilled nor the regex lists
		/// created; UpdateRegexList does both later.
		/// </summary>
		public AutoTranslationHandler_Impl(AutoTranslationData autoTranslationData, bool preloadRegexs, string targetLangCode)
		{
			rulePreprocesser = new RulePreprocesser();
			regexOptions = RegexOptions.Compiled;
			this.autoTranslationData = autoTranslationData;
			this.targetLangCode = targetLangCode;
			if (preloadRegexs)
			{
				PreloadStrDicts();
				PreloadRegexs();
			}
		}

		/// <summary>
		/// Rebuilds all lookup state from the current AutoTranslationData.
		/// </summary>
		public void UpdateRegexList()
		{
			PreloadStrDicts();
			// Validation runs before compiling, so a bad list name or rule throws while the
			// previously compiled regex lists are still in place; the StrDicts have already been
			// replaced by then.
			performRegexValidation();
			PreloadRegexs();
		}

		/// <summary>
		/// The executer calls lookup for the segment and builds the highlights; the hits it returns
		/// are then reduced to non-overlapping ones and, for date and time rule types, rewritten in
		/// the target culture's long pattern.
		/// </summary>
		public AutoTranslatableHit[] Lookup(Segment segment, ref List<Highlight> highLights, bool performOnOriginalView = false)
		{
			AutoTranslatableHit[] array = ChangeTrackedLookupExecuter.Instance.LookupAndCreateHighlights(segment, lookup, performOnOriginalView, ref highLights);
			array = RemoveIntersectingEntries(array, segment.FinalView.PlainText);
			switch (autoTranslationData.Current_RegExpression_Type)
			{
			case AutoTransRegExprTypes.DatePatterns:
			{
				foreach (AutoTranslatableHit autoTranslatableHit in array)
				{
					// Only date replacements longer than 8 characters are standardized, so short
					// results such as a bare day and month stay as the rule produced them.
					if (autoTranslatableHit.S2.Length > 8)
					{
						autoTranslatableHit.StandardizeDateTimeString(AutoTranslationData.Current_Target_Culture, AutoTranslationData.Current_DateTime_Patterns.LongDatePattern);
					}
				}
				break;
			}
			case AutoTransRegExprTypes.TimePatterns:
			{
				foreach (AutoTranslatableHit autoTranslatableHit in array)
				{
					autoTranslatableHit.StandardizeDateTimeString(AutoTranslationData.Current_Target_Culture, AutoTranslationData.Current_DateTime_Patterns.LongTimePattern);
				}
				break;
			}
			case AutoTransRegExprTypes.Unknown:
				break;
			}
			return array;
		}

		/// <summary>
		/// Callback for the executer: general, custom-list and translation-pair regex hits first,
		/// then metric conversions appended to the same list.
		/// </summary>
		private List<AutoTranslatableHit> lookup(Segment segment)
		{
			List<AutoTranslatableHit> resultingList = applyRegexsOnCustomListsAndTranslationPairs(segment);
			doMetricConversion(segment, ref resultingList, targetLangCode);
			return resultingList;
		}

		/// <summary>
		/// Keeps a hit only if its start lies outside every hit already kept. Hits are visited
		/// longest first, so a longer hit wins over a shorter one starting inside it. Only the
		/// start is tested, so a shorter hit that begins before a kept one and runs into it is
		/// still kept.
		/// </summary>
		private AutoTranslatableHit[] RemoveIntersectingEntries(AutoTranslatableHit[] array, string segtext)
		{
			List<AutoTranslatableHit> list = new List<AutoTranslatableHit>();
			// Ascending by LengthInSegment; the loop below walks from the end, so the longest hits
			// are visited first.
			Array.Sort(array, (AutoTranslatableHit x, AutoTranslatableHit y) => x.LengthInSegment.CompareTo(y.LengthInSegment));
			AutoTranslatableHit hit = null;
			for (int k = array.Length - 1; k >= 0; k--)
			{
				hit = array[k];
				bool isNumber = false;
				switch (autoTranslationData.Current_RegExpression_Type)
				{
				// For number rule types, hits whose trimmed text is under 4 characters are
				// skipped, as are hits made only of digits. Example: "7" and "2024" are dropped,
				// "12.5" is kept because of the '.'.
				case AutoTransRegExprTypes.Numbers:
				case AutoTransRegExprTypes.ScientificNumbers:
				{
					string hitText = hit.S1.Trim();
					isNumber = true;
					if (hitText.Length < 4)
					{
						// Inside a switch, continue moves to the next k of the enclosing loop, so
						// the hit is dropped.
						continue;
					}
					foreach (char c in hitText)
					{
						if (!char.IsDigit(c))
						{
							isNumber = false;
							break;
						}
					}
					break;
				}
				}
				if (isNumber)
				{
					continue;
				}
				// Example: kept hit at 10 with length 5 covers 10..14; a hit starting at 12 is
				// dropped, one starting at 15 is kept.
				bool startsOutsideKept = true;
				for (int m = 0; m < list.Count; m++)
				{
					if (hit.StartPosInSegment >= list[m].StartPosInSegment && hit.StartPosInSegment < list[m].StartPosInSegment + list[m].LengthInSegment)
					{
						startsOutsideKept = false;
						break;
					}
				}
				if (startsOutsideKept)
				{
					list.Add(hit);
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Applies the hits for a plain string directly to that string. Overlapping hits are left
		/// unapplied and listed after Resources.Msg_IntersectingSrcParts as "src-&gt;dst," and
		/// "src-&gt;dst;" pairs.
		/// </summary>
		public string LookupForPreview(string input)
		{
			string sb = input;
			List<Highlight> highlights = new List<Highlight>();
			AutoTranslatableHit[] hits = Lookup(SegmentBuilder.CreateFromString(input), ref highlights, false);
			// Sorted by start position, descending, so replacing later text first leaves the
			// positions of earlier hits valid.
			Array.Sort(hits, (AutoTranslatableHit x, AutoTranslatableHit y) => y.StartPosInSegment.CompareTo(x.StartPosInSegment));
			HashSet<int> intersectingAutoTransHitIndices = new HashSet<int>();
			StringBuilder sbInner = new StringBuilder();
			// Every hit j after i starts at or before hit i. The pair overlaps if both start at
			// the same position, both end at the same position, or j ends after i starts. Example:
			// i at 5 with length 3, j at 2 with length 4 ends at 6 > 5, so both are marked.
			for (int i = 0; i < hits.Length; i++)
			{
				for (int j = i + 1; j < hits.Length; j++)
				{
					if (hits[i].StartPosInSegment == hits[j].StartPosInSegment)
					{
						updateIntersectingHits(hits, intersectingAutoTransHitIndices, i, sbInner, j);
					}
					else if (hits[i].StartPosInSegment + hits[i].LengthInSegment == hits[j].StartPosInSegment + hits[j].LengthInSegment)
					{
						updateIntersectingHits(hits, intersectingAutoTransHitIndices, i, sbInner, j);
					}
					else if (hits[j].StartPosInSegment + hits[j].LengthInSegment > hits[i].StartPosInSegment)
					{
						updateIntersectingHits(hits, intersectingAutoTransHitIndices, i, sbInner, j);
					}
				}
			}
			bool noneFound = intersectingAutoTransHitIndices.Count == 0;
			for (int k = 0; k < hits.Length; k++)
			{
				if (!intersectingAutoTransHitIndices.Contains(k))
				{
					// The removed length is S1.Length rather than LengthInSegment; for a
					// string-built segment the two are expected to agree.
					sb = sb.Remove(hits[k].StartPosInSegment.Value, hits[k].S1.Length);
					sb = sb.Insert(hits[k].StartPosInSegment.Value, hits[k].S2);
				}
			}
			if (!noneFound)
			{
				sb += Resources.Msg_IntersectingSrcParts + sbInner.ToString();
			}
			return sb;
		}

		/// <summary>
		/// Returns null for an empty segment. Otherwise it walks the final text as alternating
		/// words and separators. The returned array is only sized from highLights.Count and is not
		/// filled in here.
		/// </summary>
		public AutoTranslatableHit[] ScanWordBoundaries(Segment segment, ref List<Highlight> highLights, bool performOnOriginalView = false)
		{
			Segment srcSegment = segment;
			List<string> sentenceList = new List<string>();
			AutoTranslatableHit[] highlightsAsArray = new AutoTranslatableHit[highLights.Count];
			if (object.Equals(srcSegment, Segment.Empty) || srcSegment.FinalView.PlainText.Length == 0)
			{
				return null;
			}
			int wordStart = -1;
			int wordLength = 0;
			FormattedString fString = srcSegment.FinalText;
			int k;
			for (int xOffset = 0; xOffset < fString.Length; xOffset = k)
			{
				wordStart = xOffset;
				wordLength = 0;
				for (k = xOffset; k < fString.Length; k++)
				{
					FormattedChar c = fString[k];
					// A word ends at a space, a marker, or any punctuation except '-', so
					// hyphenated words stay whole.
					if (c.CharValue != '-' && (c.CharValue == ' ' || c.IsMarker || char.IsPunctuation(c.CharValue)))
					{
						break;
					}
				}
				wordLength = k - xOffset;
				while (k < fString.Length && fString[k].CharValue == ' ')
				{
					k++;
				}
				// The separator run then takes spaces, markers and all punctuation, '-' included.
				// Because the character that ended the word always qualifies here, k advances on
				// every pass and the loop ends.
				int separatorStart = k;
				while (k < fString.Length)
				{
					FormattedChar c = fString[k];
					if (c.CharValue != ' ' && !c.IsMarker && !char.IsPunctuation(c.CharValue))
					{
						break;
					}
					k++;
				}
			}
			return highlightsAsArray;
		}

		public string GetTrailingPunctuationText(string input)
		{
			Segment srcSegment = null;
			Segment trans = null;
			Language srcLang = new Language("eng");
			Language transLang = new Language("de");
			List<char> listOfLeadingPunctFromSource = new List<char>();
			List<char> listOfLeadingPunctFromTarget = new List<char>();
			List<char> listOfEndingPunctFromSource = new List<char>();
			List<char> listOfEndingPunctFromTarget = new List<char>();
			char lastPunctOfSource = '\uFFFF';
			char lastPunctOfTrans = '\uFFFF';
			// Both characters start as U+FFFF, which char.IsPunctuation does not class as
			// punctuation, so this check returns string.Empty.
			if (!char.IsPunctuation(lastPunctOfTrans) && !char.IsPunctuation(lastPunctOfSource))
			{
				return string.Empty;
			}
			string finalT = srcSegment.FinalView.PlainText;
			string finalT2 = trans.FinalView.PlainText;
			return finalT2;
		}

		/// <summary>
		/// Scans a segment's final text for runs of whitespace at least two characters long.
		/// Structural and inline tags break a run like ordinary text does.
		/// </summary>
		public void FindEmptyRanges()
		{
			List<RangeInfo> emptyRanges = new List<RangeInfo>();
			RangeInfo currEmptyRange = null;
			int i = 0;
			bool prevWasSpaceWithinText = true;
			Segment currSegment = null;
			while (i != currSegment.FinalText.Length)
			{
				FormattedChar fChar = currSegment.FinalText[i];
				bool currCharIsPartOfEmptyRange = false;
				if (fChar.IsInlineTag)
				{
					InlineTag tag = currSegment.FinalView.GetInlineTagAtPos(i);
				}
				else if (fChar.IsStructuralTag || fChar.IsInlineTag)
				{
					currCharIsPartOfEmptyRange = false;
				}
				else if (char.IsWhiteSpace(fChar.CharValue))
				{
					currCharIsPartOfEmptyRange = true;
					prevWasSpaceWithinText = false;
				}
				else
				{
					currCharIsPartOfEmptyRange = false;
				}
				// A whitespace character either extends the open range or starts a new one of
				// length 1 at i.
				if (currCharIsPartOfEmptyRange)
				{
					if (currEmptyRange != null)
					{
						currEmptyRange.Length++;
					}
					else
					{
						currEmptyRange = new RangeInfo(i, 1);
					}
					i++;
				}
				else
				{
					// A run ending at a non-whitespace character is recorded only if it has at
					// least 2 characters; prevWasSpaceWithinText is false here exactly when the
					// previous character was whitespace.
					if (!prevWasSpaceWithinText && currEmptyRange != null && currEmptyRange.Length >= 2)
					{
						emptyRanges.Add(currEmptyRange);
					}
					prevWasSpaceWithinText = true;
					currEmptyRange = null;
					i++;
				}
			}
			// A run still open at the end of the text is recorded under the same two-character
			// minimum.
			if (currEmptyRange != null && currEmptyRange.Length >= 2)
			{
				emptyRanges.Add(currEmptyRange);
			}
		}

		/// <summary>
		/// Marks both hits as intersecting and logs them as "S1-&gt;S2," for i and "S1-&gt;S2;" for
		/// j. A hit that overlaps several others is logged once per pair.
		/// </summary>
		private void updateIntersectingHits(AutoTranslatableHit[] hits, HashSet<int> intersectingAutoTransHitIndices, int i, StringBuilder sbInner, int j)
		{
			if (!intersectingAutoTransHitIndices.Contains(j))
			{
				intersectingAutoTransHitIndices.Add(j);
			}
			if (!intersectingAutoTransHitIndices.Contains(i))
			{
				intersectingAutoTransHitIndices.Add(i);
			}
			sbInner.Append(hits[i].S1 + "->" + hits[i].S2 + ",");
			sbInner.Append(hits[j].S1 + "->" + hits[j].S2 + ";");
		}

		/// <summary>
		/// Does nothing when no converter list is set.
		/// </summary>
		private void doMetricConversion(Segment input, ref List<AutoTranslatableHit> hits, string targetLangCode)
		{
			if (MetricsConverterList == null)
			{
				return;
			}
			foreach (MetricConverter mConverter in MetricsConverterList)
			{
				foreach (Match match in mConverter.getRegex().Matches(input.FinalView.PlainText))
				{
					// Match positions refer to the plain text; FinalPlainTextRange2FinalRange
					// converts them to positions in the final text with its tags, which is where
					// the hit is placed.
					IntRange range = SegmentExtensions.FinalPlainTextRange2FinalRange(input, IntRange.CreateFromStartLength(match.Index, match.Length));
					AutoTranslatableHit candidate = new AutoTranslatableHit(match.ToString(), "", (CharIndex)range.Start, range.Length);
					// The converter supplies a replacement pattern per match and target language;
					// the catcher marker it may leave in the result is stripped next.
					candidate.S2 = mConverter.getRegex().Replace(match.ToString(), mConverter.getReplacePattern(match, targetLangCode));
					candidate.S2 = candidate.S2.Replace(CatcherMarks.RS_AUTOTRANSLATE_CATCHER_PRE, "");
					hits.Add(candidate);
				}
			}
		}

		/// <summary>
		/// Rebuilds all three regex/replacement list pairs from scratch. Rules with list variables
		/// are expanded into the TP lists. Every other rule is compiled as it is into the General
		/// lists.
		/// </summary>
		private void PreloadRegexs()
		{
			regexPatternsGeneral = new List<Regex>();
			regexReplacePatternsGeneral = new ArrayList();
			regexPatternsCL = new List<Regex>();
			regexReplacePatternsCL = new ArrayList();
			regexPatternsTP = new List<Regex>();
			regexReplacePatternsTP = new ArrayList();
			string[] indexArray = Rules.GetIndexArray();
			foreach (string rule in indexArray)
			{
				List<RegexMatchResult> variableMatches = new List<RegexMatchResult>();
				bool ruleRegisteredInUponCustomLists = false;
				// A variable is #name#, with group 1 keeping the hashes to match the StrDict keys.
				// The lookbehind skips a '#' right after "(?", which opens an inline regex
				// comment.
				MatchCollection mtches = Regex.Matches(rule, "((?<!\\(\\?)#(.*?)#)");
				ArrayList varMatchesSrcValues;
				ArrayList varMatchesTargValues;
				foreach (Match mtch in mtches)
				{
					// Counts unescaped opening parentheses before the variable, leaving out
					// lookarounds and comments. The count is stored as the variable's group number
					// for "$n" replacement.
					MatchCollection allParensInFront = Regex.Matches(rule.Substring(0, mtch.Index), "(?<!\\\\)\\((?!\\?=|\\?!|\\?<=|\\?<!|\\?#)");
					string groupName = string.Empty;
					if (allParensInFront.Count > 0)
					{
						int parensStartIndex = allParensInFront[allParensInFront.Count - 1].Index;
						string parensStart = rule.Substring(parensStartIndex, rule.Length - parensStartIndex);
						// If the nearest such parenthesis opens a named group "(?<", the name is
						// read up to '>'. Example: "(?<unit>#Units#)" yields "unit".
						if (parensStart.Length > 3 && parensStart[1] == '?' && parensStart[2] == '<')
						{
							StringBuilder sb = new StringBuilder();
							int iter = 3;
							for (char prevChar = parensStart[iter]; iter < parensStart.Length && parensStart[iter] != '>'; iter++)
							{
								prevChar = parensStart[iter];
								sb.Append(prevChar);
							}
							groupName = sb.ToString();
						}
					}
					// A variable written as !#name# is negative. Only the #name# part is
					// substituted, so the '!' stays in the pattern.
					bool isNegativeVar = mtch.Index > 0 && rule.Substring(mtch.Index - 1, 1) == "!";
					// A name present in both the custom lists and the pair sources is recorded
					// twice, once for each kind.
					if (CustomLists.ContainsIndex(mtch.Groups[1].Value))
					{
						variableMatches.Add(new RegexMatchResult(true, mtch.Groups[1].Value, groupName, (ushort)allParensInFront.Count, (ushort)mtch.Index, (ushort)mtch.Length, isNegativeVar));
					}
					if (TranslationPairSources.ContainsIndex(mtch.Groups[1].Value))
					{
						variableMatches.Add(new RegexMatchResult(false, mtch.Groups[1].Value, groupName, (ushort)allParensInFront.Count, (ushort)mtch.Index, (ushort)mtch.Length, isNegativeVar));
					}
				}
				varMatchesSrcValues = new ArrayList();
				varMatchesTargValues = new ArrayList();
				foreach (RegexMatchResult varMatch in variableMatches)
				{
					// Custom lists supply the same array as source and target, so each value is
					// replaced by itself.
					if (varMatch.IsCLType)
					{
						CustomLists.EscapeSeparatedValueList(varMatch.Name);
						varMatchesSrcValues.Add(CustomLists.GetValueArrayByIndex(varMatch.Name));
						varMatchesTargValues.Add(CustomLists.GetValueArrayByIndex(varMatch.Name));
						CustomLists.UnEscapeSeparatedValueList(varMatch.Name);
						continue;
					}
					// Values are read while the lists are in escaped form; both lists are
					// unescaped again afterwards.
					TranslationPairSources.EscapeSeparatedValueList(varMatch.Name);
					TranslationPairTargets.EscapeSeparatedValueList(varMatch.Name);
					varMatchesSrcValues.Add(TranslationPairSources.GetValueArrayByIndex(varMatch.Name));
					varMatchesTargValues.Add(TranslationPairTargets.GetValueArrayByIndex(varMatch.Name));
					TranslationPairSources.UnEscapeSeparatedValueList(varMatch.Name);
					TranslationPairTargets.UnEscapeSeparatedValueList(varMatch.Name);
				}
				if (varMatchesSrcValues.Count > 0)
				{
					// Yields one combination per choice of value for every variable, in variable
					// order. Example: lists of 2 and 3 values give 6 combinations of 2 items each.
					ArrayList ruleAndReplacePatternCombinations = GenerateCombinations(varMatchesSrcValues.Count, varMatchesSrcValues, varMatchesTargValues);
					varMatchesSrcValues = null;
					varMatchesTargValues = null;
					GC.Collect();
					HashSet<string> alreadyUsedTargetRules = new HashSet<string>();
					Dictionary<string, string> cachedCombinedSourceValues = new Dictionary<string, string>();
					foreach (List<CombinationItem> ruleAndReplacePatternCombination in ruleAndReplacePatternCombinations)
					{
						int graBacksDone = 0;
						string ruleSource = rule;
						string ruleTarget = Rules.GetValueByIndex(rule);
						for (int j = 0; j < variableMatches.Count; j++)
						{
							string newVarValueSource = ruleAndReplacePatternCombination[j].Source;
							string newVarValueTarget = ruleAndReplacePatternCombination[j].Target;
							RegexMatchResult currVarMatch = variableMatches[j];
							// A negative variable is not expanded per value. It becomes one
							// alternation of every distinct source value at its position, built
							// once per name and cached.
							if (currVarMatch.IsNegative)
							{
								if (!cachedCombinedSourceValues.TryGetValue(currVarMatch.Name, out string cachedCombinedSourceValueForVariable))
								{
									IEnumerable<CombinationItem> ruleAndReplacePatternCombinationsWithOnlyTargetParts = filterCombinationsByIndex(ruleAndReplacePatternCombinations, j);
									cachedCombinedSourceValueForVariable = combineVariableSources(ruleAndReplacePatternCombinationsWithOnlyTargetParts);
									cachedCombinedSourceValues.Add(currVarMatch.Name, cachedCombinedSourceValueForVariable);
								}
								newVarValueSource = cachedCombinedSourceValueForVariable;
							}
							// graBacksDone is the total length change from earlier substitutions,
							// which moves later variables' recorded indexes. Example: in "#A# kg
							// #B#", replacing #A# with "pounds" adds 3, so #B# at 7 is spliced at
							// 10.
							int graBackFixedVarStart = currVarMatch.MatchStartIndex + graBacksDone;
							StringBuilder sbInner = new StringBuilder();
							sbInner.Append(ruleSource.Substring(0, graBackFixedVarStart));
							sbInner.Append(newVarValueSource);
							sbInner.Append(ruleSource.Substring(graBackFixedVarStart + currVarMatch.MatchLength));
							ruleSource = sbInner.ToString();
							// Named groups replace "${name}" in the target. Unnamed ones replace
							// "$n", with n the parenthesis count, unless a cached negative
							// alternation exists for that name.
							if (currVarMatch.HasGroupName)
							{
								ruleTarget = Regex.Replace(ruleTarget, "\\${" + currVarMatch.GroupName + "}", newVarValueTarget);
							}
							else if (!cachedCombinedSourceValues.ContainsKey(currVarMatch.Name))
							{
								ruleTarget = Regex.Replace(ruleTarget, "\\$" + currVarMatch.BracketIndexInRule, newVarValueTarget);
							}
							graBacksDone += newVarValueSource.Length - currVarMatch.MatchLength;
						}
						// When several combinations produce the same source pattern, as negative
						// variables do, only the first one's target is kept.
						if (!alreadyUsedTargetRules.Contains(ruleSource))
						{
							alreadyUsedTargetRules.Add(ruleSource);
							regexPatternsTP.Add(new Regex(ruleSource, regexOptions));
							regexReplacePatternsTP.Add(ruleTarget);
						}
					}
					variableMatches = null;
					ruleAndReplacePatternCombinations = null;
					GC.Collect();
					ruleRegisteredInUponCustomLists = true;
				}
				// Rules with no list variable found are compiled as written.
				if (!ruleRegisteredInUponCustomLists)
				{
					regexPatternsGeneral.Add(new Regex(rule, regexOptions));
					regexReplacePatternsGeneral.Add(Rules.GetValueByIndex(rule));
				}
			}
		}

		/// <summary>
		/// Yields the item at one variable position from every combination, lazily.
		/// </summary>
		private IEnumerable<CombinationItem> filterCombinationsByIndex(ArrayList ruleAndReplacePatternCombinations, int index)
		{
			foreach (List<CombinationItem> item in ruleAndReplacePatternCombinations)
			{
				yield return item[index];
			}
		}

		/// <summary>
		/// Builds "(a|b|c)" from the distinct sources in first-seen order; the trailing '|' is
		/// removed before ')' is added.
		/// </summary>
		private string combineVariableSources(IEnumerable<CombinationItem> ruleAndReplacePatternCombinations)
		{
			HashSet<string> alreadyDoneSources = new HashSet<string>();
			StringBuilder sb = new StringBuilder();
			sb.Append("(");
			foreach (CombinationItem combination in ruleAndReplacePatternCombinations)
			{
				if (!alreadyDoneSources.Contains(combination.Source))
				{
					sb.Append(combination.Source + "|");
					alreadyDoneSources.Add(combination.Source);
				}
			}
			sb.Remove(sb.Length - 1, 1);
			sb.Append(")");
			return sb.ToString();
		}

		/// <summary>
		/// Recursive product over the value arrays. Places counts the variables still to place, so
		/// RefArray.Count - Places indexes the current one. Source and target values are paired by
		/// the same index i, so the source array must be at least as long as the target array.
		/// </summary>
		private ArrayList GenerateCombinations(int Places, ArrayList RefArray, ArrayList ToCombine)
		{
			int currentArray = RefArray.Count - Places;
			string[] CurrentArray = (string[])RefArray[currentArray];
			string[] ArrayToCombine = (string[])ToCombine[currentArray];
			ArrayList myCombo = new ArrayList();
			for (int i = 0; i <= ArrayToCombine.Length - 1; i++)
			{
				if (Places > 1)
				{
					foreach (List<CombinationItem> item in GenerateCombinations(Places - 1, RefArray, ToCombine))
					{
						List<CombinationItem> temp = new List<CombinationItem>();
						temp.Add(new CombinationItem(CurrentArray[i], ArrayToCombine[i]));
						foreach (CombinationItem restItem in item)
						{
							temp.Add(restItem);
						}
						myCombo.Add(temp);
					}
					continue;
				}
				List<CombinationItem> singleItemCombo = new List<CombinationItem>();
				singleItemCombo.Add(new CombinationItem(CurrentArray[i], ArrayToCombine[i]));
				myCombo.Add(singleItemCombo);
			}
			return myCombo;
		}

		/// <summary>
		/// Runs the General, CL and TP regex lists over the plain text in that order and collects
		/// every hit.
		/// </summary>
		private List<AutoTranslatableHit> applyRegexsOnCustomListsAndTranslationPairs(Segment input)
		{
			List<AutoTranslatableHit> initialHits = new List<AutoTranslatableHit>();
			int ruleIndex = 0;
			foreach (Regex regexPattern in regexPatternsGeneral)
			{
				MatchCollection mtches = regexPattern.Matches(input.FinalView.PlainText);
				int offset = 0;
				string lastSearchString = input.FinalView.PlainText;
				foreach (Match mtch in mtches)
				{
					// Zero-length matches produce no hit.
					if (mtch.Length != 0)
					{
						IntRange range = SegmentExtensions.FinalPlainTextRange2FinalRange(input, IntRange.CreateFromStartLength(mtch.Index, mtch.Length));
						AutoTranslatableHit candidate = new AutoTranslatableHit(mtch.ToString(), "", (CharIndex)range.Start, range.Length);
						// offset turns match indexes in the full text into indexes within
						// lastSearchString, the unreplaced text after the previous match. The
						// first match is replaced there with count 1 and its replacement is cut
						// out. Example: "5 kg and 7 kg" with "(\d) kg" → "$1 kilograms" gives "5
						// kilograms"; the remainder becomes " and 7 kg", offset becomes -4, so the
						// next match at 9 maps to 5.
						int xOffsetFront = mtch.Index + offset;
						int xOffsetBack = lastSearchString.Length - mtch.Index - mtch.Length - offset;
						string s = regexPattern.Replace(lastSearchString, Regex.Unescape((string)regexReplacePatternsGeneral[ruleIndex]), 1);
						int currentLenDiff = s.Length - lastSearchString.Length;
						int currentXOffsetBack = mtch.Index + mtch.Length + offset;
						offset -= currentXOffsetBack;
						// Keeps only the text after the replaced part, so the next replacement
						// starts at the next match.
						lastSearchString = s.Substring(currentXOffsetBack + currentLenDiff);
						s = candidate.S2 = s.Substring(xOffsetFront, s.Length - xOffsetBack - xOffsetFront);
						initialHits.Add(candidate);
					}
				}
				ruleIndex++;
			}
			ruleIndex = 0;
			foreach (Regex customListPattern in regexPatternsCL)
			{
				MatchCollection customListMatches = customListPattern.Matches(input.FinalView.PlainText);
				foreach (Match customListMatch in customListMatches)
				{
					IntRange customListRange = SegmentExtensions.FinalPlainTextRange2FinalRange(input, IntRange.CreateFromStartLength(customListMatch.Index, customListMatch.Length));
					AutoTranslatableHit customListHit = new AutoTranslatableHit(customListMatch.ToString(), "", (CharIndex)customListRange.Start, customListMatch.Length);
					// Custom-list hits are replaced on the matched text alone, and their length is
					// the plain-text match length rather than the mapped range length.
					customListHit.S2 = customListPattern.Replace(customListMatch.ToString(), Regex.Unescape((string)regexReplacePatternsCL[ruleIndex]));
					initialHits.Add(customListHit);
				}
				ruleIndex++;
			}
			ruleIndex = 0;
			foreach (Regex pairPattern in regexPatternsTP)
			{
				string pairSearchString = input.FinalView.PlainText;
				MatchCollection pairMatches = pairPattern.Matches(pairSearchString);
				foreach (Match pairMatch in pairMatches)
				{
					IntRange pairRange = SegmentExtensions.FinalPlainTextRange2FinalRange(input, IntRange.CreateFromStartLength(pairMatch.Index, pairMatch.Length));
					// Pair hits unescape the replacement result, whereas general and CL hits
					// unescape the replacement pattern before applying it.
					AutoTranslatableHit pairHit = new AutoTranslatableHit(pairMatch.ToString(), Regex.Unescape(pairPattern.Replace(pairMatch.ToString(), (string)regexReplacePatternsTP[ruleIndex])), (CharIndex)pairRange.Start, pairRange.Length);
					initialHits.Add(pairHit);
					// Picks the lowest character code, starting at U+0000, that does not occur in
					// the plain text. A run of it as long as the match overwrites the match in
					// pairSearchString, so later indexes do not move.
					string placeholder = "";
					int ptIndex = 0;
					string placeholderChar = ((char)ptIndex).ToString();
					while (input.FinalView.PlainText.Contains(placeholderChar))
					{
						ptIndex++;
						placeholderChar = ((char)ptIndex).ToString();
					}
					for (int i = 0; i < pairMatch.Length; i++)
					{
						placeholder += placeholderChar;
					}
					pairSearchString = pairSearchString.Remove(pairMatch.Index, pairMatch.Length);
					pairSearchString = pairSearchString.Insert(pairMatch.Index, placeholder);
				}
				ruleIndex++;
			}
			return initialHits;
		}

		/// <summary>
		/// Replaces all four StrDicts. Each rule set's name, mapped through
		/// RegularExprNamedEntityMapper to its real expression, becomes the rule key and its items
		/// are added under it.
		/// </summary>
		private void PreloadStrDicts()
		{
			Rules = new StrDict();
			TranslationPairSources = new StrDict();
			TranslationPairTargets = new StrDict();
			CustomLists = new StrDict();
			for (int i = 0; i < autoTranslationData.AutoTranslateList.Names.Count; i++)
			{
				ListContainer ruleSet = (ListContainer)autoTranslationData.AutoTranslateList.List[i];
				for (int j = 0; j < ruleSet.List.Count; j++)
				{
					RegularExprNamedEntityMapper regExpr = new RegularExprNamedEntityMapper(autoTranslationData.AutoTranslateList.Names[i].ToString());
					Rules.Add(regExpr.RealExpression, ruleSet.List[j].ToString());
				}
			}
			// StrDict.Add appends to an existing key as it is, so the items of one custom list or
			// pair group are joined with the '|' that GetValueArrayByIndex splits on.
			for (int i = 0; i < autoTranslationData.RegexExtensionNames.Names.Count; i++)
			{
				ListContainer customList = (ListContainer)autoTranslationData.RegexExtensionNames.List[i];
				for (int j = 0; j < customList.List.Count; j++)
				{
					CustomLists.Add(autoTranslationData.RegexExtensionNames.Names[i].ToString(), (j > 0 ? "|" : "") + customList.List[j].ToString());
				}
			}
			for (int i = 0; i < autoTranslationData.TranslationSource.Names.Count; i++)
			{
				ListContainer sourceList = (ListContainer)autoTranslationData.TranslationSource.List[i];
				for (int j = 0; j < sourceList.List.Count; j++)
				{
					TranslationPairSources.Add(autoTranslationData.TranslationSource.Names[i].ToString(), (j > 0 ? "|" : "") + sourceList.List[j].ToString());
				}
			}
			for (int i = 0; i < autoTranslationData.TranslationDest.Names.Count; i++)
			{
				ListContainer targetList = (ListContainer)autoTranslationData.TranslationDest.List[i];
				for (int j = 0; j < targetList.List.Count; j++)
				{
					TranslationPairTargets.Add(autoTranslationData.TranslationDest.Names[i].ToString(), (j > 0 ? "|" : "") + targetList.List[j].ToString());
				}
			}
			// Sorts each source list by length and passes the matching target list by ref. The
			// rewritten target list is stored back under the same key, keeping pair i aligned for
			// PreloadRegexs.
			string[] indexArray = TranslationPairSources.GetIndexArray();
			foreach (string sourceListID in indexArray)
			{
				string associatedTargetListRef = TranslationPairTargets.GetValueByIndex(sourceListID);
				TranslationPairSources.SortSeparatedValuesAndTiedValuesByLength(sourceListID, ref associatedTargetListRef);
				TranslationPairTargets.SetValueByIndex(sourceListID, associatedTargetListRef);
			}
		}

		/// <summary>
		/// Throws ArgumentException on the first bad item; StringBeingValidated then holds it.
		/// </summary>
		private void performRegexValidation()
		{
			string[] indexArrayCustomLists = CustomLists.GetIndexArray();
			for (int i = 0; i < indexArrayCustomLists.Length; i++)
			{
				StringBeingValidated = indexArrayCustomLists[i];
				// Keys must be a single "#name#" with no inner '#', the same form the variable
				// regex in PreloadRegexs produces.
				if (!Regex.Match(StringBeingValidated, "^#[^#]+#$").Success)
				{
					throw new ArgumentException();
				}
			}
			string[] indexArraySourcePairLists = TranslationPairSources.GetIndexArray();
			for (int j = 0; j < indexArraySourcePairLists.Length; j++)
			{
				StringBeingValidated = indexArraySourcePairLists[j];
				if (!Regex.Match(StringBeingValidated, "^#[^#]+#$").Success)
				{
					throw new ArgumentException();
				}
			}
			string[] indexArrayRules = Rules.GetIndexArray();
			for (int k = 0; k < indexArrayRules.Length; k++)
			{
				string currRule = StringBeingValidated = indexArrayRules[k];
				// Every "(#name#)" reference in a rule must name a custom list or a pair source
				// list.
				MatchCollection mtches = Regex.Matches(currRule, "\\((#[^#]+#)\\)");
				foreach (Match mtch in mtches)
				{
					if (!CustomLists.ContainsIndex(mtch.Groups[1].Value) && !TranslationPairSources.ContainsIndex(mtch.Groups[1].Value))
					{
						throw new ArgumentException();
					}
				}
				try
				{
					// Checks that the rule and its replacement can be run by applying them to
					// sample text; any exception, such as a bad pattern, is rethrown as
					// ArgumentException carrying its text.
					Regex.Replace("My Test Input.", currRule, Rules.GetValueByIndex(currRule));
				}
				catch (Exception ex)
				{
					throw new ArgumentException(ex.ToString());
				}
			}
		}

		/// <summary>
		/// The disposed flag makes repeated calls no-ops. Only an explicit Dispose clears the
		/// references; the finalizer path just sets the flag.
		/// </summary>
		private void dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					regexPatternsTP = null;
					regexReplacePatternsTP = null;
					regexPatternsGeneral = null;
					regexReplacePatternsGeneral = null;
					rulePreprocesser = null;
					autoTranslationData = null;
					Rules = null;
					TranslationPairSources = null;
					TranslationPairTargets = null;
					CustomLists = null;
					GC.Collect();
				}
				disposed = true;
			}
		}

		public void Dispose()
		{
			dispose(disposing: true);
		}

		~AutoTranslationHandler_Impl()
		{
			dispose(disposing: false);
		}
	}
}
