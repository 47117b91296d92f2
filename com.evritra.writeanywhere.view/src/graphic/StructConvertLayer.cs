namespace com.evritra.writeanywhere.view.graphic
{
    /// <summary>
    /// Converts the page model's WinRT values into their WPF counterparts for drawing.
    /// </summary>
    static class StructConvertLayer
    {
        public static System.Windows.Media.Color ColorMetroConvert(Windows.UI.Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
