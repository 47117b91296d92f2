namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Object and child ids of WinEvents that MainWindow's move and location callbacks accept:
    /// only events about a whole window (OBJID_WINDOW, CHILDID_SELF).
    /// </summary>
    public static class UIConstants
    {
        public const int WINDOW_MOVE_OBJID_WINDOW = 0;
        public const int WINDOW_MOVE_IDCHILD_SELF = 0;
    }
}
