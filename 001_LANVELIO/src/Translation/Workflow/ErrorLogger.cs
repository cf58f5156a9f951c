using Composition;

namespace Translation.Workflow
{
    /// <summary>
    /// Trace log of the translation worker; writes through the plug-in's Diagnostics.ILogger.
    /// </summary>
    internal static class ErrorLogger
    {
        public static void LogMessage(string message)
        {
            AppState.Logger()?.LogInfo(message);
        }
    }
}
