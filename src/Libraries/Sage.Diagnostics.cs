using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace Sage.Diagnostics
{
    /// <summary>
    /// Event log sources and the event logs' overflow policy.
    /// </summary>
    public static class EventLogger
    {
        /// <summary>
        /// Determines whether the source is registered, in <paramref name="logName"/> or in
        /// another log; <see cref="LogNameFromSourceName"/> tells which.
        /// </summary>
        public static bool EventLogSourceExists(string logName, string sourceName)
        {
            return EventLog.SourceExists(sourceName);
        }

        /// <summary>
        /// Gets the name of the log that the source is registered in.
        /// </summary>
        public static string LogNameFromSourceName(string sourceName)
        {
            return EventLog.LogNameFromSourceName(sourceName, ".");
        }

        /// <summary>
        /// Registers the source in the log; a source registered in another log is moved.
        /// </summary>
        public static void CreateEventLogSource(string logName, string sourceName)
        {
            if (EventLog.SourceExists(sourceName))
            {
                if (LogNameFromSourceName(sourceName) == logName)
                {
                    return;
                }

                EventLog.DeleteEventSource(sourceName);
            }

            EventLog.CreateEventSource(sourceName, logName);
        }

        /// <summary>
        /// Sets the log's overflow policy, its Retention value: 0 overwrites events as
        /// needed, -1 never overwrites.
        /// </summary>
        public static void SetOverflowPolicy(bool overwriteAsNeeded, string logName)
        {
            using (RegistryKey logKey = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\EventLog\" + logName))
            {
                logKey.SetValue("Retention", overwriteAsNeeded ? 0 : -1, RegistryValueKind.DWord);
            }
        }
    }
}
