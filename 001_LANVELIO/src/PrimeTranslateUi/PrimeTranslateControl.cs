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

		protected override void OnLoad(EventArgs a)
		{
			base.OnLoad(a);
			_ = ShowEditorPageAsync();
			// Startup runs on the thread pool so its awaits never need to resume on the UI thread,
			// which stays blocked here until startup completes.
			Task.Run(async () => { await StartupAsync(); }).GetAwaiter().GetResult();
		}

		internal static string GetViewUri(string a)
		{
			// Builds a file URI, e.g. "a b.html" in the assembly folder becomes
			// ".../Web/Views/a%20b.html".
			return new Uri(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Web", "Views", a)).AbsoluteUri;
		}

		internal void LoadCurrentProject()
		{
			ProjectsController a = null;
			try
			{
				a = Sdl.Desktop.IntegrationApi.ApplicationHost<Sdl.TranslationStudioAutomation.IntegrationApi.Internal.SdlTradosStudioApplication>.Application.GetController<ProjectsController>();
			}
			catch
			{
			}
			// Without a controller or open project, the previously stored project is kept.
			if (a == null || a.CurrentProject == null)
			{
				return;
			}
			this._currentProject = a.CurrentProject;
		}

		private void OnDocumentClosed(object a, DocumentEventArgs c)
		{
			try
			{
				// Removal matches by method and instance, so a fresh delegate detaches the one
				// added in SubscribeDocumentEvents.
				c.Document.ActiveSegmentContentIsReady -= new EventHandler(OnActiveSegmentContentReady);
			}
			catch
			{
			}
			try
			{
				c.Document.SegmentsConfirmationLevelChanged -= new EventHandler(OnSegmentsConfirmationLevelChanged);
			}
			catch
			{
			}
		}

		private void OnDocumentEvent(object a, DocumentEventArgs c)
		{
		}

		internal void SubscribeDocumentEvents(IStudioDocument a)
		{
			try
			{
				// Detaching first keeps a document that becomes active again from getting the
				// handler twice. A new delegate for the same method and instance compares equal,
				// so this removes the earlier one.
				a.ActiveSegmentContentIsReady -= new EventHandler(OnActiveSegmentContentReady);
			}
			catch (Exception)
			{
			}
			a.ActiveSegmentContentIsReady += new EventHandler(OnActiveSegmentContentReady);
			try
			{
				a.SegmentsConfirmationLevelChanged -= new EventHandler(OnSegmentsConfirmationLevelChanged);
			}
			catch (Exception)
			{
			}
			a.SegmentsConfirmationLevelChanged += new EventHandler(OnSegmentsConfirmationLevelChanged);
		}

		private void OnActiveDocumentChanged(object a, DocumentEventArgs c)
		{
			LoadCurrentProject();
			// A null document means none is active, so only the first step runs.
			if (c.Document == null)
			{
				return;
			}
			SubscribeDocumentEvents(c.Document);
			ShowRevisions(c.Document);
		}

		private IStudioDocument GetActiveDocument()
		{
			return Sdl.Desktop.IntegrationApi.ApplicationHost<Sdl.TranslationStudioAutomation.IntegrationApi.Internal.SdlTradosStudioApplication>.Application.GetController<EditorController>().ActiveDocument;
		}

		// Returns the source language of the document.
		public Language GetSourceLanguage(IStudioDocument a)
		{
			if (a == null)
			{
				return null;
			}
			return a.ActiveFileProperties.FileConversionProperties.SourceLanguage;
		}

		// Returns the target language of the document.
		public Language GetTargetLanguage(IStudioDocument a)
		{
			if (a == null)
			{
				return null;
			}
			return a.ActiveFileProperties.FileConversionProperties.TargetLanguage;
		}

		// Returns the plain-text of a segment.
		public static string GetPlainText(ISegment a)
		{
			if (a == null)
			{
				// A null segment yields an empty string, never null.
				return string.Empty;
			}
			return new PlainTextExtractor(a).Text();
		}

		private ICommentMarker FindCommentMarker(ISegment a)
		{
			ICommentMarker c = null;
			// Takes the first comment marker in AllSubItems order, or null if there is none. The
			// segment must not be null.
			foreach (var f in a.AllSubItems)
			{
				c = f as ICommentMarker;
				if (c != null)
				{
					break;
				}
			}
			return c;
		}

		private string BuildFileKey(ProjectFile a, string c)
		{
			// For example, "x" and "C:\p\f.sdlxliff" give "x-C:\p\f.sdlxliff".
			return (c + "-" + a.LocalFilePath);
		}

		protected override void Dispose(bool a)
		{
			if (a && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(a);
		}

		static PrimeTranslateControl()
		{
			ProductName = "LANVELIO AI PrimeTranslate";
			SegmentLevelName = "LANVELIO PrimeTranslate SEGLVL";
			LastServerResponse = null;
			_isInitialized = false;
			_isProcessing = false;
		}
	}
}
