using System;
using Composition;

namespace CYRALOR.JUICE.Logr
{
    /// <summary>
    /// Static error log of the QA code; writes through the plug-in's Diagnostics.ILogger.
    /// </summary>
    internal static class Logger
    {
        public static void LogEx(string message, Exception ex)
        {
            AppState.Logger()?.Error(message, ex);
        }
    }
}
