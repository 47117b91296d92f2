using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Forms;
using com.evritra.utilities;

namespace com.evritra.writeanywhere.Core {
	public enum RecoTriggerMode
	{
		Auto,
		Manual
	}
    
	/// <summary>
	/// Settings store these member names as strings and parse them case-insensitively. Renaming a
	/// member orphans saved values, and the first member is what a failed parse yields.
	/// </summary>
	public enum TouchMode
	{
		Pen,
		Finger,

		// Names callers use: pen-only writing (the finger does not write) ...
		PenOnly = Pen,
		PenOn = Pen,
		Stylus = Pen,
		Mouse = Pen,
		PenOrDisabled = Pen,
		FINGER_OFF = Pen,
		// ... and finger writing on.
		FINGER = Finger,
		Touch = Finger,
		Single = Finger,
		FingersOnly = Finger,
		Finger_Enabled = Finger,
		TouchMode_Finger = Finger,
		FINGER_ON = Finger
	}
    
    public enum StrokeRenderingMethod
    {
        EvritraPressure,
        EvritraSpeed,
        WindowsBezier,

        // Names callers use. Standard is the method the live ink is drawn with (pressure), so a
        // finished stroke drawn with it needs no second rendering (the view's InkRenderer).
        EVRITRA_PRESSURE = EvritraPressure,
        EVRITRA_SPEED = EvritraSpeed,
        EVRITRA_BEZIER = WindowsBezier,
        Standard = EvritraPressure
    }

    public enum WriteableIndicatorCondition
    {
        Never,
        StylusHover,
        TapToShow,
        Always,

        // Names callers use.
        HIDDEN = Never,
        OnlyWhenGloballyHovering = StylusHover,
        AllInactiveSomeVisible = TapToShow,
        WriteablesAlwaysVisible = Always,
        VISIBLE_ALLTEXTBOXES_ACTIVATEONLY = Always
    }

    public enum CommandGestureDisambiguationMode
    {
        CommandButtonOnly,
        HoldAfter,

        // Names callers use for the two halves of the hold-after mode: the gesture waits for the
        // hold (TimerDelayed) and the held stroke becomes the gesture (Lazy).
        TimerDelayed = HoldAfter,
        Lazy = HoldAfter
    }

    public enum WindowClass
    {
        None,
        Normal,
        PowerPoint,
        Outlook,
        Chrome,
        Firefox
    }
}
