/*
 * Plain records for proofreading revisions: one for each changed target segment, and an
 * editor-view copy that adds the rewritten target segment.
 */
using LANVELIO.AI.PrimeTranslate.Models;
using Sdl.FileTypeSupport.Framework.BilingualApi;

namespace RevisionTracking
{
	internal partial class RevisionTrackingService
	{
		internal sealed class RevisionTrackingInfo
		{
			public string SourceSegment { get; set; }

			public string RevisedSegment { get; set; }

			/// <summary>
			/// Text with deletions in del and insertions in ins markup, as BuildRevisionMarkup
			/// writes it.
			/// </summary>
			public string RevisionTrackings { get; set; }

			public string SdlXliffFilePath { get; set; }

			public string SdlXliffFileName { get; set; }

			public ItemStatus CurrentStatus { get; set; }

			public int IndexInArray { get; set; }

			public int IndexInArrayPerFile { get; set; }

			public string SegmentID { get; set; }
		}

		internal sealed class RevisionTrackingInfo4EditorView
		{
			public ItemStatus CurrentStatus { get; set; }

			public string SourceSegment { get; set; }

			public string RevisedSegment { get; set; }

			public string RevisionTrackings { get; set; }

			public string SegID { get; set; }

			public string FileID { get; set; }

			/// <summary>
			/// Newtonsoft skips this live segment object when the record is serialized to JSON.
			/// </summary>
			[Newtonsoft.Json.JsonIgnore]
			public ISegment NewTargetSegment { get; set; }
		}
	}
}
