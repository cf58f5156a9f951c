namespace LANVELIO.AI.PrimeTranslate.Models
{
	/// <summary>
	/// Settings for one task request. Every value except RevisionTracking is a string, including
	/// Temperature, which AIConfig holds as a double. No defaults are set, so unset strings stay
	/// null and RevisionTracking stays false.
	/// </summary>
	internal class PrimeAITranslatorGPTTaskInfo
	{
		private string gptTaskType;

		private string userTerms;

		private string fewShotExamples;

		private string modificationExamples;

		private string temperature;

		private string aiModelName;

		private string thinkingLevel;

		private string userPrompt;

		private bool revisionTracking;

		private string text2Process;

		private string expertKnowledgeData;

		private string sourceLangCode;

		private string targetLangCode;

		public string GPTTaskType
		{
			get
			{
				return gptTaskType;
			}
			set
			{
				gptTaskType = value;
			}
		}

		public string UserTerms
		{
			get
			{
				return userTerms;
			}
			set
			{
				userTerms = value;
			}
		}

		public string FewShotExamples
		{
			get
			{
				return fewShotExamples;
			}
			set
			{
				fewShotExamples = value;
			}
		}

		public string ModificationExamples
		{
			get
			{
				return modificationExamples;
			}
			set
			{
				modificationExamples = value;
			}
		}

		/// <summary>
		/// Kept as text, so this class does no number parsing or range check on it.
		/// </summary>
		public string Temperature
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

		public string AIModelName
		{
			get
			{
				return aiModelName;
			}
			set
			{
				aiModelName = value;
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

		public string UserPrompt
		{
			get
			{
				return userPrompt;
			}
			set
			{
				userPrompt = value;
			}
		}

		public bool RevisionTracking
		{
			get
			{
				return revisionTracking;
			}
			set
			{
				revisionTracking = value;
			}
		}

		public string Text2Process
		{
			get
			{
				return text2Process;
			}
			set
			{
				text2Process = value;
			}
		}

		public string ExpertKnowledgeData
		{
			get
			{
				return expertKnowledgeData;
			}
			set
			{
				expertKnowledgeData = value;
			}
		}

		public string SourceLangCode
		{
			get
			{
				return sourceLangCode;
			}
			set
			{
				sourceLangCode = value;
			}
		}

		public string TargetLangCode
		{
			get
			{
				return targetLangCode;
			}
			set
			{
				targetLangCode = value;
			}
		}
	}
}
