using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.WinForms;
using LANVELIO.AI.PrimeTranslate.Services.Export;
using Sdl.ProjectAutomation.Core;
using Sdl.ProjectAutomation.FileBased;

namespace BilingualDocs
{
	internal sealed partial class BilingualDocExporter : ExportWorkflow.IExportWorkflow
	{
		private sealed class GeneratedBilingualDocItem
		{
			public string SourceDocPath { get; set; }

			public string TargetDocPath { get; set; }

			public string BilingualDocPath { get; set; }

			public DateTime CreatedOn { get; set; }
		}

		public static int ExportCounter;

		public static int ExportTotal;

		private readonly Networking.IProjectEventSource _projectEvents;

		private readonly BilingualExport2.IBilingualExporter _bilingualExporter;

		private readonly Diagnostics.ILogger _logger;

		private WebView2 _webView;

		private readonly List<GeneratedBilingualDocItem> _generatedDocs;

		private System.Windows.Forms.Timer _pollTimer;

		private char _separatorChar;

		private static List<GPTFileDetailsClient> _pendingJobs;

		private BilingualExportOptions _currentOptions;

		private TranslationDtos.TranslationBridge _translationBridge;

		private readonly string _workingFolder;

		public void SetProgressReporter(TranslationDtos.TranslationBridge bridge)
		{
			this._translationBridge = bridge;
		}

		private string EnsureBilingualDocsFolder(FileBasedProject project)
		{
			// GetDirectoryName returns null for a root path, so the project path itself is used.
			string text = Path.Combine(Path.GetDirectoryName(project.FilePath) ?? project.FilePath, "LANVELIO Bilingual Docs");
			if (!Directory.Exists(text))
			{
				Directory.CreateDirectory(text);
			}
			return text;
		}

		private int GetSourceCharacterCount(FileBasedProject project, string filePath)
		{
			try
			{
				// Matching is by file name only, case-sensitive, and the first match wins.
				ProjectFile sourceFile = Enumerable.FirstOrDefault(project.GetSourceLanguageFiles(), (ProjectFile pf) => Path.GetFileName(pf.LocalFilePath).Equals(Path.GetFileName(filePath), StringComparison.Ordinal));
				if (sourceFile != null)
				{
					return sourceFile.AnalysisStatistics.Total.Characters;
				}
			}
			catch (Exception)
			{
			}
			// Reached when no file matches or reading statistics throws.
			return 0;
		}

		private bool IsPendingJob(string path)
		{
			try
			{
				// Any exception, including a null list, counts as not pending.
				foreach (GPTFileDetailsClient job in BilingualDocExporter._pendingJobs)
				{
					if (job.SourceFilePath == path)
					{
						return true;
					}
				}
			}
			catch (Exception)
			{
			}
			return false;
		}

		private Task RunOnUiThreadAsync(Func<Task> action)
		{
			// With no view or a disposed one, the work is skipped and a completed task is
			// returned.
			if (this._webView == null || this._webView.IsDisposed)
			{
				return Task.CompletedTask;
			}
			if (this._webView.InvokeRequired)
			{
				// Control.Invoke runs the delegate on the UI thread and returns once it has
				// started the task; the returned Task is what callers await for completion.
				return (Task)this._webView.Invoke(action);
			}
			return action();
		}

		private string GetFallbackSourceValue()
		{
			return "NONE";
		}

		private string GetFallbackTargetValue()
		{
			return "NONE";
		}
	}
}
