using System;
using System.Windows;

namespace ReminderInbox.Classes
{
    /// <summary>
    /// Used for logging diagnostic information
    /// </summary>
    static class Diagnostic
    {
        /// <summary>
        /// The log grows for the life of the process and is never trimmed.
        /// </summary>
        static string Log = "";

        /// <summary>
        /// Adds Info to the Log
        /// </summary>
        /// <param name="Note">The Info to add</param>
        public static void AddLog(string Note)
        {
            // Each call copies the whole string, so the cost rises with log size.
            Log = Log + Note + System.Environment.NewLine;
        }

        /// <summary>
        /// Gets the log
        /// </summary>
        /// <returns>The log with Info</returns>
        public static string GetLog()
        {
            return Log;
        }
    }
}
