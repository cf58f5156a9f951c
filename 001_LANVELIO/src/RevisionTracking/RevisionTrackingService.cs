/*
 * Holds the state of a proofreading workflow service: shared static counters, regexes for the
 * segment markup tag built once in the static constructor, per-file change statistics, and
 * revision lists at current, file and batch scope. Its helper methods test segments for text and
 * build QA context from the stored language pair.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Diagnostics;
using GptTaskExecution;
using Networking;
using ProjectTools;
using LANVELIO.AI.PrimeTranslate.Models;
using LANVELIO.AI.PrimeTranslate.Services.Translation;
using Sdl.Core.Globalization;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Sdl.FileTypeSupport.Framework.NativeApi;
using Sdl.ProjectAutomation.FileBased;
using TranslationDtos;
using TranslationSync;

namespace RevisionTracking
{
    internal partial class RevisionTrackingService : ProofreadingWorkflow.IProofreadingWorkflow
	{
		public static int ProcessedCount;

		public static int FailedCount;

		private TranslationSyncHandler syncHandler;

		private readonly ITranslationClient translationClient;

		private readonly IProjectEventSource projectEventSource;

		private readonly ILogger logger;

		private TranslationBridge.ProofreadingStartPayload startPayload;

		private Language sourceLanguage;

		private Language targetLanguage;

		public static string MarkupTagName;

		private static readonly string secretKey;

		public static string TagPattern;

		public static readonly Regex TagRegex;

		/// <summary>
		/// Returns true when the segment is null or none of the items it enumerates is text with
		/// non-whitespace content, so a segment holding only tags or spaces counts as empty.
		/// </summary>
		private bool IsSegmentEmpty(ISegment segment)
		{
			if (segment != null && segment.Any((IAbstractMarkupData item) => item is IText text && !string.IsNullOrWhiteSpace(text.Properties.Text)))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Uses the stored source and target cultures, so both languages must be set before this is
		/// called.
		/// </summary>
		private string GetQaContext(QAData qaData)
		{
			return new ProjectSetup().PrepareProject(qaData, sourceLanguage.CultureInfo, targetLanguage.CultureInfo);
		}

		static RevisionTrackingService()
		{
			ProcessedCount = 0;
			FailedCount = 0;
			MarkupTagName = SegmentTagging2.SegmentTagger.MarkupTagName;
			secretKey = "YOUR_SECRET_KEY";
			// The three alternatives match an opening tag, a closing tag (spaces allowed around
			// the slash) and a self-closing tag; the lazy .*? stops at the first closing bracket.
			TagPattern = "(<\\s*" + MarkupTagName + ".*?\\>)|(<\\s*\\/\\s*" + MarkupTagName + ".*?\\>)|(\\<\\s*" + MarkupTagName + ".*?/\\s*\\>)";
			TagRegex = new Regex(TagPattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
			// Tags are tried first, so a whole tag stays one token instead of being split into
			// word, space and punctuation tokens.
			TokenRegex = new Regex(TagPattern + "|\\w+|\\s+|[^\\w\\s]", RegexOptions.IgnoreCase);
		}

		private readonly Dictionary<string, FileChangeStatistics> fileStatistics;

		private List<RevisionTrackingInfo> currentRevisions;

		private List<RevisionTrackingInfo> fileRevisions;

		private List<RevisionTrackingInfo> batchRevisions;

		private TranslationBridge bridge;

		public RevisionTrackingService(ITranslationClient translationClient, IProjectEventSource projectEventSource, ILogger logger)
		{
			this.translationClient = translationClient;
			this.projectEventSource = projectEventSource;
			this.logger = logger;
			// File keys that differ only in case share one entry.
			this.fileStatistics = new Dictionary<string, FileChangeStatistics>(StringComparer.OrdinalIgnoreCase);
			this.currentRevisions = new List<RevisionTrackingInfo>();
			this.fileRevisions = new List<RevisionTrackingInfo>();
			this.batchRevisions = new List<RevisionTrackingInfo>();
		}

		internal sealed class FileChangeStatistics
        {
            public int ModifiedSegmentCount { get; set; } = 0;
            /// <summary>
            /// A repeated segment id, in any case, is stored only once.
            /// </summary>
            public HashSet<string> SegmentIds { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }
	}
}
