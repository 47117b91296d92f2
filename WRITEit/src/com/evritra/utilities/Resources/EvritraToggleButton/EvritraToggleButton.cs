using System.Windows.Controls.Primitives;

namespace com.evritra.utilities.Resources.EvritraToggleButton
{
    /// <summary>
    /// The on/off switch of the settings window: a toggle button whose Checked and Unchecked
    /// events the window handles and whose IsChecked it reads and sets.
    /// </summary>
    public class EvritraToggleButton : ToggleButton
    {
    }
}
