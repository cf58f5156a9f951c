/*
 * Declares three logging levels; only Error takes an exception, which defaults to null.
 */
using System;
namespace Diagnostics
{
    internal interface ILogger
    {
        void LogInfo(string msg);
        void LogWarning(string msg);
        void Error(string message, Exception ex = null);
    }
}
