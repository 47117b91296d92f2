/*
 * A draggable tutorial window that closes in two ways: when the hosted control's close button is
 * pressed, or when TutorialCongrats raises actionDone. Once its native handle exists, it hooks the
 * window procedure and stores the lParam of message 1098 as
 * TutorialImage.Instance.DocumentPageWidth. The hook is installed in OnSourceInitialized and
 * removed on the actionDone path.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using com.evritra.writeanywhere.Core;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace com.evritra.writeanywhere.tutorial
{
    /// <summary>
    /// Interaction logic for TutorialWindow.xaml
    /// </summary>
    public partial class TutorialWindow : Window
    {
        private int miShowTimes = 0;
        /// <summary>
        /// Set in OnSourceInitialized; CloseTutorialEvent uses it to detach WndProc.
        /// </summary>
        HwndSource source;

        public TutorialWindow()
        {
            InitializeComponent();
            // Pressing the left button anywhere that a child doesn't handle starts a window drag.
            MouseLeftButtonDown += DragMoveEvent;

            if (_tutorialControl != null)
            {
                _tutorialControl.DelegateCloseTutorial += SkipTutorialEvent;
                TutorialCongrats.actionDone += CloseTutorialEvent;
                // Unsubscribing on Closed stops a closed window's handler from staying attached to
                // actionDone.
                Closed += (s, args) => TutorialCongrats.actionDone -= CloseTutorialEvent;
            }
        }

        private void DragMoveEvent(Object sender, RoutedEventArgs e)
        {
            DragMove();
        }

        private void SkipTutorialEvent(Object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CloseTutorialEvent(Object sender, RoutedEventArgs e)
        {
            // Detaching before Close stops WndProc from receiving messages while the window tears
            // down.
            source.RemoveHook(WndProc);
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // The handle is only non-zero from this point on, which is why the hook is added here
            // and not in the constructor.
            IntPtr mainHandle = new WindowInteropHelper(this).Handle;
            source = HwndSource.FromHwnd(mainHandle);
            source.AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case 1098:
                    int width = 0;
                    try
                    {
                        // ToInt32 throws OverflowException if lParam doesn't fit in 32 bits; the
                        // catch then leaves DocumentPageWidth unchanged.
                        width = lParam.ToInt32();
                        TutorialImage.Instance.DocumentPageWidth = width;
                        // handled is never set, so WPF still processes every message normally
                        // after this hook.
                        return IntPtr.Zero;
                    }
                    catch (Exception)
                    {
                        return IntPtr.Zero;
                    }
            }

            return IntPtr.Zero;
        }
    }
}
