using System.Collections.Generic;
using Newtonsoft.Json;
using LANVELIO.AI.PrimeTranslate.Services.Analysis;
using Sdl.ProjectAutomation.Core;

namespace LANVELIO.AI.PrimeTranslate.Models
{
	/// <summary>
	/// The terminology check's part of the QA data: each segment's QA status and token, saved; the
	/// project and its target files of the pass, set when the QA data is loaded and not saved.
	/// </summary>
	internal partial class QAData
	{
		/// <summary>
		/// Keyed by file path and segment id ("path|id"), since ids restart per file. Created here
		/// because the check locks on it.
		/// </summary>
		public Dictionary<string, PrimeAIQAStatus> QAObjects { get; set; } = new Dictionary<string, PrimeAIQAStatus>();

		public Dictionary<string, string> SegmentTokens { get; set; } = new Dictionary<string, string>();

		public bool OptimizePlaceableTags { get; set; }

		[JsonIgnore]
		public IProject Project { get; set; }

		/// <summary>
		/// The project's target files by target language code.
		/// </summary>
		[JsonIgnore]
		public Dictionary<string, ProjectFile[]> TargetLanguageFiles { get; set; }

		[JsonIgnore]
		public bool IsCancelled { get; set; }
	}
}
