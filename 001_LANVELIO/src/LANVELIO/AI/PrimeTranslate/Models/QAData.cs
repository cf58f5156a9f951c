using System.Collections.Generic;
using Newtonsoft.Json;
using LANVELIO.AI.PrimeTranslate.Services;

namespace LANVELIO.AI.PrimeTranslate.Models
{
	/// <summary>
	/// Quality-check state of a project, read and written with Json.NET. No list is created here,
	/// so any list that is never set, or is absent from the JSON, stays null.
	/// </summary>
	internal partial class QAData
	{
		private List<string> processedFilePaths;

		private List<string> allTranslatableFiles;

		private List<string> userSelectedTranslatableFiles;

		private List<string> usedTMPaths;

		private List<string> projectTMPaths;

		private List<string> userFewshotExamplesFilePaths;

		private List<string> userModificationsFilePaths;

		private List<TMMatchItem> matchesFromExistingTms;

		private List<TMMatchItem> modificationExamples;

		private List<TMMatchItem> matchesFromPseudotm;

		private List<string> projectTermbasePaths;

		private List<string> selectedTermbasePaths;

		private List<string> activeTermbaseSelections;

		private List<ExtractedTerm> userTermsFromMultiTerm;

		private List<ExtractedTerm> userTermsFromTextFile;

		private List<ExtractedTerm> aiExtractedTerms;

		private List<ExpertFileItem> expertFiles;

		private TranslationNorms norms;

		private AIConfig aiConfiguration;

		private List<GPTModleInfo> availableAIModels;

		/// <summary>
		/// Each property passes its field straight through with no copying. Callers therefore share
		/// the stored lists and can change them in place.
		/// </summary>
		public List<string> ProcessedFilePaths
		{
			get
			{
				return processedFilePaths;
			}
			set
			{
				processedFilePaths = value;
			}
		}

		public List<string> AllTranslatableFiles
		{
			get
			{
				return allTranslatableFiles;
			}
			set
			{
				allTranslatableFiles = value;
			}
		}

		/// <summary>
		/// Left out of the JSON, so the user's file selection is not saved. It is null after
		/// loading until it is set again.
		/// </summary>
		[JsonIgnore]
		public List<string> UserSelectedTranslatableFiles
		{
			get
			{
				return userSelectedTranslatableFiles;
			}
			set
			{
				userSelectedTranslatableFiles = value;
			}
		}

		public List<string> UsedTMPaths
		{
			get
			{
				return usedTMPaths;
			}
			set
			{
				usedTMPaths = value;
			}
		}

		public List<string> ProjectTMPaths
		{
			get
			{
				return projectTMPaths;
			}
			set
			{
				projectTMPaths = value;
			}
		}

		public List<string> UserFewshotExamplesFilePaths
		{
			get
			{
				return userFewshotExamplesFilePaths;
			}
			set
			{
				userFewshotExamplesFilePaths = value;
			}
		}

		public List<string> UserModificationsFilePaths
		{
			get
			{
				return userModificationsFilePaths;
			}
			set
			{
				userModificationsFilePaths = value;
			}
		}

		public List<TMMatchItem> MatchesFromExistingTms
		{
			get
			{
				return matchesFromExistingTms;
			}
			set
			{
				matchesFromExistingTms = value;
			}
		}

		public List<TMMatchItem> ModificationExamples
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

		public List<TMMatchItem> MatchesFromPseudotm
		{
			get
			{
				return matchesFromPseudotm;
			}
			set
			{
				matchesFromPseudotm = value;
			}
		}

		public List<string> ProjectTermbasePaths
		{
			get
			{
				return projectTermbasePaths;
			}
			set
			{
				projectTermbasePaths = value;
			}
		}

		public List<string> SelectedTermbasePaths
		{
			get
			{
				return selectedTermbasePaths;
			}
			set
			{
				selectedTermbasePaths = value;
			}
		}

		public List<string> ActiveTermbaseSelections
		{
			get
			{
				return activeTermbaseSelections;
			}
			set
			{
				activeTermbaseSelections = value;
			}
		}

		public List<ExtractedTerm> UserTermsFromMultiTerm
		{
			get
			{
				return userTermsFromMultiTerm;
			}
			set
			{
				userTermsFromMultiTerm = value;
			}
		}

		public List<ExtractedTerm> UserTermsFromTextFile
		{
			get
			{
				return userTermsFromTextFile;
			}
			set
			{
				userTermsFromTextFile = value;
			}
		}

		public List<ExtractedTerm> AIExtractedTerms
		{
			get
			{
				return aiExtractedTerms;
			}
			set
			{
				aiExtractedTerms = value;
			}
		}

		public List<ExpertFileItem> ExpertFiles
		{
			get
			{
				return expertFiles;
			}
			set
			{
				expertFiles = value;
			}
		}

		public TranslationNorms Norms
		{
			get
			{
				return norms;
			}
			set
			{
				norms = value;
			}
		}

		/// <summary>
		/// When this object is present in the JSON, Json.NET builds it with the AIConfig
		/// constructor. Fields missing from the JSON then keep the 50,000-character and "Low"
		/// defaults.
		/// </summary>
		public AIConfig AIConfiguration
		{
			get
			{
				return aiConfiguration;
			}
			set
			{
				aiConfiguration = value;
			}
		}

		public List<GPTModleInfo> AvailableAIModels
		{
			get
			{
				return availableAIModels;
			}
			set
			{
				availableAIModels = value;
			}
		}
	}
}
