/*
 * Reads this service's own entries back from the local Application event log, opened with the
 * source name Logger supplies. It returns the entries with the INITIAL event ID from the last 60
 * days, newest first.
 */
using Intel.DigitalFence;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Intel.DigitalFenceService
{
    class EventViewReader
    {
        private const string LOCAL_MACHINE = ".";
        private const string LOG_NAME = "application";

        private EventLog appLog;

        public EventViewReader()
        {
            appLog = new EventLog(LOG_NAME, LOCAL_MACHINE, Logger.GetSourceDescription());
        }

        private List<EventLogEntry> GetLogs(int daysAgo, LoggerEvent eventID)
        {

            EventLogEntryCollection res = this.appLog.Entries;

            // Copied into an array so the query runs over a fixed snapshot rather than the live
            // entry collection.
            EventLogEntry[] entries = new EventLogEntry[res.Count];
            res.CopyTo(entries, 0);

            IQueryable<EventLogEntry> ent = entries.AsQueryable();

            // An entry qualifies when it was written no earlier than daysAgo days before now and
            // its InstanceId equals the event ID. With daysAgo at 60, an entry from 61 days ago is
            // dropped.
            var query = from x in ent
                        where x.TimeGenerated >= DateTime.Now.AddDays(- daysAgo) &&
                        x.InstanceId == (int)eventID
                        orderby x.TimeGenerated descending
                        select x;
            return query.ToList();
        }
        
        public List<EventLogEntry> GetRequiredAppLogs()
        {
            return GetLogs(60, LoggerEvent.INITIAL);
        }
    }
}
