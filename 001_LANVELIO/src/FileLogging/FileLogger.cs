using Diagnostics;
using System;

namespace FileLogging
{
	internal class FileLogger : Diagnostics.ILogger
	{
		private readonly object syncRoot;

		private readonly string logDirectory;

		public FileLogger()
		{
			this.syncRoot = new object();
			// Entries go under the documents folder in "LANVELIO AI\Logs"; the folder is created
			// on construction if absent.
			string text = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			this.logDirectory = System.IO.Path.Combine(text, "LANVELIO AI", "Logs");
			if (!System.IO.Directory.Exists(this.logDirectory))
			{
				System.IO.Directory.CreateDirectory(this.logDirectory);
			}
		}

		public void LogInfo(string message)
		{
			this.WriteEntry("INFO", message, null);
		}

		public void LogWarning(string message)
		{
			this.WriteEntry("WARN", message, null);
		}

		public void Error(string message, System.Exception ex = null)
		{
			this.WriteEntry("ERROR", message, ex);
		}

		private void WriteEntry(string level, string message, System.Exception exception)
		{
			// One file a day; the lock keeps lines from different threads whole.
			string line = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + message + (exception != null ? System.Environment.NewLine + exception : string.Empty);
			lock (this.syncRoot)
			{
				System.IO.File.AppendAllText(System.IO.Path.Combine(this.logDirectory, System.DateTime.Now.ToString("yyyyMMdd") + ".log"), line + System.Environment.NewLine);
			}
		}
	}
}
