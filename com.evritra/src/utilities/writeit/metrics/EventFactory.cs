/*
 * Turns application events into telemetry calls on an EvritraQualityStats agent. Every method
 * takes the same path: it returns at once when the agent is null, collects its string arguments as
 * eVarElement pairs keyed by an EnumWAEvent value cast to int, then passes them as an array to
 * LogEvent with a MetricEvent id cast to int and StandardPriority. The methods share no state, so
 * they may be called in any order. Values go through unchanged, so callers format them beforehand.
 */
using System;
using System.Collections.Generic;
using Evritra.QualityStats;
using System.Linq;
using com.evritra.writeit.metrics.Enums;

namespace com.evritra.utilities.writeit.metrics
{
    // The Factory class that creates the proper eVars for the EvritraQualityStats
    // object.
    public class EventFactory
    {
        internal static void LogAppInstalled(EvritraQualityStats metricAgent, string statusValue, string deviceMode)
        {
            // A null agent ends the call without logging or throwing, and every method here begins
            // with this same check.
            if (metricAgent ==  null)
            {
                return;
            }

            // Create the list to store the eVars for this object.
            List<eVarElement> list = new List<eVarElement>();

            // Add the status and device mode eVars.
            list.Add(new eVarElement((int)EnumWAEvent.Status, statusValue));
            list.Add(new eVarElement((int)EnumWAEvent.device_mode, deviceMode));

            // Log the event
            metricAgent.LogEvent(
                (int)MetricEvent.AppInstalled, // The requested event ID
                list.ToArray(), // The array of eVars
                EventPriority.StandardPriority);
        }

        /// <summary>
        /// Sends four eVars under AppStatusChange, one for each parameter, in the order status,
        /// source, pen type and device mode.
        /// </summary>
        internal static void LogAppStatusChange(EvritraQualityStats metricAgent, string statusValue, string sourceValue, string penType, string deviceMode)
        {
            if (metricAgent == null)
            {
                return;
            }

            List<eVarElement> list = new List<eVarElement>();

            list.Add(new eVarElement((int)EnumWAEvent.Status, statusValue));
            list.Add(new eVarElement((int)EnumWAEvent.source, sourceValue));
            list.Add(new eVarElement((int)EnumWAEvent.pen_type, penType));
            list.Add(new eVarElement((int)EnumWAEvent.device_mode, deviceMode));

            metricAgent.LogEvent(
                (int)MetricEvent.AppStatusChange,
                list.ToArray(),
                EventPriority.StandardPriority);
        }

        /// <summary>
        /// Its single eVar is keyed metrics_status rather than Status, which keeps this change
        /// apart from the app status values sent by LogAppStatusChange.
        /// </summary>
        internal static void LogMetricsStatusChange(EvritraQualityStats metricAgent, string statusValue)
        {
            if (metricAgent == null)
            {
                return;
            }

            List<eVarElement> list = new List<eVarElement>();

            list.Add(new eVarElement((int)EnumWAEvent.metrics_status, statusValue));

            metricAgent.LogEvent(
                (int)MetricEvent.MetricsStatusChange,
                list.ToArray(),
                EventPriority.StandardPriority);
        }

        /// <summary>
        /// Both strings are sent as given, so the caller must already have put the version text it
        /// wants recorded into selfUpdateVersions; the event id is AppSelfUpdate.
        /// </summary>
        internal static void LogSelfUpdate(EvritraQualityStats metricAgent,
                                                string selfUpdateVersions,
                                                string selfUpdateResult)
        {
            if (metricAgent == null)
            {
                return;
            }

            List<eVarElement> list = new List<eVarElement>();

            list.Add(new eVarElement((int)EnumWAEvent.self_update_version, selfUpdateVersions));
            list.Add(new eVarElement((int)EnumWAEvent.self_update_result, selfUpdateResult));

            metricAgent.LogEvent(
                (int)MetricEvent.AppSelfUpdate,
                list.ToArray(),
                EventPriority.StandardPriority);
        }

        /// <summary>
        /// exceptionInfo goes out as one eVar with no trimming or formatting, so the caller decides
        /// how much exception text is logged.
        /// </summary>
        internal static void LogException(EvritraQualityStats metricAgent, string exceptionInfo)
        {
            if (metricAgent == null)
            {
                return;
            }

            List<eVarElement> list = new List<eVarElement>();
            list.Add(new eVarElement((int)EnumWAEvent.exception_info, exceptionInfo));

            metricAgent.LogEvent(
                (int)MetricEvent.exception,
                list.ToArray(),
                EventPriority.StandardPriority);
        }

        /// <summary>
        /// Sends the setting name, the setting value and the device mode under settings_change;
        /// LogPenMenuClick builds the same three eVars with the same event id.
        /// </summary>
        internal static void LogSettingChange(EvritraQualityStats metricAgent, string settingName, string settingValue, string deviceMode)
        {
            if (metricAgent == null)
            {
                return;
            }

            List<eVarElement> list = new List<eVarElement>();
            list.Add(new eVarElement((int)EnumWAEvent.setting_name, settingName));
            list.Add(new eVarElement((int)EnumWAEvent.setting_value, settingValue));
            list.Add(new eVarElement((int)EnumWAEvent.device_mode, deviceMode));

            metricAgent.LogEvent(
                (int)MetricEvent.settings_change,
                list.ToArray(),
                EventPriority.StandardPriority);
        }

