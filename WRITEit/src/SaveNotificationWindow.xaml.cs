using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using System.Diagnostics;
using System.Windows.Media.Animation;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Interaction logic for SaveNotificationWindow.xaml
    /// </summary>
    public partial class SaveNotificationWindow : Window
    {
        String _location, _excerpt;
        AnimationClock animationClock;
        AnimationClock startingClock;
        DoubleAnimation animation;
        DoubleAnimation startingAnimation;

        public event EventHandler<RoutedEventArgs> SaveLocationClick;

        public String Location { get { return _location; } set { _location = value; } }
        public String Excerpt { get { return _excerpt; } set { _excerpt = value; } }

        String _saveNotificationText = com.evritra.utilities.Resources.Strings.Resource.SaveNotificationSavedTo;

        /// <summary>
        /// Contructor
        /// </summary>
        public SaveNotificationWindow()
        {
            InitializeComponent();
            InitializeAnimations();

        }

        /// <summary>
        /// Initializes the animations
        /// </summary>
        void InitializeAnimations()
        {
            InitializeStartingAnimation();
            InitializeFadeOutAnimation();
        }

        /// <summary>
        /// Initializes the starting animation
        /// </summary>
        void InitializeStartingAnimation()
        {
            startingAnimation = new DoubleAnimation();
            startingAnimation.From = 1.00;
            startingAnimation.To = 0.969;
            startingAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(3000));
            startingAnimation.FillBehavior = FillBehavior.Stop;
            // FillBehavior.Stop drops the animated value on completion, so the opacity is pinned
            // at 0.90 to match the fade-out's From value.
            startingAnimation.Completed += delegate(object s, EventArgs a) { Opacity = 0.90; };
            startingAnimation.Completed += startingAnimation_Completed;

            startingClock = startingAnimation.CreateClock();

            // Both clocks target Opacity. They are created once here and restarted through their
            // controllers on every notification.
            this.ApplyAnimationClock(UIElement.OpacityProperty, startingClock);
        }

        /// <summary>
        /// Initializes the fade out animation
        /// </summary>
        void InitializeFadeOutAnimation()
        {
            animation = new DoubleAnimation();
            animation.From = 0.90;
            animation.To = 0.00;
            animation.Duration = new Duration(TimeSpan.FromSeconds(2.0));
            animation.FillBehavior = FillBehavior.Stop;
            // Keeps the window invisible after Stop releases the animated value, until Hide runs.
            animation.Completed += delegate(object s, EventArgs a) { Opacity = 0.00; };
            animation.Completed += animation_Completed;

            animationClock = animation.CreateClock();
            this.ApplyAnimationClock(UIElement.OpacityProperty, animationClock);

        }

        /// <summary>
        /// Eventhanlder of the starting animation.
        /// Starts the fade out animation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void startingAnimation_Completed(object sender, EventArgs e)
        {
            // The fade-out only begins once the starting animation has completed.
            if (animationClock != null) animationClock.Controller.Begin();
        }

        /// <summary>
        /// Eventhandler of the fade out aniamtion
        /// Hides the notification window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void animation_Completed(object sender, EventArgs e)
        {
            Hide();
        }

        /// <summary>
        /// Shows the notification window, fixes its position and starts the animation
        /// </summary>
        new public void Show()
        {

            // Nothing is shown unless both Location and Excerpt are set.
            if (_location != null && _excerpt != null)
            {
                Uri uri;
                try
                {
                    // A relative or malformed location throws here. The notification is then
                    // skipped silently instead of failing the save.
                    uri = new Uri(_location);
                }
                catch
                {
                    uri = null;
                }

                if (uri != null)
                {
                    SavedTo.Text = _saveNotificationText;

                    // The click handler opens _location itself, so this link target is not what
                    // gets launched.
                    LocationLink.NavigateUri = new Uri(_location);
                    ClickableText.Text = _excerpt;
                    base.Show();
                    StartTheNotification();
                }
            }
        }

        /// <summary>
        /// Starts the notification animation (with starting animation).
        /// </summary>
        public void StartTheNotification()
        {
            // Resets opacity, since a previous fade-out left it at 0.
            this.Opacity = 1;
            if (animationClock != null) animationClock.Controller.Stop();
            FixPosition();
            if (startingClock != null) startingClock.Controller.Begin();
        }
        
        /// <summary>
        /// Sets the position of the window to the lower right corner of the screen
        /// </summary>
        private void FixPosition()
        {
            double workingScreenHeight = SystemParameters.PrimaryScreenHeight;
            double workingScreenWidth = SystemParameters.PrimaryScreenWidth;

            double windowWidth = this.ActualWidth;

            // The window is right-aligned on the primary screen using the declared Width of 320,
            // not ActualWidth.
            double x = workingScreenWidth - this.Width;
            // At 86% of the screen height, e.g. 1080 gives a Top of 928.8.
            double y = (workingScreenHeight * 0.86);

            this.Left = x;
            this.Top = y;
        }

        /// <summary>
        /// Hides the notification window
        /// </summary>
        new public void Hide()
        {
            // Clearing the location means clicks arriving after hiding are ignored, and the next
            // Show needs a new Location.
            this._location = null;
            startingClock.Controller.Stop();
            animationClock.Controller.Stop();
            base.Hide();
        }

        /// <summary>
        /// Hyperlink url click event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void location_Click(object sender, RoutedEventArgs e)
        {
            if (_location != null)
            {
                Process.Start(new ProcessStartInfo(_location) { UseShellExecute = true });
                // This bypasses the class's own Hide, so the clocks keep running and the
                // fade-out's completion still hides the window properly.
                base.Hide();
                if (SaveLocationClick != null) SaveLocationClick(sender, e);
            }
        }
    }
}
