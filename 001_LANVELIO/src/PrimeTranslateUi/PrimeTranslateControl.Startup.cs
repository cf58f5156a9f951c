using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Composition;
using DisplayFiltering;
using LANVELIO.AI.PrimeTranslate.Models;
using Localization2;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using ProjectPaths;
using RevisionTracking;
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

		private TextBox _segmentText;

		private bool _pageReady;

		private string _revisionsText = string.Empty;

		public PrimeTranslateControl()
		{
			InitializeComponent();
			_installPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
		}

		private void InitializeComponent()
		{
			components = new Container();
			_webView = new WebView2 { Dock = DockStyle.Fill, Visible = false };
			_segmentText = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Text = ProductName };
			Controls.Add(_webView);
			Controls.Add(_segmentText);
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
				_segmentText.Visible = false;
				_pageReady = true;
				_webView.CoreWebView2.Navigate(GetViewUri(EditorPage) + "?lang=" + CultureHelper.GetCultureCode());
			}
			catch (Exception ex) when (ex is DllNotFoundException || ex is WebView2RuntimeNotFoundException)
			{
				AppState.Logger()?.LogWarning("WebView2 runtime not available, the editor page is not shown: " + ex.Message);
			}
		}

		/// <summary>
		/// Loads the current project and its QA data and follows the editor's documents.
		/// </summary>
		private async Task StartupAsync()
		{
			LoadCurrentProject();
			await LoadQaDataAsync();
			EditorController editor = Sdl.Desktop.IntegrationApi.ApplicationHost<Sdl.TranslationStudioAutomation.IntegrationApi.Internal.SdlTradosStudioApplication>.Application.GetController<EditorController>();
			editor.ActiveDocumentChanged += OnActiveDocumentChanged;
			editor.Closed += OnDocumentClosed;
			if (editor.ActiveDocument != null)
			{
				SubscribeDocumentEvents(editor.ActiveDocument);
				ShowRevisions(editor.ActiveDocument);
			}
			_isInitialized = true;
		}

		/// <summary>
		/// The current project's QA data through the store, loaded again when the project changed or
		/// its qadata.json was written since.
		/// </summary>
		private async Task<QAData> LoadQaDataAsync()
		{
			ProjectModel.IQaDataStore store = AppState.QaDataStore();
			if (store == null || _currentProject == null)
			{
				return _qaData;
			}
			string path = ProjectPaths2.GetQaDataPath(_currentProject);
			if (_qaData == null || _qaDataSource != path || File.GetLastWriteTime(path) > _qaDataLoadedAt)
			{
				_qaDataLoadedAt = DateTime.Now;
				_qaData = await store.LoadQaDataAsync().ConfigureAwait(false) ?? new QAData();
				_qaDataSource = path;
			}
			return _qaData;
		}

		/// <summary>
		/// Lists the document's revisions from proofreading and filters the editor to their
		/// segments; without revisions the filter is cleared.
		/// </summary>
		private void ShowRevisions(IStudioDocument document)
		{
			_itemFactory = document.ItemFactory;
			_propertiesFactory = _itemFactory.PropertiesFactory;
			List<RevisionTrackingService.RevisionTrackingInfo4EditorView> revisions = Task.Run(() => AppState.ProofreadingWorker().GetRevisionsForEditorAsync(_qaData, GetSourceLanguage(document).CultureInfo, GetTargetLanguage(document).CultureInfo, _itemFactory, _propertiesFactory, document.SegmentPairs.ToList())).GetAwaiter().GetResult();
			document.SetActiveFilter(revisions.Count > 0 ? new SegmentIdDisplayFilter(revisions.Select(r => r.SegID).ToList()) : null);
			_revisionsText = string.Concat(revisions.Select(r => "Revision #" + r.SegID + " [" + r.CurrentStatus + "]: " + r.RevisionTrackings + Environment.NewLine));
			ShowSegment(document, document.ActiveSegmentPair);
		}

		private void OnActiveSegmentContentReady(object sender, EventArgs e)
		{
			IStudioDocument document = GetActiveDocument();
			ShowSegment(document, document?.ActiveSegmentPair);
		}

		/// <summary>
		/// Shows the segment's source and target text and what the QA data holds for it: the TM
		/// matches of the segment and the terms its source contains.
		/// </summary>
		private void ShowSegment(IStudioDocument document, ISegmentPair pair)
		{
			StringBuilder text = new StringBuilder();
			if (pair != null)
			{
				string source = GetPlainText(pair.Source);
				text.AppendLine(document.ActiveFile.Name + " #" + pair.Properties.Id.Id + " (" + pair.Properties.ConfirmationLevel + ")");
				text.AppendLine(GetSourceLanguage(document).CultureInfo.Name + ": " + source);
				text.AppendLine(GetTargetLanguage(document).CultureInfo.Name + ": " + GetPlainText(pair.Target));
				QAData qaData = Task.Run(LoadQaDataAsync).GetAwaiter().GetResult();
				if (qaData != null)
				{
					foreach (TMMatchItem match in (qaData.MatchesFromExistingTms ?? new List<TMMatchItem>()).Concat(qaData.MatchesFromPseudotm ?? new List<TMMatchItem>())
						.Where(m => m.SegID.ToString() == pair.Properties.Id.Id && m.PlainText2Translate == source))
					{
						text.AppendLine("TM " + match.TMName + " " + match.MatchRate + "%: " + match.MatchedSourceText + " -> " + match.MatchedTargetText + " [" + match.CurrentStatus + "]");
					}
					foreach (ExtractedTerm term in new[] { qaData.AIExtractedTerms, qaData.UserTermsFromMultiTerm, qaData.UserTermsFromTextFile }.Where(l => l != null).SelectMany(l => l)
						.Where(t => !string.IsNullOrEmpty(t.Term) && source.IndexOf(t.Term, StringComparison.OrdinalIgnoreCase) >= 0))
					{
						text.AppendLine("Term: " + term.Term + " -> " + term.Translation + " [" + term.CurrentStatus + "]");
					}
				}
			}
			text.Append(_revisionsText);
			Action show = () =>
			{
				_segmentText.Text = text.ToString();
				if (_pageReady)
				{
					_webView.CoreWebView2.PostWebMessageAsJson(JsonConvert.SerializeObject(new { type = "activeSegment", payload = new { Text = text.ToString() } }));
				}
			};
			if (InvokeRequired)
			{
				BeginInvoke(show);
			}
			else
			{
				show();
			}
		}

		/// <summary>
		/// A segment confirmed in the editor is marked reviewed, and the QA data saved.
		/// </summary>
		private void OnSegmentsConfirmationLevelChanged(object sender, EventArgs e)
		{
			IStudioDocument document = GetActiveDocument();
			ISegmentPair pair = document?.ActiveSegmentPair;
			if (pair != null && pair.Properties.ConfirmationLevel >= ConfirmationLevel.Translated)
			{
				QAData qaData = Task.Run(LoadQaDataAsync).GetAwaiter().GetResult();
				AppState.SegmentReviewer()?.MarkSegmentReviewed(qaData, pair, _currentProject);
				if (qaData != null)
				{
					Task.Run(() => AppState.QaDataStore().SaveQaDataAsync(qaData)).GetAwaiter().GetResult();
					_qaDataLoadedAt = DateTime.Now;
				}
				ShowSegment(document, pair);
			}
		}
	}
}