        /// <summary>
        /// Sends five eVars, the most of any method here; numWords is a string, so a count of 12
        /// must be passed as "12".
        /// </summary>
        internal static void LogInsertText(EvritraQualityStats metricAgent, string hostAppName, string insertType, string deviceMode, string numWords, string bubbleStatus)
        {
            if (metricAgent == null)
            {
                return;
            }

            List<eVarElement> list = new List<eVarElement>();
            list.Add(new eVarElement((int)EnumWAEvent.host_app_name, hostAppName));
            list.Add(new eVarElement((int)EnumWAEvent.insert_type, insertType));
            list.Add(new eVarElement((int)EnumWAEvent.device_mode, deviceMode));
            list.Add(new eVarElement((int)EnumWAEvent.num_words, numWords));
            list.Add(new eVarElement((int)EnumWAEvent.bubble_status, bubbleStatus));

            metricAgent.LogEvent(
                (int)MetricEvent.insert_text,
                list.ToArray(),
                EventPriority.StandardPriority);
        }

        /// <summary>
        /// Uses the same host app and device mode keys as LogInsertText, with gesture_type in place
        /// of the text details, under insert_gesture.
        /// </summary>
        internal static void LogInsertGesture(EvritraQualityStats metricAgent, string hostAppName, string gestureType, string deviceMode)
        {
            if (metricAgent == null)
            {
                return;
            }

            List<eVarElement> list = new List<eVarElement>();
            list.Add(new eVarElement((int)EnumWAEvent.host_app_name, hostAppName));
            list.Add(new eVarElement((int)EnumWAEvent.gesture_type, gestureType));
            list.Add(new eVarElement((int)EnumWAEvent.device_mode, deviceMode));

            metricAgent.LogEvent(
                (int)MetricEvent.insert_gesture,
                list.ToArray(),
                EventPriority.StandardPriority);
        }

        /// <summary>
        /// Sends the object name and the device mode under object_click; LogTutorialClick reuses
        /// the object_name key without a device mode under its own event id.
        /// </summary>
        internal static void LogObjectClick(EvritraQualityStats metricAgent, string objectName, string deviceMode)
        {
            if (metricAgent == null)
            {
                return;
            }

            List<eVarElement> list = new List<eVarElement>();
            list.Add(new eVarElement((int)EnumWAEvent.object_name, objectName));
            list.Add(new eVarElement((int)EnumWAEvent.device_mode, deviceMode));

            metricAgent.LogEvent(
                (int)MetricEvent.object_click,
                list.ToArray(),
                EventPriority.StandardPriority);
        }

        /// <summary>
        /// Its output matches LogSettingChange exactly: the same three eVars in the same order and
        /// the same settings_change id, so a pen menu click cannot be told apart by event id alone.
        /// </summary>
        internal static void LogPenMenuClick(EvritraQualityStats metricAgent, string settingName, string settingValue, string deviceMode)
        {
            if (metricAgent == null)
            {
                return;
            }

            List<eVarElement> list = new List<eVarElement>();
            list.Add(new eVarElement((int)EnumWAEvent.setting_name, settingName));
            list.Add(new eVarElement((int)EnumWAEvent.setting_value, settingValue));
            list.Add(new eVarElement((int)EnumWAEvent.device_mode, deviceMode));

            metricAgent.LogEvent(
                (int)MetricEvent.settings_change,
                list.ToArray(),
                EventPriority.StandardPriority);
        }

        /// <summary>
        /// Sends only the name of the clicked object, with no device mode attached.
        /// </summary>
        internal static void LogTutorialClick(EvritraQualityStats metricAgent, string objectName)
        {
            if (metricAgent == null)
            {
                return;
            }

            List<eVarElement> list = new List<eVarElement>();
            list.Add(new eVarElement((int)EnumWAEvent.object_name, objectName));

            metricAgent.LogEvent(
                (int)MetricEvent.tutorial_click,
                list.ToArray(),
                EventPriority.StandardPriority);
        }
        /// <summary>
        /// Records which bubble entry was chosen as one bubble_selection eVar under
        /// bubble_word_click.
        /// </summary>
        internal static void LogBubbleWordClick(EvritraQualityStats metricAgent, string bubbleSelection)
        {
            if (metricAgent == null)
            {
                return;
            }

            List<eVarElement> list = new List<eVarElement>();
            list.Add(new eVarElement((int)EnumWAEvent.bubble_selection, bubbleSelection));

            metricAgent.LogEvent(
                (int)MetricEvent.bubble_word_click,
                list.ToArray(),
                EventPriority.StandardPriority);
        }

        /// <summary>
        /// Sends four eVars under canvas_action.
        /// </summary>
        internal static void LogCanvasAction(EvritraQualityStats metricAgent, String launchMethod, String canvasActionType, String deviceMode, String hostAppName)
        {
            if (metricAgent == null)
            {
                return;
            }

            List<eVarElement> list = new List<eVarElement>();
            list.Add(new eVarElement((int)EnumWAEvent.launch_method, launchMethod));
            // The list order differs from the parameter order, because the device mode is added
            // before the canvas action type.
            list.Add(new eVarElement((int)EnumWAEvent.device_mode, deviceMode));
            list.Add(new eVarElement((int)EnumWAEvent.canvas_action_type, canvasActionType));
            list.Add(new eVarElement((int)EnumWAEvent.host_app_name, hostAppName));

            metricAgent.LogEvent(
                (int)MetricEvent.canvas_action,
                list.ToArray(),
                EventPriority.StandardPriority);
        }
    }
}
