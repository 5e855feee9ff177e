/*
 * Logs plain messages, warnings, and errors that carry an exception.
 */
using System;


namespace SelmeZa.Common.Interfaces
{
    public interface IConditionalLogger
    {
        void Log(string message);
        void LogError(Exception exception, string message);
        void LogWarning(string message);
    }
}
