/*
 * Keeps the layout sizes, margins, brushes and animation settings for an OCR preview bubble as
 * bindable properties. The fields start at pen-mode values, and SetDefaultProperties later
 * overwrites sizes and margins for a touch mode. It assigns them through the public setters rather
 * than the fields, so each change reaches OnPropertyChanged and then any subscriber of
 * PropertyChanged. SizeFactor reports the scale used, and only the finger branch assigns it.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using com.evritra.OCRPreviewControl.Properties;
using com.evritra.rallazo.pil.nodes;
using com.evritra.utilities.Hunspell;
using com.evritra.utilities.Resources.Strings;
using com.evritra.utilities.writeit.metrics;
using com.evritra.writeanywhere.Core;

namespace com.evritra.OCRPreviewControl
{
    /// <summary>
    /// Sizes, margins and colours that the preview bubble binds to. SetDefaultProperties switches
    /// the set between pen and finger sizes. Every setter except OcrBubbleOffset, CBWidth and
    /// EnableWidthAnimation raises PropertyChanged, so bound layout follows.
    /// </summary>
    public class OCRBubbleProperties : INotifyPropertyChanged
    {

        #region Default values
        /// <summary>
        /// Base pen-mode sizes in device-independent units. Finger mode multiplies most of them by
        /// DEFAULTFINGERFACTOR.
        /// </summary>
        private const double DEFAULTHEIGHT = 70;
        /// <summary>
        /// Width 300 is used unscaled for pen mode and multiplied to 450 for finger mode, for both
        /// Width and MinWidth.
        /// </summary>
        private const double DEFAULTWIDTH = 300;
        private const double DEFAULTGRIDHEADERROWHEIGHT = 25;
        /// <summary>
        /// Bubble rows and grid rows share 45 in pen mode, but finger mode treats them differently:
        /// bubble rows are scaled to 67.5 while grid rows are fixed at 65.
        /// </summary>
        private const double DRFAULTBUBBLEROWHEIGHT = 45;
        private const double DEFAULTGRIDROWHEIGHT = 45;
        private const double DEFAULTGRIDROWWIDTH = 30;
        private const double DEFAULTCOMBOHEIGHT = 38;
        private const double DEFAULTCOMBOWIDTH = 60;
        private const double DEFAULTCOMBOITEMHEIGHT = 42;
        private const int DEFAULTCBFONTSIZE = 18;
        private const int DEFAULTCBITEMFONTSIZE = 18;
        private const double DEFAULTBUTTONWIDTH = 21;
        private const double DEFAULTBUTTONHEIGHT = 21;
        private const double DEFAULTBUBBLEWIDTH = 90;
        private const double DEFAULTBUBBLESEPWIDTH = 10;
        private const int DEFAULTOCRBUBBLEOFFSET = 50;
        private const int DEFAULTWIDTHANIMATIONTIMEOUT = 300;
        /// <summary>
        /// These colour strings are ARGB hex, alpha first; the brush field initialisers below parse
        /// the same literals instead of reading these constants.
        /// </summary>
        private const string DEFAULTOCRBUBBLEBKCOLOR = "#FFEBEBEB";
        private const string DEFAULTOCRBUBBLEBORDERCOLOR = "#FF585858";
        private const double DEFAULTOCRBUBBLEBORDERTHICKNESS = 1.0;
        /// <summary>
        /// Finger-mode scale: a width of 300 becomes 450 and a 38-high combo becomes 57.
        /// </summary>
        public const double DEFAULTFINGERFACTOR = 1.5;
        /// <summary>
        /// Public so other code can read the pen-mode tail size; SetDefaultProperties restores it
        /// in pen mode, while finger mode uses 25 instead.
        /// </summary>
        public const double BUBBLETAIL = 15;
        #endregion

        /// <summary>
        /// Size fields start at the pen-mode values. Margins start at zero until
        /// SetDefaultProperties runs.
        /// </summary>
        private double _height = 85;
        /// <summary>
        /// Width and MinWidth both start at 300, so before any mode is applied the bubble cannot be
        /// narrower than its default width.
        /// </summary>
        private double _width = 300;
        private double _minHeight = 85;
        private double _minWidth = 300;
        private double _cbHeight = 38;
        private double _cbWidth = 60;
        private double _cbItemHeight = 42;
        private double _gridHeaderRowHeight = 25;
        private double _bubbleRowHeight = 45;
        private double _gridHeaderRowWidth = 30;
        private double _gridRowHeight = 45;
        private int _cbFontSize = 18;
        private int _cbItemFontSize = 18;
        private double _buttonWidth = 21;
        private double _buttonHeight = 21;
        private double _ocrBubbleOffset = 50;
        /// <summary>
        /// Each brush is its own SolidColorBrush instance, so replacing one through its setter
        /// leaves the other two unchanged even though all three start with the same colour.
        /// </summary>
        private Brush _backgroundColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFEBEBEB"));
        private Brush _cbItemBackgroundColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFEBEBEB"));
        private Brush _navBarBackgroundColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFEBEBEB"));
        private Brush _borderColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF585858"));
        private double _borderThickness = 1;
        /// <summary>
        /// Defaults to 0.0, so SizeFactor reads 0 until SetDefaultProperties has been called with
        /// TouchMode.FINGER.
        /// </summary>
        private double _factor;
        private double _bubbleTail = 15;
        private int _widthAnimationTimeout = 300;
        private double _bubbleBtnWidth = 90;
        private double _bubbleSepWidth = 10;
        /// <summary>
        /// A default Thickness is zero on all four sides, so the bubble and its buttons have no
        /// margin until a mode is applied.
        /// </summary>
        private Thickness _margin = new Thickness();
        private Thickness _insertBtnMargin = new Thickness();
        private Thickness _closeMargin = new Thickness();
        private bool _enableWidthAnimation = false;

        /// <summary>
        /// Read-only. It reports the factor stored by the finger branch of SetDefaultProperties;
        /// nothing else in this class writes _factor.
        /// </summary>
        public double SizeFactor
        {
            get { return _factor; }
        }

        /// <summary>
        /// Setters here assign and notify with no equality check, so setting the same value again
        /// still raises PropertyChanged.
        /// </summary>
        public double BubbleBtnWidth
        {
            set
            {
                _bubbleBtnWidth = value;
                OnPropertyChanged("BubbleBtnWidth");
            }
            get { return _bubbleBtnWidth; }
        }

        public double BubbleSepWidth
        {
            set
            {
                _bubbleSepWidth = value;
                OnPropertyChanged("BubbleSepWidth");
            }
            get { return _bubbleSepWidth; }
        }

        /// <summary>
        /// Named BubbleMargin but backed by _margin; the string passed to OnPropertyChanged must be
        /// the property name for bindings to match.
        /// </summary>
        public Thickness BubbleMargin
        {
            set
            {
                _margin = value;
                OnPropertyChanged("BubbleMargin");
            }
            get { return _margin; }
        }

        public Thickness InsertBtnMargin
        {
            set
            {
                _insertBtnMargin = value;
                OnPropertyChanged("InsertBtnMargin");
            }
            get { return _insertBtnMargin; }
        }

        public Thickness CloseBtnMargin
        {
            set
            {
                _closeMargin = value;
                OnPropertyChanged("CloseBtnMargin");
            }
            get { return _closeMargin; }
        }

        public double BubbleTail
        {
            set
            {
                _bubbleTail = value;
                OnPropertyChanged("BubbleTail");
            }
            get { return _bubbleTail; }
        }

        /// <summary>
        /// No notification is raised, and SetDefaultProperties never assigns it, so it keeps 50
        /// unless code sets it directly.
        /// </summary>
        public double OcrBubbleOffset
        {
            set { _ocrBubbleOffset = value; }
            get { return _ocrBubbleOffset; }
        }

        public Brush CBItemBackgroundColor
        {
            set
            {
                _cbItemBackgroundColor = value;
                OnPropertyChanged("CBItemBackgroundColor");
            }
            get { return _cbItemBackgroundColor; }
        }

        public Brush NavBarBackgroundColor
        {
            set
            {
                _navBarBackgroundColor = value;
                OnPropertyChanged("NavBarBackgroundColor");
            }
            get { return _navBarBackgroundColor; }
        }

        /// <summary>
        /// Backed by _borderColor, which starts as #FF585858. The notification uses the property
        /// name CBItemBorderColor, not the field name.
        /// </summary>
        public Brush CBItemBorderColor
        {
            set
            {
                _borderColor = value;
                OnPropertyChanged("CBItemBorderColor");
            }
            get { return _borderColor; }
        }

        /// <summary>
        /// Starts at 1.0. SetDefaultProperties leaves it unchanged in both modes.
        /// </summary>
        public double CBItemBorderThickness
        {
            set
            {
                _borderThickness = value;
                OnPropertyChanged("CBItemBorderThickness");
            }
            get { return _borderThickness; }
        }

        public Brush BackgroundColor
        {
            set
            {
                _backgroundColor = value;
                OnPropertyChanged("BackgroundColor");
            }
            get { return _backgroundColor; }
        }

        /// <summary>
        /// Stored as an int, so the finger-mode value is produced by a truncating cast of the
        /// scaled default.
        /// </summary>
        public int CBItemFontSize
        {
            set
            {
                _cbItemFontSize = value;
                OnPropertyChanged("CBItemFontSize");
            }
            get { return _cbItemFontSize; }
        }

        public double ButtonWidth
        {
            set
            {
                _buttonWidth = value;
                OnPropertyChanged("ButtonWidth");
            }
            get { return _buttonWidth; }
        }

        public double ButtonHeight
        {
            set
            {
                _buttonHeight = value;
                OnPropertyChanged("ButtonHeight");
            }
            get { return _buttonHeight; }
        }

        /// <summary>
        /// Pen mode sets 18; finger mode sets (int)(18 * 1.5), which is 27.
        /// </summary>
        public int CBFontSize
        {
            set
            {
                _cbFontSize = value;
                OnPropertyChanged("CBFontSize");
            }
            get { return _cbFontSize; }
        }

        /// <summary>
        /// Pen 42; finger 42 * 1.5, which is 63.
        /// </summary>
        public double CBItemHeight
        {
            get
            {
                return _cbItemHeight;
            }
            set
            {
                _cbItemHeight = value;
                OnPropertyChanged("CBItemHeight");
            }
        }

        public double GridHeaderRowHeight
        {
            get
            {
                return _gridHeaderRowHeight;
            }
            set
            {
                _gridHeaderRowHeight = value;
                OnPropertyChanged("GridHeaderRowHeight");
            }
        }
        public double BubbleRowHeight
        {
            get
            {
                return _bubbleRowHeight;
            }
            set
            {
                _bubbleRowHeight = value;
                OnPropertyChanged("BubbleRowHeight");
            }
        }
        /// <summary>
        /// Pen mode sets it from DEFAULTGRIDROWWIDTH (30), while finger mode assigns a fixed 50.
        /// </summary>
        public double GridHeaderRowWidth
        {
            get
            {
                return _gridHeaderRowWidth;
            }
            set
            {
                _gridHeaderRowWidth = value;
                OnPropertyChanged("GridHeaderRowWidth");
            }
        }

        public double GridRowHeight
        {
            get
            {
                return _gridRowHeight;
            }
            set
            {
                _gridRowHeight = value;
                OnPropertyChanged("GridRowHeight");
            }
        }

        /// <summary>
        /// Pen 85 and finger 125, always set to the same value as Height in SetDefaultProperties.
        /// </summary>
        public double MinHeight
        {
            set
            {
                _minHeight = value;
                OnPropertyChanged("MinHeight");
            }
            get { return _minHeight; }
        }

        public double MinWidth
        {
            set
            {
                _minWidth = value;
                OnPropertyChanged("MinWidth");
            }
            get { return _minWidth; }
        }

        public double Height
        {
            get { return _height; }
            set
            {
                _height = value;
                OnPropertyChanged("Height");
            }
        }

        /// <summary>
        /// Pen 300 and finger 450, matching MinWidth in both modes.
        /// </summary>
        public double Width
        {
            get { return _width; }
            set
            {
                _width = value;
                OnPropertyChanged("Width");
            }
        }


        public double CBHeight
        {
            set
            {
                _cbHeight = value;
                OnPropertyChanged("CBHeight");
            }
            get { return _cbHeight; }
        }

        /// <summary>
        /// With no notification, a binding on CBWidth does not see the 60 or 90 that
        /// SetDefaultProperties stores; only later reads get the new value.
        /// </summary>
        public double CBWidth
        {
            set
            {
                _cbWidth = value;
            }
            get { return _cbWidth; }
        }

        /// <summary>
        /// Starts at 300, and SetDefaultProperties leaves it unchanged.
        /// </summary>
        public int WidthAnimationTimeout
        {
            set
            {
                _widthAnimationTimeout = value;
                OnPropertyChanged("WidthAnimationTimeout");
            }
            get { return _widthAnimationTimeout; }
        }
        
        /// <summary>
        /// Starts false. No notification is raised and no method here changes it.
        /// </summary>
        public bool EnableWidthAnimation
        {
            set { _enableWidthAnimation = value; }
            get { return _enableWidthAnimation; }
        }

        #region public void SetDefaultProperties(...)
        /// <summary>
        /// Overwrites every size and margin for the given mode. Colours, BubbleSepWidth,
        /// OcrBubbleOffset and WidthAnimationTimeout keep their values. Each assignment goes
        /// through its property so bindings refresh.
        /// </summary>
        public void SetDefaultProperties(TouchMode touchMode)
        {
            // Any value other than TouchMode.FINGER takes the pen branch.
            if (touchMode == TouchMode.FINGER)
            {
                // Must be assigned first, because every scaled assignment below reads _factor.
                _factor = DEFAULTFINGERFACTOR;
                // Height and MinHeight are fixed at 125 rather than scaled; 85 * 1.5 would give
                // 127.5.
                Height = 125;
                // 300 * 1.5 gives 450 for both Width and MinWidth.
                Width = DEFAULTWIDTH * _factor;
                MinHeight = 125;
                MinWidth = DEFAULTWIDTH * _factor;
                // 38 * 1.5 gives 57 for the combo height and 60 * 1.5 gives 90 for its width.
                CBHeight = DEFAULTCOMBOHEIGHT * _factor;
                CBWidth = DEFAULTCOMBOWIDTH * _factor;
                // The header row grows by a fixed 10 to 35. Header width 50 and row height 65
                // below are also fixed values, not scaled.
                GridHeaderRowHeight = DEFAULTGRIDHEADERROWHEIGHT + 10;
                // 45 * 1.5 gives 67.5, so this row height can be fractional.
                BubbleRowHeight = DRFAULTBUBBLEROWHEIGHT * _factor;
                GridHeaderRowWidth = 50;
                GridRowHeight = 65;
                // 42 * 1.5 gives 63 for each combo item.
                CBItemHeight = DEFAULTCOMBOITEMHEIGHT * _factor;
                // The int cast truncates. 18 * 1.5 is exactly 27, but a factor such as 1.3 would
                // give 23.4 and store 23.
                CBFontSize = (int)(DEFAULTCBFONTSIZE * _factor);
                CBItemFontSize = (int)(DEFAULTCBITEMFONTSIZE * _factor);
                // 21 * 1.5 gives 31.5 for both button width and height, so the buttons stay
                // square.
                ButtonWidth = DEFAULTBUTTONWIDTH * _factor;
                ButtonHeight = DEFAULTBUTTONHEIGHT * _factor;
                // The tail becomes 25, taken unscaled from the header-row constant, against 15 in
                // pen mode.
                BubbleTail = DEFAULTGRIDHEADERROWHEIGHT;
                // 90 * 1.5 gives 135. BubbleSepWidth stays unscaled.
                BubbleBtnWidth = DEFAULTBUBBLEWIDTH * _factor;
                // Margins are fixed per mode, 3.5 here against 2.0 for pen, with no bottom margin
                // in either.
                BubbleMargin = new Thickness(3.5, 3.5, 3.5, 0.0);
                // The insert button gets a top offset of 9 here against 5 in pen mode, with no
                // side margins.
                InsertBtnMargin = new Thickness(0.0, 9.0, 0.0, 0.0);
                CloseBtnMargin = new Thickness(3.5, 3.5, 3.5, 0.0);
            }
            else
            {
                // All pen values here equal the field initialisers, so on a fresh instance this
                // branch only changes the margins from zero to 2.0, though every property still
                // raises PropertyChanged.
                Height = 85;
                Width = DEFAULTWIDTH;
                MinHeight = 85;
                MinWidth = DEFAULTWIDTH;
                CBHeight = DEFAULTCOMBOHEIGHT;
                CBWidth = DEFAULTCOMBOWIDTH;
                GridHeaderRowHeight = DEFAULTGRIDHEADERROWHEIGHT;
                GridHeaderRowWidth = DEFAULTGRIDROWWIDTH;
                BubbleRowHeight = 45;   //default value = 25 + 20 = 45
                GridRowHeight = 45;     //default value = 25 + 20 = 45
                CBItemHeight = DEFAULTCOMBOITEMHEIGHT;
                CBFontSize = DEFAULTCBFONTSIZE;
                CBItemFontSize = DEFAULTCBITEMFONTSIZE;
                // Both button sizes go back to 21, undoing the 31.5 set in finger mode.
                ButtonWidth = DEFAULTBUTTONWIDTH;
                ButtonHeight = DEFAULTBUTTONHEIGHT;
                // Restores the 15 tail; finger mode uses 25.
                BubbleTail = BUBBLETAIL;
                // Restores 90 after finger mode's 135.
                BubbleBtnWidth = DEFAULTBUBBLEWIDTH;
                BubbleMargin = new Thickness(2.0, 2.0, 2.0, 0.0);
                InsertBtnMargin = new Thickness(0.0, 5.0, 0.0, 0.0);
                // Close button margins match BubbleMargin in both modes.
                CloseBtnMargin = new Thickness(2.0, 2.0, 2.0, 0.0);
            }
        }
        #endregion

        #region Property Changed Handler

        /// <summary>
        /// Raised synchronously inside each notifying setter, on whichever thread called it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Takes the property name as a plain string, so renaming a property also needs its
        /// OnPropertyChanged argument changed, or bindings stop refreshing.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            // Copying the handler first means a subscriber removed between the null check and the
            // call cannot cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                // The sender is this instance, so a handler shared by several instances can tell
                // which one changed.
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
