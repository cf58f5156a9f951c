/*
 * Maps four log levels onto the plug-in logger, fetched from AppState on every call. Debug
 * messages go out as info prefixed with "DEBUG ", and when AppState returns no logger each call
 * does nothing.
 */
using System;
using Composition;

namespace TranslationLogging
{
    internal enum LogLevel
    {
        Debug,
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// Logger of the term lookup and export code; writes through the plug-in's Diagnostics.ILogger.
    /// </summary>
    internal class TranslationLogger
    {
        public void Log(LogLevel level, string message)
        {
            Diagnostics.ILogger logger = AppState.Logger();
            if (level == LogLevel.Error)
            {
                logger?.Error(message);
            }
            else if (level == LogLevel.Warning)
            {
                logger?.LogWarning(message);
            }
            else
            {
                logger?.LogInfo(level == LogLevel.Debug ? "DEBUG " + message : message);
            }
        }

        /// <summary>
        /// Passes the exception along with the message to the error log; this method offers no
        /// level choice.
        /// </summary>
        public void LogExtendedInformation(Exception ex, string message)
        {
            AppState.Logger()?.Error(message, ex);
        }
    }
}
