using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using com.evritra.penmenu;
using com.evritra.writeanywhere.Core;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// The floating window that holds the pen menu (com.evritra.penmenu.PenMenu). It hands the
    /// menu's callbacks on as events for MainWindow, can be dragged by its edge, and never takes
    /// the focus from the program being written into.
    /// </summary>
    public class PenMenuWindow : Window
    {
        public PenMenu _penMenu;

        public event PenMenu.ClickEvent SettingsItemClick;
        public event PenMenu.ClickEvent EraserItemClick;
        public event PenMenu.ClickEvent InkingToolClick;
        public event PenMenu.ClickEvent TextEditorToolClick;
        public event PenMenu.ClickEvent InkChange;
        public event PenMenu.ClickEvent Paste;
        public event PenMenu.ClickEvent Cut;
        public event PenMenu.ClickEvent Copy;
        public event PenMenu.ClickEvent Trash_OnPenMenu_Clicked;
        public event PenMenu.ClickEvent PenMenuNonFlyoutClick;
        public event PenMenu.ClickEvent PenMenuHideOnClosedClick;
        public event Action<object, double> OpacityChanged;
        public event CancelEventHandler PenMenuClosing;
        public event EventHandler PenMenuFinishMove;

        public PenMenuWindow()
        {
            Title = "WRITEit Pen Menu";
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            ShowActivated = false;
            Topmost = true;

            _penMenu = new PenMenu();
            _penMenu.DelegateSettings = (s, e) => Raise(SettingsItemClick, s, e);
            _penMenu.DelegateEraser = (s, e) => Raise(EraserItemClick, s, e);
            _penMenu.DelegateInkingTool = (s, e) => Raise(InkingToolClick, s, e);
            _penMenu.DelegateTextEdit = (s, e) => Raise(TextEditorToolClick, s, e);
            _penMenu.DelegateInkChange = (s, e) => Raise(InkChange, s, e);
            _penMenu.DelegatePaste = (s, e) => Raise(Paste, s, e);
            _penMenu.DelegateCut = (s, e) => Raise(Cut, s, e);
            _penMenu.DelegateCopy = (s, e) => Raise(Copy, s, e);
            _penMenu.DelegateTrashClicked = (s, e) => Raise(Trash_OnPenMenu_Clicked, s, e);
            _penMenu.DelegateActivateNonFlyoutClick = (s, e) => Raise(PenMenuNonFlyoutClick, s, e);
            _penMenu.DelegateHideOnCloseClick = (s, e) => Raise(PenMenuHideOnClosedClick, s, e);
            _penMenu.DelegateSliderChanged = (s, e) =>
            {
                if (OpacityChanged != null)
                {
                    OpacityChanged(s, e.NewValue);
                }
            };
            Content = _penMenu;

            // A press that the menu's buttons leave unhandled moves the window.
            MouseLeftButtonDown += PenMenuWindow_MouseLeftButtonDown;
            Closing += (s, e) =>
            {
                if (PenMenuClosing != null)
                {
                    PenMenuClosing(s, e);
                }
            };
        }

        /// <summary>
        /// Clicks on the menu must not take the focus from the program being written into (its
        /// paste, cut and copy go there), so the window never activates.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            IntPtr handle = new WindowInteropHelper(this).Handle;
            int exStyle = Native.GetWindowLong(handle, Native.GWL_EXSTYLE);
            Native.SetWindowLong(handle, Native.GWL_EXSTYLE, exStyle | Native.WS_EX_NOACTIVATE);
        }

        private static void Raise(PenMenu.ClickEvent handler, object sender, RoutedEventArgs e)
        {
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        private void PenMenuWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch (InvalidOperationException)
            {
                return;
            }
            if (PenMenuFinishMove != null)
            {
                PenMenuFinishMove(this, EventArgs.Empty);
            }
        }

        /// <summary>Shows the menu, whether the user or the program opened it.</summary>
        public void Show(bool userOpened)
        {
            Show();
        }

        /// <summary>Hides the menu and its open flyouts.</summary>
        public void Hide(bool userClosed)
        {
            _penMenu.CloseAllFlyouts();
            Hide();
        }

        public void DisableEraser(PenMenu.CLEAR_ACTION clearAction)
        {
            _penMenu.DisableEraser(clearAction);
        }

        public void EnableEraser()
        {
            _penMenu.EnableEraser();
        }

        public void SetOpacitySlider(double opacity)
        {
            _penMenu.SetSliderValue(opacity);
        }

        /// <summary>The settings button is usable only while no ink is on the canvas.</summary>
        public void EnableSettingsIfCanvasIsHidden(bool canvasIsHidden)
        {
            _penMenu.EnableSettings(canvasIsHidden);
        }

        public void CloseFlyouts()
        {
            _penMenu.CloseAllFlyouts();
        }

        public void UpdateSkinAfterRestoreSettings()
        {
            _penMenu.UpdateSkinAfterRestoreSettings();
        }
    }
}
