/*
 * A WinForms control for Trados Studio that hosts a WebView2 page and tracks the active editor
 * document and its project. When the active document changes, it refreshes the current project
 * from the projects controller, re-attaches the document's segment-ready and confirmation-level
 * handlers and calls ShowRevisions. Closing a document detaches those handlers. Helpers read the
 * source and target languages, a segment's plain text, a segment's first comment marker and a
 * per-file key. Static names and flags are shared by every instance and set once in the static
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using LANVELIO.AI.PrimeTranslate;
using LANVELIO.AI.PrimeTranslate.Models;
using LANVELIO.AI.PrimeTranslate.Services;
using Sdl.Core.Globalization;
using Sdl.Desktop.IntegrationApi;
using Sdl.Desktop.IntegrationApi.Interfaces;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Sdl.FileTypeSupport.Framework.NativeApi;
using Sdl.ProjectAutomation.Core;
using Sdl.TranslationStudioAutomation.IntegrationApi;
using TranslationDtos;

namespace PrimeTranslateUi
{
	internal partial class PrimeTranslateControl : UserControl, IUIControl, IDisposable
	{
		private Dictionary<string, string> _values;

		public static new string ProductName;

		public static string SegmentLevelName;

		private TranslationBridge _translationBridge;

		internal static ServerResponse LastServerResponse;

		private static bool _isInitialized;

		private static bool _isProcessing;

		private QAData _qaData;

		private string _qaDataSource;

		private DateTime _qaDataLoadedAt;

		private IDocumentItemFactory _itemFactory;

		private IPropertiesFactory _propertiesFactory;

		private IProject _currentProject;

		private string _basePath;

		private string _dataPath;

		private readonly string _installPath;

		private IContainer components;

		private WebView2 _webView;

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// The page load starts without being awaited, while StartupAsync runs on a thread-pool
			// thread and OnLoad blocks until it completes.
			_ = ShowEditorPageAsync();
			Task.Run(async () => { await StartupAsync(); }).GetAwaiter().GetResult();
		}

		internal static string GetViewUri(string page)
		{
			return new Uri(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Web", "Views", page)).AbsoluteUri;
		}

		internal void LoadCurrentProject()
		{
			ProjectsController controller = null;
			// Any failure getting the controller is swallowed, so controller stays null and the
			// method returns without touching _currentProject.
			try
			{
				controller = Sdl.Desktop.IntegrationApi.ApplicationHost<Sdl.TranslationStudioAutomation.IntegrationApi.Internal.SdlTradosStudioApplication>.Application.GetController<ProjectsController>();
			}
			catch
			{
			}
			// When no project is open, the previously loaded project is kept rather than cleared.
			if (controller == null || controller.CurrentProject == null)
			{
				return;
			}
			this._currentProject = controller.CurrentProject;
		}

		private void OnDocumentClosed(object sender, DocumentEventArgs e)
		{
			// Each removal has its own try, so a failure detaching the first handler still lets
			// the second be detached.
			try
			{
				e.Document.ActiveSegmentContentIsReady -= new EventHandler(OnActiveSegmentContentReady);
			}
			catch
			{
			}
			try
			{
				e.Document.SegmentsConfirmationLevelChanged -= new EventHandler(OnSegmentsConfirmationLevelChanged);
			}
			catch
			{
			}
		}

		private void OnDocumentEvent(object sender, DocumentEventArgs e)
		{
		}

		internal void SubscribeDocumentEvents(IStudioDocument document)
		{
			try
			{
				// Removing before adding keeps repeated activations of the same document from
				// attaching the handler twice.
				document.ActiveSegmentContentIsReady -= new EventHandler(OnActiveSegmentContentReady);
			}
			catch (Exception)
			{
			}
			document.ActiveSegmentContentIsReady += new EventHandler(OnActiveSegmentContentReady);
			try
			{
				document.SegmentsConfirmationLevelChanged -= new EventHandler(OnSegmentsConfirmationLevelChanged);
			}
			catch (Exception)
			{
			}
			document.SegmentsConfirmationLevelChanged += new EventHandler(OnSegmentsConfirmationLevelChanged);
		}

		private void OnActiveDocumentChanged(object sender, DocumentEventArgs e)
		{
			LoadCurrentProject();
			// The project is refreshed even when no document is active, since LoadCurrentProject
			// runs before this check.
			if (e.Document == null)
			{
				return;
			}
			SubscribeDocumentEvents(e.Document);
			ShowRevisions(e.Document);
		}

		private IStudioDocument GetActiveDocument()
		{
			return Sdl.Desktop.IntegrationApi.ApplicationHost<Sdl.TranslationStudioAutomation.IntegrationApi.Internal.SdlTradosStudioApplication>.Application.GetController<EditorController>().ActiveDocument;
		}

		// Returns the source language of the document.
		public Language GetSourceLanguage(IStudioDocument document)
		{
			// A null document gives a null language instead of throwing.
			if (document == null)
			{
				return null;
			}
			return document.ActiveFileProperties.FileConversionProperties.SourceLanguage;
		}

		// Returns the target language of the document.
		public Language GetTargetLanguage(IStudioDocument document)
		{
			if (document == null)
			{
				return null;
			}
			return document.ActiveFileProperties.FileConversionProperties.TargetLanguage;
		}

		// Returns the plain-text of a segment.
		public static string GetPlainText(ISegment segment)
		{
			if (segment == null)
			{
				// A null segment yields an empty string, so callers need no null check on the
				// result.
				return string.Empty;
			}
			return new PlainTextExtractor(segment).Text();
		}

		private ICommentMarker FindCommentMarker(ISegment segment)
		{
			// Scans all nested sub-items and stops at the first comment marker; returns null if
			// the segment has none.
			ICommentMarker marker = null;
			foreach (var item in segment.AllSubItems)
			{
				marker = item as ICommentMarker;
				if (marker != null)
				{
					break;
				}
			}
			return marker;
		}

		private string BuildFileKey(ProjectFile file, string prefix)
		{
			// The key is the prefix, a hyphen, then the local path; prefix "qa" with path
			// C:\p\a.sdlxliff gives "qa-C:\p\a.sdlxliff".
			return (prefix + "-" + file.LocalFilePath);
		}

		protected override void Dispose(bool disposing)
		{
			// Child components are disposed only on an explicit Dispose, not from a finalizer;
			// base disposal runs in both cases.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		static PrimeTranslateControl()
		{
			ProductName = "LANVELIO AI PrimeTranslate";
			SegmentLevelName = "LANVELIO PrimeTranslate SEGLVL";
			LastServerResponse = null;
			// Both flags start false and, being static, are shared by all instances of the
			// control.
			_isInitialized = false;
			_isProcessing = false;
		}
	}
}
