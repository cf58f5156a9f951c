using System.Collections.Generic;
using Newtonsoft.Json;

namespace LANVELIO.AI.PrimeTranslate.Models
{
	/// <summary>
	/// The translation run's part of the QA data: the output switches (PDF with or without the
	/// segment cap, updated terms for a vendor), the segment pairs prepared for those outputs and
	/// the pairs and text a prompt is built from. The switches start off, so a run writes no extra
	/// output unless they are set.
	/// </summary>
	internal partial class QAData
	{
		public int tablesegmentcap { get; set; }

		public bool isgeneratepdfsnosegmentcap { get; set; }

		public bool isgeneratepdfsnotsegmentcap { get; set; }

		public bool iscopyterms { get; set; }

		public string strVendor { get; set; }

		[JsonIgnore]
		public List<KeyValuePair<string, string>> PreparedSegmentPairsList { get; set; } = new List<KeyValuePair<string, string>>();

		[JsonIgnore]
		public List<Sdl.LanguagePlatform.TranslationMemory.TranslationUnit> TMList { get; set; }

		[JsonIgnore]
		public string xmlTranslText { get; set; }

		[JsonIgnore]
		public string Text { get; set; }
	}
}
