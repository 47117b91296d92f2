using System;
using System.Linq;
using System.ComponentModel;
using System.Threading;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Shapes;
using System.Windows.Ink;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Reflection;

using System.Runtime.InteropServices;

using System.Runtime.InteropServices.WindowsRuntime;

using com.evritra.writeanywhere.Core;
using com.evritra.utilities;
using System.Drawing.Imaging;
using System.IO;
using com.evritra.utilities.Resources.Strings;

using com.evritra.penmenu;
using com.evritra.writeanywhere.Settings.Enumerations;
using com.evritra.writeanywhere.Settings;
using System.Windows.Input;
using com.evritra.utilities.writeit.metrics;
using static com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// OnionSkinWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OnionSkinWindow : Window
    {
        #region Member variables

        bool isStarted;
        double inkCanvasOpacity = 0.0;
        bool isOCRPreviewEnabled = true;

        DispatcherTimer RedrawTimer;

        bool isClosing = false;

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        #endregion

        #region Events

        public event System.EventHandler<EventArgs> OnionSkinShown;
        public event System.EventHandler<System.ComponentModel.CancelEventArgs> OnionSkinClosing;
        public event System.EventHandler<EventArgs> OnionSkinClosed;
        
        #region from operation button 
        public event System.EventHandler<RoutedEventArgs> OnionSkinMinimizeClick;
        public event System.EventHandler<RoutedEventArgs> OnionSkinMinimizeOnAllNotesClick;
        public event System.EventHandler<RoutedEventArgs> OnionSkinExitClick;
        public event System.EventHandler<RoutedEventArgs> OnionSkinSaveClick;
        public event System.EventHandler<RoutedEventArgs> OnionNewCanvasClick;
        public event System.EventHandler<RoutedEventArgs> OnionSkinSaveLocationClick;
        public event System.EventHandler<RoutedEventArgs> OnionSkinCopyInkClick;
        public event System.EventHandler<RoutedEventArgs> OnionSkinClearClick;
        #endregion

        #region from opacity thumb 
        public event System.EventHandler<double> OnionSkinOpacityChanged;
        #endregion

        #region from window state
        public event System.EventHandler<System.Windows.WindowState> OnionSkinWindowStateChanged;  
        public event System.EventHandler<EventArgs> OnionSkinWindowLocationChanged;
        #endregion

        #region from settings button
        public event System.EventHandler<RoutedEventArgs> OnionSkinSettingsClick;
        #endregion

        #region onion activiated
        public event System.EventHandler<EventArgs> OnionSkinWindowActivated;
        #endregion

        #region crop button
        public event System.EventHandler<RoutedEventArgs> OnionSkinCropClick;
        #endregion

        #endregion

        /// <summary>
        /// A constructor setup event handlers etc...
        /// </summary>
        /// <param name="owner"></param>
        public OnionSkinWindow(Window owner = null)
        {
            InitializeComponent();  
            Loaded += new RoutedEventHandler(OnionSkinWindow_Loaded);
            MouseLeave += new System.Windows.Input.MouseEventHandler(OnionSkinWindow_MouseLeave);

            if (null != owner)
            {
                Owner = owner;
            }

            LocationChanged += new EventHandler(OnionSkinWindow_LocationChanged);

            //Add a JumpItem to WRITEit JumpList of Taskbar icon
            System.Windows.Shell.JumpList jl = System.Windows.Shell.JumpList.GetJumpList(Application.Current);
            if(jl == null)
            {
                jl = new System.Windows.Shell.JumpList();
                System.Windows.Shell.JumpList.SetJumpList(Application.Current, jl);
            }
            // The New Canvas task is added only when the jump list is empty, so repeated
            // construction does not add it twice.
            if(1 > jl.JumpItems.Count)
            {
                System.Windows.Shell.JumpTask jt = new System.Windows.Shell.JumpTask();				
                // A null ApplicationPath makes the jump task start the running executable.
                jt.ApplicationPath = null;
                jt.IconResourcePath = Environment.ProcessPath; //reuse "WRITEit.exe" as tile icon
                jt.Title = Resource.New_Canvas;
                jt.Description = Resource.New_Canvas_Description;
                jl.JumpItems.Add(jt);
                jl.Apply();
            }
        }


        void OnionSkinWindow_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        #region Show / Hide

        /*
         * Hide the OnionSkinWin:
         */
        public void Hide()
        {
            base.Hide();
        }

        public void Show()
        {
            //Show the Onionskin and stretch it across the entire primary screen. 
            Top = SystemParameters.WorkArea.Top;
            Left = SystemParameters.WorkArea.Left;
            Width = SystemParameters.WorkArea.Width;

            base.Show();
            

            if (OnionSkinShown != null)
            {
                OnionSkinShown(null, null);
            }
        }

        /// <summary>
        /// Shows the toolbar and brings it to the front; Topmost is switched on and off, so it
        /// does not stay above other windows.
        /// </summary>
        public void ShowOnTop()
        {
            Show();
            Topmost = true;
            Topmost = false;
        }

        #endregion

        #region Save Screen

        /// <summary>
        /// Get or Set if the onion skin window has been exiting .
        /// </summary>
        public bool IsStarted
        {
            get
            {
                return isStarted;
            }
            set
            {
                isStarted = value;
            }
        }

        /// <summary>
        /// Get or Set if the ocr preview control has been disabled on this onion skin window session.
        /// </summary>
        public bool OCRPreviewEnabled
        {
            get
            {
                return isOCRPreviewEnabled;
            }
            set
            {
                isOCRPreviewEnabled = value;
            }
        }

        /// <summary>
        /// Get or Set the visibility for the ink canvas. The opacity value is used for 
        /// drawing behind the ink 
        /// </summary>
        public double InkCanvasOpacity
        {
            get
            {
                return inkCanvasOpacity;
            }
            set
            { 
               inkCanvasOpacity = value;
            }
        }

        /// <summary>
        /// Set the ink canvas opacity and slider opacity
        /// </summary>
        ///<param name="value"></param>
        ///<returns>bool</returns>
        public bool SetInkCanvasAndSliderOpacity(double value)
        {
            bool isInkCanvasOpacityChanged = false;
            // Returns true only when the value differs from the stored opacity.
            if (value != inkCanvasOpacity)
            {
                inkCanvasOpacity = value;
                isInkCanvasOpacityChanged = true;
            }
            if (OnionSkinSlider != null)
            {
                OnionSkinSlider.Value = value;
            }
            return isInkCanvasOpacityChanged;
        }

        public String CreateScreenFileName()
        {
            System.DateTime now = System.DateTime.Now;
            string fileDir = GetSaveLocationFromSettings();
            // The invariant culture and quoted separators make names like "2024-01-31
            // 14.05.09.png", whatever the locale. Two saves in the same second get the same name,
            // and FileMode.Create overwrites the earlier file.
            string fileName = now.ToString("yyyy'-'MM'-'dd' 'HH'.'mm'.'ss'.png'", System.Globalization.CultureInfo.InvariantCulture);
            return System.IO.Path.Combine(fileDir, fileName);
        }

        #endregion

        #region Window Events

        void OnionSkinWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            var windowHandle = new System.Windows.Interop.WindowInteropHelper(this);
            int extendedStyle = Native.GetWindowLong(windowHandle.Handle, -20); // GWL_EXSTYLE

            // The window gets the WS_EX_NOACTIVATE extended style. Clicking it then does not take
            // focus from the window underneath.
            extendedStyle |= 0x08000000; // WS_EX_NOACTIVATE
            Native.SetWindowLong(windowHandle.Handle, -20, extendedStyle);
        }

        private void DragMoveEvent(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // DragMove throws unless the left mouse button is down, so the exception is logged
                // and ignored.
                DragMove();
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("DragMoveEvent in OnionSkinWindow caused a fatal exception.  It has been swallowed", ex);
            }
        }

        void OnionSkinWindow_LocationChanged(object sender, EventArgs e)
        {
            // Location changes are coalesced. Only one 50 ms timer runs at a time, and further
            // moves before it ticks start no new timer.
            if (null == RedrawTimer)
            {
                DesktopLogger.WriteLine("OnionSkinWindow_LocationChanged - #1, Start timer");
                RedrawTimer = new DispatcherTimer();
                RedrawTimer.Tag = null;
                RedrawTimer.Interval = TimeSpan.FromMilliseconds(50);
                RedrawTimer.Tick += (sender2, e2) =>
                {
                    // The timer is stopped first so that Show, which sets Top and Left and raises
                    // LocationChanged again, does not tick a second time. RedrawTimer is cleared
                    // last so that the next move can start a new timer.
                    TimerManager.StopTimer(RedrawTimer);
                    // Call show functions to redraw screen
                    Show();
                    if (OnionSkinWindowLocationChanged != null)
                    {
                        OnionSkinWindowLocationChanged(this, e2);
                    }
                    RedrawTimer = null;
                };
                TimerManager.StartTimerIfNotEnabled(RedrawTimer);
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (null != OnionSkinClosing)
            {
                OnionSkinClosing(this, e);
            }

            // Subscribers to OnionSkinClosing may cancel. The base handler runs and the window
            // hides only when no subscriber cancelled.
            if (false == e.Cancel)
            {
                base.OnClosing(e);

                // Set before Hide so that a capture running at this time does not show the window
                // again.
                isClosing = true;

                Hide();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            isClosing = true;

            if (OnionSkinClosed != null)
            {
                OnionSkinClosed(this, e);
            }

            base.OnClosed(e);
        }

        private void OnionSkinMinimize_Click(object sender, RoutedEventArgs e)
        {
            if (OnionSkinMinimizeClick != null)
            {
                OnionSkinMinimizeClick(this, e);
            }
        }

        private void OnionSkinExit_Click(object sender, RoutedEventArgs e)
        {
            if (OnionSkinExitClick != null)
            {
                OnionSkinExitClick(this, e);
            }
        }

        private void OnionSkinSave_Click(object sender, RoutedEventArgs e)
        {
            if (OnionSkinSaveClick != null)
            {
                // When a subscriber exists, it replaces the built-in SaveScreen.
                OnionSkinSaveClick(this, e);                
            }
            else
            {
                SaveScreen();
            }           
        }

        private void OnionSkinClear_Click(object sender, RoutedEventArgs e)
        {
            if (OnionSkinClearClick != null)
            {
                OnionSkinClearClick(this, e);
            }
        }

        /// <summary>
        /// Function is used to fire OnionNewCanvasClick by new note button 
        /// </summary>
        private void OnionSkinSaveClear_Click(object sender, RoutedEventArgs e)
        {
            SetCursorByButtonPosition(OnionSkinNewNote, NewNoteCanvas);
            if (OnionNewCanvasClick != null)
            {
                OnionNewCanvasClick(sender, e);
            }            
        }

        /// <summary>
        /// Function is used to set the progress/save button position for cursor
        /// and to run the save button handler 
        /// </summary>
        private void OnionSkinSaveProgress_Click(object sender, RoutedEventArgs e)
        {
            SetCursorByButtonPosition(OnionSkinSaveProgress, SaveCanvas);
            // The cursor is moved before the save handler runs.
            OnionSkinSave_Click(sender, e);
        }


        /// <summary>
        /// Function is used to fire OnionSkinCropClick by crop button
        /// </summary>
        private void OnionSkinCrop_Click(object sender, RoutedEventArgs e)
        {
            SetCursorByButtonPosition(OnionSkinSaveCrop, CropCanvas);
            if (OnionSkinCropClick != null)
            {
                OnionSkinCropClick(sender, e);
            }            
        }        
        
        /// <summary>
        /// Set the cursor position w.r.t button position
        /// </summary>
        ///<param name="button">Button whose position is used</param>
        ///<param name="buttonCanvas">Canvas holding the button, used to calculate position, height & width</param>        
        private void SetCursorByButtonPosition(Button button, Canvas buttonCanvas)
        {
            if (null != button && null != buttonCanvas)
            {
                Point absPoint = new Point(0, 0);
                Point relativePoint = buttonCanvas.TranslatePoint(absPoint, onionSkinWindow);
                Native.POINT cursorPosition;
                
                if(Native.GetCursorPos(out cursorPosition))
                {
                    // TranslatePoint and Left/Top are in device-independent units, while
                    // GetCursorPos and SetCursorPosition use physical pixels. Both positions are
                    // scaled by the system DPI factor before they are compared.
                    double scaleFactor = ScalingHelper.getInstance().SystemWideDPIScaleFactor;
                    int xPos = (int)((relativePoint.X + onionSkinWindow.Left) * scaleFactor);
                    int yPos = (int)((relativePoint.Y + onionSkinWindow.Top) * scaleFactor);

                    int btnWidth = (int)(buttonCanvas.Width * scaleFactor);
                    int btnHeight = (int)(buttonCanvas.Height * scaleFactor);
                    // The midpoint of the button in physical pixels. The sign of the cursor's
                    // offset from it picks which edge the cursor is moved to. For example, at a
                    // scale of 1.5 the 48-unit canvas is 72 pixels wide, so the midpoint is 36
                    // pixels from its left edge.
                    int xOnskin = (btnWidth / 2) + xPos;
                    int yOnskin = (btnHeight / 2) + yPos;
                    int offsetX = (int)cursorPosition.x - xOnskin;
                    int offsetY = (int)cursorPosition.y - yOnskin;


                    Point destinationPoint = new Point(xPos, yPos);
                    // If the cursor is at or right of the midpoint, it goes 2 pixels inside the
                    // right edge. Otherwise it goes 2 pixels inside the left edge. The Y axis
                    // below follows the same rule.
                    if (offsetX >= 0)
                    {
                        destinationPoint.X = destinationPoint.X + btnWidth;
                        destinationPoint.X = destinationPoint.X - 2;
                    }
                    else
                    {
                        destinationPoint.X = destinationPoint.X + 2;
                    }

                    if (offsetY >= 0)
                    {
                        destinationPoint.Y = destinationPoint.Y + btnHeight;
                        destinationPoint.Y = destinationPoint.Y - 2;
                    }
                    else
                    {
                        destinationPoint.Y = destinationPoint.Y + 2;
                    }

                    // A short pause after the button click before the cursor is moved to the
                    // button edge.
                    Thread.Sleep(129);
                    Native.SetCursorPosition(
                                                (int)destinationPoint.X,
                                                (int)destinationPoint.Y
                                                );
                }                
            }
        }


        /// <summary>
        /// Function is called to save and copy the rectangle to clipboard
        /// </summary>
        ///<param name="filename">File location where the image needs to be saved</param>
        ///<param name="CopyToClipboard">bool value indicates the image needs to copied to clipboard</param>
        ///<param name="SaveInBackground">bool value indicate that the image needs to saved in background</param>
        ///<param name="rect">rectangle that contains details of rectangular area</param>
        private string SaveRectangle(string filename, bool CopyToClipboard, bool SaveInBackground, Rect rect)
        {
            try
            {
                // The window is hidden before the capture so that its toolbar does not appear in
                // the image. It is shown again only if the window is not closing.
                Hide();

                // The rectangle is given in WPF units. It is converted back to physical pixels
                // because CopyFromScreen works in screen pixels.
                BitmapSource source = this.getScreen(
                        (int)ScalingHelper.getInstance().DPIValueConvertReverse(rect.Width),
                        (int)ScalingHelper.getInstance().DPIValueConvertReverse(rect.Height),
                        (int)ScalingHelper.getInstance().DPIValueConvertReverse(rect.Left),
                        (int)ScalingHelper.getInstance().DPIValueConvertReverse(rect.Top)
                        );

                if (false == isClosing)
                {
                    Show();
                }

                // A null filename makes a new dated name in the save folder. An empty string is
                // passed on unchanged, and SaveBitmapSource then writes no file.
                string screenfilename = (null == filename) ? CreateScreenFileName() : filename;

                // Any clipboard copy always happens on the calling thread, before the background
                // save is queued.
                if (SaveInBackground)
                {
                    if (CopyToClipboard)
                    {
                        ClipboardFormatter.CopyBitmapSourceToClipboard(source);
                    }

                    // The source is frozen in getScreen. This lets it be read from the thread-pool
                    // thread that encodes the PNG.
                    System.Threading.ThreadPool.QueueUserWorkItem(unused =>
                    {
                        SaveBitmapSource(screenfilename, source);
                    });

                }
                else
                {
                    if (CopyToClipboard)
                    {
                        ClipboardFormatter.CopyBitmapSourceToClipboard(source);
                    }
                    if (!SaveBitmapSource(screenfilename, source))
                    {
                        return null;
                    }
                }

                return screenfilename;
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("SaveScreen Exception", ex);
                return null;
            }
        }

        /// <summary>
        /// Function to save and copy full screen to filename
        ///</summary>
        ///<param name="filename">File location where the image needs to be saved</param>
        ///<param name="CopyToClipboard">bool value indicates the image needs to copied to clipboard</param>
        ///<param name="SaveInBackground">bool value indicate that the image needs to saved in background</param>
        public string SaveScreen(string filename = null, bool CopyToClipboard = false, bool SaveInBackground = true)
        {
            // The full primary work area is captured.
            Rect gResult;
            Rect workSpaceRect = SystemParameters.WorkArea;
            gResult = new Rect(workSpaceRect.Left, SystemParameters.WorkArea.Top, SystemParameters.WorkArea.Width, SystemParameters.WorkArea.Height);
            return SaveRectangle(filename, CopyToClipboard, SaveInBackground, gResult);
        }


        /// <summary>
        /// to save the rectangle
        ///</summary>
        ///<param name="rect">rectangle that contains details of rectangular area</param>
        public string SaveCropRectangle(Rect rect)
        {
            // Crops are always copied to the clipboard and saved on the calling thread under a new
            // dated name.
            return SaveRectangle(null, true, false, rect);
        }

        /// <summary>
        /// Save the bitmap image 
        ///</summary>
        ///<param name="screenfilename">File location where the image needs to be saved</param>
        ///<param name="bs">BitmapSource of the image that needs to be saved</param>
        private bool SaveBitmapSource(string screenfilename, BitmapSource bs)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(screenfilename))
                {
                    // FileMode.Create replaces an existing file of the same name.
                    using (var fileStream = new System.IO.FileStream(screenfilename, FileMode.Create))
                    {
                        BitmapEncoder encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(bs));
                        encoder.Save(fileStream);
                    }
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("SaveBitmapSource Exception", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets BitmapSource and copy the selected screen to it
        /// </summary>
        /// <param name="width">Width of the bitmap</param>
        /// <param name="height">Height of the bitmap</param>
        private BitmapSource getScreen(int width, int height, int screen_x = 0, int screen_y = 0)
        {
            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                using (System.Drawing.Graphics gp = System.Drawing.Graphics.FromImage(bmp))
                {
                    gp.CopyFromScreen(screen_x, screen_y, 0, 0, bmp.Size);
                    // GetHbitmap creates a GDI object that the garbage collector does not release.
                    // The finally block deletes it even when the conversion throws.
                    IntPtr hBitmap = bmp.GetHbitmap();
                    try
                    {
                        BitmapSource result = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                                hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty,
                                BitmapSizeOptions.FromEmptyOptions());
                        // The bitmap is frozen so it can be used off the UI thread and so it has
                        // no link to the disposed GDI bitmap.
                        result.Freeze();
                        return result;
                    }
                    finally
                    {
                        DeleteObject(hBitmap);
                    }
                }
            }
        }
        #endregion

        #region OnionSkin EventHandlers

        /// <summary>
        /// Function is used to fire function (while the value is  changed)
        /// </summary>
        ///<param name="e">value delivered by the slider window</param>        
        private void OnionSkinSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (OnionSkinOpacityChanged != null)
            {
                OnionSkinOpacityChanged(this, e.NewValue);
            }
        }

        /// <summary>
        /// Function is used to report window state changes like minimize, maximize and restore
        ///</summary>
        private void onionSkinWindow_StateChanged(object sender, EventArgs e)
        {
            if (OnionSkinWindowStateChanged != null)
            {
                OnionSkinWindowStateChanged(this, WindowState);
            }
        }

        /// <summary>
        /// OnClick Event Handler for OnionSkin all notes button to Open Save as Folder
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnionSkinAllNotes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetCursorByButtonPosition(OnionSkinAllNotes, AllNotesCanvas);
                // Subscribers are raised before the folder opens. An exception from either step is
                // logged and swallowed.
                if (OnionSkinMinimizeOnAllNotesClick != null)
                {
                    OnionSkinMinimizeOnAllNotesClick(sender, e);
                }
                //Open Onionskins save location:
                string saveLocation = GetSaveLocationFromSettings();

                //If a location is set, lets open
                if(!String.IsNullOrWhiteSpace(saveLocation))
                {
                    // Process.Start on a folder path opens it in the shell.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(saveLocation) { UseShellExecute = true });
                }

            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Open directory Exception", ex);
            }
        }

        /// <summary>
        /// Onclick event to open OnionSkin save location
        /// </summary>
        private void OnionSkinSaveLocation_Click(object sender, RoutedEventArgs e)
        {
            if (OnionSkinSaveLocationClick != null)
            {
                OnionSkinSaveLocationClick(sender, e);
            }
        }

        /// <summary>
        /// Get onionskin save location from PersistentSettings.
        /// If the Save Location is not set, store and return My Pictures as the default
        /// </summary>
        public static string GetSaveLocationFromSettings()
        {
            string saveLocation = "";
            SettingsManager.Instance.TryGet(SettingsKey.Default_Live_Ink_Share_Path, out saveLocation, SettingsLocation.System);
            // When the system setting is empty or missing, My Pictures is used and stored as a
            // user setting. It is read from the System location but written to the User location.
            if (String.IsNullOrWhiteSpace(saveLocation))
            {
                saveLocation = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
                SettingsManager.Instance.Set(SettingsKey.Default_Live_Ink_Share_Path, saveLocation, SettingsLocation.User);
            }
            return saveLocation;
        }

        /// <summary>
        /// Set the Onion skin save location in Persistent Settings
        /// </summary>
        public void SetSaveLocationToSettings(String newLocation)
        {
            SettingsManager.Instance.Set(SettingsKey.Default_Live_Ink_Share_Path, newLocation, SettingsLocation.User);

        }

        /// <summary>
        /// Function is used to fire copy ink click event
        /// </summary>
        private void OnionSkinCopyInk_Click(object sender, RoutedEventArgs e)
        {
            SetCursorByButtonPosition(OnionSkinCopyInk, CopyCanvas);

            if (OnionSkinCopyInkClick != null)
            {
                OnionSkinCopyInkClick(this, e);
            }
            else
            {
                // An empty filename copies to the clipboard and writes no file.
                SaveScreen(String.Empty, true, true);
            }
        }


        /// <summary>
        /// Function is used to fire OnionSkinSettingsClick by settings button 
        /// </summary>
        private void OnionSkinOpenSettings_Click(object sender, RoutedEventArgs e)
        {
            SetCursorByButtonPosition(OnionSkinOpenSettings, SettingsCanvas);
            if (OnionSkinSettingsClick != null)
            {
                //Metrics                                          
                if (WRITEitMetricsManager.Instance.IsEnabled)
                {
                    Metrics.DeviceMode deviceMode = Metrics.GetCurrentDeviceMode();
                    WRITEitMetricsManager.Instance.LogObjectClick(Metrics.ObjectName.SettingsButton.ToString(), deviceMode);
                }
                OnionSkinSettingsClick(sender, e);
            }


        }


        private void onionSkinWindow_Activated(object sender, EventArgs e)
        {
            if (null != OnionSkinWindowActivated)                
            {
                OnionSkinWindowActivated(sender, e);                
            }
        }

        private void OnionSkin_Deactivated(object sender, EventArgs e)
        {
            // IsEnabled is flipped twice, so it ends unchanged but is set again on each
            // deactivation.
            OnionSkinNewNote.IsEnabled = !OnionSkinNewNote.IsEnabled;
            OnionSkinNewNote.IsEnabled = !OnionSkinNewNote.IsEnabled;
        }
        #endregion
    }
}
