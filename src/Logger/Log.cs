/*
 * Writes log lines to standard error. Each level method passes its level tag to one private Write.
 * Because no level is filtered, DEBUG lines are written as well. The exception message has its
 * newlines replaced with spaces, so an exception cannot split an entry. A newline in the message
 * itself is kept.
 */
using System;

namespace Encore.Logger
{
    /// <summary>
    /// Writes one line a message to standard error: level, type name, message, exception.
    /// </summary>
    public static class Log
    {
        public static void LogDebug(string message, Type type)
        {
            Write("DEBUG", message, null, type);
        }

        public static void LogWarn(string message, Type type)
        {
            Write("WARN", message, null, type);
        }

        public static void LogError(string message, Type type)
        {
            Write("ERROR", message, null, type);
        }

        public static void LogError(string message, System.Exception ex, Type type)
        {
            Write("ERROR", message, ex, type);
        }

        private static void Write(string level, string message, System.Exception ex, Type type)
        {
            // A null type leaves the name empty. For example, LogError("Import failed", ex,
            // typeof(Log)), where ex is an InvalidOperationException with the message "Bad state",
            // writes "ERROR Encore.Logger.Log: Import failed InvalidOperationException: Bad
            // state".
            string line = level + " " + (type == null ? "" : type.FullName) + ": " + message;
            if (ex != null)
            {
                line += " " + ex.GetType().Name + ": " + ex.Message.Replace(Environment.NewLine, " ");
            }
            Console.Error.WriteLine(line);
        }
    }
}
