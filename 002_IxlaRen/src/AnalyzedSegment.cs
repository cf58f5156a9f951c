/*
 * Splits a tagged segment's plain text into words and, for translation-memory use, gives each word
 * a numeric entity code. The constructor records each tag's position in the tag-free text. Create
 * then runs buildWords, which splits at tags and whitespace, then around Asian characters,
 * punctuation and dash delimiters. When forTM is set, it also runs splitFromNumbers,
 * doMultiWordEntities, fillMWEntities and doEntities, in that order. The words array is rebuilt by
 * several of these steps, and entityWordInfos is indexed in step with its final form. The public
 * getters return words alone or words interleaved with tags, either as strings or as start/length
 * elements.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace IxlaRen
{
	/// <summary>
	/// Positions held by tags, words and entities are offsets into Segment.PlainText, the text with
	/// all tags removed; only the element methods translate them into positions of the tagged
	/// segment.
	/// </summary>
	public class AnalyzedSegment
	{

		/// <summary>
		/// One tag of the segment, placed by Pos at the count of text characters before it, so
		/// several tags can share a Pos; inline tags also carry their InlineTag and its index in
		/// the segment's ITags, while structural ones keep null and -1.
		/// </summary>
		public struct Tag
		{
			public int Pos;
			public InlineTag InlineTag;
			public int InlineTagIdx;

			public Tag(int pos)
			{
				this.Pos = pos;
				this.InlineTag = null;
				this.InlineTagIdx = -1;
			}
			public Tag(int pos, InlineTag iTag, int iTagIdx)
			{
				this.Pos = pos;
				this.InlineTag = iTag;
				this.InlineTagIdx = iTagIdx;
			}
		}

		/// <summary>
		/// A span of PlainText; Punctuation marks pieces split off as punctuation (cleared again
		/// when a multi-word entity claims the span), and Asian marks spans made by the
		/// Asian-character rules of initialSplit, which later steps pass through unsplit.
		/// </summary>
		public struct Word
		{
			public int Start;
			public int Length;
			public bool Punctuation;
			public bool Asian;
		}

		public SegmentFinalView Segment { get; private set; }
		/// <summary>
		/// Built once in the constructor and ordered by Pos because MergeTags walks the segment
		/// left to right; initialSplit and doMultiWordEntities rely on that order.
		/// </summary>
		List<Tag> tags;
		/// <summary>
		/// Replaced by buildWords, splitFromNumbers and doMultiWordEntities in turn, each keeping
		/// text order, which findWords relies on when it stops early.
		/// </summary>
		Word[] words;
		/// <summary>
		/// Null unless Create ran with forTM; then it holds one code per entry of words at the same
		/// index, with 0 for words that got no entity code.
		/// </summary>
		List<uint> entityWordInfos;

		public List<Tag> Tags { get { return tags; } }
		public Word[] Words { get { return words; } }
		public List<uint> EntityWordInfos { get { return entityWordInfos; } }

		public string[] GetWordsAsStrings()
		{
			// Each word cut out of PlainText in the order of the words array, without tags.
			return Words.Select((Word w) => { return Segment.PlainText.Substring(w.Start, w.Length); }).ToArray();
		}

		/// <summary>
		/// Turns each element of GetWordsAndTagsAsElements into text: inline tags through the tag's
		/// ToString, words through PlainText; structural tags leave a null entry so indexes stay
		/// aligned with the elements.
		/// </summary>
		public string[] GetWordsAndTagsAsStrings()
		{
			AnalyzedSegmentElement[] elems = GetWordsAndTagsAsElements();

			string[] strings = new string[elems.Length];

			// Counts tags passed so far; element starts are positions in the tagged segment, so
			// subtracting this count gives the PlainText position again.
			int accumulateOffset = 0;
			for (int i = 0; i < elems.Length; ++i)
			{
				if (Segment[elems[i].Start].IsInlineTag)
				{
					strings[i] = Segment.GetInlineTagAtPos(elems[i].Start).ToString();
					++accumulateOffset;
				}
				else if (Segment[elems[i].Start].IsStructuralTag)
				{
					// Structural tags have no text form here, so their entry stays null.
					++accumulateOffset;
				}
				else
				{
					// Example: for plain text "ab cd" with one tag at Pos 3, the word element (4,
					// 2) comes after one tag, giving Substring(3, 2) = "cd".
					strings[i] = Segment.PlainText.Substring(elems[i].Start - accumulateOffset, elems[i].Length);
				}
			}

			return strings;
		}

		/// <summary>
		/// Returns the words sorted by Start as elements holding their PlainText start and length;
		/// the position scan emits a word when it reaches the word's first character.
		/// </summary>
		public AnalyzedSegmentElement[] GetWordsAsElements()
		{
			Word[] orderedWords = words.OrderBy(w => w.Start).ToArray();

			AnalyzedSegmentElement[] elements = new AnalyzedSegmentElement[orderedWords.Length];

			int wordCounter = 0;

			for (int pos = 0; pos < Segment.Length; ++pos)
			{
				if (wordCounter < orderedWords.Length)
				{
					Word wordElem = orderedWords[wordCounter];

					if ((pos >= wordElem.Start) && (pos < (wordElem.Start + wordElem.Length)))
					{
						elements[wordCounter] = new AnalyzedSegmentElement(wordElem.Start, wordElem.Length);
						++wordCounter;
						continue;
					}
				}
			}

			return elements;
		}

		/// <summary>
		/// Merges tags and words into one array ordered by text position, with all tags at a
		/// position placed before the word starting there; each start is shifted by the tags
		/// already emitted, so starts index the tagged segment, where every tag takes one slot.
		/// </summary>
		public AnalyzedSegmentElement[] GetWordsAndTagsAsElements()
		{
			Word[] orderedWords = words.OrderBy(w => w.Start).ToArray();
			Tag[] orderedTags = tags.OrderBy(t => t.Pos).ToArray();

			AnalyzedSegmentElement[] elements = new AnalyzedSegmentElement[orderedWords.Length + orderedTags.Length];

			int wordCounter = 0;
			int tagCounter = 0;
			int elementCounter = 0;

			// Example: plain "ab cd" with a tag at Pos 3 gives word (0, 2), tag at 3, then word
			// (4, 2), since padLeftBy is 1 by then.
			int padLeftBy = 0;

			// Segment.Length counts tag slots as well as characters, as MergeTags walks it, so the
			// scan also reaches a Pos equal to the plain length and emits trailing tags.
			for (int pos = 0; pos < Segment.Length; ++pos)
			{
				// A while loop rather than an if, so consecutive tags sharing one Pos are all
				// emitted, in their original order.
				while (tagCounter < orderedTags.Length)
				{
					var tagElem = orderedTags[tagCounter];
					if (pos == tagElem.Pos)
					{
						elements[elementCounter] = new AnalyzedSegmentElement(tagElem.Pos + padLeftBy);
						++padLeftBy;
						++elementCounter;
						++tagCounter;
						continue;
					}
					break;
				}

				if (wordCounter < orderedWords.Length)
				{
					Word wordElem = orderedWords[wordCounter];

					if ((pos >= wordElem.Start) && (pos < (wordElem.Start + wordElem.Length)))
					{
						elements[elementCounter] = new AnalyzedSegmentElement(wordElem.Start + padLeftBy, wordElem.Length);
						++elementCounter;
						++wordCounter;
						continue;
					} 
				}
			}

			return elements;
		}

		/// <summary>
		/// Words are always built; the entity steps run only with forTM and in a fixed order:
		/// numbers are split from units and symbols first, then multi-word entities merge words and
		/// return their spans, fillMWEntities creates entityWordInfos for the merged words, and
		/// doEntities, which reads that list, fills the remaining zeros.
		/// </summary>
		internal static AnalyzedSegment Create(SegmentFinalView seg, bool forTM, EntityAnalysisVersions eav = EntityAnalysisVersions.v78)
		{
			AnalyzedSegment ret = new AnalyzedSegment(seg);
			ret.buildWords();
			if (forTM)
			{
				ret.splitFromNumbers();
				List<RecognizedEntity> mwEntities = ret.doMultiWordEntities(eav);
				ret.fillMWEntities(mwEntities);
				ret.doEntities(eav);
			}
			return ret;
		}

		AnalyzedSegment(SegmentFinalView segment)
		{
			if (segment == null)
				throw new ArgumentNullException("segment");

			this.Segment = segment;

			tags = MergeTags(segment);
		}

		/// <summary>
		/// Walks the tagged segment once; each tag is recorded at origPos, the number of text
		/// characters seen so far, and each inline tag takes the next entry of segment.ITags.
		/// Example: text "a", a tag, then "b" gives one Tag with Pos 1.
		/// </summary>
		public static List<Tag> MergeTags(SegmentFinalView segment)
		{
			List<Tag> ret = new List<Tag>();

			int origPos = 0;
			int itagIdx = 0;
			for (int i = 0; i != segment.Length; ++i)
			{
				if (segment.Text[i].IsInlineTag)
				{
					ret.Add(new Tag(origPos, segment.ITags[itagIdx], itagIdx));
					++itagIdx;
				}
				else if (segment.Text[i].IsStructuralTag)
				{
					ret.Add(new Tag(origPos));
				}
				else
					++origPos;
			}
			return ret;
		}

		/// <summary>
		/// Characters that may be split off the end of a word; several quote and dash characters
		/// are also in prePunct.
		/// </summary>
		static private char[] postPunct = { '.', '?', '!', ':', ',', ';', '-', '\"', '\'', '/', ')', '}', ']', '‐', '‒', '–', '—', '―', '‘', '’', '‚', '“', '”', '„', '‟', '…', '′', '″', '‼', '‽', '⁇', '⁈', '⁉', '«', '»', '。', '、', '〉', '》', '」', '』', '】', '〕', '〗', '〙', '〛', '〝', '〞', '〟', '〃', '〰', '〜', '﹐', '﹑', '﹒', '﹔', '﹕', '﹖', '﹗', '﹘', '﹚', '﹜', '﹞', '！', '＂', '＇', '）', '，', '．', '？', '］', '｝', '｠', '｡', '｣', '､' };


		/// <summary>
		/// Characters that may be split off the start of a word, checked only when the word also
		/// ends in a postPunct character.
		/// </summary>
		static private char[] prePunct = { '-', '\"', '\'', '/', '(', '{', '[', '‐', '‒', '–', '—', '―', '‘', '’', '‚', '“', '”', '„', '‟', '‵', '‶', '¡', '¿', '«', '»', '〈', '《', '「', '『', '【', '〔', '〖', '〘', '〚', '〝', '〞', '〟', '〃', '〰', '〜', '﹙', '﹛', '﹝', '＂', '＇', '（', '［', '｛', '｟', '｢' };

		/// <summary>
		/// Characters that split a word even in mid-word and become one-character punctuation
		/// words.
		/// </summary>
		static private char[] wordDelimiters = { '—', '―' };


		public static bool isPostPunctuation(char ch)
		{
			return Array.IndexOf(postPunct, ch) >= 0;
		}

		public static bool isPrePunctuation(char ch)
		{
			return Array.IndexOf(prePunct, ch) >= 0;
		}

		public static bool isWordDelimiter(char ch)
		{
			return Array.IndexOf(wordDelimiters, ch) >= 0;
		}

		// not starnard .net version of \s!
		static private char[] whiteSpace = { '\n', '\r', '\t', ' ', '\xA0', '\x1680', '\x2000', '\x2001', '\x2002', '\x2003', '\x2004', '\x2005', '\x2006', '\x2007', '\x2008', '\x2009', '\x200A', '\x200B', '\x2060', '\x3000' };

		/// <summary>
		/// Used by splitByWS; the trimming in doMultiWordEntities uses the framework's own
		/// whitespace test instead, which is not the same set.
		/// </summary>
		public static bool isWhiteSpace(char ch)
		{
			return Array.IndexOf(whiteSpace, ch) >= 0;
		}

		/// <summary>
		/// True for the listed code point ranges; initialSplit gives these characters their own
		/// word handling.
		/// </summary>
		static bool isAsianCharacter(char c)
		{
			return ((c >= 0x1100 && c <= 0x11FF) || (c >= 0x2E80 && c <= 0x2EFF) || (c >= 0x2F00 && c <= 0x2FDF) || (c >= 0x2FF0 && c <= 0x2FFF) || (c >= 0x3040 && c <= 0x309F) || (c >= 0x30A0 && c <= 0x30FF) || (c >= 0x3130 && c <= 0x318F) || (c >= 0x31C0 && c <= 0x31EF) || (c >= 0x31F0 && c <= 0x31FF) || (c >= 0x3200 && c <= 0x32FF) || (c >= 0x3300 && c <= 0x33FF) || (c >= 0x3400 && c <= 0x4DBF) || (c >= 0x4DC0 && c <= 0x4DFF) || (c >= 0x4E00 && c <= 0x9FFF) || (c >= 0xA000 && c <= 0xA48F) || (c >= 0xA490 && c <= 0xA4CF) || (c >= 0xA700 && c <= 0xA71F) || (c >= 0xAC00 && c <= 0xD7AF) || (c >= 0xF900 && c <= 0xFAFF) || (c >= 0xFF61 && c <= 0xFF64) || (c >= 0xFF65 && c <= 0xFF9F) || (c >= 0xFFA0 && c <= 0xFFDC));
		}

		/// <summary>
		/// Every range here is also in isAsianCharacter, so a Korean character always passes that
		/// test first.
		/// </summary>
		static bool isKoreanCharacter(char c)
		{
			return ((c >= 0x1100 && c <= 0x11FF) || (c >= 0x3130 && c <= 0x318F) || (c >= 0xAC00 && c <= 0xD7AF) || (c >= 0xFFA0 && c <= 0xFFDC));
		}

		/// <summary>
		/// An empty segment gets an empty array; otherwise tag and whitespace boundaries split the
		/// text first, and the punctuation rules refine the pieces, which also drops any
		/// zero-length pieces.
		/// </summary>
		void buildWords()
		{
			if (Segment.IsEmptyText)
				words = new Word[0];
			else
			{
				List<Word> splitWs = initialSplit();
				List<Word> split = splitByPunct(splitWs);
				words = split.ToArray();
			}
		}

		/// <summary>
		/// Asian words pass through. Other words lose leading and trailing punctuation only when
		/// they both start with a prePunct and end with a postPunct character; what remains is then
		/// cut at word delimiters, and all pieces keep text order.
		/// </summary>
		List<Word> splitByPunct(List<Word> wordList)
		{
			string str = Segment.PlainText;

			List<Word> ret = new List<Word>();
			for (int i = 0; i < wordList.Count; ++i)
			{
				Word curWord = wordList[i];

				if (curWord.Asian)
					ret.Add(curWord);
				else
				{
					string curWordString = str.Substring(curWord.Start, curWord.Length);

					int numSplitLeft = 0;
					int numSplitRight = 0;

					List<Word> rightWords = new List<Word>();

					bool conditionalPreSplit = false;
					// Example: "(x)." splits into "(", "x", ")" and ".", while "x." stays whole
					// because it has no leading pre-punctuation.
					if ((curWordString.Length > 0) && isPrePunctuation(curWordString[0]) && isPostPunctuation(curWordString[curWordString.Length - 1]))
						conditionalPreSplit = true;

					if (conditionalPreSplit)
					{
						for (int j = 0; ((j < curWordString.Length) && isPrePunctuation(curWordString[j])); ++j)
						{
							// a minus sign in front of a number stays with the number, e.g. "-9.7" or "-.5"
							if ((curWordString.Length > j + 1) && (curWordString[j] == '-') && curWordString[j + 1] >= '0' && curWordString[j + 1] <= '9')
								break;
							if ((curWordString.Length > j + 2) && (curWordString[j] == '-') && (curWordString[j + 1] == '.') && (curWordString[j + 2] >= '0') && (curWordString[j + 2] <= '9'))
								break;

							Word w = new Word();
							w.Start = curWord.Start + j;
							w.Length = 1;
							w.Punctuation = true;

							ret.Add(w);
							++numSplitLeft;
						}

						// Stops at numSplitLeft so characters already split off on the left are
						// not split twice; for a word of two double quotes, both are split on the
						// left only.
						for (int j = curWordString.Length - 1; (j >= numSplitLeft && isPostPunctuation(curWordString[j])); --j)
						{
							Word w = new Word();
							w.Start = curWord.Start + j;
							w.Length = 1;
							w.Punctuation = true;

							rightWords.Add(w);
							++numSplitRight;
						}
					}

					// What remains between the split punctuation; it is empty for a word made only
					// of punctuation.
					curWord.Start += numSplitLeft;
					curWord.Length -= numSplitLeft;
					curWord.Length -= numSplitRight;

					if (curWord.Length > 0)
					{
						Word newW = new Word();
						newW.Start = curWord.Start;
						newW.Length = 0;
						newW.Punctuation = false;

						// Example: "a—b" becomes "a", a punctuation "—" and "b"; empty pieces
						// between adjacent delimiters are skipped.
						for (int j = curWord.Start; j < curWord.Start + curWord.Length; ++j)
						{
							if (!isWordDelimiter(str[j]))
								++newW.Length;
							else
							{
								if (newW.Length != 0)
									ret.Add(newW);
								newW.Start = j;
								newW.Length = 1;
								newW.Punctuation = true;
								ret.Add(newW);
								newW.Start = j + 1;
								newW.Length = 0;
								newW.Punctuation = false;
							}
						}

						if (newW.Length != 0)
							ret.Add(newW);
					}

					// rightWords was filled from the end backwards, so it is added in reverse to
					// keep text order.
					for (int j = rightWords.Count - 1; j >= 0; --j)
						ret.Add(rightWords[j]);
				}
			}

			return ret;
		}

		/// <summary>
		/// Cuts PlainText at every tag position, splits each piece at whitespace, then scans each
		/// run character by character: a run starting with Korean is marked Asian, while every
		/// other Asian character becomes its own one-character Asian word and ends the word before
		/// it.
		/// </summary>
		List<Word> initialSplit()
		{
			string str = Segment.PlainText;

			List<Word> ret = new List<Word>();

			int prev = 0;
			// The extra pass uses the text end as the last boundary; ranges of zero width, such as
			// between tags at the same Pos, are skipped by the pos > prev test.
			for (int i = 0; i <= tags.Count; ++i) // iterate to tags + 1
			{
				int pos = (i == tags.Count) ? str.Length : tags[i].Pos;
				if (pos > prev && pos <= str.Length)
				{
					var splitWs = splitByWS(str.Substring(prev, pos - prev), prev);

					foreach (var wsW in splitWs)
					{
						Word cur;
						cur.Start = wsW.Start;
						cur.Length = 0;
						cur.Punctuation = false;
						cur.Asian = false;

						for (int j = wsW.Start; j < wsW.Start + wsW.Length; ++j)
						{
							if (!isAsianCharacter(str[j]))
							{
								// While the current word is marked Asian, post-punctuation
								// characters do not add to its length; otherwise each non-Asian
								// character extends it.
								if (!cur.Asian || !isPostPunctuation(str[j]))
									++cur.Length;
							}
							else
							{
								if (isKoreanCharacter(str[j]))
								{
									// Korean text marks the word Asian only when it begins the
									// word; after other characters it just extends a non-Asian
									// word.
									if (cur.Length == 0)
										cur.Asian = true;
									++cur.Length;
								}
								else
								{
									// Any other Asian character ends the word before it, which is
									// stored as non-Asian, and stands alone as a one-character
									// Asian word.
									if (cur.Length != 0)
									{
										cur.Asian = false;
										ret.Add(cur);
									}
									cur.Start = j;
									cur.Length = 1;
									cur.Punctuation = false;
									cur.Asian = true;
									ret.Add(cur);

									cur.Start = j + 1;
									cur.Length = 0;
									cur.Punctuation = false;
									cur.Asian = false;
								}
							}
						}

						// Added even when empty, for example after a run ending in a single Asian
						// character; splitByPunct drops such zero-length words.
						ret.Add(cur);
					}
					prev = pos;
				}
			}
			return ret;
		}

		/// <summary>
		/// Splits subText at the characters of whiteSpace and returns the non-blank runs with
		/// starts shifted by prev, so they are PlainText positions. Example: "ab  cd" with prev 10
		/// gives (10, 2) and (14, 2).
		/// </summary>
		Word[] splitByWS(string subText, int prev)
		{
			List<Word> ret = new List<Word>();

			int curLength = 0;
			Word cur = new Word();
			cur.Start = prev;
			bool wasNonWS = true;
			if (subText.Length > 0)
			{
				// Only a leading tab or space starts in the whitespace state; a leading newline or
				// other listed whitespace instead emits an empty word, which later steps drop.
				if (subText[0] == '\t' || subText[0] == ' ')
					wasNonWS = false;
			}
			for (int i = 0; i < subText.Length; ++i)
			{
				if (wasNonWS)
				{
					if (isWhiteSpace(subText[i]))
					{
						cur.Length = curLength;
						ret.Add(cur);
						cur = new Word();
						cur.Punctuation = false;
						curLength = 0;
						wasNonWS = false;
					}
					else
					{
						++curLength;
					}
				}
				else
				{
					if (!isWhiteSpace(subText[i]))
					{
						curLength = 1;
						cur.Start = i + prev;
						wasNonWS = true;
					}
				}
			}

			if (wasNonWS)
			{
				cur.Length = curLength;
				ret.Add(cur);
			}

			return ret.ToArray();
		}

		// returns one of the 776, 777, 774, 775, 773, 772
		uint checkIfDate(string g1, string g2, string g3, bool dash)
		{
			// A four-digit first group is read as year-first; otherwise a group of at most four
			// digits at the end is read as year-last. The code depends on whether the year lies in
			// 1800..2100, whether the other two values fit day and month in either order, and on
			// the separator. Example: "2020-05-17" gives 774, "17/05/2020" gives 777, "1/2/3"
			// gives 773.
			if (g1.Length == 4 && g2.Length <= 2 && g3.Length <= 2)
			{
				// Each parsed group has at most four digits in this branch and the next, so
				// int.Parse cannot overflow.
				int x1 = int.Parse(normalizeDigitsToLatin(g1));
				int x2 = int.Parse(normalizeDigitsToLatin(g2));
				int x3 = int.Parse(normalizeDigitsToLatin(g3));
				if (x1 >= 1800 && x1 <= 2100 && x2 > 0 && x3 > 0)
					if ((x2 <= 31 && x3 <= 12) || (x2 <= 12 && x3 <= 31))
					{
						if (!dash)
							return 776;
						else
							return 774;
					}

				if (!dash)
					return 773;
				else
					return 772;
			}
			else if (g1.Length <= 2 && g2.Length <= 2 && g3.Length <= 4)
			{
				int x1 = int.Parse(normalizeDigitsToLatin(g1));
				int x2 = int.Parse(normalizeDigitsToLatin(g2));
				int x3 = int.Parse(normalizeDigitsToLatin(g3));
				if (x3 >= 1800 && x3 <= 2100 && x1 > 0 && x2 > 0)
					if ((x1 <= 31 && x2 <= 12) || (x1 <= 12 && x2 <= 31))
					{
						if (!dash)
							return 777;
						else
							return 775;
					}

				if (!dash)
					return 773;
				else
					return 772;
			}
			else
			{
				if (!dash)
					return 773;
				else
					return 772;
			}
		}

		/// <summary>
		/// int.Parse reads only ASCII digits, while \d also matches other Unicode decimal digits;
		/// this maps each such digit to its ASCII value and throws ArgumentException for any
		/// character that is not a decimal digit.
		/// </summary>
		static string normalizeDigitsToLatin(string str)
		{
			int ret;
			// Strings int.TryParse already accepts come back unchanged.
			if (int.TryParse(str, out ret))
				return str;

			StringBuilder sb = new StringBuilder(str);
			for (int i = 0; i != sb.Length; ++i)
			{
				int val = CharUnicodeInfo.GetDecimalDigitValue(sb[i]);
				if (val == -1)
					throw new ArgumentException("Invalid character in a decimal digit string: " + str);
				sb[i] = (char)('0' + val);
			}
			return sb.ToString();
		}

		/// <summary>
		/// \d in these patterns is the .NET Unicode digit class, so non-Latin digits match too;
		/// that is why matched text goes through normalizeDigitsToLatin before parsing.
		/// </summary>
		static readonly Regex reSimple1 = new Regex(@"^\d{1}$");
		static readonly Regex reSimple2 = new Regex(@"^\d{2}$");
		static readonly Regex reSimple3 = new Regex(@"^\d{3}$");
		static readonly Regex reSimple4 = new Regex(@"^\d{4}$");

		static readonly Regex reSimpleLong = new Regex(@"^\d{5,}$");
		/// <summary>
		/// The re78 variants bound digit counts and accept further minus and plus characters;
		/// doEntities chooses them or the unbounded legacy patterns by version.
		/// </summary>
		static readonly Regex re78SimpleLong = new Regex(@"^\d{5,12}$");
		static readonly Regex reFractionDot = new Regex(@"^\d+\.\d+$");
		static readonly Regex re78FractionDot = new Regex(@"^\d{0,12}\.\d{1,10}$");
		static readonly Regex reFractionComma = new Regex(@"^\d+\,\d+$");
		static readonly Regex re78FractionComma = new Regex(@"^\d{1,12},\d{1,10}$");
		static readonly Regex reSimplePairColon = new Regex(@"^\d+:\d+$");
		static readonly Regex reSimplePairDash = new Regex(@"^\d+[\-–]\d+$");
		static readonly Regex reSimplePairSlash = new Regex(@"^\d+/\d+$");
		static readonly Regex reThreeDash = new Regex(@"^(\d+)[\-–](\d+)[\-–](\d+)$");
		static readonly Regex reThreeSlash = new Regex(@"^(\d+)/(\d+)/(\d+)$");
		static readonly Regex reThreeDot = new Regex(@"^(\d+)\.(\d+)\.(\d+)$");
		static readonly Regex reMinusSimple = new Regex(@"^-\d+$");
		static readonly Regex re78MinusSimple = new Regex(@"^[\-\uFE63\uFF0D\u2212]\d{1,12}$");
		static readonly Regex reMinusFractionDot = new Regex(@"^-\d+\.\d+$");
		static readonly Regex re78MinusFractionDot = new Regex(@"^[\-\uFE63\uFF0D\u2212]\d{0,12}\.\d{1,10}$");
		static readonly Regex reMinusFractionComma = new Regex(@"^-\d+\,\d+$");
		static readonly Regex re78MinusFractionComma = new Regex(@"^[\-\uFE63\uFF0D\u2212]\d{1,12},\d{1,10}$");
		static readonly Regex rePlusSimple = new Regex(@"^\+\d+$");
		static readonly Regex re78PlusSimple = new Regex(@"^[+\uFF0B]\d{1,12}$");
		static readonly Regex rePlusFractionDot = new Regex(@"^\+\d+\.\d+$");
		static readonly Regex re78PlusFractionDot = new Regex(@"^[+\uFF0B]\d{0,12}\.\d{1,10}$");
		static readonly Regex rePlusFractionComma = new Regex(@"^\+\d+\,\d+$");
		static readonly Regex re78PlusFractionComma = new Regex(@"^[+\uFF0B]\d{1,12},\d{1,10}$");
		/// <summary>
		/// Numbers grouped in threes with dots and an optional comma fraction, or with commas and
		/// an optional dot fraction, up to four groups, e.g. "1.234.567,5".
		/// </summary>
		static readonly Regex re78NumberSepFracDotComma = new Regex(@"^[\-\uFE63\uFF0D\u2212+\uFF0B]?\d{1,3}(\.\d{3}(\.\d{3}){0,2})(,\d{1,10})?$");
		static readonly Regex re78NumberSepFracCommaDot = new Regex(@"^[\-\uFE63\uFF0D\u2212+\uFF0B]?\d{1,3}(,\d{3}(,\d{3}){0,2})(\.\d{1,10})?$");
		static readonly Regex reMultiDotChapter1 = new Regex(@"^\d{1,12}[0-9a-zA-Z]?(\.\d{1,12}[0-9a-zA-Z]?){2,10}$");
		static readonly Regex reMultiDotChapter2 = new Regex(@"^[A-Z](\.\d{1,12}[0-9a-zA-Z]?){2,10}$");
		static readonly Regex reDigitsLetter = new Regex(@"^\d+[a-zA-Z]$");
		/// <summary>
		/// An uppercase letter, then uppercase letters and digits with at least one digit, e.g.
		/// "A4" or "MK2".
		/// </summary>
		static readonly Regex reULettersDigits = new Regex(@"^[\p{Lu}][\d\p{Lu}]*\d[\d\p{Lu}]*$");
		static readonly Regex reMonster1 = new Regex(@"(\.\.|…)");
		static readonly Regex reMonster2 = new Regex(@"^[^\p{L}]+$");

		/// <summary>
		/// Gives each remaining non-punctuation, non-Asian word the code of the first pattern in a
		/// fixed cascade that matches its whole text. It needs entityWordInfos from fillMWEntities
		/// and leaves multi-word codes untouched. forV78 and forLegacyOnly choose between bounded
		/// and unbounded patterns; a version that is neither uses only the unchecked patterns.
		/// </summary>
		void doEntities(EntityAnalysisVersions eav)
		{
			bool forV78 = eav == EntityAnalysisVersions.v78;
			bool forLegacyOnly = eav == EntityAnalysisVersions.legacy;

			for (int i = 0; i != words.Length; ++i)
			{
				if (entityWordInfos[i] == 0)
				{
					Word w = words[i];
					if (!w.Punctuation && !w.Asian)
					{
						string stringW = Segment.PlainText.Substring(w.Start, w.Length);

						// Order matters: shorter fixed-length digit strings are tested first, so
						// "12" gets 514 and never reaches the later patterns.
						if (reSimple1.Match(stringW).Length != 0)
							entityWordInfos[i] = 513;
						else if (reSimple2.Match(stringW).Length != 0)
							entityWordInfos[i] = 514;
						else if (reSimple3.Match(stringW).Length != 0)
							entityWordInfos[i] = 515;
						else if (reSimple4.Match(stringW).Length != 0)
						{
							// Example: "1999" lies in 1800..2100 and gets 517; "1700" gets 516.
							int year = int.Parse(normalizeDigitsToLatin(stringW));
							if (year < 1800 || year > 2100)
								entityWordInfos[i] = 516;
							else
								entityWordInfos[i] = 517;
						}
						else if (forV78 && re78SimpleLong.Match(stringW).Length != 0)
							entityWordInfos[i] = 518;
						else if (forLegacyOnly && reSimpleLong.Match(stringW).Length != 0)
							entityWordInfos[i] = 518;
						else if (forV78 && re78FractionDot.Match(stringW).Length != 0)
							entityWordInfos[i] = 519;
						else if (forLegacyOnly && reFractionDot.Match(stringW).Length != 0)
							entityWordInfos[i] = 519;
						else if (forV78 && re78FractionComma.Match(stringW).Length != 0)
							entityWordInfos[i] = 520;
						else if (forLegacyOnly && reFractionComma.Match(stringW).Length != 0)
							entityWordInfos[i] = 520;
						else if (reSimplePairColon.Match(stringW).Length != 0)
							entityWordInfos[i] = 769;
						else if (reSimplePairDash.Match(stringW).Length != 0)
							entityWordInfos[i] = 770;
						else if (reSimplePairSlash.Match(stringW).Length != 0)
							entityWordInfos[i] = 771;
						else
						{
							Match m;
							// Dash and slash triples always get a nonzero code from checkIfDate,
							// so they skip the second cascade.
							if ((m = reThreeDash.Match(stringW)).Length != 0)
							{
								string g1 = m.Groups[1].Value;
								string g2 = m.Groups[2].Value;
								string g3 = m.Groups[3].Value;
								entityWordInfos[i] = checkIfDate(g1, g2, g3, true);
							}
							else if ((m = reThreeSlash.Match(stringW)).Length != 0)
							{
								string g1 = m.Groups[1].Value;
								string g2 = m.Groups[2].Value;
								string g3 = m.Groups[3].Value;
								entityWordInfos[i] = checkIfDate(g1, g2, g3, false);
							}
							else if ((m = reThreeDot.Match(stringW)).Length != 0)
							{
								string g1 = m.Groups[1].Value;
								string g2 = m.Groups[2].Value;
								string g3 = m.Groups[3].Value;
								// Dot triples get a code only for a valid year-first or year-last
								// date without dash; otherwise the word stays 0 and falls through.
								// Example: "15.05.2020" gives 779, while "1.2.3" stays 0 and later
								// matches reMultiDotChapter1 as 1025.
								switch (checkIfDate(g1, g2, g3, false))
								{
									case 776:
										entityWordInfos[i] = 778;
										break;
									case 777:
										entityWordInfos[i] = 779;
										break;
								}
							}
						}

						// Second cascade for words still at 0. Example: "1.234" already took 519
						// above, so under v78, 548 applies only to forms such as "1.234.567" or
						// "1.234,5".
						if (entityWordInfos[i] == 0)
						{
							if (forV78 && re78MinusSimple.Match(stringW).Length != 0)
								entityWordInfos[i] = 521;
							else if (forLegacyOnly && reMinusSimple.Match(stringW).Length != 0)
								entityWordInfos[i] = 521;
							else if (forV78 && re78MinusFractionDot.Match(stringW).Length != 0)
								entityWordInfos[i] = 522;
							else if (forLegacyOnly && reMinusFractionDot.Match(stringW).Length != 0)
								entityWordInfos[i] = 522;
							else if (forV78 && re78MinusFractionComma.Match(stringW).Length != 0)
								entityWordInfos[i] = 523;
							else if (forLegacyOnly && reMinusFractionComma.Match(stringW).Length != 0)
								entityWordInfos[i] = 523;
							else if (forV78 && re78PlusSimple.Match(stringW).Length != 0)
								entityWordInfos[i] = 524;
							else if (forLegacyOnly && rePlusSimple.Match(stringW).Length != 0)
								entityWordInfos[i] = 524;
							else if (forV78 && re78PlusFractionDot.Match(stringW).Length != 0)
								entityWordInfos[i] = 525;
							else if (forLegacyOnly && rePlusFractionDot.Match(stringW).Length != 0)
								entityWordInfos[i] = 525;
							else if (forV78 && re78PlusFractionComma.Match(stringW).Length != 0)
								entityWordInfos[i] = 526;
							else if (forLegacyOnly && rePlusFractionComma.Match(stringW).Length != 0)
								entityWordInfos[i] = 526;
							else if (forV78 && re78NumberSepFracDotComma.Match(stringW).Length != 0)
								entityWordInfos[i] = 548;
							else if (forV78 && re78NumberSepFracCommaDot.Match(stringW).Length != 0)
								entityWordInfos[i] = 549;
							else if (reMultiDotChapter1.Match(stringW).Length != 0)
								entityWordInfos[i] = 1025;
							else if (reMultiDotChapter2.Match(stringW).Length != 0)
								entityWordInfos[i] = 1025;
							else if (reDigitsLetter.Match(stringW).Length != 0)
								entityWordInfos[i] = 1026;
							else if (reULettersDigits.Match(stringW).Length != 0)
								entityWordInfos[i] = 1027;
							else if (reMonster1.Match(stringW).Length != 0)
								entityWordInfos[i] = 257;
							else if (reMonster2.Match(stringW).Length != 0)
								entityWordInfos[i] = 258;
							else
							{
								// Last resort: letters are char.IsLetter characters plus code
								// points in the listed ranges; everything else, including
								// punctuation and symbols, counts as a digit.
								int digits = 0;
								int letters = 0;
								foreach (char ss in stringW)
								{
									if (char.IsLetter(ss))
										++letters;
									else
									{
										int code = ss;
										if ((code >= 0x0900 && code <= 0x097F) || (code >= 0xA8E0 && code <= 0xA8FB) || (code >= 0x1CD0 && code <= 0x1CF2) || (code >= 0x0980 && code <= 0x09FB) || (code >= 0x0A80 && code <= 0x0AFF))
											++letters;
										else
											++digits;
									}
								}
								// Example: "ab12345" has 5 digits and gets 259; "abc1" has 1 digit
								// against 3 letters and stays 0.
								if (digits >= 4 || digits > letters)
									entityWordInfos[i] = 259;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Creates entityWordInfos with one zero per word, then copies the code of the first
		/// recognized entity whose span equals the word exactly and clears its Punctuation flag. It
		/// must run after doMultiWordEntities has merged the words those spans describe.
		/// </summary>
		void fillMWEntities(List<RecognizedEntity> rectities)
		{
			entityWordInfos = new List<uint>(words.Length);

			for (int i = 0; i != words.Length; ++i)
			{
				entityWordInfos.Add(0);
				foreach (RecognizedEntity re in rectities)
					if (re.Start == words[i].Start && re.Length == words[i].Length)
					{
						entityWordInfos[i] = re.Type;
						words[i].Punctuation = false;
						break;
					}
			}
		}

		/// <summary>
		/// Finds the index of the word starting exactly at start and of the word ending exactly at
		/// start + length; both come back as -1 unless both are found, so a span that starts or
		/// ends inside a word is rejected. Example: words (0,5), (6,3), (10,4) and span start 6,
		/// length 8 give 1 and 2.
		/// </summary>
		void findWords(int start, int length, List<Word> wdList, out int wdPosFirst, out int wdPosLast)
		{
			bool foundFirst = false;
			bool foundLast = false;

			wdPosFirst = wdPosLast = -1;

			for (int k = 0; k != wdList.Count; ++k)
			{
				if (wdList[k].Start == start)
				{
					wdPosFirst = k;
					foundFirst = true;
				}

				if (wdList[k].Start + wdList[k].Length == start + length)
				{
					wdPosLast = k;
					foundLast = true;
				}

				// Stops early, relying on text order, once a word starts past start before the
				// first is found, or ends past the span end before the last is found.
				if (((!foundFirst && wdList[k].Start > start) && !foundFirst) || (!foundLast && wdList[k].Start + wdList[k].Length > start + length))
					break;
			}
			if (!foundFirst || !foundLast)
				wdPosFirst = wdPosLast = -1;
		}

		// Properly handle sophisticated entities where a word match a regex, but it is not a standalone match.
		// One such example is a link: (https?://|ftp://|www\.)[^ ]+ The following issue exists in Wikipedia Karabakh page:
		// "Russia, France, and the United States", this text is matching [^ ]+ , and should be fixed after split, by combining splitted words together

		void matchEntity(NoTagRange ntr, Regex re, uint ewt, List<Word> newWords, List<RecognizedEntity> rectities)
		{
			// Runs re over one tag-free range. For each match that lines up with word boundaries,
			// it merges the covered words in newWords into one and records it as an entity of type
			// ewt. Merged words stay merged, so a later, shorter match inside the span finds no
			// word ending where it ends and is ignored.
			foreach (Match m in re.Matches(ntr.RangeText))
			{
				Group g0 = m.Groups[0];
				// A match is skipped when its first capture group starts with the digit zero; for
				// the grouped-number patterns this rejects forms like "0 123", while patterns
				// without groups always pass.
				if (g0.Success && (m.Groups.Count <= 1 || CharUnicodeInfo.GetDecimalDigitValue(m.Groups[1].Value[0]) != 0))
				{
					int wdFirst;
					int wdLast;

					// Match indexes are relative to the trimmed RangeText; adding StartPos turns
					// them into PlainText positions.
					findWords(g0.Index + ntr.StartPos, g0.Length, newWords, out wdFirst, out wdLast);

					if (wdFirst != -1)
					{
						int wdStart = newWords[wdFirst].Start;

						int wdEnd = wdStart + newWords[wdFirst].Length;

						// Each pass removes the word right after wdFirst and moves wdEnd to that
						// word's end, so after wdLast - wdFirst passes wdEnd is the end of the
						// former last word.
						for (int i = wdFirst + 1; i <= wdLast; ++i)
						{
							wdEnd = newWords[wdFirst + 1].Start + newWords[wdFirst + 1].Length;
							newWords.RemoveAt(wdFirst + 1);
						}

						// The merged word keeps the first word's flags; fillMWEntities clears
						// Punctuation later.
						Word combinedWd = newWords[wdFirst];
						combinedWd.Length = wdEnd - newWords[wdFirst].Start;
						newWords[wdFirst] = combinedWd;

						rectities.Add(new RecognizedEntity(combinedWd.Start, combinedWd.Length, ewt));
					}
				}
			}
		}

		/// <summary>
		/// An entity span in PlainText coordinates with its type code.
		/// </summary>
		class RecognizedEntity
		{
			public readonly int Start;
			public readonly int Length;
			public readonly uint Type;
			public RecognizedEntity(int start, int length, uint wt)
			{
				Start = start;
				Length = length;
				Type = wt;
			}
		}

		/// <summary>
		/// A stretch of PlainText between tags with surrounding whitespace trimmed; StartPos is the
		/// PlainText position of RangeText's first character.
		/// </summary>
		class NoTagRange
		{
			public readonly int StartPos;
			public readonly string RangeText;
			public NoTagRange(int startPos, string rangeText)
			{
				StartPos = startPos;
				RangeText = rangeText;
			}
		}

		static readonly Regex reURL1 = new Regex(@"(https?://|ftp://|www\.)[^ ]+");
		static readonly Regex reEmail = new Regex(@"([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)");
		static readonly Regex reNumber4Parts = new Regex(@"\d{1,3} \d{3} \d{3} \d{3}");
		static readonly Regex reNumber3Parts = new Regex(@"\d{1,3} \d{3} \d{3}");
		static readonly Regex reNumber2Parts = new Regex(@"\d{1,3} \d{3}");
		/// <summary>
		/// An optional sign, one to three digits, then up to three groups of three digits split by
		/// the same separator (spaces here, no-break spaces in the NBSp forms), and an optional
		/// fraction. Example: "1 234 567,5" matches the SpaceComma form.
		/// </summary>
		static readonly Regex re78NumberSepFracSpaceComma = new Regex(@"([\-\uFE63\uFF0D\u2212+\uFF0B]?\b\d)\d{0,2}((?<sep>[\u0020\u3000])\d{3}(\k<sep>\d{3}){0,2})(,\d{1,10})?\b");
		static readonly Regex re78NumberSepFracNBSpComma = new Regex(@"([\-\uFE63\uFF0D\u2212+\uFF0B]?\b\d)\d{0,2}((?<sep>[\u00A0\u202F])\d{3}(\k<sep>\d{3}){0,2})(,\d{1,10})?\b");
		static readonly Regex re78NumberSepFracSpaceDot = new Regex(@"([\-\uFE63\uFF0D\u2212+\uFF0B]?\b\d)\d{0,2}((?<sep>[\u0020\u3000])\d{3}(\k<sep>\d{3}){0,2})(\.\d{1,10})?\b");
		static readonly Regex re78NumberSepFracNBSpDot = new Regex(@"([\-\uFE63\uFF0D\u2212+\uFF0B]?\b\d)\d{0,2}((?<sep>[\u00A0\u202F])\d{3}(\k<sep>\d{3}){0,2})(\.\d{1,10})?\b");

		/// <summary>
		/// Finds entities that can span several words, such as URLs, e-mail addresses and
		/// space-grouped numbers, in each tag-free range of PlainText. It merges the words they
		/// cover and returns their spans. URL and e-mail patterns run first, then the version's
		/// number patterns.
		/// </summary>
		List<RecognizedEntity> doMultiWordEntities(EntityAnalysisVersions eav)
		{
			List<RecognizedEntity> rentities = new List<RecognizedEntity>();

			if (this.Segment.PlainText.Length == 0)
				return rentities;

			List<NoTagRange> notTaggedRanges = new List<NoTagRange>();

			int thisPos = 0;
			// Tags are in Pos order, so the text between consecutive tag positions forms the
			// ranges, and an entity never crosses a tag.
			foreach (Tag t in tags)
			{
				int tagPos = t.Pos;
				if (tagPos > thisPos)
				{
					string substr = this.Segment.PlainText.Substring(thisPos, tagPos - thisPos);
					int padLeftSize = substr.Length;
					// TrimStart(null) trims whitespace; padLeftSize keeps how much was removed so
					// StartPos still points at the first kept character.
					substr = substr.TrimStart(null);
					padLeftSize -= substr.Length;
					substr = substr.TrimEnd(null);
					if (!string.IsNullOrEmpty(substr))
						notTaggedRanges.Add(new NoTagRange(thisPos + padLeftSize, substr));
					thisPos = tagPos;
				}
			}
			if (thisPos != this.Segment.PlainText.Length)
			{
				string substr = this.Segment.PlainText.Substring(thisPos, this.Segment.PlainText.Length - thisPos);
				int padLeftSize = substr.Length;
				substr = substr.TrimStart(null);
				padLeftSize -= substr.Length;
				substr = substr.TrimEnd(null);
				if (!string.IsNullOrEmpty(substr))
					notTaggedRanges.Add(new NoTagRange(thisPos + padLeftSize, substr));
			}

			// A working copy, since matchEntity removes merged words from it.
			List<Word> wipList = new List<Word>(this.words.Length);
			foreach (Word wd in this.words)
				wipList.Add(wd);

			foreach (NoTagRange ntr in notTaggedRanges)
			{
				matchEntity(ntr, reURL1, 1281, wipList, rentities);
				matchEntity(ntr, reEmail, 1282, wipList, rentities);

				switch (eav)
				{
					case EntityAnalysisVersions.v78:
						matchEntity(ntr, re78NumberSepFracNBSpDot, 544, wipList, rentities);
						matchEntity(ntr, re78NumberSepFracNBSpComma, 545, wipList, rentities);
						matchEntity(ntr, re78NumberSepFracSpaceDot, 546, wipList, rentities);
						matchEntity(ntr, re78NumberSepFracSpaceComma, 547, wipList, rentities);
						break;
					case EntityAnalysisVersions.legacy:
					default:
						// The legacy patterns have no anchors, so the four-part one runs first; a
						// shorter one matching inside an already merged number is dropped by
						// findWords, so these mostly apply to numbers with fewer groups.
						matchEntity(ntr, reNumber4Parts, 527, wipList, rentities);
						matchEntity(ntr, reNumber3Parts, 528, wipList, rentities);
						matchEntity(ntr, reNumber2Parts, 529, wipList, rentities);
						break;
				}
			}

			// The merged list becomes the word list that fillMWEntities and doEntities index.
			this.words = wipList.ToArray();

			return rentities;
		}

		static readonly Regex reURL2 = new Regex(@"^https?://");

		/// <summary>
		/// A signed integer or decimal directly followed by one unit from the list; group 2 is the
		/// unit, e.g. "10kg" or "-5°C".
		/// </summary>
		static readonly Regex reNumberRight = new Regex(@"^[+\-]?(\d+|\d+[\.,]\d+)(\$|%|˚|€|§|§§|′|″|‴|°|°C|°F|°K|µA|µH|µL|µm|µs|²|³|AC|Ah|bar|bit|cl|cm|dB|dBA|GB|Gbyte|ggr|gr|Hz|KHz|kHz|MHz|GHz|h|HA|HP|hPa|K|K²|kbps|KKV|kOhm|kPa|kg|kr|ks|kV|kVA|kVAr|kW|kΩ|m²|m³|m2|m3|mA|mAs|mbar|Mbit|mg|mH|min|Mio|mm|mm²|mm³|mmHg|mOhm|MP|MPa|ms|mTc|mV|MVA|MW|MWe|MWh|nF|ns|oC|ºC|Ohm|Onm|Pa|pcs|pF|ppm|PS|pt|px|rpm|sec|TB|ug|um|us|V|VA|VAC|Ω|°/s|°C/min|°C/sec|°C/W|°K/h|µg/l|µg/ml|µGy/s|µm/ft|µm/m|µS/cm|µS/h|µSv/h|B/s|C/h|ct/min|f/s|fr/s|g/dl|g/g|g/h|g/kg|g/l|g/m|g/m²|g/min|g/os|g/qm|Gb/s|Gbit/s|Gy/h|h/a|h/Tag|K/K|K/sec|kb/s|KB/sec|Kbit/s|kg/h|kg/m|kg/min|kg/t|km/h|kV/IT|KWh/m|l/h|l/min|l/s|LP/mm|M/L|m/min|m/s|m/sec|m²/g|mA/V|MB/s|Mbit/s|Mbit/Sek|mg/d|mg/dl|mg/kg|mg/l|mg/m³|mg/ml|mg/qm|mGy/h|mJ/mm²|ml/hod|ml/l|ml/min|ml/s|mm/hr|mm/m|mm/min|mmol/l|mol/L|mR/h|mT/m|mV/min|N/mm²|ng/L|ng/ml|Nl/h|Nl/min|pmol/L|t/h|U/min|ul/min|V/EN|V/m|V/max|W/m²)$");

		/// <summary>
		/// Splits w into two non-punctuation, non-Asian words, the last toSplitRight characters
		/// forming the second. Example: "10kg" with 2 gives "10" and "kg".
		/// </summary>
		void splitNumberRight(Word w, int toSplitRight, List<Word> newWords)
		{
			Word wLeft;
			wLeft.Start = w.Start;
			wLeft.Punctuation = false;
			wLeft.Asian = false;
			wLeft.Length = w.Length - toSplitRight;
			newWords.Add(wLeft);

			wLeft.Start += wLeft.Length;
			wLeft.Length = toSplitRight;
			newWords.Add(wLeft);
		}

		/// <summary>
		/// A number with a hyphenated letter suffix such as "5-fold"; the reLeft patterns find a
		/// symbol, or an abbreviation of two or more letters with a dot, directly before a digit.
		/// </summary>
		static readonly Regex reNumberAffix = new Regex(@"^(\d+|\d+[\.,]\d+)(\-\p{L}+)$");
		static readonly Regex reLeftSymbol1 = new Regex(@"^[#§$€₤¥©№<>=±≤≥]\d");
		static readonly Regex reLeftSymbol2 = new Regex(@"^(\<\=|\>\=)\d");
		static readonly Regex reLeftAbbrev = new Regex(@"^([\p{L}]{2,})\.\d");

		/// <summary>
		/// Separates numbers from attached units, suffixes, leading symbols and abbreviations, so
		/// each number becomes its own word; the first matching rule wins. Examples: "$5" gives "$"
		/// and "5", "&lt;=5" gives "&lt;=" and "5", "5-fold" gives "5" and "-fold".
		/// </summary>
		void splitFromNumbers()
		{
			List<Word> newWords = new List<Word>();

			foreach (Word w in words)
			{
				if (w.Asian || w.Punctuation)
					newWords.Add(w);
				else
				{
					string ws = this.Segment.PlainText.Substring(w.Start, w.Length);

					Match m = reNumberRight.Match(ws);
					if (m.Length != 0)
						splitNumberRight(w, m.Groups[2].Length, newWords);
					else if ((m = reNumberAffix.Match(ws)).Length != 0)
						splitNumberRight(w, m.Groups[2].Length, newWords);
					else if ((m = reLeftSymbol1.Match(ws)).Length != 0)
						splitNumberRight(w, w.Length - 1, newWords);
					else if ((m = reLeftSymbol2.Match(ws)).Length != 0)
						splitNumberRight(w, w.Length - 2, newWords);
					else if ((m = reLeftAbbrev.Match(ws)).Length != 0)
					{
						// Example: "Nr.5" becomes "Nr", a punctuation "." and "5"; whatever
						// follows the digit stays in the third word.
						Word w2;

						w2.Punctuation = false;
						w2.Asian = false;
						w2.Start = w.Start;
						w2.Length = m.Groups[1].Length;
						newWords.Add(w2);

						w2.Punctuation = true;
						w2.Start = w.Start + w2.Length;
						w2.Length = 1;
						newWords.Add(w2);

						w2.Punctuation = false;
						w2.Start += w2.Length;
						w2.Length = w.Length - (m.Groups[1].Length + 1);
						newWords.Add(w2);
					}
					else
						newWords.Add(w);
				}
			}
			words = newWords.ToArray();
		}

		/// <summary>
		/// Words only, with no entity analysis, so EntityWordInfos stays null.
		/// </summary>
		public static AnalyzedSegment BuildWords(SegmentFinalView seg)
		{
			return Create(seg, false, EntityAnalysisVersions.v78);
		}

		/// <summary>
		/// Full translation-memory analysis with the legacy, unbounded number patterns.
		/// </summary>
		[Obsolete("If possible don't use this function from client code.", false)]
		public static AnalyzedSegment BuildWordsForTMLegacy(SegmentFinalView seg)
		{
			return Create(seg, true, EntityAnalysisVersions.legacy);
		}

		/// <summary>
		/// Full translation-memory analysis with the v78 patterns.
		/// </summary>
		public static AnalyzedSegment BuildWordsForTM(SegmentFinalView seg)
		{
			return Create(seg, true, EntityAnalysisVersions.v78);
		}

	}
}
