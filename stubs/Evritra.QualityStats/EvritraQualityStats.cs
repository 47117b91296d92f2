// Stand-in for the usage-statistics client Evritra.QualityStats (the maker's library, not served),
// written from WRITEit's callers. It records every event it is given in RecordedEvents and in the
// trace output, and sends nothing anywhere. AreMetricsEnabled reads the policy that switches the
// statistics off.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Win32;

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

        /// <summary>
        /// False while a policy switches the statistics off: Metrics\IsEnabled false (or 0) under
        /// HKCU\Software\Policies\Evritra\&lt;app name&gt;, where the program's policy settings
        /// stand. Without such a policy, or without a registry to read, they are allowed.
        /// </summary>
        public bool AreMetricsEnabled()
        {
            try
            {
                using (RegistryKey policy = Registry.CurrentUser.OpenSubKey(@"Software\Policies\Evritra\" + _appName + @"\Metrics"))
                {
                    object value = policy == null ? null : policy.GetValue("IsEnabled");
                    if (value is int number)
                        return number != 0;
                    if (value is string text && bool.TryParse(text.Trim(), out bool enabled))
                        return enabled;
                }
            }
            catch (Exception)
            {
            }
            return true;
        }

        /// <summary>Records the event; nothing is sent.</summary>
        public void LogEvent(int eventId, eVarElement[] variables, EventPriority priority)
        {
            RecordedEvent recorded = new RecordedEvent { EventId = eventId, Variables = variables };
            lock (_recorded)
            {
                _recorded.Add(recorded);
            }
            Trace.WriteLine(string.Format("QualityStats event {0} ({1}): {2}", eventId, priority,
                string.Join(", ", variables.Select(v => v.Id + "=" + v.Value))));
        }
    }
}
