/*
 * Forwards every IConditionalLogger call to FileLogger.Log with no level marker; errors add the
 * exception's text after the message.
 */
using System;
using SelmeZa.Common.Interfaces;
using SelmeZa.Installer.Helpers;

namespace SelmeZa.Common.Helpers
{
    public class ConditionalLogger : IConditionalLogger
    {
        public void Log(string message) => FileLogger.Log(message);

        public void LogError(Exception exception, string message) => FileLogger.Log($"{message}. Error => {exception}");

        public void LogWarning(string message) => FileLogger.Log(message);
    }
}
