// Stand-in (DevComponents.WPF.Controls): a plain radial menu. The ring is shown as a WPF context
// menu: RadialMenuButton opens its RadialMenu under itself, items with sub-items open them as a
// submenu, and a click on an item whose ClickAction is DontHide leaves the menu open.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DevComponents.WPF.Controls
{
    public enum RadialMenuColorTheme
    {
        Silver
    }

    public enum MenuItemClickAction
    {
        Hide,
        DontHide
    }

    public class RadialMenu : ContextMenu
    {
        /// <summary>The lowest number of segments the ring is drawn with.</summary>
        public int MinimumSegmentCount { get; set; }

        public RadialMenuColorTheme ColorTheme { get; set; }
    }

    public class RadialMenuItem : MenuItem
    {
        private MenuItemClickAction clickAction = MenuItemClickAction.Hide;

        public int MinimumSegmentCount { get; set; }

        /// <summary>DontHide keeps the menu open after a click on the item.</summary>
        public MenuItemClickAction ClickAction
        {
            get { return clickAction; }
            set
            {
                clickAction = value;
                StaysOpenOnClick = value == MenuItemClickAction.DontHide;
            }
        }
    }

    public class RadialMenuButton : Button
    {
        /// <summary>The menu opened by a click on the button.</summary>
        public RadialMenu RadialMenu { get; set; }

        protected override void OnClick()
        {
            base.OnClick();
            if (RadialMenu != null)
            {
                RadialMenu.PlacementTarget = this;
                RadialMenu.Placement = PlacementMode.Bottom;
                RadialMenu.IsOpen = true;
            }
        }
    }
}
