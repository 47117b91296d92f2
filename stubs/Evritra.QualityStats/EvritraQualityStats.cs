// Stand-in for the usage-statistics client Evritra.QualityStats (the maker's library, not served),
// written from WRITEit's callers. It records every event it is given in RecordedEvents and in the
// trace output, and sends nothing anywhere.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Evritra.QualityStats
{
    public enum EventPriority
    {
        StandardPriority,
    }

    /// <summary>One event variable: its id and its value.</summary>
    public class eVarElement
    {
        public eVarElement(int id, string value)
        {
            Id = id;
            Value = value;
        }

        public int Id { get; private set; }
        public string Value { get; private set; }
    }

    /// <summary>One event as it was handed to LogEvent.</summary>
    public class RecordedEvent
    {
        public int EventId { get; set; }
        public eVarElement[] Variables { get; set; }
        public EventPriority Priority { get; set; }
        public string AppName { get; set; }
    }

    public class EvritraQualityStats
    {
        private static readonly List<RecordedEvent> _recorded = new List<RecordedEvent>();

        private readonly string _appName;

        public EvritraQualityStats(string appName, string appVersion, string appId, bool debug, object options)
        {
            _appName = appName;
        }

        /// <summary>Every event logged in this process, oldest first (a copy).</summary>
        public static List<RecordedEvent> RecordedEvents
        {
            get { lock (_recorded) { return _recorded.ToList(); } }
        }

        /// <summary>No policy switches statistics off here.</summary>
        public bool AreMetricsEnabled()
        {
            return true;
        }

        /// <summary>Records the event; nothing is sent.</summary>
        public void LogEvent(int eventId, eVarElement[] variables, EventPriority priority)
        {
            RecordedEvent recorded = new RecordedEvent { EventId = eventId, Variables = variables, Priority = priority, AppName = _appName };
            lock (_recorded)
            {
                _recorded.Add(recorded);
            }
            Trace.WriteLine(string.Format("QualityStats event {0} ({1}): {2}", eventId, priority,
                string.Join(", ", variables.Select(v => v.Id + "=" + v.Value))));
        }
    }
}
