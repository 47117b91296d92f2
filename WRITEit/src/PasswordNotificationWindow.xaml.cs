/*
 * A small non-activating warning popup with an opt-out checkbox, whose visibility is driven by two
 * opacity animations. The constructor fills the text from resources, loads the system warning icon
 * and builds both animation clocks. Show starts the first clock, which dims the window from full
 * opacity over three seconds and leaves it at 0.9. InitiateFadeOut runs the second, which fades
 * from 0.9 to 0 over two seconds and then hides the window. Entering or clicking the window stops
 * both clocks and restores full opacity, and the checkbox reports both checking and unchecking
 * through PasswordOptOutClick.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Drawing;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using com.evritra.writeanywhere.Core;


namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Interaction logic for PasswordNotificationWindow.xaml
    /// </summary>
    public partial class PasswordNotificationWindow : Window
    {
        /// <summary>
        /// Raised on both check and uncheck of the opt-out box, with the checkbox as sender;
        /// handlers read IsOptedOut to tell which happened.
        /// </summary>
        public event EventHandler<RoutedEventArgs> PasswordOptOutClick;

        private AnimationClock animationClock;
        private AnimationClock startingClock;
        private DoubleAnimation animation;
        private DoubleAnimation startingAnimation;

        Label iconLabel = new Label();

        public PasswordNotificationWindow()
        {
            InitializeComponent();
            PasswordUnusableTitle.Content = com.evritra.utilities.Resources.Strings.Resource.AppName;
            NonUsableNotification.Content = com.evritra.utilities.Resources.Strings.Resource.PasswordNotification_Message;
            PasswordOptOut.Content = com.evritra.utilities.Resources.Strings.Resource.PasswordNotification_OptOut;
            CreateBangIcon();
            InitializeAnimations();
        }

        #region This is the creation of the "Bang" icon.
        private void CreateBangIcon()
        {
            System.Drawing.Icon appIcon = SystemIcons.Warning;
            // Converts the system warning icon's handle to a WPF bitmap at its native size; the
            // image is assigned only if the bangWarning element exists.
            BitmapSource bangIconNeo = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(appIcon.Handle, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            if (bangWarning != null)
            {
                bangWarning.Source = bangIconNeo;
            }
        }
        #endregion

        #region Animation Intiializations
        /// <summary>
        /// Intialize the animations independently one after the other.
        /// </summary>
        private void InitializeAnimations()
        {
            InitializeStartingAnimation();
            InitializeFadeOutAnimation();
        }
        /// <summary>
        /// This is the initializations for the notification animation
        /// </summary>
        private void InitializeStartingAnimation()
        {
            startingAnimation = new DoubleAnimation()
            {
                From = 1.0,
                To = 0.969,
                Duration = TimeSpan.FromMilliseconds(3000),
                FillBehavior = FillBehavior.Stop,
            };
            // FillBehavior.Stop drops the animated value when the clock ends, so opacity is set
            // here explicitly to hold the window at 0.9 instead of returning to its local value.
            startingAnimation.Completed += (s, a) =>
            {
                this.Opacity = 0.9;
            };
            startingAnimation.Completed += startingAnimation_Completed;
            startingClock = startingAnimation.CreateClock();
            this.ApplyAnimationClock(UIElement.OpacityProperty, startingClock);
        }
        /// <summary>
        /// This is the initializations for the notification fade out.
        /// </summary>
        private void InitializeFadeOutAnimation()
        {
            animation = new DoubleAnimation()
            {
                From = 0.9,
                To = 0,
                Duration = TimeSpan.FromSeconds(2),
                FillBehavior = FillBehavior.Stop,
            };
            // For the same reason as the starting animation, opacity is pinned to 0 here; this
            // handler was added first, so it runs before animation_Completed hides the window.
            animation.Completed += (s, a) =>
            {
                this.Opacity = 0;
            };
            animation.Completed += animation_Completed;
            animationClock = animation.CreateClock();
            this.ApplyAnimationClock(UIElement.OpacityProperty, animationClock);
        }
        #endregion

        #region Window Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UnFocusCurrentWindow();
        }

        private void UnFocusCurrentWindow()
        {
            // The handle is available here because the window already has its native counterpart
            // by the Loaded event.
            WindowInteropHelper windowInteropHelper = new WindowInteropHelper(this);
            int exStyle = Native.GetWindowLong(windowInteropHelper.Handle, Native.GWL_EXSTYLE);
            // WS_EX_NOACTIVATE stops the popup from taking focus away from the password field.
            exStyle |= Native.WS_EX_NOACTIVATE;
            Native.SetWindowLong(windowInteropHelper.Handle, Native.GWL_EXSTYLE, exStyle);
        }

        /// <summary>
        /// Hides Window.Show with new, so the animation starts only when the call is made through a
        /// PasswordNotificationWindow reference; a call through a Window reference shows the window
        /// without it.
        /// </summary>
        public new void Show()
        {
            base.Show();
            this.StartTheNotification();
        }

        /// <summary>
        /// Hides the window.
        /// </summary>
        public new void Hide()
        {
            base.Hide();
        }

        /// <summary>
        /// Does nothing until the constructor has built the clock; calling Begin again restarts the
        /// fade from 0.9.
        /// </summary>
        public void InitiateFadeOut()
        {
            if (animationClock != null)
            {
                animationClock.Controller.Begin();
            }
        }

        private void PasswordNotificationClose_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }
        #endregion

        /// <summary>
        /// Start the notification animation.
        /// </summary>
        public void StartTheNotification()
        {
            // Opacity is reset to 1 before the clock begins, so a window previously faded to 0
            // becomes visible again.
            this.Opacity = 1;
            if (startingClock != null)
            {
                startingClock.Controller.Begin();
            }
        }
        /// <summary>
        /// Is called when ever the events fires to bring the notification back.
        /// </summary>
        private void BringBackMyWarningToMeToMe()
        {
            // Stopping a clock removes its animated value; setting opacity to 1 afterwards keeps
            // the window fully visible until a fade is started again.
            if (startingClock != null)
            {
                startingClock.Controller.Stop();
                this.Opacity = 1;
            }
            if (animationClock != null)
            {
                animationClock.Controller.Stop();
                this.Opacity = 1;
            }
            
        }
        #region "Events"
        #region Mouse events

        private void thisWindow_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            BringBackMyWarningToMeToMe();
        }

        private void thisWindow_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)//stop the storyboard
        {
            BringBackMyWarningToMeToMe();
        }
        private void thisWindow_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }
        #endregion
        #region Animation events
        /// <summary>
        /// Called when the startingAnimation animation has completed.
        /// </summary>
        private void startingAnimation_Completed(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Hides the window once the fade out ("animation") has completed.
        /// </summary>
        private void animation_Completed(object sender, EventArgs e)
        {
            // Calls the new Hide, which only forwards to Window.Hide, so the window is hidden
            // rather than closed.
            this.Hide();
        }
        #endregion

        #endregion
        // properties
        bool _isOptedOut = false;

        /**
         * Find retrieve current status of the OptOut property.
         */
        public bool IsOptedOut
        {
            get
            {
                // Recomputed on every read; an indeterminate (null) checkbox state counts as not
                // opted out.
                _isOptedOut = false;

                if (PasswordOptOut.IsChecked != null)
                {
                    _isOptedOut = (bool)PasswordOptOut.IsChecked;
                }

                return _isOptedOut;
            }
        }

        private void PasswordOptOut_Checked(object sender, RoutedEventArgs e)
        {
            if (PasswordOptOutClick != null)
            {
                PasswordOptOutClick(sender, e);
            }
        }

        private void PasswordOptOut_Unchecked(object sender, RoutedEventArgs e)
        {
            if (PasswordOptOutClick != null)
            {
                PasswordOptOutClick(sender, e);
            }
        }
    }
}
