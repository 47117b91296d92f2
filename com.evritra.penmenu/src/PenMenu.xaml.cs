/*
 * Implements a movable WPF pen toolbar that switches between ink, highlighter, eraser, trash and
 * text-edit modes, tracks the current pen and highlighter color and thickness, and hands each
 * action to the host through delegate properties. At startup it reads colors and thicknesses from
 * the settings store, falls back to fixed defaults when values are missing or not accepted, and
 * paints the tool buttons from resources whose keys are built from those values. Tool, size and
 * color clicks update the private fields, repaint the buttons, notify the host mainly through
 * DelegateInkChange, and write changed values back to settings, with optional metrics.
 * _penMenuMode decides whether the Current* properties and the save path use the pen or the
 * highlighter values, while _penModeBeforeErase records which drawing skin to restore after
 * erasing. Close and drawer-toggle parts inside the expander template are found by walking the
 * visual tree, so their handlers are attached in code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using com.evritra.utilities;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;

using System.Windows.Controls.Primitives;
using com.evritra.utilities.writeit.metrics;
using Metrics = com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations.Metrics;

namespace com.evritra.penmenu
{
    public partial class PenMenu : UserControl
    {
        /// <summary>
        /// Current tool of the menu, held in _penMenuMode and returned by PenMode; only INK and
        /// HIGHLIGHT are also recorded as the mode to return to after erasing.
        /// </summary>
        public enum PEN_MODE
        {
            INK,
            HIGHLIGHT,
            ERASE,
            TRASH,
            EDIT,
            // The host's name for its desktop (text input) pen mode; no tool here sets it.
            DESKTOP_MODE
        }
        /// <summary>
        /// Passed through ShowInkModeSkin and ShowHighlighterModeSkin to the InkingMode and
        /// HighlighterMode delegates. The aliases below all share TRASH's value 1, so a switch case
        /// on TRASH matches each of them.
        /// </summary>
        public enum CLEAR_ACTION
        {
            ERASER = 0,
            TRASH = 1,
            NONE = 2,
            // The host's names for clearing all ink (page cleared, trash in notes or desktop mode,
            // delete all): each is the trash's clear action.
            CLEAR_PAGE = TRASH,
            CLEAR_ALL = TRASH,
            CLEAR_ALL_DESKTOP = TRASH,
            DELETE_ALL = TRASH
        }

        //For Tool Delegation
        public delegate void Event(Button button, Canvas buttonCanvas, CLEAR_ACTION clearAction);
        /// <summary>
        /// Called by ShowInkModeSkin only when its clear action is TRASH (or one of its aliases) or
        /// ERASER, with the Trash or Eraser button and canvas respectively; NONE calls nothing.
        /// </summary>
        public Event InkingMode { get; set; }
        /// <summary>
        /// Called by ShowHighlighterModeSkin every time it runs, with the highlighter button and
        /// canvas and the clear action passed through unchanged.
        /// </summary>
        public Event HighlighterMode { get; set; }

        /// <summary>
        /// Signature shared by the click delegates below; each handler checks its delegate for null
        /// before calling it, so an unset delegate leaves the click purely local.
        /// </summary>
        public delegate void ClickEvent(object sender, RoutedEventArgs e);
        public ClickEvent DelegateDrawerChangeMenu { get; set; }
        public ClickEvent DelegateHideOnCloseClick { get; set; }
        /// <summary>
        /// Raised when the pen or highlighter is newly selected, and after every color pick,
        /// whichever tool is active.
        /// </summary>
        public ClickEvent DelegateInkingTool { get; set; }
        /// <summary>
        /// Raised only when the eraser is clicked while the menu is not already in ERASE mode.
        /// </summary>
        public ClickEvent DelegateEraser { get; set; }
        public ClickEvent DelegateSelector { get; set; }
        public ClickEvent DelegateCut { get; set; }
        public ClickEvent DelegateCopy { get; set; }
        public ClickEvent DelegatePaste { get; set; }
        public ClickEvent DelegateCreateNew { get; set; }
        public ClickEvent DelegateSettings { get; set; }
        /// <summary>
        /// Raised through SetPenStyles on each color, size or skin change and from CloseMenuClick;
        /// sender and args are null when the change comes from initialization or DisableEraser.
        /// </summary>
        public ClickEvent DelegateInkChange { get; set; }
        public ClickEvent DelegateTextEdit { get; set; }
        public ClickEvent DelegateTextEditLostFocus { get; set; }
        /// <summary>
        /// Raised after the mode has been set to TRASH and all flyouts are closed.
        /// </summary>
        public ClickEvent DelegateTrashClicked { get; set; }
        public delegate void SliderEvent(object sender, RoutedPropertyChangedEventArgs<double> e);
        /// <summary>
        /// Forwarded on every transparency slider change; rounding and storing of the opacity
        /// happen separately when the slider popout closes.
        /// </summary>
        public SliderEvent DelegateSliderChanged { get; set; }

        //DelegateActivateNonFlyoutClick
        //If user has pins deployed (where info panel or right click callout is being displayed)
        //Clicking on any non-flyout should make those pins 'popins'
        public ClickEvent DelegateActivateNonFlyoutClick { get; set; }

        /// <summary>
        /// Maps an upper-case ARGB hex string without '#' to the color name used in pen resource
        /// keys such as "pencil_WHITE_black_normal"; several low-alpha keys share a name with an
        /// opaque key.
        /// </summary>
        private Dictionary<string, string> colorMap = new Dictionary<string, string>();


        //Ink Tools
        const double INITIAL_PEN_THICKNESS = 6;
        const double INITIAL_HIGHLIGHTER_THICKNESS = 11;
        System.Windows.Media.Color _color = System.Windows.Media.Colors.Black;
        System.Windows.Media.Color _highlighterColor = System.Windows.Media.Colors.Yellow;
        /// <summary>
        /// Normally one of the three matching size fields below, because the style key and the
        /// metrics mapping compare thicknesses by exact equality.
        /// </summary>
        double _thickness = INITIAL_PEN_THICKNESS;
        double _highlighterThickness = INITIAL_HIGHLIGHTER_THICKNESS;
        /// <summary>
        /// Public and writable, but the settings readers, SaveSettings, GetSelectedPenStyle and the
        /// metrics mapping all test thicknesses against these exact values, so changing one changes
        /// which values count as valid.
        /// </summary>
        public double THICK_HIGHLIGHTER = 15;
        public double MEDIUM_HIGHLIGHTER = 11;
        public double THIN_HIGHLIGHTER = 6;
        public double THICK = 9;
        public double MEDIUM = 6;
        public double THIN = 3;

        //Pen Tools
        TransformGroup transformGroup;
        TranslateTransform translation;
        /// <summary>
        /// _penModeBeforeErase is only ever assigned INK or HIGHLIGHT, by the matching skin
        /// methods, and tells DisableEraser which skin to restore.
        /// </summary>
        PEN_MODE _penMenuMode;
        PEN_MODE _penModeBeforeErase;

        /// <summary>
        /// Order matters: named parts exist only after InitializeComponent, the template handlers
        /// depend on FindChild applying the expander template, and LoadColorMap must run before
        /// InitializePenStyles because the ink skin looks its color name up in colorMap.
        /// </summary>
        public PenMenu()
        {
            InitializeComponent();

            // Touch manipulation drags the Menu element by changing the translation inside
            // transformGroup.
            IsManipulationEnabled = true;
            ManipulationStarting += new EventHandler<ManipulationStartingEventArgs>(PenMenu_ManipulationStarting);
            ManipulationDelta += new EventHandler<ManipulationDeltaEventArgs>(PenMenu_ManipulationDelta);

            transformGroup = new TransformGroup();
            translation = new TranslateTransform(0, 0);
            transformGroup.Children.Add(translation);
            if (Menu != null)
            {
                Menu.RenderTransform = transformGroup;
            }

            LoadColorMap();
            AddEventHandlerToCloseClick();
            AddEventHandlersToDrawerToggle();

            //2015-09-01 - restore pen color + thickness from settings and set the styles
            InitializePenStyles();
        }

        /// <summary>
        /// Retrieve Pen color + annot widget Thickness from the settings
        /// Use the values to update Pen + Highlighter widget style
        /// 
        /// Used for annotation initial values, and also to update pen (writeToolbar) widget after restoring defaults.
        /// </summary>
        private void InitializePenStyles()
        {
            //2015-10-15 - restore pen color + thickness from settings and set the styles

            _color = GetSettingColor();
            // Each getter falls back to a default (black, 6, "#28FFFF00", 11) when the setting is
            // blank, rejected or not one of the accepted thicknesses.
            _thickness = GetSettingThickness();

            _highlighterColor = GetSettingHighlighterColor();
            _highlighterThickness = GetSettingHighlighterThickness();

            // The highlighter button style is keyed by the restored highlighter color, so it is
            // applied after _highlighterColor is set and before the ink skin repaints the tool
            // backgrounds.
            SetHighlighterToolButtonStyle();

            //Turn on Pen skins and initialize pen styles...
            ShowInkModeSkin();

            //finally, set styles for our default Pen color + Thickness
            SetPenStyles(null, null);

        }

        /// <summary>
        /// Dictionary.Add throws on a repeated key, so this must run only once; the constructor is
        /// its caller.
        /// </summary>
        private void LoadColorMap()
        {
            colorMap.Add("FF000000", "black");

            colorMap.Add("FF2E3192", "darkBlue");

            colorMap.Add("FF585858", "darkGray");

            colorMap.Add("FF969696", "lightGray");

            colorMap.Add("FFF7931E", "orange");

            colorMap.Add("FF9E005D", "violet");

            colorMap.Add("FFFF0000", "red");
            colorMap.Add("FF00B531", "green");

            colorMap.Add("FF008DFF", "lightBlue");

            colorMap.Add("FF662DBE", "purple");
            colorMap.Add("FFFFFFFF", "white");

            colorMap.Add("FFFCEE21", "yellow");

            colorMap.Add("28FFFF00", "yellow");
            colorMap.Add("22FF0000", "red");
            colorMap.Add("2200B531", "green");
            colorMap.Add("22008DFF", "lightBlue");
        }

        /// <summary>
        /// Returns a transparent brush for null or blank input and otherwise parses the string with
        /// BrushConverter; the skins use it to mark the active tool's canvas and clear the others.
        /// </summary>
        private System.Windows.Media.Brush getBrushFromColor(string colorCode = null)
        {
            System.Windows.Media.BrushConverter converter = new BrushConverter();
            if (!String.IsNullOrWhiteSpace(colorCode))
            {
                System.Windows.Media.Brush brush = (System.Windows.Media.Brush)converter.ConvertFrom(colorCode);
                return brush;
            }
            else
            {
                return Brushes.Transparent;
            }
        }

        /// <summary>
        /// Builds the pen button's resource key from _thickness and a color: THICK gives "_fat",
        /// THIN "_thin", anything else "_normal". In inking mode the color name comes from
        /// colorMap, so a 6-point black pen gives "pencil_WHITE_black_normal"; otherwise the raw
        /// hex is used, giving "pencil_FF000000_normal".
        /// </summary>
        private string GetSelectedPenStyle(bool inkingMode, string colorHex = null)
        {
            string thickness = "";
            string color = "";

            if (_thickness == THICK)
            {
                thickness = "_fat";
            }
            else if (_thickness == THIN)
            {
                thickness = "_thin";
            }
            else
            {
                thickness = "_normal";
            }


            // if colorHex isn't set in parameter, check setting, if that is blank set it to black
            if (colorHex == null)
            {
                // With no explicit color the saved pen color is used; values under nine characters
                // or failing thisIsAnInvalidColorHex become opaque black, and the leading '#' is
                // then dropped so the value has the form of the colorMap keys.
                colorHex = SettingsManager.Instance.Get<string>(SettingsKey.AnnotationColor, SettingsLocation.SETTINGS_FILE);
                if (String.IsNullOrWhiteSpace(colorHex) || colorHex.Length < 9 || thisIsAnInvalidColorHex(colorHex))
                {
                    colorHex = "#FF000000";
                }
                if (colorHex.Length >= 7)
                {
                    colorHex = colorHex.Substring(1);
                }
            }

            color = "pencil_";
            
            if (inkingMode)
            {
                // In this branch the hex must be a colorMap key in the same case, so an unmapped
                // color cannot be shown as the inking style.
                color = color + "WHITE_" + colorMap[colorHex];
            }
            else
            {
                color = "pencil_" + colorHex;
            }

            string style = color + thickness;
            return style;
        }

        /// <summary>
        /// Builds "highlighter_" plus the ARGB hex without '#'; the mode flag and the thickness
        /// play no part. With no saved color, "#28FFFF00" gives "highlighter_28FFFF00".
        /// </summary>
        private string GetSelectedHighlighterStyle(bool highlighterMode, string colorHex = null)
        {
            string style = "";

            // if colorHex isn't set in parameter, check setting, if that is blank set it to black
            if (colorHex == null)
            {
                colorHex = SettingsManager.Instance.Get<string>(SettingsKey.AnnotationHighlightColor, SettingsLocation.SETTINGS_FILE);
                // Only blank values or values under six characters are replaced here; a
                // six-character value is kept whole, because only values of seven or more
                // characters lose their first one.
                if (String.IsNullOrWhiteSpace(colorHex) || colorHex.Length < 6)
                {
                    colorHex = "#28FFFF00";
                }
                if (colorHex.Length >= 7)
                {
                    colorHex = colorHex.Substring(1);
                }
            }

            style = "highlighter_" + colorHex;
            return style;
        }

        private void SetInkingToolStyle(bool inkingMode, string colorHex = null)
        {
            string style = this.GetSelectedPenStyle(inkingMode, colorHex);
            // The ResourceDictionary indexer returns null for an unknown key, and the 'as' cast
            // then leaves the background null instead of throwing.
            this.InkingTool.Background = this.Resources[style] as Brush;
        }

        private void SetHighlighterToolStyle(bool highlighterMode, string colorHex = null)
        {
            string style = this.GetSelectedHighlighterStyle(highlighterMode, colorHex);
            this.HighlighterTool.Background = this.Resources[style] as Brush;
        }

        /// <summary>
        /// Leaves erase mode by reapplying the skin recorded in _penModeBeforeErase (INK for
        /// anything but HIGHLIGHT) with the clear action for the host, notifying DelegateInkChange
        /// with null arguments and closing flyouts, then disabling the eraser and trash buttons
        /// until EnableEraser runs.
        /// </summary>
        public void DisableEraser(CLEAR_ACTION clearAction = CLEAR_ACTION.NONE)
        {
            switch (_penModeBeforeErase)
            {
                case PEN_MODE.HIGHLIGHT:
                    ShowHighlighterModeSkin(clearAction);
                    break;
                case PEN_MODE.INK:
                default:
                    ShowInkModeSkin(clearAction);
                    break;
            }
            SetPenStyles(null, null);
            Eraser.IsEnabled = false;
            Trash.IsEnabled = false;
        }

        public void EnableEraser()
        {
            this.Eraser.IsEnabled = true;
            this.Trash.IsEnabled = true;
        }

        /// <summary>
        /// Returns false instead of throwing if reading the button state fails.
        /// </summary>
        public bool EraserIsEnabled()
        {
            try
            {
                return Eraser.IsEnabled;

            }
            catch (Exception e)
            {

            }
            return false;
        }

        /// <summary>
        /// Switches the visuals to ink: the highlighter button takes its unselected style, both
        /// mode fields become INK, the pen button gets its white inking style through colorMap, and
        /// only the inking canvas keeps the selection brush.
        /// </summary>
        public void ShowInkModeSkin(CLEAR_ACTION clearAction = CLEAR_ACTION.NONE)
        {
            SetHighlighterToolStyle(false);
            _penMenuMode = PEN_MODE.INK;
            _penModeBeforeErase = PEN_MODE.INK;
            SetInkingToolStyle(true);

            Eraser.Background = this.Resources["eraser"] as Brush;
            InkingCanvas.Background = getBrushFromColor("#FF2775B0");
            EraserCanvas.Background = getBrushFromColor(null);
            HighlighterCanvas.Background = getBrushFromColor(null);

            // Only ERASER and TRASH-valued actions, including CLEAR_PAGE and the other aliases,
            // reach the host; the default NONE skips the call.
            if (InkingMode != null)
            {
                switch (clearAction)
                {
                    case CLEAR_ACTION.TRASH:
                        InkingMode(Trash, TrashCanvas, clearAction);
                        break;
                    case CLEAR_ACTION.ERASER:
                        InkingMode(Eraser, EraserCanvas, clearAction);
                        break;
                }
            }
        }

        /// <summary>
        /// Paints the eraser as active without touching _penModeBeforeErase, so a later
        /// DisableEraser returns to whichever drawing tool was in use before.
        /// </summary>
        public void ShowEraserModeSkin()
        {
            SetInkingToolStyle(false);
            SetHighlighterToolStyle(false);
            _penMenuMode = PEN_MODE.ERASE;
            Eraser.Background = this.Resources["eraser_white"] as Brush;
            InkingCanvas.Background = getBrushFromColor(null);
            EraserCanvas.Background = getBrushFromColor("#FF2775B0");
            HighlighterCanvas.Background = getBrushFromColor(null);
        }

        /// <summary>
        /// Mirrors ShowInkModeSkin for the highlighter, but always calls HighlighterMode, even for
        /// NONE, and also refreshes the highlighter button style from _highlighterColor.
        /// </summary>
        public void ShowHighlighterModeSkin(CLEAR_ACTION clearAction = CLEAR_ACTION.NONE)
        {
            SetInkingToolStyle(false);
            _penMenuMode = PEN_MODE.HIGHLIGHT;
            _penModeBeforeErase = PEN_MODE.HIGHLIGHT;
            SetHighlighterToolStyle(true);
            SetHighlighterToolButtonStyle();
            Eraser.Background = this.Resources["eraser"] as Brush;
            EraserCanvas.Background = getBrushFromColor(null);
            InkingCanvas.Background = getBrushFromColor(null);
            HighlighterCanvas.Background = getBrushFromColor("#FF2775B0");

            if (HighlighterMode != null)
            {
                HighlighterMode(HighlighterTool, HighlighterCanvas, clearAction);
            }
        }

        /// <summary>
        /// Color.ToString gives "#AARRGGBB", and characters 1 to 8 form the key, so the default
        /// color yields "28FFFF00_HighlighterToolButtonStyle"; FindResource throws if no style
        /// exists for that exact color.
        /// </summary>
        private void SetHighlighterToolButtonStyle()
        {
            string hex = this._highlighterColor.ToString();
            if (hex.Length > 8)
            {
                hex = hex.Substring(1, 8);
            }
            string styleKey = hex + "_HighlighterToolButtonStyle";
            this.HighlighterTool.Style = (Style)FindResource(styleKey);
        }

        public PEN_MODE PenMode
        {
            get { return _penMenuMode; }
        }

        public PEN_MODE PenModeBeforeErase
        {
            get { return _penModeBeforeErase; }
        }

        /// <summary>
        /// The getter follows the mode and returns the highlighter color only in HIGHLIGHT; the
        /// setter always writes the pen color and saves nothing.
        /// </summary>
        public Color CurrentInkColor
        {
            get
            {
                if (PEN_MODE.HIGHLIGHT == _penMenuMode) // HIGHLIGHT
                {
                    return _highlighterColor;
                }
                
                return _color;
            }
            set { _color = value; }
        }

        public double CurrentThickness
        {
            get
            {
                if (PEN_MODE.HIGHLIGHT == _penMenuMode) // HIGHLIGHT
                {
                    return _highlighterThickness;
                }

                return _thickness;
            }
        }

        /// <summary>
        /// Reads like CurrentThickness, but the setter always writes the pen thickness regardless
        /// of mode.
        /// </summary>
        public double CurrentPenThickness
        {
            get
            {
                if (PEN_MODE.HIGHLIGHT == _penMenuMode) // HIGHLIGHT
                {
                    return _highlighterThickness;
                }

                return _thickness;
            }
            set { _thickness = value; }
        }

        public double CurrentHighlighterThickness
        {
            get { return _highlighterThickness; }
            set { _highlighterThickness = value; }
        }

        /// <summary>
        /// Drives the drawer through the expander's template toggle; IsChecked is written only when
        /// it differs, so no Checked or Unchecked handler runs and no setting is saved when the
        /// state already matches. Does nothing if the toggle part is not found.
        /// </summary>
        public void ControlExpander(bool expand)
        {
            ToggleButton t = GetExpanderControl();
            if (t != null)
            {
                if (t.IsChecked != expand)
                    t.IsChecked = expand; //'IsChecked' will expand the drawer.
                //if user clicks directly on it, it will toggle.
            }
        }

        /// <summary>
        /// Closes all seven popups; several click handlers instead close only a subset.
        /// </summary>
        public void CloseAllFlyouts()
        {
            PenSubmenu.IsOpen = false;
            InkingSubmenu.IsOpen = false;
            ColorSubmenu.IsOpen = false;
            TextEditorFlyout.IsOpen = false;
            HighlightingSubmenu.IsOpen = false;
            HighlightSizeSubmenu.IsOpen = false;
            HighlightColorSubmenu.IsOpen = false;
        }

        #region =============== START PEN MENU MOVEMENT METHODS ===============
        private void PenMenu_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            // Makes the control itself the reference frame for the deltas and for the container
            // bounds check in the delta handler.
            e.ManipulationContainer = this;
        }

        private void PenMenu_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Compares the menu's transformed bounds with the container size; during inertia, once
            // the menu extends past the container the manipulation is completed so the glide
            // stops, but the current delta is still applied below.
            Rect containingRect =
                new Rect(((FrameworkElement)e.ManipulationContainer).RenderSize);
            Rect shapeBounds =
                transformGroup.TransformBounds(new Rect(Menu.RenderSize));

            if (e.IsInertial && !containingRect.Contains(shapeBounds))
            {
                e.Complete();
            }

            translation.X += e.DeltaManipulation.Translation.X;
            translation.Y += e.DeltaManipulation.Translation.Y;
        }
        #endregion =============== END PEN MENU MOVEMENT METHODS ===============

        #region =============== START PEN MENU SUBMENU EVENT HANDLERS (UI) ===============
        /// <summary>
        /// Resets to the ink skin with no clear action, notifies DelegateInkChange with the
        /// original arguments, closes every submenu except the text editor flyout, and lets the
        /// host hide the menu last.
        /// </summary>
        private void CloseMenuClick(object sender, RoutedEventArgs e)
        {
            ShowInkModeSkin();
            if (DelegateInkChange != null)
            {
                DelegateInkChange(sender, e);
            }
            PenSubmenu.IsOpen = false;
            InkingSubmenu.IsOpen = false;
            ColorSubmenu.IsOpen = false;
            HighlightingSubmenu.IsOpen = false;
            HighlightSizeSubmenu.IsOpen = false;
            HighlightColorSubmenu.IsOpen = false;
            if (DelegateHideOnCloseClick != null)
            {
                DelegateHideOnCloseClick(sender, e);
            }
        }

        /// <summary>
        /// A click on the pen while already inking only toggles its submenu; from any other mode it
        /// switches to the ink skin and notifies the host of the style change, and when
        /// DelegateInkingTool is set it logs the click if metrics are on and then calls the
        /// delegate.
        /// </summary>
        private void InkingToolClick(object sender, RoutedEventArgs e)
        {
            ColorSubmenu.IsOpen = false;
            PenSubmenu.IsOpen = false;
            TextEditorFlyout.IsOpen = false;
            HighlightingSubmenu.IsOpen = false;
            HighlightSizeSubmenu.IsOpen = false;
            HighlightColorSubmenu.IsOpen = false;

            if (_penMenuMode == PEN_MODE.INK)
            {
                InkingSubmenu.IsOpen = !InkingSubmenu.IsOpen;
            }
            else
            {
                ShowInkModeSkin();
                SetPenStyles(sender, e);

                if (DelegateInkingTool != null)
                {
                    if (WRITEitMetricsManager.Instance.IsEnabled)
                    {
                        Metrics.DeviceMode dm = Metrics.GetCurrentDeviceMode();
                        WRITEitMetricsManager.Instance.LogObjectClick(Metrics.ObjectName.InkingTool.ToString(), dm);
                    }
                    DelegateInkingTool(sender, e);
                }
            }
        }

        /// <summary>
        /// Sets EDIT mode without changing any skin or _penModeBeforeErase and toggles the text
        /// editor flyout after closing the other submenus.
        /// </summary>
        private void TestEditorClick(object sender, RoutedEventArgs e)
        {
            _penMenuMode = PEN_MODE.EDIT;
            InkingSubmenu.IsOpen = false;
            PenSubmenu.IsOpen = false;
            ColorSubmenu.IsOpen = false;
            HighlightingSubmenu.IsOpen = false;
            HighlightSizeSubmenu.IsOpen = false;
            HighlightColorSubmenu.IsOpen = false;
            TextEditorFlyout.IsOpen = !TextEditorFlyout.IsOpen;
            if (DelegateTextEdit != null)
            {
                DelegateTextEdit(sender, e);
            }
        }

        private void EraserClick(object sender, RoutedEventArgs e)
        {
            InkingSubmenu.IsOpen = false;
            ColorSubmenu.IsOpen = false;
            PenSubmenu.IsOpen = false;
            TextEditorFlyout.IsOpen = false;
            HighlightingSubmenu.IsOpen = false;
            HighlightSizeSubmenu.IsOpen = false;
            HighlightColorSubmenu.IsOpen = false;
            // Metrics and DelegateEraser fire only on entering erase mode; repeated clicks just
            // repaint the eraser skin.
            if (_penMenuMode != PEN_MODE.ERASE)
            {
                if (WRITEitMetricsManager.Instance.IsEnabled)
                {
                    Metrics.DeviceMode dm = Metrics.GetCurrentDeviceMode();
                    WRITEitMetricsManager.Instance.LogObjectClick(Metrics.ObjectName.Eraser.ToString(), dm);
                }
                if (DelegateEraser != null)
                {
                    DelegateEraser(sender, e);
                }
            }
            ShowEraserModeSkin();
        }

        private void SelectorClick(object sender, RoutedEventArgs e)
        {
            if (DelegateSelector != null)
            {
                DelegateSelector(sender, e);
            }
        }

        /// <summary>
        /// The click is logged only when a settings delegate is set.
        /// </summary>
        private void SettingsClick(object sender, RoutedEventArgs e)
        {
            if (DelegateSettings != null)
            {
                if (WRITEitMetricsManager.Instance.IsEnabled)
                {
                    Metrics.DeviceMode dm = Metrics.GetCurrentDeviceMode();
                    WRITEitMetricsManager.Instance.LogObjectClick(Metrics.ObjectName.Settings.ToString(), dm);
                }
                DelegateSettings(sender, e);
            }
        }

        /// <summary>
        /// Blank values and values not starting with '#' become opaque black before parsing;
        /// GetColorFromButtonName returns black for unparsable text, and a failure while reading
        /// the setting is logged with black as the result.
        /// </summary>
        private Color GetSettingColor()
        {
            Color c;
            string s = "";
            try
            {
                s = SettingsManager.Instance.Get<string>(SettingsKey.AnnotationColor, SettingsLocation.SETTINGS_FILE);
                if (String.IsNullOrWhiteSpace(s) ||thisIsAnInvalidColorHex(s))
                {
                    s = "#FF000000";
                }
                c = GetColorFromButtonName(s);
            }
            catch (Exception e)
            {
                c = Colors.Black;
                DesktopLogger.WriteLine(" To Color? . Color- " + s, e);
            }
            return c;
        }

        /// <summary>
        /// Only the first character is checked: any string not starting with '#' is rejected, such
        /// as "red" or "FF000000", while "#FF000000" passes; length and hex digits are not checked,
        /// and the input must not be null.
        /// </summary>
        private bool thisIsAnInvalidColorHex(string color)
        {
            bool thisIsAnInvalidColorHex = false;
            thisIsAnInvalidColorHex = (!color.StartsWith("#") || String.Equals(color, "blue", StringComparison.OrdinalIgnoreCase) ||
                String.Equals(color, "red", StringComparison.OrdinalIgnoreCase) ||
                String.Equals(color, "yellow", StringComparison.OrdinalIgnoreCase) ||
                String.Equals(color, "green", StringComparison.OrdinalIgnoreCase) ||
                String.Equals(color, "black", StringComparison.OrdinalIgnoreCase));

            return thisIsAnInvalidColorHex;
        }

        /// <summary>
        /// Same as GetSettingColor for the highlighter key, with "#28FFFF00" for a blank or
        /// rejected value and yellow when reading fails.
        /// </summary>
        private Color GetSettingHighlighterColor()
        {
            Color c;
            string s = "";
            try
            {
                s = SettingsManager.Instance.Get<string>(SettingsKey.AnnotationHighlightColor, SettingsLocation.SETTINGS_FILE);
                if (String.IsNullOrWhiteSpace(s) ||thisIsAnInvalidColorHex(s))
                {
                    s = "#28FFFF00";
                }
                c = GetColorFromButtonName(s, true);
            }
            catch (Exception e)
            {
                c = Colors.Yellow;
                DesktopLogger.WriteLine(" To Highlighter Color? . Color- " + s, e);
            }
            return c;
        }

        /// <summary>
        /// Accepts only THIN, MEDIUM or THICK (3, 6 or 9 as declared); a read failure or any other
        /// value, such as 4.5 or 0, gives MEDIUM.
        /// </summary>
        private double GetSettingThickness()
        {
            double d = MEDIUM;
            try
            {
                d = SettingsManager.Instance.Get<double>(SettingsKey.AnnotationThickness, SettingsLocation.SETTINGS_FILE);
            }
            catch
            {
                d = MEDIUM;
            }
            if (d != THICK && d != THIN && d != MEDIUM)
            {
                d = MEDIUM;
            }
            return d;
        }

        /// <summary>
        /// Same rule for the highlighter: only 6, 11 or 15 as declared survive, and anything else
        /// becomes MEDIUM_HIGHLIGHTER (11).
        /// </summary>
        private double GetSettingHighlighterThickness()
        {
            double d = MEDIUM_HIGHLIGHTER;
            try
            {
                d = SettingsManager.Instance.Get<double>(SettingsKey.AnnotationHighlightThickness, SettingsLocation.SETTINGS_FILE);
            }
            catch
            {
                d = MEDIUM_HIGHLIGHTER;
            }
            if (d != THICK_HIGHLIGHTER && d != THIN_HIGHLIGHTER && d != MEDIUM_HIGHLIGHTER)
            {
                d = MEDIUM_HIGHLIGHTER;
            }
            return d;
        }

        /// <summary>
        /// Saves the pen settings in INK mode and the highlighter settings in HIGHLIGHT mode; other
        /// modes save nothing. The thickness is first forced onto one of the three allowed values
        /// and then compared against the saved one.
        /// </summary>
        private void SaveSettings(Color c, double thickness)
        {
            Metrics.DeviceMode deviceMode =
                Metrics.GetCurrentDeviceMode();

            if (PEN_MODE.INK == _penMenuMode) // INK
            {
                if (thickness != THICK && thickness != THIN && thickness != MEDIUM)
                {
                    thickness = MEDIUM;
                }

                string currentInkColor = SettingsManager.Instance.Get<string>(SettingsKey.AnnotationColor, SettingsLocation.SETTINGS_FILE);
                double currentInkThickness = SettingsManager.Instance.Get<double>(SettingsKey.AnnotationThickness, SettingsLocation.SETTINGS_FILE);
                // A saved thickness of zero or less counts as the initial 6, so a medium pen over
                // such a value writes nothing while a thin pen (3) is written.
                if (currentInkThickness <= 0)
                {
                    currentInkThickness = INITIAL_PEN_THICKNESS;
                }
                SaveInkSettingsIfChanged(currentInkColor, currentInkThickness, c, thickness, deviceMode);
            }
            else if (PEN_MODE.HIGHLIGHT == _penMenuMode) // HIGHLIGHT
            {
                if (thickness != THICK_HIGHLIGHTER && thickness != THIN_HIGHLIGHTER && thickness != MEDIUM_HIGHLIGHTER)
                {
                    thickness = MEDIUM_HIGHLIGHTER;
                }
                string currentHighlighterColor = SettingsManager.Instance.Get<string>(SettingsKey.AnnotationHighlightColor, SettingsLocation.SETTINGS_FILE);
                double currentHighlighterThickness = SettingsManager.Instance.Get<double>(SettingsKey.AnnotationHighlightThickness, SettingsLocation.SETTINGS_FILE);
                if (currentHighlighterThickness <= 0)
                {
                    currentHighlighterThickness = INITIAL_HIGHLIGHTER_THICKNESS;
                }
                SaveHighlighterSettingsIfChanged(currentHighlighterColor, currentHighlighterThickness, c, thickness, deviceMode);
            }
        }

        /// <summary>
        /// Each value is written only when it differs from the saved one. The color is compared
        /// case-insensitively with the "#AARRGGBB" form from Color.ToString, and a null saved color
        /// always writes; for metrics 15 maps to Large, 11 to Medium and anything else to Small.
        /// </summary>
        private void SaveHighlighterSettingsIfChanged(string savedColor, double savedThickness, Color c, double thickness,
            Metrics.DeviceMode deviceMode)
        {
            if (savedColor == null || !string.Equals(savedColor, c.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                SettingsManager.Instance.Set<string>(SettingsKey.AnnotationHighlightColor, c.ToString(), SettingsLocation.SETTINGS_FILE);
                if (WRITEitMetricsManager.Instance.IsEnabled)
                {
                    WRITEitMetricsManager.Instance.LogPenMenuClick(Metrics.SettingControlName.HighlighterColor.ToString(),
                        c.ToString(), deviceMode);
                }
            }
            if (savedThickness != thickness)
            {
                SettingsManager.Instance.Set<double>(SettingsKey.AnnotationHighlightThickness, thickness, SettingsLocation.SETTINGS_FILE);
                if (WRITEitMetricsManager.Instance.IsEnabled)
                {
                    Metrics.HighlighterThickness h = Metrics.HighlighterThickness.Small;
                    if (thickness == THICK_HIGHLIGHTER)
                    {
                        h = Metrics.HighlighterThickness.Large;
                    }
                    if (thickness == MEDIUM_HIGHLIGHTER)
                    {
                        h = Metrics.HighlighterThickness.Medium;
                    }
                    WRITEitMetricsManager.Instance.LogPenMenuClick(Metrics.SettingControlName.HighlighterThickness.ToString(),
                        h.ToString(), deviceMode);
                }
            }
        }

        /// <summary>
        /// Same change test for the pen keys; for metrics 6 maps to MEDIUM, 9 to THICK and anything
        /// else to THIN.
        /// </summary>
        private void SaveInkSettingsIfChanged(string savedColor, double savedThickness, Color c, double thickness,
            Metrics.DeviceMode deviceMode)
        {
            if (savedColor == null || !string.Equals(savedColor, c.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                SettingsManager.Instance.Set<string>(SettingsKey.AnnotationColor, c.ToString(), SettingsLocation.SETTINGS_FILE);
                if (WRITEitMetricsManager.Instance.IsEnabled)
                {
                    WRITEitMetricsManager.Instance.LogPenMenuClick(Metrics.SettingControlName.PenColor.ToString(), c.ToString(), deviceMode);
                }
            }

            if (savedThickness != thickness)
            {
                SettingsManager.Instance.Set<double>(SettingsKey.AnnotationThickness, thickness, SettingsLocation.SETTINGS_FILE);
                if (WRITEitMetricsManager.Instance.IsEnabled)
                {
                    Metrics.PenThickness t = Metrics.PenThickness.THIN;
                    if (thickness == MEDIUM)
                    {
                        t = Metrics.PenThickness.MEDIUM;
                    }
                    if (thickness == THICK)
                    {
                        t = Metrics.PenThickness.THICK;
                    }
                    WRITEitMetricsManager.Instance.LogPenMenuClick(Metrics.SettingControlName.PenThickness.ToString(),
                        t.ToString(), deviceMode);
                }
            }
        }

        public void EnablePaste(bool clipboardContainsData)
        {
            Paste.IsEnabled = clipboardContainsData;
        }

        public void EnableSettings(bool canvasContainsNOData)
        {
            Settings.IsEnabled = canvasContainsNOData;
        }

        /// <summary>
        /// Each edit command closes every flyout before handing off to the host.
        /// </summary>
        public void EditCutClick(object sender, RoutedEventArgs e)
        {
            CloseAllFlyouts();
            if (DelegateCut != null)
            {
                DelegateCut(sender, e);
            }
        }
        public void EditCopyClick(object sender, RoutedEventArgs e)
        {
            CloseAllFlyouts();

            if (DelegateCopy != null)
            {
                DelegateCopy(sender, e);
            }
        }

        public void EditPasteClick(object sender, RoutedEventArgs e)
        {
            CloseAllFlyouts();

            if (DelegatePaste != null)
            {
                DelegatePaste(sender, e);
            }
        }

        private void TransparencySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (DelegateSliderChanged != null)
            {
                DelegateSliderChanged(sender, e);
            }
        }

        /// <summary>
        /// Toggles the highlighter size popup and closes the pen, color, text and highlighter color
        /// popups; the highlighting submenu itself stays open.
        /// </summary>
        private void HighlighterSize_Click(object sender, RoutedEventArgs e)
        {
            ColorSubmenu.IsOpen = false;
            TextEditorFlyout.IsOpen = false;
            PenSubmenu.IsOpen = false;
            HighlightSizeSubmenu.IsOpen = !HighlightSizeSubmenu.IsOpen;
            HighlightColorSubmenu.IsOpen = false;
        }

        /// <summary>
        /// Toggles the highlighter color popup; the highlighter size popup is left as it is.
        /// </summary>
        private void HighlightColorChooser_Click(object sender, RoutedEventArgs e)
        {
            PenSubmenu.IsOpen = false;
            TextEditorFlyout.IsOpen = false;
            HighlightColorSubmenu.IsOpen = !HighlightColorSubmenu.IsOpen;
        }

        /// <summary>
        /// Toggles the pen size popup and closes the color and text popups; the inking submenu
        /// stays open.
        /// </summary>
        private void PenSize_Click(object sender, RoutedEventArgs e)
        {
            ColorSubmenu.IsOpen = false;
            TextEditorFlyout.IsOpen = false;
            PenSubmenu.IsOpen = !PenSubmenu.IsOpen;
        }

        private void ColorChooser_Click(object sender, RoutedEventArgs e)
        {
            PenSubmenu.IsOpen = false;
            TextEditorFlyout.IsOpen = false;
            ColorSubmenu.IsOpen = !ColorSubmenu.IsOpen;
        }

        /// <summary>
        /// Takes the color from the button's name: everything after its sixth character is the ARGB
        /// hex, so a suffix "FF000000" becomes "#ff000000" for parsing. In HIGHLIGHT mode the
        /// highlighter color, button style and tool background change; in any other mode, including
        /// ERASE and TRASH, the pen color and pen button change instead.
        /// </summary>
        private void ColorInk_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            string btnName = b.Name;
            // The suffix keeps the case it has in the button name and is passed unchanged as the
            // style color, so it must match the colorMap and resource keys.
            string colorHex = btnName.Substring(6);
            string hex = "#" + colorHex.ToLower();
            if (PEN_MODE.HIGHLIGHT == _penMenuMode) // HIGHLIGHT
            {
                this.SetHighlighterColorByHex(hex, sender, e);
                this.SetHighlighterToolButtonStyle();
                SetHighlighterToolStyle(true, colorHex);
            }
            else
            {
                this.SetDrawingInkColorByHex(hex, sender, e);
                SetInkingToolStyle(true, colorHex);
            }
            // The host is told about the tool after every color pick, whether pen or highlighter.
            if (DelegateInkingTool != null)
            {
                DelegateInkingTool(sender, e);
            }
        }

        //use SetDrawingInkColorByHex() to allow color to be set from outside writePenMenu
        //(for use updating UI from settingsDb)
        public void SetDrawingInkColorByHex(string colorRGBHex, object sender, RoutedEventArgs e)
        {
            // Strings failing the '#' test fall back to opaque black before parsing; the change is
            // announced through SetPenStyles and then saved, which writes the pen values only in
            // INK mode and the highlighter values in HIGHLIGHT mode.
            if (string.IsNullOrWhiteSpace(colorRGBHex) || thisIsAnInvalidColorHex(colorRGBHex))
            {
                colorRGBHex = "#FF000000";
            }
            _color = GetColorFromButtonName(colorRGBHex);
            SetPenStyles(sender, e);
            SaveInkToolToSettingsAndMetrics();
        }


        //use SetHighlighterColorByHex() to allow color to be set from outside writePenMenu
        //(for use updating UI from settingsDb)
        public void SetHighlighterColorByHex(string colorRGBHex, object sender, RoutedEventArgs e)
        {
            // Falls back to "#28FFFF00"; the highlighter button is not restyled here, so callers
            // refresh it separately, as ColorInk_Click does.
            if (string.IsNullOrWhiteSpace(colorRGBHex) || thisIsAnInvalidColorHex(colorRGBHex))
            {
                colorRGBHex = "#28FFFF00";
            }
            _highlighterColor = GetColorFromButtonName(colorRGBHex, true);
            SetPenStyles(sender, e);
            SaveInkToolToSettingsAndMetrics();
        }

        /// <summary>
        /// Parses a '#' hex string with System.Drawing's ColorTranslator and copies its four
        /// channels into a WPF Color; on a parse failure the result is black, or yellow when
        /// isHighlighter is set, and the error is logged. It takes the hex string itself, not a
        /// button name.
        /// </summary>
        private Color GetColorFromButtonName(string colorHex, bool isHighlighter = false)
        {
            System.Windows.Media.Color c = System.Windows.Media.Colors.Black;
            if (isHighlighter)
            {
                c = System.Windows.Media.Colors.Yellow;
            }

            try
            {
                DesktopLogger.WriteLine("Color Hex: " + colorHex);
                System.Drawing.Color dc = System.Drawing.ColorTranslator.FromHtml(colorHex);
                byte alpha = (byte)System.Convert.ToInt16(dc.A);
                byte red = (byte)System.Convert.ToInt16(dc.R);
                byte green = (byte)System.Convert.ToInt16(dc.G);
                byte blue = (byte)System.Convert.ToInt16(dc.B);
                DesktopLogger.WriteLine(String.Format("a: {0}; r: {1}, g: {2}, b: {3}", alpha, red, green, blue));
                c = Color.FromArgb(alpha, red, green, blue);
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Trouble Parsing color from hex string: " + colorHex, ex);
            }
            return c;
        }

        /// <summary>
        /// Each pen size button sets _thickness, notifies the host and closes flyouts, repaints the
        /// pen button with the matching size suffix, saves by mode, and forces a layout pass.
        /// </summary>
        private void SmallPen_Click(object sender, RoutedEventArgs e)
        {
            _thickness = THIN;
            SetPenStyles(sender, e);
            SetInkingToolStyle(true);
            SaveInkToolToSettingsAndMetrics();
            UpdateLayout();
        }

        private void MediumPen_Click(object sender, RoutedEventArgs e)
        {
            _thickness = MEDIUM;
            SetPenStyles(sender, e);
            SetInkingToolStyle(true);
            SaveInkToolToSettingsAndMetrics();
            UpdateLayout();
        }

        private void LargePen_Click(object sender, RoutedEventArgs e)
        {
            _thickness = THICK;
            SetPenStyles(sender, e);
            SetInkingToolStyle(true);
            SaveInkToolToSettingsAndMetrics();
            UpdateLayout();
        }

        /// <summary>
        /// Only notifies DelegateInkChange with the given arguments, which are null during
        /// initialization and DisableEraser, and closes every flyout; button backgrounds are set
        /// elsewhere.
        /// </summary>
        private void SetPenStyles(object sender, RoutedEventArgs e)
        {
            if (DelegateInkChange != null)
            {
                DelegateInkChange(sender, e);
            }
            CloseAllFlyouts();
        }

        /// <summary>
        /// Chooses which color and thickness to save from the current mode; ERASE, TRASH and EDIT
        /// save nothing.
        /// </summary>
        private void SaveInkToolToSettingsAndMetrics()
        {
            if (PEN_MODE.INK == _penMenuMode)
            {
                SaveSettings(_color, _thickness);
            }
            else if (PEN_MODE.HIGHLIGHT == _penMenuMode)
            {
                SaveSettings(_highlighterColor, _highlighterThickness);
            }
        }

        /// <summary>
        /// Enters TRASH mode without changing the skin or _penModeBeforeErase, so a later
        /// DisableEraser restores the previous drawing tool.
        /// </summary>
        private void Trash_Click(object sender, RoutedEventArgs e)
        {
            _penMenuMode = PEN_MODE.TRASH;
            CloseAllFlyouts();

            if (WRITEitMetricsManager.Instance.IsEnabled)
            {
                Metrics.DeviceMode dm = Metrics.GetCurrentDeviceMode();
                WRITEitMetricsManager.Instance.LogObjectClick(Metrics.ObjectName.Trash.ToString(), dm);
            }
            if (DelegateTrashClicked != null)
            {
                DelegateTrashClicked(sender, e);
            }
        }

        private void ColorSubmenu_LostFocus(object sender, RoutedEventArgs e)
        {
            ColorSubmenu.IsOpen = false;
            PenSubmenu.IsOpen = false;
            InkingSubmenu.IsOpen = false;
            HighlightingSubmenu.IsOpen = false;
            HighlightSizeSubmenu.IsOpen = false;
            HighlightColorSubmenu.IsOpen = false;
            TextEditorFlyout.IsOpen = false;
        }

        /// <summary>
        /// Checked and unchecked both store the toggle's new state in settings, then notify the
        /// host through DelegateActivateNonFlyoutClick.
        /// </summary>
        private void ExpanderButton_Checked(object sender, RoutedEventArgs e)
        {
            SetExpanderButtonSetting();

            if (DelegateActivateNonFlyoutClick != null)
            {
                DelegateActivateNonFlyoutClick(sender, e);
            }
        }

        /// <summary>
        /// Writes the expander toggle's current state; nothing is saved if the toggle part cannot
        /// be found.
        /// </summary>
        private void SetExpanderButtonSetting()
        {
            ToggleButton t = GetExpanderControl();
            if (t != null)
            {
                SettingsManager.Instance.Set<bool>(SettingsKey.AnnotationUserHasClickedExpander, (bool)t.IsChecked, SettingsLocation.SETTINGS_FILE);
            }

        }
        private void ExpanderButton_Unchecked(object sender, RoutedEventArgs e)
        {
            SetExpanderButtonSetting();

            if (DelegateActivateNonFlyoutClick != null)
            {
                DelegateActivateNonFlyoutClick(sender, e);
            }
        }

        /// <summary>
        /// Attached in code to the close button inside the expander template by
        /// AddEventHandlerToCloseClick.
        /// </summary>
        private void CloseMenu_Click(object sender, RoutedEventArgs e)
        {
            CloseAllFlyouts();
            // CloseMenuClick resets the mode and tells DelegateHideOnCloseClick.
            CloseMenuClick(sender, e);
        }
        #endregion =============== START PEN MENU SUBMENU EVENT HANDLERS (UI) ===============

        #region ================    Visual Tree Methods ================

        /// <summary>
        /// Find child element in the visual tree, best used for accessing template parts
        /// Try using FindChild<T> for nested contentcontrols
        /// </summary>
        /// <param name="parent">Parent element</param>
        /// <param name="name">Child name</param>
        /// <returns></returns>
        public static DependencyObject FindChild(DependencyObject parent, string name)
        {
            // Confirm parent and childName are valid.
            DependencyObject foundChild = null;
            // Depth-first search returning the first element, starting with parent itself, whose
            // Name matches; children are visited in visual-tree order and the walk stops at the
            // first hit. A null parent or empty name returns null, and an exception is logged and
            // ends the search with no match.
            try
            {

                if (parent == null || string.IsNullOrEmpty(name))
                    return null;

                if (parent is FrameworkElement && (parent as FrameworkElement).Name == name)
                {
                    return parent;
                }

                //For tabcontrol and expander we need to use applytemplate method. Normally it should not harm other controls.
                if (parent is FrameworkElement)
                    (parent as FrameworkElement).ApplyTemplate();

                int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < childrenCount; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                    //Get Child Inside
                    foundChild = FindChild(child, name);

                    // If we find anything, exit
                    if (foundChild != null)
                        break;
                }
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("Find Child: ", e);
            }

            return foundChild;
        }


        /// <summary>
        /// Same walk matching by type: returns parent itself when it is a T, otherwise the first T
        /// found depth-first, or null.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {

            // Confirm parent is valid.
            DependencyObject foundChild = null;
            try
            {

                if (parent == null)
                    return null;

                if (parent is T)
                {
                    return parent as T;
                }

                //For tabcontrol and expander we need to use applytemplate method. Normally it should not harm other controls.
                if (parent is FrameworkElement)
                    (parent as FrameworkElement).ApplyTemplate();

                int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < childrenCount; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                    //Get Child Inside
                    foundChild = FindChild<T>(child);

                    // If we find anything, exit
                    if (foundChild != null)
                        break;
                }
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("Find Child, Template: ", e);
            }



            return foundChild as T;
        }

        // find the X object, if found, attach EventHandler
        private void AddEventHandlerToCloseClick()
        {
            // The close button lives inside the expander's template, so it is found by name
            // through FindChild, which applies templates first; if it is missing only a log line
            // is written and the close click gets no handler.
            DependencyObject childOfExpander = FindChild(expander, "CloseMenu");


            if (childOfExpander != null)
            {
                (childOfExpander as Button).Click += new RoutedEventHandler(CloseMenu_Click);
            }
            else
            {
                DesktopLogger.WriteLine("Close Object is Null");
            }
        }


        /// <summary>
        /// Returns null when the part is missing or the search throws.
        /// </summary>
        public System.Windows.Controls.Button GetCloseButton()
        {
            try
            {
                DependencyObject childOfExpander = FindChild(expander, "CloseMenu");
                if (childOfExpander != null)
                {
                    return (childOfExpander as Button);
                }
                else
                {
                    DesktopLogger.WriteLine("Close Object is Null");
                    return null;
                }
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Returns null when no element named ExpanderButton exists or it is not a ToggleButton.
        /// </summary>
        public System.Windows.Controls.Primitives.ToggleButton GetExpanderControl()
        {
            DependencyObject childOfExpander = FindChild(expander, "ExpanderButton");

            ToggleButton retval;

            if (childOfExpander != null)
            {
                retval = (childOfExpander as ToggleButton);
                return retval;
            }
            return null;

        }

        // find the Expander object, if found, attach EventHandler
        private void AddEventHandlersToDrawerToggle()
        {
            // Hooks both toggle events so every drawer state change is saved and reported to the
            // host.
            ToggleButton t = GetExpanderControl();
            if (t != null)
            {
                t.Checked += new RoutedEventHandler(ExpanderButton_Checked);
                t.Unchecked += new RoutedEventHandler(ExpanderButton_Unchecked);
            }
            else
            {
                DesktopLogger.WriteLine("Closer toggle Object is Null");
            }
        }

        #endregion ================    Visual Tree Methods ================



        /// <summary>
        /// Rounds the slider value to two decimals before saving: Value times 1000 plus 5,
        /// truncated and divided by 10, then divided by 100. For 0.756 that gives 761, then 76,
        /// then 0.76; results under 0.1, such as 0.04, are raised to 0.1. Nothing is logged to
        /// metrics here.
        /// </summary>
        private void OpacitySliderPopout_Closed(object sender, EventArgs e)
        {
            double val = TransparencySlider.Value * 1000;
            val = val + 5;
            int min = (int)val / 10;
            val = (double)min / 100;
            if (val < .1)
            {
                val = .1;
            }

            DesktopLogger.WriteLine("OpacitySliderPopout_CLosed, val: " + val);
            SettingsManager.Instance.Set<double>(SettingsKey.AnnotationOpacity, val, SettingsLocation.SETTINGS_FILE);
        }

        public void SetSliderValue(double opacity)
        {
            TransparencySlider.Value = opacity;
        }

        /// <summary>
        /// Pressing on the panel background closes all popups, by mouse or by touch.
        /// </summary>
        private void StackPanel_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            CloseAllFlyouts();
        }

        private void StackPanel_TouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            CloseAllFlyouts();
        }

        /// <summary>
        /// Mirrors InkingToolClick for the highlighter: a repeat click toggles its submenu;
        /// otherwise it switches skin, notifies the host, logs the click if metrics are on, and
        /// calls DelegateInkingTool, which serves both drawing tools.
        /// </summary>
        private void HighlighterToolClick(object sender, RoutedEventArgs e)
        {
            ColorSubmenu.IsOpen = false;
            PenSubmenu.IsOpen = false;
            TextEditorFlyout.IsOpen = false;
            InkingSubmenu.IsOpen = false;
            HighlightSizeSubmenu.IsOpen = false;
            HighlightColorSubmenu.IsOpen = false;

            if (PEN_MODE.HIGHLIGHT == _penMenuMode) // HIGHLIGHT
            {
                HighlightingSubmenu.IsOpen = !HighlightingSubmenu.IsOpen;
            }
            else
            {
                ShowHighlighterModeSkin();
                SetPenStyles(sender, e);
                if (WRITEitMetricsManager.Instance.IsEnabled)
                {
                    Metrics.DeviceMode dm = Metrics.GetCurrentDeviceMode();
                    WRITEitMetricsManager.Instance.LogObjectClick(Metrics.ObjectName.Highlighter.ToString(), dm);
                }
                if (DelegateInkingTool != null)
                {
                    DelegateInkingTool(sender, e);
                }
            }
        }

        /// <summary>
        /// Highlighter sizes set _highlighterThickness and save by mode; unlike the pen sizes no
        /// layout pass is forced, and the highlighter background key depends only on color, so it
        /// looks the same at every size.
        /// </summary>
        private void ThinHighlight_Click(object sender, RoutedEventArgs e)
        {
            _highlighterThickness = THIN_HIGHLIGHTER;
            SetPenStyles(sender, e);
            SetHighlighterToolStyle(true);
            SaveInkToolToSettingsAndMetrics();
        }

        private void MediumHighlight_Click(object sender, RoutedEventArgs e)
        {
            _highlighterThickness = MEDIUM_HIGHLIGHTER;
            SetPenStyles(sender, e);
            SetHighlighterToolStyle(true);
            SaveInkToolToSettingsAndMetrics();
        }

        private void ThickHighlight_Click(object sender, RoutedEventArgs e)
        {
            _highlighterThickness = THICK_HIGHLIGHTER;
            SetPenStyles(sender, e);
            SetHighlighterToolStyle(true);
            SaveInkToolToSettingsAndMetrics();
        }

        //WRITEit.cs uses this method on close of the annotation toolbar.
        //need to maintain settings on close to detect change after close
        public void UpdateOpacityInSettings()
        {
            // Uses the same two-decimal rounding and 0.1 floor as OpacitySliderPopout_Closed. A
            // change is logged to metrics, as val times 100 truncated to a whole percent, only
            // when a previous value exists and differs; the setting is written when it is missing
            // or differs, and values above 1 are neither logged nor written.
            double val = TransparencySlider.Value * 1000;
            val = val + 5;
            int min = (int)val / 10;
            val = (double)min / 100;
            if (val < .1)
            {
                val = .1;
            }
            double? opacityBeforeClose = SettingsManager.Instance.Get<double?>(SettingsKey.AnnotationOpacity, SettingsLocation.SETTINGS_FILE);
            if (val >= .1 && val <= 1 &&
                opacityBeforeClose != null && val !=(double)opacityBeforeClose)
            {
                if (WRITEitMetricsManager.Instance.IsEnabled)
                {
                    int v = (int)(val * 100);
                    Metrics.DeviceMode dm = Metrics.GetCurrentDeviceMode();
                    WRITEitMetricsManager.Instance.LogSettingChange_AnnotationOpacity(v, dm);
                }
            }

            if (val >= .1 && val <= 1 )
            {
                if(opacityBeforeClose ==null || val !=(double)opacityBeforeClose)
                SettingsManager.Instance.Set<double>(SettingsKey.AnnotationOpacity, val, SettingsLocation.SETTINGS_FILE);
            }
        }

        /// <summary>
        /// Reapplies the pen and highlighter state from settings, which switches back to the ink
        /// skin, then moves the slider to the saved opacity.
        /// </summary>
        public void UpdateSkinAfterRestoreSettings()
        {
            InitializePenStyles();
            SetOpacityFromSettingsValue();
        }

        /// <summary>
        /// A missing opacity setting puts the slider at 0.75; a saved value is applied as it is,
        /// without the 0.1 floor used when saving.
        /// </summary>
        private void SetOpacityFromSettingsValue()
        {
            double? opacity = SettingsManager.Instance.Get<double?>(SettingsKey.AnnotationOpacity, SettingsLocation.SETTINGS_FILE);
            if (opacity != null)
            {
                SetSliderValue((double)opacity);
                return;
            }
            SetSliderValue(.75);
        }
    }
}
