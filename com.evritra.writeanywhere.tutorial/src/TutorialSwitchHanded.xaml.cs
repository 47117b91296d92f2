/*
 * Tutorial page where the user chooses a writing hand and whether the tutorial shows again. Both
 * choices start from stored settings, and each change is sent as a message to the main window
 * through TutorialControl. The constructor also builds the next page and links it back to this
 * one, so navigation works both ways.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using com.evritra.writeanywhere.Settings.Enumerations;
using com.evritra.writeanywhere.Settings;

namespace com.evritra.writeanywhere.tutorial
{
    public partial class TutorialSwitchHanded : TutorialPage
    {
        public TutorialSwitchHanded()
        {
            InitializeComponent();
            if(null!=TutorialDoShow)
            {
                miShowTimes = SettingsManager.Instance.Get<int>(SettingsKey.TutorialShowTimes, SettingsLocation.UserAppDataRoaming);
                if (miShowTimes > 0)
                {
                    TutorialDoShow.IsChecked = false;
                }
                else
                {
                    TutorialDoShow.IsChecked = true;
                }
            }

            NextPage = new TutorialWriteTextAnimation();
            NextPage.PreviousPage = this;
            string value;
            bool bLeftHanded = true;
            SettingsManager.Instance.TryGet<string>(SettingsKey.GestureOrientation, out value);
            // The value "above" checks RightHanded. Any other value, or a setting that is missing,
            // checks LeftHanded.
            bLeftHanded = value == "above" ? true : false;
            if(bLeftHanded)
            {
                RightHanded.IsChecked = true;
                LeftHanded.IsChecked = false;
            }
            else
            {
                LeftHanded.IsChecked = true;
                RightHanded.IsChecked = false;
            }
        }
        private void RightHanded_Checked(object sender, RoutedEventArgs e)
        {
            // The second argument carries the choice: 1 here, and 0 in the left-handed handler.
            TutorialControl.NotifyWRITEitWindow((int)TutorialMessage.SwitchHanded, (IntPtr)1, IntPtr.Zero);
        }

        private void LeftHanded_Checked(object sender, RoutedEventArgs e)
        {
            TutorialControl.NotifyWRITEitWindow((int)TutorialMessage.SwitchHanded, (IntPtr)0, IntPtr.Zero);
        }
        private void DoShowTutorial(object sender, RoutedEventArgs e)
        {
            int showTimes = 0;
            if (TutorialDoShow.IsChecked == true)
            {
                // A checked box sends -1. An unchecked box sends the count read in the constructor
                // unchanged, so a stored 3 is sent as 3.
                showTimes = -1;
            }
            else
            {
                showTimes = miShowTimes;
            }
            TutorialControl.NotifyWRITEitWindow((int)TutorialMessage.ShowTutorialOption, new IntPtr(showTimes), IntPtr.Zero);
        }
        private void TutorialBeginClick(object sender, RoutedEventArgs e)
        {
            this.GoForward();
        }
        /// <summary>
        /// Show count read from roaming settings during construction, and reused by DoShowTutorial
        /// when the box is unchecked.
        /// </summary>
        private int miShowTimes;
    }
}
