namespace LANVELIO.AI.PrimeTranslate.Models
{
	/// <summary>
	/// One expert reference file. New items start disabled, with priority zero and a null path and
	/// comment.
	/// </summary>
	internal class ExpertFileItem
	{
		private string filePath;

		private bool enabled;

		private int priority;

		private string comment;

		public string FilePath
		{
			get
			{
				return filePath;
			}
			set
			{
				filePath = value;
			}
		}

		public bool Enabled
		{
			get
			{
				return enabled;
			}
			set
			{
				enabled = value;
			}
		}

		public int Priority
		{
			get
			{
				return priority;
			}
			set
			{
				priority = value;
			}
		}

		public string Comment
		{
			get
			{
				return comment;
			}
			set
			{
				comment = value;
			}
		}
	}
}
