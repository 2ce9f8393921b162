/*
 * Logging facade that writes each message as its level, a space and the text through
 * Trace.WriteLine, so the output reaches any configured trace listeners.
 */
using System;
using System.Diagnostics;

namespace Dranetia.Phoenix.Common.Logging
{
    public static class Log
    {
        public static void Debug(string message) => Write("DEBUG", message);

        public static void Info(string message) => Write("INFO", message);

        /// <summary>
        /// Appends the exception's ToString after a space, and a null exception leaves only a
        /// trailing space.
        /// </summary>
        public static void Error(string message, Exception exception) => Write("ERROR", $"{message} {exception}");

        public static void DebugException(string message, Exception exception) => Write("DEBUG", $"{message} {exception}");

        public static void WarnException(Exception exception) => Write("WARN", exception.ToString());

        private static void Write(string level, string message)
        {
            Trace.WriteLine($"{level} {message}");
        }
    }
}
