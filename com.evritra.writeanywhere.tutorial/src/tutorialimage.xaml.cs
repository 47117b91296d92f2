/*
 * Practice page after the image animation. The user writes in _WRITEit_Force, which is focused on
 * load and after clearing, and the page width of flowDocument follows DocumentPageWidth.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace com.evritra.writeanywhere.tutorial
{
    /// <summary>
    /// TutorialImage.xaml 的交互逻辑
    /// </summary>
    public partial class TutorialImage : TutorialPage
    {
        /// <summary>
        /// The document picks up this value only when it is assigned later through
        /// DocumentPageWidth.
        /// </summary>
        private int documentPageWidth = 549;

        public int DocumentPageWidth
        {
            get
            {
                return this.documentPageWidth;
            }
            set
            {
                this.documentPageWidth = value;
                this.FreshRichBox();
            }
        }

        private void FreshRichBox()
        {
            // Adds 20 to the stored width, so the default 549 gives a page width of 569.
            this.flowDocument.PageWidth = (double)(this.DocumentPageWidth + 20);
            this.InvalidateVisual();
        }

        public TutorialImage()
        {
            this.InitializeComponent();
            // Makes the page its own binding source, so XAML bindings can reach DocumentPageWidth.
            DataContext = this;

            Instance = this;
        }

        /// <summary>
        /// Holds the most recently constructed page.
        /// </summary>
        public static TutorialImage Instance;
        private void TutorialClearCanvasClick(object sender, RoutedEventArgs e)
        {
            FlowDocument document = this._WRITEit_Force.Document;
            document.Blocks.Clear();
            this._WRITEit_Force.Focus();
            // After clearing, the width follows the control instead. For example, a Width of 600
            // gives 588.
            this.flowDocument.PageWidth = this._WRITEit_Force.Width - 12.0;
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
