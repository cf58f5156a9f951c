using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Composition;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Sdl.Core.Globalization;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Sdl.TranslationStudioAutomation.IntegrationApi;
using WebViewPages;

namespace PrimeTranslateUi
{
	/// <summary>
	/// Start of the editor pane: its controls, the current project, the editor's document events,
	/// and the active segment's text.
	/// </summary>
	internal partial class PrimeTranslateControl
	{
		public const string EditorPage = "editor.html";

		private Label _segmentLabel;

		public PrimeTranslateControl()
		{
			InitializeComponent();
			_installPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
		}

		private void InitializeComponent()
		{
			components = new Container();
			_webView = new WebView2 { Dock = DockStyle.Fill, Visible = false };
			_segmentLabel = new Label { Dock = DockStyle.Top, Height = 24, Text = ProductName };
			Controls.Add(_webView);
			Controls.Add(_segmentLabel);
		}

		/// <summary>
		/// Shows the pane's page where the WebView2 runtime is present.
		/// </summary>
		internal async Task ShowEditorPageAsync()
		{
			try
			{
				await new WebViewLoader(_webView).InitializeAsync();
				_webView.Visible = true;
				_webView.CoreWebView2.Navigate(GetViewUri(EditorPage));
			}
			catch (Exception ex) when (ex is DllNotFoundException || ex is WebView2RuntimeNotFoundException)
			{
				AppState.ActiveTranslator()?.LogWarning("WebView2 runtime not available, the editor page is not shown: " + ex.Message);
			}
		}

		/// <summary>
		/// Loads the current project and its QA data and follows the editor's documents.
		/// </summary>
		private async Task StartupAsync()
		{
			SingletonHolder084.Invoke(this, SingletonHolder084.Instance084);
			_qaData = AppState.ProjectTasks?.GetQaData();
			_qaDataLoadedAt = DateTime.Now;
			EditorController editor = Sdl.Desktop.IntegrationApi.ApplicationHost<Sdl.TranslationStudioAutomation.IntegrationApi.Internal.SdlTradosStudioApplication>.Application.GetController<EditorController>();
			editor.ActiveDocumentChanged += OnActiveDocumentChanged;
			editor.Closed += OnDocumentClosed;
			if (editor.ActiveDocument != null)
			{
				StateHolder125.Invoke(this, editor.ActiveDocument, StateHolder125.Instance);
			}
			_isInitialized = true;
		}

		private void OnActiveSegmentContentReady(object sender, EventArgs e)
		{
			ISegmentPair pair = GetActiveDocument()?.ActiveSegmentPair;
			string text = pair == null ? string.Empty : GetPlainText(pair.Source);
			if (InvokeRequired)
			{
				BeginInvoke(new Action(() => _segmentLabel.Text = text));
			}
			else
			{
				_segmentLabel.Text = text;
			}
		}

		/// <summary>
		/// A segment confirmed in the editor is marked reviewed.
		/// </summary>
		private void OnSegmentsConfirmationLevelChanged(object sender, EventArgs e)
		{
			ISegmentPair pair = GetActiveDocument()?.ActiveSegmentPair;
			if (pair != null && pair.Properties.ConfirmationLevel >= ConfirmationLevel.Translated)
			{
				AppState.ProxySettings()?.MarkSegmentReviewed(_qaData, pair, _currentProject);
			}
		}
	}

	/// <summary>
	/// Stands for PrimeTranslateControl.ShowEditorPageAsync, started when the pane loads.
	/// </summary>
	internal static class SingletonHolder167
	{
		public static void Instance(PrimeTranslateControl control)
		{
			_ = control.ShowEditorPageAsync();
		}

		public static void Invoke(PrimeTranslateControl control, Action<PrimeTranslateControl> member)
		{
			member(control);
		}
	}

	/// <summary>
	/// Stands for PrimeTranslateControl.LoadCurrentProject.
	/// </summary>
	internal static class SingletonHolder084
	{
		public static void Instance084(PrimeTranslateControl control)
		{
			control.LoadCurrentProject();
		}

		public static void Invoke(PrimeTranslateControl control, Action<PrimeTranslateControl> member)
		{
			member(control);
		}
	}

	/// <summary>
	/// Stands for PrimeTranslateControl.SubscribeDocumentEvents.
	/// </summary>
	internal static class StateHolder125
	{
		public static void Instance(PrimeTranslateControl control, IStudioDocument document)
		{
			control.SubscribeDocumentEvents(document);
		}

		public static void Invoke(PrimeTranslateControl control, IStudioDocument document, Action<PrimeTranslateControl, IStudioDocument> member)
		{
			member(control, document);
		}
	}
}
