namespace LANVELIO.AI.PrimeTranslate.Models
{
	/// <summary>
	/// Model settings for a project. New instances allow up to 50,000 characters per request and a
	/// "Low" thinking level, while the other fields start as null, zero or false.
	/// </summary>
	internal class AIConfig
	{
		private string modelName;

		private double temperature;

		private int maxCharsPerRequest;

		private string domains;

		private string userSpecifications;

		private bool isThinkingModel;

		private string thinkingLevel;

		public string ModelName
		{
			get
			{
				return modelName;
			}
			set
			{
				modelName = value;
			}
		}

		public double Temperature
		{
			get
			{
				return temperature;
			}
			set
			{
				temperature = value;
			}
		}

		public int MaxCharsPerRequest
		{
			get
			{
				return maxCharsPerRequest;
			}
			set
			{
				maxCharsPerRequest = value;
			}
		}

		public string Domains
		{
			get
			{
				return domains;
			}
			set
			{
				domains = value;
			}
		}

		public string UserSpecifications
		{
			get
			{
				return userSpecifications;
			}
			set
			{
				userSpecifications = value;
			}
		}

		public bool IsThinkingModel
		{
			get
			{
				return isThinkingModel;
			}
			set
			{
				isThinkingModel = value;
			}
		}

		public string ThinkingLevel
		{
			get
			{
				return thinkingLevel;
			}
			set
			{
				thinkingLevel = value;
			}
		}

		public AIConfig()
		{
			maxCharsPerRequest = 50000;
			thinkingLevel = "Low";
		}
	}
}
