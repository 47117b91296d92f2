/*
 * Two-value switch, On or Off, for the realtime text setting.
 */
namespace com.evritra.writeanywhere.Settings
{
    public enum RealtimeTextMode
    {
        On,
        Off
    }

}
