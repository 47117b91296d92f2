/*
 * Gives the metrics event ids and event-variable (eVar) ids names of their own. Each member takes
 * its number from the Metrics alias, so a change to a number there carries over here. The two
 * enums only rename those numbers and add none of their own.
 */
using Metrics = com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations.Metrics;

namespace com.evritra.writeit.metrics.Enums
{
    /// <summary>
    /// Event ids EventFactory sends: the numbers of ConstantsAndEnumerations.Metrics.EventID.
    /// </summary>
    public enum MetricEvent
    {
        AppStatusChange = (int)Metrics.EventID.AppStatusChange,
        MetricsStatusChange = (int)Metrics.EventID.MetricsStatusChange,
        AppSelfUpdate = (int)Metrics.EventID.SelfUpdate,
        exception = (int)Metrics.EventID.Exception,
        settings_change = (int)Metrics.EventID.SettingChange,
        insert_text = (int)Metrics.EventID.InsertText,
        insert_gesture = (int)Metrics.EventID.InsertGesture,
        object_click = (int)Metrics.EventID.ObjectClick,
        tutorial_click = (int)Metrics.EventID.TutorialClick,
        bubble_word_click = (int)Metrics.EventID.BubbleWordClick,
        AppInstalled = (int)Metrics.EventID.AppInstalled,
        canvas_action = (int)Metrics.EventID.CanvasAction,
    }

    /// <summary>
    /// Event variable (eVar) ids EventFactory sends: the numbers of
    /// ConstantsAndEnumerations.Metrics.EventVariable. The canvas launch method is the object
    /// that launched it.
    /// </summary>
    public enum EnumWAEvent
    {
        /// <summary>
        /// Member names here do not follow the Metrics names (for example, Status for AppStatus and
        /// source for AppSource). Code that matches the two enums by name instead of by number will
        /// not find these members.
        /// </summary>
        Status = (int)Metrics.EventVariable.AppStatus,
        metrics_status = (int)Metrics.EventVariable.MetricsStatus,
        self_update_version = (int)Metrics.EventVariable.SelfUpdateVersions,
        self_update_result = (int)Metrics.EventVariable.SelfUpdateResult,
        exception_info = (int)Metrics.EventVariable.ExceptionInfo,
        setting_name = (int)Metrics.EventVariable.SettingName,
        setting_value = (int)Metrics.EventVariable.SettingValue,
        source = (int)Metrics.EventVariable.AppSource,
        pen_type = (int)Metrics.EventVariable.PenType,
        host_app_name = (int)Metrics.EventVariable.HostAppName,
        gesture_type = (int)Metrics.EventVariable.GestureType,
        insert_type = (int)Metrics.EventVariable.InsertType,
        object_name = (int)Metrics.EventVariable.ObjectName,
        /// <summary>
        /// launch_method takes ObjectName's number, so it is the same value as object_name. A value
        /// holding either one prints as whichever of the two names the runtime picks, and a switch
        /// cannot have a case for both.
        /// </summary>
        launch_method = (int)Metrics.EventVariable.ObjectName,
        device_mode = (int)Metrics.EventVariable.DeviceMode,
        num_words = (int)Metrics.EventVariable.NumWords,
        bubble_selection = (int)Metrics.EventVariable.BubbleSelection,
        bubble_status = (int)Metrics.EventVariable.BubbleStatus,
        canvas_action_type = (int)Metrics.EventVariable.CanvasActionType,
    }
}
