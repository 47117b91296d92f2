/*
 * Practice page for gestures. The user writes in _WRITEit_Force, which takes focus on load and
 * after each clear, and can open the gesture sheet file with the shell. Back and Next follow the
 * links that TutorialGestureAnimation sets.
 */
using com.evritra.utilities.Resources.Strings;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace com.evritra.writeanywhere.tutorial
{
    /// <summary>
    /// TutorialGesture.xaml 的交互逻辑
    /// </summary>
    public partial class TutorialGesture : TutorialPage
    {
        public TutorialGesture()
        {
            this.InitializeComponent();
        }

        private void TutorialGestureClick(object sender, RoutedEventArgs e)
        {
            // The gesture sheet lies in Resources/Files under the program's folder.
            string imagePath = AppDomain.CurrentDomain.BaseDirectory;
            // Quote characters are stripped before the path is joined. An empty base directory
            // skips the lookup entirely.
            imagePath = imagePath.Replace("\"", "");
            if (!string.IsNullOrEmpty(imagePath))
            {
                imagePath = Path.Combine(imagePath, "Resources/Files/" + Resource.GestureSheetFileName);
                // A missing file is ignored. Otherwise the shell opens the file with its
                // associated program.
                if (File.Exists(imagePath))
                {
                    Process.Start(new ProcessStartInfo(imagePath) { UseShellExecute = true });
                }
            }
        }

        private void TutorialClearCanvasClick(object sender, RoutedEventArgs e)
        {
            FlowDocument document = this._WRITEit_Force.Document;
            // Removing every block empties the document, so the practice area starts blank again.
            document.Blocks.Clear();
            this._WRITEit_Force.Focus();
        }

        private void TutorialBackClick(object sender, RoutedEventArgs e)
        {
            this.GoBack();
        }

        private void TutorialNextClick(object sender, RoutedEventArgs e)
        {
            this.GoForward();
        }
        
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            this._WRITEit_Force.Focus();
        }
    }
}
