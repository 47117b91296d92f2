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
		Finger
	}
    
    public enum StrokeRenderingMethod
    {
        EvritraPressure,
        EvritraSpeed,
        WindowsBezier
    }

    public enum WriteableIndicatorCondition
    {
        Never,
        StylusHover,
        TapToShow,
        Always
    }

    public enum CommandGestureDisambiguationMode
    {
        CommandButtonOnly,
        HoldAfter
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
