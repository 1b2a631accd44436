/*
 * Writes the service's information and error messages to the Windows Application event log under
 * one fixed source, and registers that source the first time it is missing.
 */
using System.Diagnostics;
using Intel.DigitalFence;

namespace Intel.DigitalFenceService
{
    /// <summary>
    /// Writes the service's messages to the Application log under the service's source.
    /// </summary>
    public static class Logger
    {
        private const string SOURCE = "Intel® Enterprise Digital Fence";
        private const string LOG_NAME = "Application";

        public static string GetSourceDescription()
        {
            return SOURCE;
        }

        /// <summary>
        /// Messages written without an explicit event id use LoggerEvent.INITIAL, and so does every
        /// error.
        /// </summary>
        public static void WriteInformationToEventViewer(string message, int eventId = (int)LoggerEvent.INITIAL)
        {
            Write(message, EventLogEntryType.Information, eventId);
        }

        public static void WriteErrorToEventViewer(string message)
        {
            Write(message, EventLogEntryType.Error, (int)LoggerEvent.INITIAL);
        }

        private static void Write(string message, EventLogEntryType type, int eventId)
        {
            // The check runs before every write; creating an event source needs administrative
            // rights, so a process without them fails here when the source is missing.
            if (!EventLog.SourceExists(SOURCE))
            {
                EventLog.CreateEventSource(SOURCE, LOG_NAME);
            }
            EventLog.WriteEntry(SOURCE, message, type, eventId);
        }
    }
}
