/*
 * Converts measurements found in text from one unit to another with a linear formula, value times
 * scale plus offset. getRegex builds, once per instance, a pattern that finds a number next to the
 * source unit, with the unit before or after the number depending on sourceInversion.
 * getReplacePattern turns one such Match into replacement text holding the converted number, with
 * the destination unit on the side chosen by targetInversion.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace IxlaRen.AutoTranslators
{
	[Serializable]
	public class MetricConverter
	{
		string source;
		string dest;
		double scale;
		double offset;
		bool sourceInversion; //switch between when user writes before value metric unit, or afterwards

		bool targetInversion;
		/// <summary>
		/// Excluded from serialization, so after deserialization it is null and getRegex rebuilds
		/// it on first use.
		/// </summary>
		[NonSerialized]
		Regex metricRegex;

		public string Source
		{
			get
			{
				return source;
			}
		}

		public string Dest
		{
			get
			{
				return dest;
			}
		}

		public double Offset
		{
			get
			{
				return offset;
			}
		}

		public double Scale
		{
			get
			{
				return scale;
			}
		}
		public bool SourceInversion
		{
			get
			{
				return sourceInversion;
			}
		}
		public bool TargetInversion
		{
			get
			{
				return targetInversion;
			}
		}

		public MetricConverter(string source, string dest, double scale, double offset, bool sourceInversion, bool targetInversion)
		{
			this.source = source;
			this.dest = dest;
			this.scale = scale;
			this.offset = offset;
			this.sourceInversion = sourceInversion;
			this.targetInversion = targetInversion;
		}
		/// <summary>
		/// source is placed into the pattern as regex text, not escaped. With the unit first, group
		/// 1 is the unit, 2 the spaces and 3 the number. With the unit last, group 1 is the number,
		/// 5 the spaces and 6 the unit. getReplacePattern uses these numbers, which assume that
		/// source adds no capturing groups of its own when it comes first.
		/// </summary>
		private void generateRegex()
		{
			if (sourceInversion)
			{
				metricRegex = new Regex("(" + source + ")([ ]*)((\\d+)(([.,]\\d+)?))", RegexOptions.Compiled);
			}
			else
			{
				metricRegex = new Regex("((\\d+)(([,.]\\d+)?))([ ]*)(" + source + ")", RegexOptions.Compiled);
			}
		}
		public Regex getRegex()
		{
			if (metricRegex == null)
			{
				generateRegex();
			}
			return metricRegex;
		}
		public string getReplacePattern(Match M, string targetLangCode)
		{
			System.Globalization.CultureInfo destCultureInfo = Thread.CurrentThread.CurrentCulture;

			if (targetLangCode != null)
			{
				destCultureInfo = new System.Globalization.CultureInfo(Core_Structures.LanguageData.GetLocaleCodeFromIsoCode3Letter(targetLangCode));
			}

			string numberFormat = "0.##########";

			if (sourceInversion)
			{
				// Both ',' and '.' are read as the decimal mark, and compatibility forms such as
				// full-width digits are normalized before parsing. With scale 2.54 and offset 0, a
				// match of "5,5" gives 13.97, printed with up to ten decimals in the target
				// culture.
				double value = System.Convert.ToDouble((M.Groups[3].Value.Replace(",", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator).Replace(".", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator)).Normalize(NormalizationForm.FormKC)) * scale + offset;
				if (targetInversion)
				{
					// The literal "$2" (and "$5" in the other branch) names the captured spaces;
					// it is resolved only where the returned string is applied as a Regex
					// replacement pattern, putting the matched spacing back between the catcher
					// marks.
					return dest + CatcherMarks.RS_AUTOTRANSLATE_CATCHER_PRE + "$2" + CatcherMarks.RS_AUTOTRANSLATE_CATCHER_POST + value.ToString(numberFormat, destCultureInfo);
				}
				else
				{
					return value.ToString(numberFormat, destCultureInfo) + CatcherMarks.RS_AUTOTRANSLATE_CATCHER_PRE + "$2" + CatcherMarks.RS_AUTOTRANSLATE_CATCHER_POST + dest;
				}
			}
			else //source measure unit is after value
			{
				double value = System.Convert.ToDouble((M.Groups[1].Value.Replace(",", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator).Replace(".", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator)).Normalize(NormalizationForm.FormKC)) * scale + offset;

				if (targetInversion)
				{
					return dest + CatcherMarks.RS_AUTOTRANSLATE_CATCHER_PRE + "$5" + CatcherMarks.RS_AUTOTRANSLATE_CATCHER_POST + value.ToString(numberFormat, destCultureInfo);
				}
				else
				{
					return value.ToString(numberFormat, destCultureInfo) + CatcherMarks.RS_AUTOTRANSLATE_CATCHER_PRE + "$5" + CatcherMarks.RS_AUTOTRANSLATE_CATCHER_POST + dest;
				}
			}
		}
		/// <summary>
		/// With scale 1.8 and offset 32, a quantity of 100 becomes 212.
		/// </summary>
		public double Convert(double quantity)
		{
			return scale * quantity + offset;
		}
	}
}
