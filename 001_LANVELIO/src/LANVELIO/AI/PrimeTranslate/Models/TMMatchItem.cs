namespace LANVELIO.AI.PrimeTranslate.Models
{
	/// <summary>
	/// One segment: the text to translate, its translation-memory match and where the segment came
	/// from. No defaults are set, so strings start null, numbers start at zero and CurrentStatus
	/// starts at the enum's zero value.
	/// </summary>
	internal class TMMatchItem
	{
		private string plainText2Translate;

		private string translation;

		private string matchedSourceText;

		private string matchedTargetText;

		private int matchRate;

		private string tmName;

		private string sdlXliffFilePath;

		private int segID;

		private int linkedCount;

		private ItemStatus currentStatus;

		public string PlainText2Translate
		{
			get
			{
				return plainText2Translate;
			}
			set
			{
				plainText2Translate = value;
			}
		}

		public string Translation
		{
			get
			{
				return translation;
			}
			set
			{
				translation = value;
			}
		}

		public string MatchedSourceText
		{
			get
			{
				return matchedSourceText;
			}
			set
			{
				matchedSourceText = value;
			}
		}

		public string MatchedTargetText
		{
			get
			{
				return matchedTargetText;
			}
			set
			{
				matchedTargetText = value;
			}
		}

		/// <summary>
		/// Any int is accepted; no range is enforced here.
		/// </summary>
		public int MatchRate
		{
			get
			{
				return matchRate;
			}
			set
			{
				matchRate = value;
			}
		}

		public string TMName
		{
			get
			{
				return tmName;
			}
			set
			{
				tmName = value;
			}
		}

		public string SdlXliffFilePath
		{
			get
			{
				return sdlXliffFilePath;
			}
			set
			{
				sdlXliffFilePath = value;
			}
		}

		public int SegID
		{
			get
			{
				return segID;
			}
			set
			{
				segID = value;
			}
		}

		public int LinkedCount
		{
			get
			{
				return linkedCount;
			}
			set
			{
				linkedCount = value;
			}
		}

		public ItemStatus CurrentStatus
		{
			get
			{
				return currentStatus;
			}
			set
			{
				currentStatus = value;
			}
		}
	}
}
