/*
 * Shows a preview window beside handwritten ink, with one combo box of candidate spellings for
 * each recognized word, and raises events for its command buttons. UpdateItemsUsingLine fills a
 * pool of pre-created combo boxes and places the window with GetTopValue and GetLeftValue. It then
 * sizes the window through UpdateProperties, which ends in DrawBubbleOutlay drawing the outline.
 * UpdateGesture and IndicateDrawingInProgress reuse that placement to show a one-line message
 * instead of words. Most work is queued on the application dispatcher at Background priority, so a
 * reset queued by Clear runs before an update queued after it. One OCRBubbleProperties object is
 * the shared data context and binding source.
 */
using Windows.UI.Input;
using com.evritra.rallazo.pil.gesture;
using com.evritra.rallazo.pil.nodes;
using com.evritra.rallazo.pil.recognition_controller;
using com.evritra.utilities;
using com.evritra.utilities.Hunspell;
using SpellCheck = com.evritra.utilities.Hunspell.SpellCheck;
using com.evritra.utilities.Resources.Strings;
using com.evritra.utilities.writeit.metrics;
using Metrics = com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations.Metrics;
using com.evritra.writeanywhere.Core;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace com.evritra.OCRPreviewControl
{
    /// <summary>
    /// Interaction logic for OCRBubbleControl.xaml
    /// </summary>
    public partial class OCRBubbleControl : Window
    {
        /// <summary>
        /// Raised from UpdateItemsUsingLine when a line holds more words than
        /// MaxWordsViewedInPreview and its first word is dropped. When a handler is attached, that
        /// pass also forces the final Refresh to change the window's visibility.
        /// </summary>
        public event OnMaxWordBufferReached MaxWordBufferReached;
        public event OnTextCommandClick TextCommand;
        public event OnImageCommandClick ImageCommand;
        public event OnUndoCommandClick UndoCommand;
        public event OnSettingsCommandClick SettingsCommand;
        public event OnTrashCommandClick TrashCommand;
        /// <summary>
        /// Forwarded unchanged by Value_StylusInAirMove, with this window as sender.
        /// </summary>
        public event StylusEventHandler StylusInAir;

        /// <summary>
        /// Raised only as the count of open dropdowns goes from 0 to 1 and back to 0, so several
        /// dropdowns opening in turn produce a single open/close pair.
        /// </summary>
        public event OnDropDownListOpened DropDownListOpened;
        public event OnDropDownListClosed DropDownListClosed;
        /// <summary>
        /// Raised from WndProc for the matching pointer messages, and only while no combo box
        /// dropdown is open.
        /// </summary>
        public event PointerPointEventDelegate PointerActivate;
        public event PointerPointEventDelegate PointerEnter;
        public event PointerPointEventDelegate PointerLeave;
        /// <summary>
        /// Raised at the end of each UpdateProperties pass with the window's Left and Top and the
        /// width and height held in the properties object.
        /// </summary>
        public event OnSizeOrPositionChanged SizeOrPositionChanged;

        /// <summary>
        /// Replaced in the constructor by the localized resource text. comboBox_SelectionChanged
        /// compares each selected value against it to spot the add-to-dictionary entry.
        /// </summary>
        readonly string ADDTODICTIONARY_COMMAND = "Add to Dictionary";
        /// <summary>
        /// Shared data context for the window, its panels, buttons and combo boxes, and binding
        /// source for margins and item sizes. DrawBubbleOutlay and UpdateProperties write width,
        /// height, margins and row sizes back into it.
        /// </summary>
        private OCRBubbleProperties _ocrBubbleProperties = new OCRBubbleProperties();
        /// <summary>
        /// Maps a word id to the text it showed, so UpdateItemsUsingLine can skip a word whose id
        /// and text are unchanged; Clear empties it. Adding an id twice in one pass throws, and the
        /// per-word catch logs it.
        /// </summary>
        private Dictionary<Guid, String> _itemIDSelectedNameLookup = new Dictionary<Guid, String>();

        /// <summary>
        /// Size of the combo box pool in ContentCanvas, and the most words a line may show before
        /// its first word is dropped.
        /// </summary>
        private int _wordBufferLength = 100;
        /// <summary>
        /// Ids of leading words already dropped to respect the word limit, so each is dropped and
        /// reported once. Created in Initialize and pruned by UpdateDeletedWord.
        /// </summary>
        private List<Guid> _deletedWordIds;
        private bool _isWordBufferEnabled;
        /// <summary>
        /// Preferred side of the ink for the bubble, read by GetTopValue and DrawBubbleOutlay.
        /// </summary>
        private bool _isOnTop = true;
        private bool inStylusFocus = false;
        public bool InStylusFocus
        {
            get { return inStylusFocus; }
            set
            {
                inStylusFocus = value;
            }
        }

        /// <summary>
        /// Whether the control with focus accepts an image. When false, UpdateImageButtonInternal
        /// disables both image buttons whatever the settings say.
        /// </summary>
        private bool _doesFocusControlAllowImage = true;
        /// <summary>
        /// When false, Refresh(true) hides the window instead of showing it.
        /// </summary>
        private bool _isOCRPreviewEnabled = true;
        public bool IsOCRPreviewEnabled
        {
            get
            {
                return _isOCRPreviewEnabled;
            }
            set
            {
                _isOCRPreviewEnabled = value;
            }
        }

        /// <summary>
        /// InitializeComponent must run before Initialize, because Initialize reads the named
        /// elements it creates.
        /// </summary>
        public OCRBubbleControl()
        {
            InitializeComponent();
            ADDTODICTIONARY_COMMAND = Resource.AddToDictionary;
            Initialize();
        }

        /// <summary>
        /// Through this type it reports the flag set at the end of Initialize, not the framework's
        /// own loaded state.
        /// </summary>
        public bool IsLoaded
        {
            get { return _isLoaded; }
            set
            {
                _isLoaded = value;
            }
        }

        /// <summary>
        /// Setting the limit resizes the combo box pool at once; for example, going from 100 to 60
        /// removes the first 40 boxes.
        /// </summary>
        public int MaxWordsViewedInPreview
        {
            get { return _wordBufferLength; }
            set
            {
                _wordBufferLength = value;
                InitializeItemControls();
            }
        }

        public bool EnableMaxWordsBufferInPreview
        {
            get { return _isWordBufferEnabled; }
            set { _isWordBufferEnabled = value; }
        }

        public bool ShouldBeOnTop
        {
            get { return _isOnTop; }
            set { _isOnTop = value; }
        }

        private bool _isLoaded = false;
        private TouchMode _touchMode;
        /// <summary>
        /// Only a change of mode does anything. Defaults for the new mode are loaded into the
        /// properties object, the window width and minimum sizes follow them, and the bubble grid's
        /// rows are rebuilt with a header row of 70 for mouse and 100 otherwise.
        /// </summary>
        public TouchMode TouchMode
        {
            get { return _touchMode; }
            set
            {
                if (value != _touchMode)
                {
                    _ocrBubbleProperties.SetDefaultProperties(value);
                    this.Width = _ocrBubbleProperties.Width;
                    minWidth = _ocrBubbleProperties.Width;
                    minHeight = _ocrBubbleProperties.Height;

                    // Refresh(false) only invalidates the word canvas; it does not show the
                    // window.
                    Refresh(false);
                    _touchMode = value;

                    // Clear Grid Row definitions apply new ones
                    var i = grdBubble.RowDefinitions.Count;
                    if (_touchMode == TouchMode.Mouse)
                    {
                        // Removing index 0 as many times as rows were counted empties the
                        // collection without the indexes shifting under the loop.
                        for (int n = 0; n < i; n++)
                        {
                            grdBubble.RowDefinitions.RemoveAt(0);
                        }

                        var row1 = new RowDefinition();
                        row1.Height = new GridLength(70);
                        var row2 = new RowDefinition();
                        row2.Height = new GridLength();

                        grdBubble.RowDefinitions.Add(row1);
                        grdBubble.RowDefinitions.Add(row2);
                    }
                    else
                    {
                        for (int n = 0; n < i; n++)
                        {
                            grdBubble.RowDefinitions.RemoveAt(0);
                        }

                        var row1 = new RowDefinition();
                        row1.Height = new GridLength(100);
                        var row2 = new RowDefinition();
                        row2.Height = new GridLength();

                        grdBubble.RowDefinitions.Add(row1);
                        grdBubble.RowDefinitions.Add(row2);
                    }
                }
            }
        }

        /// <summary>
        /// When true, UpdateProperties sets the width directly instead of animating it.
        /// </summary>
        private bool _penMove;
        public bool PenOnMove
        {
            get { return _penMove; }
            set { _penMove = value; }
        }

        /// <summary>
        /// Reused buffer for the character recognizer's results; UpdateWordByCharacters fills it
        /// and clears it after merging.
        /// </summary>
        private List<String> _wordsByRecoginzedCharacters;
        private AlphabetVistaTextRecognitionController _characterRecoController;

        /// <summary>
        /// Returns false for a null line or one without children, and true without touching
        /// anything while drawing is in progress. Otherwise it returns true after rebuilding the
        /// word view synchronously on the UI thread. The child at index i goes into the combo box
        /// at the same index, so the pool needs at least as many boxes as the words shown.
        /// </summary>
        public bool UpdateItemsUsingLine(TextLine line, bool changePosition, bool endsWithQuote)
        {
            bool ret = false;
            if (line == null)
            {
                return false;
            }

            var childNodes = line.GetChildren();
            if (childNodes == null || childNodes.Count <= 0)
            {
                return false;
            }

            // While the drawing message is shown, the line is ignored but still reported as
            // handled.
            if (m_isDrawingInProgress == true)
            {
                return true;
            }

            // Clear queues its reset at Background priority before this Invoke queues at the same
            // priority, so the reset runs first and the lookup is empty when the loop starts.
            Clear();
            // Invoke blocks until the lambda has run, which is why ret can be set inside it and
            // returned below.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ManageCommandButtons(true);

                // Only the first word is dropped, and only if its id was not dropped before. For a
                // limit of 100 and a 101-word line, the first word is removed and 100 are shown; a
                // later pass with that same first word does not remove it again.
                if (childNodes.Count > MaxWordsViewedInPreview &&
                    !_deletedWordIds.Contains(childNodes.First().GetID()))
                {
                    _deletedWordIds.Add(childNodes.First().GetID());
                    childNodes.RemoveAt(0);

                    if (MaxWordBufferReached != null)
                    {
                        MaxWordBufferReached();
                        // Forcing changePosition makes the Refresh at the end change visibility.
                        changePosition = true;
                    }
                }

                // Starts as the number of words and loses one for each word made only of
                // punctuation; for "Hi , you" it ends at 2.
                _currentWordCount = childNodes.Count;
                for (int i = 0; i < childNodes.Count; i++)
                {
                    try
                    {
                        InkWord iw = null;
                        try
                        {
                            iw = childNodes[i] as InkWord;
                        }
                        catch (Exception e) {
                            DesktopLogger.WriteLine("Combo Box Exception 1", e);
                        }
                        // A child that is not an InkWord leaves iw null. The exception on this
                        // line is then logged by the outer catch, and that index is left as it
                        // was.
                        var itemId = iw.GetID();
                        var sWord = iw.GetText();

                        var isPunct = SpellCheck.isThisWordEntirelyPunctuation(sWord);

                        if (isPunct && _currentWordCount > 0)
                        {
                            _currentWordCount--;
                        }

                        OCRItem newItem2 = null;

                        // A word keeps its box when the same id already shows the same text. A
                        // line ending in a quote forces every word to be rebuilt.
                        if (_itemIDSelectedNameLookup.ContainsKey(itemId) && _itemIDSelectedNameLookup[itemId] == sWord && !endsWithQuote)
                        {
                            continue;
                        }
                        else
                        {
                            newItem2 = new OCRItem(itemId);
                            newItem2.Update(iw);

                            // Records the text now shown for this id; the key must be new within
                            // the pass.
                            _itemIDSelectedNameLookup.Add(newItem2.Id, newItem2.SelectedItem);

                            try
                            {
                                // Index i ties the word to the pool slot at the same position. A
                                // slot past the end is logged, and a child that is not a ComboBox
                                // makes UpdateItemControl return at once.
                                UpdateItemControl(((ContentCanvas.Children[i]) as ComboBox), newItem2);
                            }
                            catch (Exception e) {
                                DesktopLogger.WriteLine("Combo Box Exception 2", e);
                            }

                            // Sets IsProperWord from the spell checker's verdict on the word now
                            // selected.
                            CheckIfItemGotProperWord(newItem2);

                            // From the second word on, the previous box is resized to the ink gap
                            // between the two words, so the boxes line up under the handwriting.
                            if (i > 0)
                            {
                                try
                                {
                                    AdjustPrevControlWidth(i, newItem2);
                                }
                                catch (Exception e) {
                                    DesktopLogger.WriteLine("Combo Box Exception 3", e);
                                }
                            }
                        }
                    }
                    catch (Exception e) {
                        DesktopLogger.WriteLine("Combo Box Exception overall ", e);
                    }
                }

                // Vertical placement follows the first word when the line has one, while the width
                // check in UpdateProperties still uses the whole line's region.
                BoundingRegion currentBoundingRegion = line.GetBoundingRegion();

                InkWord iw2 = line.firstWord();

                if (iw2 != null)
                {
                    currentBoundingRegion = iw2.GetBoundingRegion();
                }

                // Kept for DrawBubbleOutlay, which repositions the bubble around the ink in its
                // alternate layout.
                this.inkTop = currentBoundingRegion.getTop();
                this.inkBottom = currentBoundingRegion.getBottom();
                // GetTopValue also sets Orientation, which DrawBubbleOutlay later uses to draw the
                // tail.
                double top = GetTopValue(currentBoundingRegion);
                double left = GetLeftValue(currentBoundingRegion);

                // Both calls queue their work, so they run after this Invoke has returned.
                UpdatePosition(left, top);
                UpdateProperties(line.GetBoundingRegion());

                // The word canvas is brought in front of the message control, the reverse of what
                // the gesture and drawing modes do.
                ContentCanvas.Visibility = Visibility.Visible;
                GestureMessageControl.Visibility = Visibility.Collapsed;

                Panel.SetZIndex(ContentCanvas, 1);
                Panel.SetZIndex(GestureMessageControl, 0);

                // Visibility changes here only when changePosition is true, either from the caller
                // or from the word limit being hit.
                Refresh(changePosition);
                ret = true;
            }), DispatcherPriority.Background);

            return ret;
        }

        /// <summary>
        /// Reads the selected word, treating any failure to read it as no word. It strips
        /// non-alphabetic characters and stores the spell checker's answer in IsProperWord.
        /// </summary>
        async void CheckIfItemGotProperWord(OCRItem item)
        {
            string word = null;
            
            try
            {
                word = item.SelectedItem ;
            }
            catch
            {
                word = null;
            }

            if (word == null)
            {
                return;
            }

            bool isAProperWord = item.IsProperWord;
            string trimNonAlpha = SpellCheck.TrimNonAlphabetic(word);

            isAProperWord = SpellCheckManager.Instance().IsAWord(trimNonAlpha);

            item.IsProperWord = isAProperWord;
        }

        /// <summary>
        /// Set by IndicateDrawingInProgress and cleared here only through IsDrawingInProgress.
        /// While set, UpdateItemsUsingLine leaves the view alone, and Clear passes the flag on to
        /// the command buttons.
        /// </summary>
        private bool m_isDrawingInProgress = false;
        public bool IsDrawingInProgress
        {
            get { return m_isDrawingInProgress; }
            set { m_isDrawingInProgress = value; }
        }

        /// <summary>
        /// The first call while the flag is clear queues the drawing message, placed and sized like
        /// a word line, and shows the window. Later calls only return the flag, which is then true.
        /// </summary>
        public bool IndicateDrawingInProgress(TextLine line)
        {
            if (m_isDrawingInProgress != true)
            {
                Clear();
                Application.Current.Dispatcher.InvokeAsync(new Action(() =>
                {
                    var currentBoundingRegion = line.GetBoundingRegion();

                    GestureMessageControl.Visibility = Visibility.Visible;
                    GestureMessageControl.Content = Resource.ImageDrawingInProgress;
                    GestureMessageControl.Margin = new Thickness(0, 2, 0, 0);

                    // Measuring with unbounded space gives the text's natural size before the
                    // width is worked out.
                    if (!GestureMessageControl.IsMeasureValid)
                    {
                        GestureMessageControl.Measure(
                          new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                    }

                    var left = GetLeftValue(currentBoundingRegion);
                    var top = GetTopValue(currentBoundingRegion);

                    UpdatePosition(left, top);
                    UpdateProperties(line.GetBoundingRegion());

                    //show message control
                    ContentCanvas.Visibility = Visibility.Hidden;
                    GestureMessageControl.Visibility = Visibility.Visible;
                    Panel.SetZIndex(GestureMessageControl, 1);
                    Panel.SetZIndex(ContentCanvas, 0);

                    Refresh(true);
                }), DispatcherPriority.Background);

                // The flag is set right away rather than inside the queued action, so a second
                // call made before that action runs does not queue it again.
                m_isDrawingInProgress = true;
            }

            return m_isDrawingInProgress;
        }

        /// <summary>
        /// Throws for a null packet, and returns false for GestureType.None or a packet without
        /// strokes. Otherwise it queues the message display and returns true before that display
        /// has run.
        /// </summary>
        public bool UpdateGesture(InkGesturePacket gesture, string gestureTypeName, bool showControl = false)
        {
            if (gesture == null)
            {
                throw new ArgumentNullException("gesture");
            }

            if (gesture.GestureType == GestureType.None)
            {
                return false;
            }

            var gestureStrokes = gesture.StrokeCollection;
            if (gestureStrokes == null || gestureStrokes.Count <= 0)
            {
                return false;
            }

            Clear();
            Application.Current.Dispatcher.InvokeAsync(new Action(() =>
            {
                var gestureStroke = gestureStrokes[0].GetID();

                // The region starts as the first stroke's region and is combined with every other
                // stroke's region, so placement covers the whole gesture.
                BoundingRegion currentBoundingRegion = gestureStrokes[0].GetBoundingRegion();

                for (int i = 1; i < gestureStrokes.Count; i++)
                {
                    currentBoundingRegion.union(gestureStrokes[i].GetBoundingRegion());
                }

                GestureMessageControl.Visibility = Visibility.Visible;
                GestureMessageControl.Margin = new Thickness(2, 2, 0, 0);
                // The gesture name is shown as the message, and its measured width can widen the
                // bubble in UpdateProperties.
                GestureMessageControl.Content = gestureTypeName;

                if (!GestureMessageControl.IsMeasureValid)
                {
                    GestureMessageControl.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                }

                var left = GetLeftValue(currentBoundingRegion);
                var top = GetTopValue(currentBoundingRegion);

                UpdatePosition(left, top);
                UpdateProperties(currentBoundingRegion);

                // show message control
                ContentCanvas.Visibility = Visibility.Hidden;
                GestureMessageControl.Visibility = Visibility.Visible;
                Panel.SetZIndex(GestureMessageControl, 1);
                Panel.SetZIndex(ContentCanvas, 0);

                // showControl defaults to false, so the message replaces the words but visibility
                // changes only on request.
                Refresh(showControl);
            }), DispatcherPriority.Background);

            return true;
        }

        /// <summary>
        /// The reset is queued at Background priority, and the catch covers only the queuing, not
        /// the reset itself. Boxes get width 0 so hidden ones add nothing to the width sum in
        /// UpdateProperties, and their dropdowns are closed.
        /// </summary>
        public async void Clear()
        {
            try
            {
                var current = System.Windows.Application.Current.Dispatcher;
                current.InvokeAsync(new System.Action(() =>
                {
                    foreach (ComboBox comboBox in ContentCanvas.Children)
                    {
                        if (comboBox != null)
                        {
                            comboBox.Width = 0;
                            comboBox.DataContext = null;
                            comboBox.Visibility = Visibility.Hidden;
                            comboBox.IsDropDownOpen = false;
                        }
                    }
                    _itemIDSelectedNameLookup.Clear();
                    GestureMessageControl.Content = "";
                    // The text buttons follow the drawing flag here, enabled while drawing is in
                    // progress, until the next word update enables them.
                    ManageCommandButtons(m_isDrawingInProgress);
                    _currentWordCount = 0;
                }), DispatcherPriority.Background);
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("OCrBubbleError : Error while removing all the OCRed ink words." + e.Message, e);
            }
        }

        /// <summary>
        /// Hide runs at once while Clear's reset is only queued, so the window is hidden before its
        /// boxes are emptied.
        /// </summary>
        public async void ClearAndHide()
        {
            try
            {
                Clear();
                Hide();
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("OCrBubbleError : Error while removing all the OCRed ink words." + e.Message, e);
            }
        }

        /// <summary>
        /// Grows or shrinks the pool to _wordBufferLength: new boxes are appended and surplus ones
        /// are removed from the front. With 100 wanted and none present, 100 are created. With 100
        /// present and 60 wanted, the count is -40 and the first 40 go.
        /// </summary>
        private void InitializeItemControls()
        {
            int createControlCount = _wordBufferLength;
            if (ContentCanvas.Children != null && ContentCanvas.Children.Count > 0)
            {
                createControlCount = _wordBufferLength - ContentCanvas.Children.Count;
            }

            if (createControlCount > 0)
            {
                for (int i = 0; i < createControlCount; i++)
                {
                    var item = CreateItemControl();
                    ContentCanvas.Children.Add(item);
                }
            }
            else if (createControlCount < 0)
            {
                ContentCanvas.Children.RemoveRange(0, -1 * createControlCount);
            }
        }

        /// <summary>
        /// Removes the given words' ids from the dropped list so they may be dropped again later.
        /// It lowers the word count by one per call, not per word. Nothing happens when either list
        /// is empty; for three words and a count of 10, the count becomes 9.
        /// </summary>
        public async void UpdateDeletedWord(List<InkWord> inkwords)
        {
            if (inkwords.Count > 0 && _deletedWordIds.Count > 0)
            {
                var updatingDeletedWordIds = inkwords.Select(iw => iw.GetID());
                foreach (var id in updatingDeletedWordIds)
                {
                    _deletedWordIds.Remove(id);
                }

                if (_currentWordCount > 0)
                {
                    _currentWordCount--;
                }
            }
        }

        /// <summary>
        /// Copying the event to a local before the null check keeps a handler removed in between
        /// from causing a call through null.
        /// </summary>
        private void Value_StylusInAirMove(object sender, StylusEventArgs e)
        {
            var StylusMove = StylusInAir;
            if (StylusMove != null)
            {
                StylusMove(this, e);
            }
        }

        /// <summary>
        /// The text buttons are touched only when InsertText exists; the return and tab buttons are
        /// then set if present.
        /// </summary>
        private void ManageTextButton(bool enable)
        {
            if (InsertText != null)
            {
                InsertText.IsEnabled = enable;
                if (InsertAndReturn != null) InsertAndReturn.IsEnabled = enable;
                if (InsertAndTab != null) InsertAndTab.IsEnabled = enable;
            }
        }

        /// <summary>
        /// Stores the focus control's permission, which later calls through ManageCommandButtons
        /// keep honouring, then applies it.
        /// </summary>
        public void UpdateImageButton(bool bEnable)
        {
            _doesFocusControlAllowImage = bEnable;
            UpdateImageButtonInternal(bEnable);
        }

        /// <summary>
        /// With focus permission off, both image buttons are disabled. Otherwise the always-allow
        /// setting is read from roaming storage, then local; when it is true or absent the buttons
        /// follow enable, and when false they are disabled. Any exception falls back to the focus
        /// permission. Example: permission on, roaming absent and local false give disabled buttons
        /// even for enable true.
        /// </summary>
        private void UpdateImageButtonInternal(bool enable)
        {
            if (Image != null)
            {
                try
                {
                    if (_doesFocusControlAllowImage)
                    {
                        var settings = SettingsManager.Instance.Get<bool?>
                          (SettingsKey.OCRPreviewAlwaysAllowImage, SettingsLocation.Roaming);

                        if (settings == null)
                        {
                            settings = SettingsManager.Instance.Get<bool?>
                              (SettingsKey.OCRPreviewAlwaysAllowImage, SettingsLocation.Local);
                        }

                        if (settings != null)
                        {
                            if (settings.Value == true)
                            {
                                Image.IsEnabled = enable;
                                Image2.IsEnabled = enable;
                            }
                            else
                            {
                                Image.IsEnabled = settings.Value;
                                Image2.IsEnabled = settings.Value;
                            }
                        }
                        else
                        {
                            Image.IsEnabled = enable;
                            Image2.IsEnabled = enable;
                        }
                    }
                    else
                    {
                        Image.IsEnabled = _doesFocusControlAllowImage;
                        Image2.IsEnabled = _doesFocusControlAllowImage;
                    }
                }
                catch
                {
                    Image.IsEnabled = _doesFocusControlAllowImage;
                    Image2.IsEnabled = _doesFocusControlAllowImage;
                }
            }
        }

        /// <summary>
        /// Applies one enable state to the text buttons and passes it through the image rules.
        /// </summary>
        private void ManageCommandButtons(bool enable)
        {
            ManageTextButton(enable);
            UpdateImageButtonInternal(enable);
        }

        /// <summary>
        /// Loads the defaults for the current touch mode, hands the shared properties object to
        /// each element and its alternate-layout copy, and sets tooltips. It then subscribes to
        /// settings reloads, sizes the window, binds margins and prepares the width animation. Each
        /// call adds another ReloadSettings handler.
        /// </summary>
        public void Initialize()
        {
            _ocrBubbleProperties.SetDefaultProperties(_touchMode);

            if (bdrInsert != null)
            {
                bdrInsert.ToolTip = Resource.OCRPreview_Tip_Text;
                bdrInsert.DataContext = _ocrBubbleProperties;
                bdrInsert2.ToolTip = Resource.OCRPreview_Tip_Text;
                bdrInsert2.DataContext = _ocrBubbleProperties;
            }

            if (grdAlternate != null)
            {
                grdAlternate.DataContext = _ocrBubbleProperties;
            }

            if (Image != null)
            {
                Image.ToolTip = Resource.OCRPreview_Tip_Image;
                Image.DataContext = _ocrBubbleProperties;
                Image2.ToolTip = Resource.OCRPreview_Tip_Image;
                Image2.DataContext = _ocrBubbleProperties;
            }

            if (Close != null)
            {
                Close.ToolTip = Resource.OCRPreview_Tip_Trash;
                Close.DataContext = _ocrBubbleProperties;
            }

            if (InsertAndReturn != null)
            {
                InsertAndReturn.ToolTip = Resource.OCRPreview_Tip_TextAndReturn;
                InsertAndReturn.DataContext = _ocrBubbleProperties;
                InsertAndReturn2.ToolTip = Resource.OCRPreview_Tip_TextAndReturn;
                InsertAndReturn2.DataContext = _ocrBubbleProperties;
            }

            if (InsertAndTab != null)
            {
                InsertAndTab.ToolTip = Resource.OCRPreview_Tip_TextAndTap;
                InsertAndTab.DataContext = _ocrBubbleProperties;
                InsertAndTab2.ToolTip = Resource.OCRPreview_Tip_TextAndTap;
                InsertAndTab2.DataContext = _ocrBubbleProperties;
            }

            // The handler is attached before the first call, so later reloads also refresh the
            // buttons.
            SettingsManager.Instance.ReloadSettings += UpdateSettings;
            UpdateSettings();

            this.DataContext = _ocrBubbleProperties;

            if (TopCanvas != null) {
                TopCanvas.DataContext = _ocrBubbleProperties;
                TopCanvas2.DataContext = _ocrBubbleProperties;
            }
            if (grid != null) grid.DataContext = _ocrBubbleProperties;
            if (grdBubble != null) {
                grdBubble.DataContext = _ocrBubbleProperties;
                grdBubble2.DataContext = _ocrBubbleProperties;
            }
            if (ContentCanvas != null) ContentCanvas.DataContext = _ocrBubbleProperties;
            if (GestureMessageControl != null) GestureMessageControl.DataContext = _ocrBubbleProperties;

            // Brushes and thickness are assigned once rather than bound, so a new value set on the
            // properties later does not reach these shapes.
            if (BubbleOutlay != null) {
                BubbleOutlay.Fill = this._ocrBubbleProperties.BackgroundColor;
                BubbleOutlay.Stroke = this._ocrBubbleProperties.CBItemBorderColor;
                BubbleOutlay.StrokeThickness = this._ocrBubbleProperties.CBItemBorderThickness;

                BubbleBtnOutlay.Fill = this._ocrBubbleProperties.BackgroundColor;
                BubbleBtnOutlay2.Fill = this._ocrBubbleProperties.BackgroundColor;
                BubbleBtnOutlay.StrokeThickness = this._ocrBubbleProperties.CBItemBorderThickness;
            }

            // These must exist before UpdateItemsUsingLine or UpdateDeletedWord run; the
            // constructor sees to that by calling Initialize.
            _deletedWordIds = new List<Guid>();
            _wordsByRecoginzedCharacters = new List<string>();
            _characterRecoController = new AlphabetVistaTextRecognitionController();
            
            this.Height = _ocrBubbleProperties.Height;
            this.Width = _ocrBubbleProperties.Width;
            this.minWidth = _ocrBubbleProperties.Width;

            // Binding margin of ContentCanvas
            if (ContentCanvas != null)
            {
                // ContentCanvas, TopCanvas and TopCanvas3 all follow BubbleMargin, so
                // DrawBubbleOutlay moves them together by setting that one property.
                ContentCanvas.SetBinding(FrameworkElement.MarginProperty, new Binding
                {
                    Mode = BindingMode.TwoWay,
                    Source = this._ocrBubbleProperties,
                    Path = new PropertyPath("BubbleMargin")
                });
            }
            //Binding margin between the bubble content and Top Canvas
            if (TopCanvas != null)
            {
                TopCanvas.SetBinding(FrameworkElement.MarginProperty, new Binding
                {
                    Mode = BindingMode.TwoWay,
                    Source = this._ocrBubbleProperties,
                    Path = new PropertyPath("BubbleMargin")
                });

                TopCanvas3.SetBinding(FrameworkElement.MarginProperty, new Binding
                {
                    Mode = BindingMode.TwoWay,
                    Source = this._ocrBubbleProperties,
                    Path = new PropertyPath("BubbleMargin")
                });
            }

            // A single animation object is reused, and AnimateWidth sets its target width before
            // each run. With FillBehavior.Stop, the animated Width is released when the animation
            // ends; the completion handler in AnimateWidth records the final width in the
            // properties object.
            _widthAnimation = new DoubleAnimation();

            _widthAnimation.AccelerationRatio = 0.9;
            _widthAnimation.AccelerationRatio = 1;
            _widthAnimation.To = _ocrBubbleProperties.Width;
            // The duration is read from the properties object now and stays at that value.
            _widthAnimation.Duration = TimeSpan.FromMilliseconds(_ocrBubbleProperties.WidthAnimationTimeout);
            _widthAnimation.AutoReverse = false;
            _widthAnimation.FillBehavior = FillBehavior.Stop;

            _currentWordCount = 0;
            _isLoaded = true;
        }

        /// <summary>
        /// Enables the command buttons, leaving the image buttons to the settings and focus rules.
        /// </summary>
        void UpdateSettings()
        {
            ManageCommandButtons(true);
        }

        /// <summary>
        /// Called when the settings window closes: the command buttons follow the settings again.
        /// </summary>
        public void EnableSettings()
        {
            UpdateSettings();
        }

        // To support a finite word buffer display
        public int BubbleWordCount
        {
            // Holds the non-punctuation count from the last UpdateItemsUsingLine pass. Clear sets
            // it to zero and UpdateDeletedWord lowers it.
            get {
                return _currentWordCount;
            }
            set {
                _currentWordCount = value;
            }
        }

        /// <summary>
        /// Top means the bubble sits above the ink and Bottom below it. GetTopValue and
        /// DrawBubbleOutlay set it, and DrawBubbleOutlay draws the tail and header from it.
        /// </summary>
        public Orientation Orientation
        {
            get { return _orientation; }
            set { _orientation = value; }
        }

        /// <summary>
        /// Set by DrawBubbleOutlay, in the alternate layout, to how far the bubble's right edge
        /// passes the work area's right edge.
        /// </summary>
        private double offsetLeft;
        /// <summary>
        /// Top and bottom of the first word's ink, stored by UpdateItemsUsingLine.
        /// </summary>
        private double inkTop;
        private double inkBottom;
        /// <summary>
        /// Taken from the touch mode defaults; UpdateProperties raises the width to at least
        /// minWidth before capping it at the owner's width.
        /// </summary>
        private double minWidth;
        private double minHeight;

        // These fields are necessary to update the dimension and position of the 
        // Preview Bubble
        private Orientation _orientation;
        private DoubleAnimation _widthAnimation;
        private int _currentWordCount;
        /// <summary>
        /// Cleared when a dropdown opens and set by any selection. When a dropdown closes with it
        /// still clear, a scratch click is logged to the metrics manager.
        /// </summary>
        private bool _dropdownSelectionMade = false;

        /// <summary>
        /// The current width storyboard, replaced on each AnimateWidth run and set to null when one
        /// completes.
        /// </summary>
        Storyboard storyboard;

        /// <summary>
        /// Queues the move. Left is taken as given, while Top is kept only when the whole bubble
        /// fits vertically in the owner and is otherwise pinned to the owner's top. With the owner
        /// at top 0 and 800 high, a 120-high bubble at 700 would end at 820, so Top becomes 0.
        /// Owner must be set.
        /// </summary>
        public void UpdatePosition(double left, double top)
        {
            Application.Current.Dispatcher.InvokeAsync(new Action(() =>
            {
                if ((left >= this.Owner.Left) &&
                    (left + this.Width <= (this.Owner.Left + this.Owner.Width)))
                {
                    this.Left = left;
                }
                else
                {
                    this.Left = left;
                }

                if ((top >= this.Owner.Top) &&
                    (top + this.Height <= (this.Owner.Top + this.Owner.Height)))
                {
                    this.Top = top;
                }
                else
                {
                    this.Top = this.Owner.Top;
                }
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Works out the target width as the largest of three values, capped at the owner's width:
        /// the summed box widths plus button and separator, the region's width, and minWidth. With
        /// boxes of 60 and 80, button 40 and separator 2, the sum is 182; a region of 150 and a
        /// minimum of 200 give 200.
        /// </summary>
        public void UpdateProperties(BoundingRegion currentBoundingRegion)
        {
            Application.Current.Dispatcher.InvokeAsync(new Action(() =>
            {
                // A null region makes the pass do nothing, not even raise SizeOrPositionChanged.
                if (currentBoundingRegion == null) return;

                double comboBoxWidth = 0;
                foreach (UIElement i in ContentCanvas.Children)
                {
                    var comboBox = i as ComboBox;
                    if (comboBox != null)
                    {
                        comboBoxWidth += comboBox.Width;
                    }
                }
                comboBoxWidth += (_ocrBubbleProperties.BubbleBtnWidth +
                                  _ocrBubbleProperties.BubbleSepWidth);
                double expectedWidth = Math.Max(comboBoxWidth, currentBoundingRegion.getWidth());
                expectedWidth = Math.Max(expectedWidth, minWidth);
                expectedWidth = Math.Min(expectedWidth, Owner.Width);

                // A visible message widens the target to its text width plus 120 for mouse or 180
                // otherwise. This comes after the cap, so a long message can exceed the owner's
                // width.
                if (GestureMessageControl.Visibility == Visibility.Visible)
                {
                    var controlWidth = MeasureGestureMessageControl();

                    if (TouchMode == TouchMode.Mouse)
                    {
                        expectedWidth = Math.Max(expectedWidth, controlWidth + 120);
                    }
                    else
                    {
                        expectedWidth = Math.Max(expectedWidth, controlWidth + 180);
                    }
                }

                // The animated path redraws the outline only when the storyboard completes; the
                // direct path stores the width and redraws now.
                if (this.PenOnMove == false && this._ocrBubbleProperties.EnableWidthAnimation)
                {
                    AnimateWidth(expectedWidth);
                }
                else
                {
                    /* This takes care of the occassional flashes that happen when the 
                     * Ocr Bubble is being drawn. The basic idea is to make sure it is 
                    fully drawn before the animation comes into play. */
                    if (expectedWidth >= this.minWidth)
                    {
                        this._ocrBubbleProperties.Width = expectedWidth;
                    }
                    else
                    {
                        this._ocrBubbleProperties.Width = this.minWidth;
                    }
                    DrawBubbleOutlay();
                }

                // On the animated path the width reported here is still the earlier one, since the
                // properties object is updated only on completion.
                if (this.SizeOrPositionChanged != null)
                {
                    SizeOrPositionChanged(this.Left, this.Top, this._ocrBubbleProperties.Width, this._ocrBubbleProperties.Height);
                }

            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Queues a new storyboard that animates this window's Width to the given value with the
        /// shared animation.
        /// </summary>
        private void AnimateWidth(double width)
        {
            Application.Current.Dispatcher.InvokeAsync(new Action(() =>
            {
                _widthAnimation.To = width;
                storyboard = new Storyboard();
                storyboard.Children.Add(_widthAnimation);
                // The handler reads the storyboard field when it fires, so it empties and nulls
                // whichever storyboard that field holds at that moment.
                storyboard.Completed += (param0, param1) =>
                {
                    this._ocrBubbleProperties.Width = width;
                    DrawBubbleOutlay();
                    try
                    {
                        if (storyboard != null && storyboard.Children != null)
                        {
                            storyboard.Children.Clear();
                        }
                    }
                    catch
                    {
                        //do nothing
                    }
                    storyboard = null;
                };
                PropertyPath path = new PropertyPath(WidthProperty);
                Storyboard.SetTarget(_widthAnimation, this);
                Storyboard.SetTargetProperty(_widthAnimation, path);
                storyboard.Begin();
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Starts from the region's left edge. When the content part of the bubble (its width less
        /// button and separator) would run past the owner's right edge, it shifts left until that
        /// part ends there. With the owner spanning 0 to 1000, width 300, button plus separator 50
        /// and left 800: 800 + 250 = 1050 &gt; 1000, so left becomes 750.
        /// </summary>
        private double GetLeftValue(BoundingRegion currentBoundingRegion)
        {
            var left = currentBoundingRegion.getLeft();

            var rightBorder = this.Owner.Left + this.Owner.Width;

            if ((left + this.Width -
                ((this._ocrBubbleProperties.BubbleBtnWidth) +
                (this._ocrBubbleProperties.BubbleSepWidth)))
                > rightBorder)
            {
                left = rightBorder - this.Width +
                           (this._ocrBubbleProperties.BubbleBtnWidth) +
                           (this._ocrBubbleProperties.BubbleSepWidth);
            }

            return left;
        }

        /// <summary>
        /// Tries a position above the ink and one below, each one bubble height plus the offset
        /// away, and picks the preferred side unless it leaves the owner. With height 120, offset
        /// 10 and ink from 500 to 540, above gives 370 and below gives 550. Preferring above, a 370
        /// under the owner's top switches to 550 and Bottom. Preferring below, a bubble bottom at
        /// 670 past the owner's bottom switches to 370 and Top.
        /// </summary>
        private double GetTopValue(BoundingRegion currentBoundingRegion)
        {
            double top = 0;
            double bubbleTotalOffset = this.Height + _ocrBubbleProperties.OcrBubbleOffset;

            // Ensure BubbleOrientation
            double topTryValue = currentBoundingRegion.getTop() -
                                 bubbleTotalOffset;
            double bottomTryValue = currentBoundingRegion.getBottom() +
                                    bubbleTotalOffset;

            //the ink is down near the bottom or up in near the top, so maybe we need a different position
            //adjust new top val a little to avoid being directly on ink, but still may be overlapped
            if (ShouldBeOnTop)
            {
                top = topTryValue;
                this.Orientation = Orientation.Top;
                if (topTryValue < Owner.Top)
                {
                    top = bottomTryValue - this.Height;
                    this.Orientation = Orientation.Bottom;
                }
            }
            else
            {
                top = bottomTryValue - this.Height;
                this.Orientation = Orientation.Bottom;
                if (bottomTryValue > (Owner.Top + Owner.Height))
                {
                    top = topTryValue;
                    this.Orientation = Orientation.Top;
                }
            }

            return top;

        }

        /// <summary>
        /// Always invalidates the word canvas. Only a true argument changes visibility, and it
        /// re-applies the no-activate style just before Show.
        /// </summary>
        public async void Refresh(bool refreshAndShow)
        {
            ContentCanvas.InvalidateVisual();

            if (refreshAndShow)
            {
                if (_isOCRPreviewEnabled)
                {
                    AvoidBubbleActivating();
                    Show();
                }
                else
                {
                    Hide();
                }
            }
        }

        /// <summary>
        /// Chooses a layout by whether the bubble's right edge reaches the work area's right edge.
        /// The normal layout keeps the buttons beside the words; the alternate one doubles the
        /// height, moves the buttons into grdBubble2 and repositions the window around the ink. It
        /// then trims the content width to the work area, builds the outline geometry for the
        /// current orientation and rebuilds the panels holding the insert button.
        /// </summary>
        public async void DrawBubbleOutlay()
        {
            // SystemParameters.WorkArea is the primary display's work area, so only that screen's
            // right edge is checked.
            var workArea = SystemParameters.WorkArea;
            // Uses the width in the properties object, which during an animation may differ from
            // the window's current Width.
            var rightBorder = Left + this._ocrBubbleProperties.Width;
            double bubbleContentWidth = 0;

            // Header plus body make one bubble row; the tail height is added on top of that.
            double bubbleHtWithHeader = this._ocrBubbleProperties.GridHeaderRowHeight +
                                        this._ocrBubbleProperties.GridRowHeight;
            double bubbleHtHeaderOnly = this._ocrBubbleProperties.GridHeaderRowHeight;
            double bubbleHtBodyOnly = this._ocrBubbleProperties.GridRowHeight;
            double bubbleTailHt = this._ocrBubbleProperties.BubbleTail;
            double bubbleBtnWidth = this._ocrBubbleProperties.GridHeaderRowWidth;
            double corner = 4.0;

            if (rightBorder >= workArea.Right)
            {
                sptBubble.Visibility = Visibility.Hidden;
                grdBubble.Visibility = Visibility.Hidden;
                // Room for two rows plus the tail; with header 25, body 45 and tail 10 this is
                // 150.
                this.Height = bubbleHtWithHeader * 2 + bubbleTailHt;
                this._ocrBubbleProperties.Height = bubbleHtWithHeader * 2 + bubbleTailHt;

                // Re-position the alternate bubble
                if (this.Top < bubbleHtWithHeader)
                {
                    // Too close to the top. When the top side is preferred, the bubble moves below
                    // the ink. If that runs off the bottom, it goes near the bottom for Bottom
                    // orientation, or just under one row plus tail for Top.
                    if (ShouldBeOnTop) //position the bubble at the top
                    {
                        this.Top = this.inkBottom + _ocrBubbleProperties.OcrBubbleOffset;

                        //if we are still on spill off the bottom, then we need to get vertical in the middle
                        if (this.Top >= this.Owner.Height - this.Height - _ocrBubbleProperties.OcrBubbleOffset)
                        {
                            //restore the expected (top)
                            if (this.Orientation == Orientation.Bottom)
                            {
                                this.Top = this.Owner.Height - this.Height - bubbleTailHt - 5;
                                this.Orientation = Orientation.Bottom;
                            }
                            else
                            {
                                this.Top = bubbleHtWithHeader + bubbleTailHt + 10;
                                this.Orientation = Orientation.Top;
                            }
                        }
                        else
                        {
                            this.Orientation = Orientation.Bottom;
                        }
                    }
                    else
                    {
                        // With the lower side preferred, ink too low for the bubble to fit under
                        // it puts the bubble near the top with Top orientation; otherwise it goes
                        // near the bottom.
                        if (inkBottom > (this.Owner.Height - this.Height)) // Will it fit comfortably on the bottom?
                        {
                            this.Orientation = Orientation.Top;
                            this.Top = bubbleHtWithHeader + bubbleTailHt + 10;
                        }
                        else
                        {
                            this.Orientation = Orientation.Bottom;
                            this.Top = this.Owner.Height - this.Height - bubbleTailHt - 5;
                        }
                    }
                }
                else if (this.Top >= (this.Owner.Height - this._ocrBubbleProperties.Height -
                        this._ocrBubbleProperties.OcrBubbleOffset) && !ShouldBeOnTop)
                {
                    // Near the bottom with the lower side preferred: ink that is also near the
                    // bottom flips the bubble above the ink, moved down to one row plus tail plus
                    // 10 if that would put it too high. Otherwise it is pinned near the bottom.
                    if (inkBottom >= (this.Owner.Height - this._ocrBubbleProperties.Height -
                        this._ocrBubbleProperties.OcrBubbleOffset))
                    {
                        this.Top = inkTop - this._ocrBubbleProperties.OcrBubbleOffset -
                                   this._ocrBubbleProperties.Height;
                        this.Orientation = Orientation.Top;
                        //if we are still on spill off the top, then we need to get vertical in the middle
                        if (this.Top < bubbleHtWithHeader)
                        {
                            this.Top = bubbleHtWithHeader + bubbleTailHt + 10;
                        }
                    }
                    else
                    {
                        this.Orientation = Orientation.Bottom;
                        this.Top = this.Owner.Height - this.Height - bubbleTailHt - 5;
                    }
                }

                this.offsetLeft = rightBorder - workArea.Right;
                // The alternate grid is emptied of children and rows, then refilled for the
                // current orientation.
                this.grdAlternate.Children.Clear();
                {
                    int n = this.grdAlternate.RowDefinitions.Count;
                    for (int i = 0; i < n; i++)
                    {
                        this.grdAlternate.RowDefinitions.RemoveAt(0);
                    }
                }

                // First-row height and column width depend on mode and orientation. Finger uses
                // 125 or 100 with a 135 column, mouse 85 or 70 with a 90 column, and the larger
                // row value applies to Bottom.
                if (this.TouchMode == TouchMode.Finger)
                {
                    var row1 = new RowDefinition();
                    if (this._orientation == Orientation.Bottom)
                    {
                        row1.Height = new GridLength(125);
                    }
                    else
                    {
                        row1.Height = new GridLength(100);
                    }
                    var row2 = new RowDefinition();
                    this.grdAlternate.RowDefinitions.Add(row1);
                    this.grdAlternate.RowDefinitions.Add(row2);
                    this.clnBubble.Width = new GridLength(135);
                }
                else
                {
                    this.clnBubble.Width = new GridLength(90);
                    var row1 = new RowDefinition();
                    if (this._orientation == Orientation.Bottom)
                    {
                        row1.Height = new GridLength(85);
                    }
                    else
                    {
                        row1.Height = new GridLength(70);
                    }
                    var row2 = new RowDefinition();
                    this.grdAlternate.RowDefinitions.Add(row1);
                    this.grdAlternate.RowDefinitions.Add(row2);
                }

                this.grdBubble2.Visibility = Visibility.Visible;

                // Below the ink, the bubble sits in row 0 with the buttons underneath. The window
                // drops 20 more when its top, less the offset, does not clear the ink's bottom.
                if (this._orientation == Orientation.Bottom)
                {
                    this.grdAlternate.Children.Add(this.parent);
                    this.grdAlternate.Children.Add(this.BubbleOutlay);
                    Grid.SetRow(this.parent, 0);
                    Grid.SetRow(this.BubbleOutlay, 0);
                    Grid.SetRowSpan(this.parent, 1);
                    Grid.SetRowSpan(this.BubbleOutlay, 1);
                    this.grdAlternate.Children.Add(this.grdBubble2);
                    Grid.SetRow(this.grdBubble2, 1);
                    if (this.Top - this._ocrBubbleProperties.OcrBubbleOffset <= this.inkBottom)
                    {
                        this.Top += 20;
                    }
                }
                else
                {
                    // Above the ink, header sizes are reset for the mode and the buttons go in row
                    // 0 above the bubble. The window rises 130 for finger or 80 for mouse when its
                    // bottom reaches the ink's top.
                    if (this.TouchMode == TouchMode.Finger)
                    {
                        this._ocrBubbleProperties.GridHeaderRowWidth = 50;
                        this._ocrBubbleProperties.GridRowHeight = 65;
                        this._ocrBubbleProperties.GridHeaderRowHeight = 35;
                        this.grdAlternate.Children.Add(this.grdBubble2);
                        if (this.Top + this.Height >= this.inkTop)
                        {
                            this.Top -= 130;
                        }
                    }
                    else
                    {
                        this._ocrBubbleProperties.GridHeaderRowWidth = 30;
                        this._ocrBubbleProperties.GridRowHeight = 45;
                        this._ocrBubbleProperties.GridHeaderRowHeight = 25;
                        this.grdAlternate.Children.Add(this.grdBubble2);
                        if (this.Top + this.Height >= this.inkTop)
                        {
                            this.Top -= 80;
                        }
                    }
                    Grid.SetRow(this.grdBubble2, 0);
                    this.grdAlternate.Children.Add(this.parent);
                    this.grdAlternate.Children.Add(this.BubbleOutlay);
                    Grid.SetRow(this.parent, 1);
                    Grid.SetRow(this.BubbleOutlay, 1);
                    Grid.SetRowSpan(this.parent, 1);
                    Grid.SetRowSpan(this.BubbleOutlay, 1);
                }
            }
            else
            {
                // Restore the original bubble
                if (this.TouchMode == TouchMode.Finger)
                {
                    // Back to the normal layout. Header sizes are reset for the mode (finger 50,
                    // 65, 35; mouse 30, 45, 25), the alternate grid gets one row, and the heights
                    // are recomputed from these values before the window height is set.
                    this._ocrBubbleProperties.GridHeaderRowWidth = 50;
                    this._ocrBubbleProperties.GridRowHeight = 65;
                    this._ocrBubbleProperties.GridHeaderRowHeight = 35;
                }
                else
                {
                    this._ocrBubbleProperties.GridHeaderRowWidth = 30;
                    this._ocrBubbleProperties.GridRowHeight = 45;
                    this._ocrBubbleProperties.GridHeaderRowHeight = 25;
                }
                {
                    int n = this.grdAlternate.RowDefinitions.Count;
                    for (int i = 0; i < n; i++)
                    {
                        this.grdAlternate.RowDefinitions.RemoveAt(0);
                    }
                }
                var row1 = new RowDefinition();
                this.grdAlternate.RowDefinitions.Add(row1);
                bubbleHtWithHeader = this._ocrBubbleProperties.GridHeaderRowHeight +
                                     this._ocrBubbleProperties.GridRowHeight;
                bubbleHtHeaderOnly = this._ocrBubbleProperties.GridHeaderRowHeight;
                bubbleHtBodyOnly = this._ocrBubbleProperties.GridRowHeight;
                bubbleTailHt = this._ocrBubbleProperties.BubbleTail;
                bubbleBtnWidth = this._ocrBubbleProperties.GridHeaderRowWidth;
                this.Height = bubbleHtWithHeader + bubbleTailHt;
                this.grdBubble2.Visibility = Visibility.Hidden;

                Grid.SetRow(this.parent, 0);
                Grid.SetRow(this.BubbleOutlay, 0);
                // In the normal layout, the bubble and its outline span both rows of the grid.
                Grid.SetRowSpan(this.parent, 2);
                Grid.SetRowSpan(this.BubbleOutlay, 2);
                this.sptBubble.Visibility = Visibility.Visible;
                this.grdBubble.Visibility = Visibility.Visible;
            }

            // Content width excludes the button and separator. If it would pass the work area's
            // right edge, it is cut to fit and the stored width is rebuilt from it. With Left
            // 1700, content 300 and a right edge of 1920, content becomes 220.
            bubbleContentWidth = this._ocrBubbleProperties.Width -
                                 _ocrBubbleProperties.BubbleBtnWidth -
                                 _ocrBubbleProperties.BubbleSepWidth;
            if (this.Left + bubbleContentWidth > workArea.Right)
            {
                bubbleContentWidth = workArea.Right - this.Left;
                this._ocrBubbleProperties.Width =
                    bubbleContentWidth +
                    this._ocrBubbleProperties.BubbleBtnWidth +
                    this._ocrBubbleProperties.BubbleSepWidth;
            }

            // Draw bubble outlay
            Geometry geometry = null;
            // geometry2 outlines the button strip and is set on whichever button outline shape the
            // layout uses.
            Geometry geometry2 = null;

            double marginTop = 0;
            double marginSide = 2;
            // Below the ink, the tail points up from the top right corner: a line runs down and
            // left from the corner by tail plus 5, then an arc returns to the right edge. It is
            // joined with the body and with a header tab that overlaps the body at the bottom
            // right.
            if (this._orientation == Orientation.Bottom)
            {
                // The order of the two canvases in parent is swapped between orientations.
                this.parent.Children.Clear();
                this.parent.Children.Add(this.BottomCanvas);
                this.parent.Children.Add(this.TopCanvas);

                var path = new PathGeometry();
                var figure = new PathFigure();
                figure.StartPoint = new Point(bubbleContentWidth, 0);
                var line = new LineSegment();
                line.Point = new Point(bubbleContentWidth - bubbleTailHt - 5, bubbleTailHt + 5);
                var arc = new ArcSegment();
                arc.RotationAngle = -135.0;
                arc.Point = new Point(bubbleContentWidth, bubbleTailHt + 5);
                figure.Segments.Add(line);
                figure.Segments.Add(arc);
                path.Figures.Add(figure);

                var rect1 = new RectangleGeometry();
                rect1.RadiusX = corner;
                rect1.RadiusY = corner;
                rect1.Rect = new Rect(0, bubbleTailHt,
                                      bubbleContentWidth, bubbleHtBodyOnly + 5);
                var rect2 = new RectangleGeometry();
                rect2.RadiusX = corner;
                rect2.RadiusY = corner;
                rect2.Rect = new Rect(bubbleContentWidth - bubbleBtnWidth,
                                      bubbleHtBodyOnly + bubbleTailHt - 5,
                                      bubbleBtnWidth,
                                      bubbleHtHeaderOnly + 5);
                var combined_rect = new CombinedGeometry(GeometryCombineMode.Union, rect1, rect2);

                geometry = new CombinedGeometry(GeometryCombineMode.Union,
                                                path, combined_rect);

                // The word canvas is pushed down by the tail height so it sits inside the body
                // rather than under the tail.
                this.BottomCanvas.Margin = new Thickness(marginSide, marginTop + bubbleTailHt, marginSide, -3);
                this.TopCanvas.Visibility = Visibility.Visible;
                this.BottomCanvas.Visibility = Visibility.Visible;
                if (this.TouchMode == TouchMode.Mouse)
                {
                    _ocrBubbleProperties.BubbleMargin = new Thickness(2, 0, 2, 2);
                    _ocrBubbleProperties.CloseBtnMargin = new Thickness(2, 3.5, 2, 0);
                    this.InsertText.Margin = new Thickness(0, 4, 0, 0);
                }
                else
                {
                    _ocrBubbleProperties.BubbleMargin = new Thickness(3, 0, 3.5, 3);
                    _ocrBubbleProperties.CloseBtnMargin = new Thickness(2.5, 3.5, 3.5, 0);
                    this.InsertText.Margin = new Thickness(0, 8, 0, 0);
                }

                // The normal layout uses spnlBubble and the alternate one spnlBubble2. Below the
                // ink the order is insert button, separator, canvas; above the ink it is reversed.
                if (rightBorder < workArea.Right)
                {
                    this.spnlBubble.Children.Clear();
                    this.spnlBubble.Children.Add(bdrInsert);
                    this.spnlBubble.Children.Add(spnlSepLine);
                    this.spnlBubble.Children.Add(this.TopCanvas2);
                    this.spnlSepLine.Margin = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    this.spnlBubble2.Children.Clear();
                    this.spnlBubble2.Children.Add(bdrInsert2);
                    this.spnlBubble2.Children.Add(spnlSepLine2);
                    this.spnlBubble2.Children.Add(this.TopCanvas3);
                    this.spnlSepLine2.Margin = new Thickness(0, 0, 0, 0);
                }
                this.TopCanvas2.Visibility = Visibility.Visible;

                // Button strip outline: a rectangle of body height with one of header height
                // stacked under it, both at the strip's own origin.
                var bubbleBtn1 = new RectangleGeometry();
                bubbleBtn1.RadiusX = corner;
                bubbleBtn1.RadiusY = corner;
                if (rightBorder < workArea.Right)
                {
                    bubbleBtn1.Rect = new Rect(0, 0,
                        _ocrBubbleProperties.BubbleBtnWidth, bubbleHtBodyOnly + 5);
                }
                else
                {
                    bubbleBtn1.Rect = new Rect(0, 0,
                        _ocrBubbleProperties.BubbleBtnWidth, bubbleHtBodyOnly + 5);
                }
                var bubbleBtn2 = new RectangleGeometry();
                bubbleBtn2.RadiusX = corner;
                bubbleBtn2.RadiusY = corner;
                if (rightBorder < workArea.Right)
                {
                    bubbleBtn2.Rect = new Rect(0, bubbleHtBodyOnly, _ocrBubbleProperties.BubbleBtnWidth, bubbleHtHeaderOnly);
                }
                else
                {
                    bubbleBtn2.Rect = new Rect(0, bubbleHtBodyOnly, _ocrBubbleProperties.BubbleBtnWidth, bubbleHtHeaderOnly);
                }
                geometry2 = new CombinedGeometry(GeometryCombineMode.Union, bubbleBtn1, bubbleBtn2);
            }
            else
            {
                // Above the ink, the header tab is at the top right with the body below it. The
                // tail hangs from the bottom right corner down to one tail height under the
                // bubble.
                this.parent.Children.Clear();
                this.parent.Children.Add(this.TopCanvas);
                this.parent.Children.Add(this.BottomCanvas);

                var rect2 = new RectangleGeometry();
                rect2.RadiusX = corner;
                rect2.RadiusY = corner;
                rect2.Rect = new Rect(bubbleContentWidth - bubbleBtnWidth, 0,
                                      bubbleBtnWidth, bubbleHtHeaderOnly + 5);
                var rect1 = new RectangleGeometry();
                rect1.RadiusX = corner;
                rect1.RadiusY = corner;
                rect1.Rect = new Rect(0, bubbleHtHeaderOnly,
                                      bubbleContentWidth,
                                      bubbleHtBodyOnly);
                var path = new PathGeometry();
                var figure = new PathFigure();
                if (rightBorder < workArea.Right)
                {
                    figure.StartPoint = new Point(bubbleContentWidth, bubbleHtWithHeader - 5);
                }
                else
                {
                    figure.StartPoint = new Point(bubbleContentWidth, bubbleHtWithHeader - 5);
                }
                var line = new LineSegment();
                if (rightBorder < workArea.Right)
                {
                    line.Point = new Point(bubbleContentWidth - bubbleTailHt - 5, bubbleHtWithHeader - 5);
                }
                else
                {
                    line.Point = new Point(bubbleContentWidth - bubbleTailHt - 5, bubbleHtWithHeader - 5);
                }
                var arc = new ArcSegment();
                arc.RotationAngle = -135.0;
                if (rightBorder < workArea.Right)
                {
                    arc.Point = new Point(bubbleContentWidth, bubbleHtWithHeader + bubbleTailHt);
                }
                else
                {
                    arc.Point = new Point(bubbleContentWidth, bubbleHtWithHeader + bubbleTailHt);
                }
                figure.Segments.Add(line);
                figure.Segments.Add(arc);
                path.Figures.Add(figure);
                var combined_rect = new CombinedGeometry(GeometryCombineMode.Union, rect2, rect1);

                geometry = new CombinedGeometry(GeometryCombineMode.Union,
                                                path, combined_rect);

                this.BottomCanvas.Margin = new Thickness(marginSide, marginTop, marginSide, 0);
                this.TopCanvas.Visibility = Visibility.Visible;
                this.BottomCanvas.Visibility = Visibility.Visible;
                // The insert button takes its margin from the properties object here, rather than
                // the fixed values used below the ink.
                this.InsertText.Margin = this._ocrBubbleProperties.InsertBtnMargin;
                if (rightBorder < workArea.Right)
                {
                    this.spnlBubble.Children.Clear();
                    this.spnlBubble.Children.Add(this.TopCanvas2);
                    this.spnlBubble.Children.Add(spnlSepLine);
                    this.spnlBubble.Children.Add(bdrInsert);
                    this.spnlSepLine.Margin = new Thickness(0, 4, 0, 0);
                }
                else
                {
                    this.spnlBubble2.Children.Clear();
                    this.spnlBubble2.Children.Add(this.TopCanvas3);
                    this.spnlBubble2.Children.Add(spnlSepLine2);
                    this.spnlBubble2.Children.Add(bdrInsert2);
                    this.spnlSepLine2.Margin = new Thickness(0, 2, 0, 0);
                }
                if (this.TouchMode == TouchMode.Mouse)
                {
                    _ocrBubbleProperties.BubbleMargin = new Thickness(2, 2, 2, 0);
                    _ocrBubbleProperties.CloseBtnMargin = new Thickness(2, 2, 2, 0);
                }
                else
                {
                    _ocrBubbleProperties.BubbleMargin = new Thickness(3, 2.5, 3.5, 0);
                    _ocrBubbleProperties.CloseBtnMargin = new Thickness(3.5, 3.5, 3.5, 0);
                }

                this.TopCanvas2.Visibility = Visibility.Visible;

                // Here the button strip is drawn to the right of the content, one separator width
                // away, with its header piece above its body piece.
                var bubbleBtn1 = new RectangleGeometry();
                bubbleBtn1.RadiusX = corner;
                bubbleBtn1.RadiusY = corner;
                if (rightBorder < workArea.Right)
                {
                    bubbleBtn1.Rect = new Rect(
                        bubbleContentWidth + _ocrBubbleProperties.BubbleSepWidth, 0,
                        _ocrBubbleProperties.BubbleBtnWidth, bubbleHtHeaderOnly + 5);
                }
                else
                {
                    bubbleBtn1.Rect = new Rect(
                        bubbleContentWidth + _ocrBubbleProperties.BubbleSepWidth, 0,
                        _ocrBubbleProperties.BubbleBtnWidth, bubbleHtHeaderOnly + 5);
                }
                var bubbleBtn2 = new RectangleGeometry();
                bubbleBtn2.RadiusX = corner;
                bubbleBtn2.RadiusY = corner;
                bubbleBtn2.Rect = new Rect(
                    bubbleContentWidth + _ocrBubbleProperties.BubbleSepWidth, bubbleHtHeaderOnly,
                    _ocrBubbleProperties.BubbleBtnWidth, bubbleHtBodyOnly);
                geometry2 = new CombinedGeometry(GeometryCombineMode.Union, bubbleBtn1, bubbleBtn2);
            }
            // The bubble outline always gets the new geometry; the button outline is set only on
            // the shape of the active layout.
            this.BubbleOutlay.Data = geometry;
            if (rightBorder < workArea.Right)
            {
                this.BubbleBtnOutlay.Data = geometry2;
            }
            else
            {
                this.BubbleBtnOutlay2.Data = geometry2;
            }
        }

        /// <summary>
        /// Builds one hidden pool box. A zero vertical scrollbar width is added to its resources,
        /// the popup is set to absolute placement, and the selection and dropdown handlers are
        /// attached. FindResource throws if the item style is missing, while a missing box style
        /// just leaves Style null.
        /// </summary>
        private ItemsControl CreateItemControl()
        {
            ComboBox comboBox = new ComboBox();
            comboBox.Style = TryFindResource("ComboBoxStyle") as Style;
            comboBox.DataContext = this._ocrBubbleProperties;
            comboBox.Visibility = Visibility.Hidden;
            comboBox.Resources.Add(SystemParameters.VerticalScrollBarWidthKey, 0.0);

            ChangethePopUpOrientation(comboBox, PlacementMode.Absolute);
            comboBox.GotFocus += comboBox_GotFocus;
            comboBox.SelectionChanged += comboBox_SelectionChanged;
            comboBox.DropDownOpened += comboBox_DropDownOpened;
            comboBox.DropDownClosed += comboBox_DropDownClosed;

            comboBox.ItemContainerStyle = FindResource("ComboBoxItemStyle") as Style;

            return comboBox;
        }

        /// <summary>
        /// Fills a pool box for one word. It names the box from the id, keeps the item in Tag for
        /// the handlers and makes the box at least CBWidth wide. Selection, tooltip and colour are
        /// bound to the item, and sizes and border to the shared properties. A null box is left
        /// alone.
        /// </summary>
        private void UpdateItemControl(ComboBox comboBox, OCRItem item)
        {
            if (comboBox == null)
            {
                return;
            }

            // The "N" format gives the id's 32 hex digits without hyphens, so the name holds only
            // letters, digits and the underscore.
            comboBox.Name = "CB_" + item.Id.ToString("N");
            comboBox.Tag = item;
            comboBox.Visibility = Visibility.Visible;

            if (!comboBox.IsMeasureValid)
            {
                comboBox.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            }

            // A word narrower than CBWidth still gets a CBWidth box; 20 against a minimum of 40
            // gives 40.
            if (item.Width < this._ocrBubbleProperties.CBWidth)
            {
                comboBox.Width = this._ocrBubbleProperties.CBWidth;
            }
            else
            {
                comboBox.Width = item.Width;
            }

            comboBox.ItemsSource = item.OcrWordsList;
            comboBox.FontSize = this._ocrBubbleProperties.CBFontSize;
            // The font size and height set here are replaced by the bindings below.
            comboBox.Height = this._ocrBubbleProperties.CBHeight;

            comboBox.SetBinding(Selector.SelectedItemProperty, new Binding
            {
                Mode = BindingMode.TwoWay,
                Source = item,
                Path = new PropertyPath("SelectedItem")
            });
            comboBox.SetBinding(Control.ForegroundProperty, new Binding
            {
                Mode = BindingMode.TwoWay,
                Source = item,
                Path = new PropertyPath("FontColor")
            });
            comboBox.SetBinding(Control.FontSizeProperty, new Binding
            {
                Mode = BindingMode.TwoWay,
                Source = this._ocrBubbleProperties,
                Path = new PropertyPath("CBItemFontSize")
            });
            comboBox.SetBinding(FrameworkElement.HeightProperty, new Binding
            {
                Mode = BindingMode.TwoWay,
                Source = this._ocrBubbleProperties,
                Path = new PropertyPath("CBItemHeight")
            });
            comboBox.SetBinding(Control.BorderBrushProperty, new Binding
            {
                Mode = BindingMode.TwoWay,
                Source = this._ocrBubbleProperties,
                Path = new PropertyPath("CBItemBorderColor")
            });
            comboBox.SetBinding(FrameworkElement.ToolTipProperty, new Binding
            {
                Mode = BindingMode.TwoWay,
                Source = item,
                Path = new PropertyPath("SelectedItem")
            });
        }

        /// <summary>
        /// Sizes the previous box to the distance between the left edges of the two words' ink;
        /// with lefts at 100 and 180 it becomes 80 wide. A zero or negative gap leaves the width
        /// alone, and the result may be under CBWidth.
        /// </summary>
        private void AdjustPrevControlWidth(int currentIndex, OCRItem currentItem)
        {
            ComboBox comboBox = (ContentCanvas.Children[currentIndex - 1]) as ComboBox;
            OCRItem combooBoxItem = comboBox.Tag as OCRItem;

            var width = currentItem.InkWord.GetBoundingRegion().getLeft() -
                        combooBoxItem.InkWord.GetBoundingRegion().getLeft();
            if (width > 0)
            {
                comboBox.Width = width;
            }
        }

        /// <summary>
        /// Runs character-by-character recognition on the word's strokes and inserts each new
        /// candidate at index 1. The first entry stays first and new ones appear in reverse order:
        /// [a, b] with results [x, y] becomes [a, y, x, b]. The list must already hold at least one
        /// entry.
        /// </summary>
        private async Task UpdateWordByCharacters(OCRItem item)
        {
            System.Action<string> addUniqueWord = s =>
            {
                if (item.OcrWordsList.Contains(s) == false)
                {
                    item.OcrWordsList.Insert(1, s);
                }
            };

            _wordsByRecoginzedCharacters = await _characterRecoController.Recognize(item.InkWord.GetStrokeNodeList());
            if (_wordsByRecoginzedCharacters.Count > 0)
            {
                _wordsByRecoginzedCharacters.ForEach(addUniqueWord);
                // The flag is set only when recognition returned something, and the shared buffer
                // is then emptied for the next call.
                item.HasWordWithCharacterRecognised = true;
                this._wordsByRecoginzedCharacters.Clear();
            }
        }

        /// <summary>
        /// Joins each pool box's selected value with a leading space, giving " w1 w2" for two
        /// boxes.
        /// </summary>
        private string GetItemValues()
        {
            string value = "";
            if (ContentCanvas.Children != null && ContentCanvas.Children.Count > 0)
            {
                for (int i = 0; i < ContentCanvas.Children.Count; ++i)
                {
                    var comboBox = ContentCanvas.Children[i] as ComboBox;
                    value += " " + comboBox.SelectedValue.ToString();
                }
            }
            return value;
        }

        /// <summary>
        /// Sets the placement of the template part named PART_Popup; with no template or no such
        /// part it does nothing.
        /// </summary>
        private void ChangethePopUpOrientation(ComboBox currentCombo, PlacementMode mode)
        {
            ControlTemplate template = currentCombo.Template;
            if (null != template)
            {
                Popup pop =
                    template.FindName("PART_Popup", currentCombo) as Popup;
                if (null != pop)
                {
                    pop.Placement = mode;
                }
            }
        }

        /// <summary>
        /// WS_EX_NOACTIVATE stops the bubble from taking activation when shown or clicked, so input
        /// keeps going to the target window. It is applied once the handle exists, on Loaded and again
        /// before each Show.
        /// </summary>
        private void AvoidBubbleActivating()
        {
            WindowInteropHelper wih = new WindowInteropHelper(this);
            int exStyle = Native.GetWindowLong(wih.Handle, (int)Native.GetWindowLongFields.GWL_EXSTYLE);

            // OR-ing in the flag keeps every extended style already on the window.
            exStyle |= (int)Native.ExtendedWindowStyles.WS_EX_NOACTIVATE;
            Native.SetWindowLong(wih.Handle, (int)Native.GetWindowLongFields.GWL_EXSTYLE, exStyle);
        }

        /// <summary>
        /// Measures the message text in the control's own font at the UI culture, left to right,
        /// and returns the width that UpdateProperties adds its margin to. The content must be a
        /// string.
        /// </summary>
        double MeasureGestureMessageControl()
        {
            FormattedText formattedText = new FormattedText((string)GestureMessageControl.Content, Thread.CurrentThread.CurrentUICulture, FlowDirection.LeftToRight,
                                                     new Typeface(GestureMessageControl.FontFamily, GestureMessageControl.FontStyle, GestureMessageControl.FontWeight, GestureMessageControl.FontStretch),
                                                     GestureMessageControl.FontSize, Brushes.Black);
            return formattedText.Width;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            AvoidBubbleActivating();
        }

        /// <summary>
        /// Picking the add-to-dictionary entry adds the previously selected word, stripped of
        /// non-alphabetic characters, to the dictionary, selects that word again and marks it
        /// proper. Any non-null selection on a tagged box counts as a choice for the check made on
        /// close. Errors, such as no previous selection, are logged.
        /// </summary>
        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox comboBox = e.Source as ComboBox;
                if (comboBox != null)
                {
                    OCRItem item = comboBox.Tag as OCRItem;
                    if (item != null && comboBox.SelectedValue != null)
                    {
                        if (comboBox.SelectedValue.ToString() == ADDTODICTIONARY_COMMAND)
                        {
                            String inputWord = SpellCheck.TrimNonAlphabetic(e.RemovedItems[0].ToString());
                            SpellCheckManager.Instance().AddWordToDictionary(inputWord);
                            // Re-selecting the old word raises SelectionChanged again with an
                            // ordinary value.
                            comboBox.SelectedItem = e.RemovedItems[0].ToString();

                            // since I added this word into dictionary it's by definition a good word.
                            item.IsProperWord = true;
                        }
                        _dropdownSelectionMade = true;
                    }
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine(ex.Message, ex);
            }
        }

        private void comboBox_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        #region ButtonHandlers

        private void settings_Click(object sender, RoutedEventArgs e)
        {
            if (SettingsCommand != null)
            {
                SettingsCommand();
            }
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            if (TrashCommand != null)
            {
                TrashCommand();
            }
        }

        private void Undo_Click(object sender, RoutedEventArgs e)
        {
            if (UndoCommand != null)
            {
                UndoCommand();
            }
        }

        /// <summary>
        /// This handler always passes TextOnly to the image command.
        /// </summary>
        private void Picture_Click(object sender, RoutedEventArgs e)
        {
            if (ImageCommand != null)
            {
                ImageCommand(Metrics.InsertTextType.TextOnly);
            }
        }

        /// <summary>
        /// Maps the sender's name to the insert type. Either return button gives TextAndReturn and
        /// either tab button gives TextAndTab. Anything else, including a sender that is not a
        /// Button, gives TextOnly. Nothing happens without a handler.
        /// </summary>
        private void Text_Click(object sender, RoutedEventArgs e)
        {
            if (TextCommand != null)
            {
                Button button = null;
                if (sender is Button)
                {
                    button = sender as Button;
                }

                if (button != null)
                {
                    if (button.Name == "InsertAndReturn" || button.Name == "InsertAndReturn2")
                    {
                        TextCommand(Metrics.InsertTextType.TextAndReturn);
                        return;
                    }
                }

                if (button != null)
                {
                    if (button.Name == "InsertAndTab" || button.Name == "InsertAndTab2")
                    {
                        TextCommand(Metrics.InsertTextType.TextAndTab);
                        return;
                    }
                }

                TextCommand(Metrics.InsertTextType.TextOnly);
            }
        }

        #endregion ButtonHandlers

        /// <summary>
        /// Opens minus closes, kept at zero or above. WndProc checks it to ignore pointer messages
        /// while a list is open.
        /// </summary>
        int mDropDownOpenedCount = 0;
        private void comboBox_DropDownClosed(object sender, EventArgs e)
        {
            mDropDownOpenedCount--;

            if (mDropDownOpenedCount < 0)
            {
                mDropDownOpenedCount = 0;
            }

            if (mDropDownOpenedCount == 0)
            {
                // Raise Drop down event
                if (DropDownListClosed != null)
                {
                    DropDownListClosed();
                }
            }

            // The selection flag is cleared after each close, so the next dropdown starts fresh.
            if (!_dropdownSelectionMade && WRITEitMetricsManager.Instance.IsEnabled == true)
            {
                WRITEitMetricsManager.Instance.LogBubbleWordClick(Metrics.BubbleSelection.Scratch);
            }
            _dropdownSelectionMade = false;
        }

        private void comboBox_DropDownOpened(object sender, EventArgs e)
        {
            _dropdownSelectionMade = false;
            mDropDownOpenedCount++;

            if (mDropDownOpenedCount == 1)
            {
                // Raise Drop down event
                if (DropDownListOpened != null)
                {
                    DropDownListOpened();
                }
            }
        }

        #region Windows_Handlers

        /// <summary>
        /// The window handle first exists here, so this is where the no-activate style is applied
        /// and the message hook added; failures are logged rather than thrown.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            try
            {
                base.OnSourceInitialized(e);
                AvoidBubbleActivating();
                var windowHWND = new WindowInteropHelper(this).Handle;
                HwndSource.FromHwnd(windowHWND).AddHook(WndProc);
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("OCRBubbleControl.OnSourceInitialized: Exception", ex);
            }
        }

        /// <summary>
        /// Pointer messages this window reacts to in WndProc.
        /// </summary>
        const int WM_POINTERDOWN = 0x0246;
        const int WM_POINTERUP = 0x0247;
        const int WM_POINTERENTER = 0x0249;
        const int WM_POINTERLEAVE = 0x024A;
        const int WM_POINTERACTIVATE = 0x024B;

        /// <summary>
        /// Never marks a message handled and returns zero, so WPF still processes every message.
        /// The pointer id comes from wParam, and its current point is passed to the matching event
        /// after any tooltip or brush reset.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Check if any dropdown's are still open. If so ignore the Pointer Messages.
            handled = false;

            try
            {
                if ((msg == WM_POINTERACTIVATE || msg == WM_POINTERENTER || msg == WM_POINTERLEAVE || msg == WM_POINTERDOWN || msg == WM_POINTERUP) &&
                    mDropDownOpenedCount == 0)
                {
                    uint pointerId = (uint)Native.GET_POINTERID_WPARAM(wParam.ToInt32());
                    var pointerPoint = PointerPoint.GetCurrentPoint(pointerId);
                    PointerPointEventDelegate pointerEvent = null;
                    switch (msg)
                    {
                        case WM_POINTERACTIVATE:
                            pointerEvent = PointerActivate;
                            break;
                        case WM_POINTERENTER:
                            pointerEvent = PointerEnter;
                            // On enter, the insert tooltip is set again when the mouse is directly
                            // over a Border.
                            Border b1 = Mouse.DirectlyOver as Border;
                            if (b1 != null)
                            {
                                bdrInsert.ToolTip = Resource.OCRPreview_Tip_Text;
                            }
                            break;
                        case WM_POINTERLEAVE:
                            pointerEvent = PointerLeave;
                            // On leave, the insert button's inner element named "border" gets the
                            // default insert brush back.
                            Border border = this.FindFirstVisualChild2<Border>(InsertText, "border");
                            if (border != null)
                            {
                                Brush rs = FindResource("WRITEit_InsertText_Default") as Brush;
                                if (rs != null) border.Background = rs;
                            }
                            break;
                        default:
                            break;
                    }

                    if (pointerEvent != null)
                    {
                        pointerEvent(pointerPoint);
                    }
                }
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("OCRBubbleControl.WndProc: Exception", e);
                handled = false;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Depth-first search that returns the first descendant of type T whose Name matches,
        /// checking each child before its own children. Returns null when nothing matches.
        /// </summary>
        public T FindFirstVisualChild2<T>(DependencyObject obj, string childName)
                where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T && child.GetValue(NameProperty).ToString() == childName)
                {
                    return (T)child;
                }
                else
                {
                    T childOfChild = FindFirstVisualChild2<T>(child, childName);

                    if (childOfChild != null)
                        return childOfChild;

                }
            }
            return null;
        }

        /// <summary>
        /// A press on the insert border acts like the InsertText button. That button's name matches
        /// neither the return nor the tab names, so this inserts text only.
        /// </summary>
        private void bdrInsert_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Text_Click(InsertText, e);
        }

        /// <summary>
        /// Whether the alternate layout is visible decides which insert button's border gets the
        /// default brush back.
        /// </summary>
        private void bdrInsert_MouseLeave(object sender, MouseEventArgs e)
        {
            Border border = null;
            if (grdBubble2.Visibility == Visibility.Visible)
            {
                border = this.FindFirstVisualChild2<Border>(InsertText2, "border");
            }
            else
            {
                border = this.FindFirstVisualChild2<Border>(InsertText, "border");
            }

            if (border != null)
            {
                Brush rs = FindResource("WRITEit_InsertText_Default") as Brush;
                if (rs != null)
                    border.Background = rs;
            }
        }

        /// <summary>
        /// Applies the active brush to the insert border of the visible layout on each mouse move.
        /// </summary>
        private void bdrInsert_MouseMove(object sender, MouseEventArgs e)
        {
            Border border = null;
            if (grdBubble2.Visibility == Visibility.Visible)
            {
                border = this.FindFirstVisualChild2<Border>(InsertText2, "border");
            }
            else
            {
                border = this.FindFirstVisualChild2<Border>(InsertText, "border");
            }

            if (border != null)
            {
                Brush rs = FindResource("WRITEit_InsertText_Active") as Brush;
                if (rs != null)
                    border.Background = rs;
            }
        }

		#endregion

		#region Delegates

		public delegate void OnMaxWordBufferReached();

        public delegate void OnTextCommandClick(Metrics.InsertTextType insertType);

        /// <summary>
        /// The optional parameter lets a handler be invoked without an argument, which means
        /// TextOnly.
        /// </summary>
        public delegate void OnImageCommandClick(Metrics.InsertTextType insertType = Metrics.InsertTextType.TextOnly);

        public delegate void OnUndoCommandClick();

        public delegate void OnSettingsCommandClick();

        public delegate void OnTrashCommandClick();

        public delegate void OnDropDownListOpened();

        public delegate void OnDropDownListClosed();

        public delegate void PointerPointEventDelegate(PointerPoint p);

        public delegate void OnFlushWords(string typeSet);


        /// <summary>
        /// Window position and size, in the order left, top, width, height.
        /// </summary>
        public delegate void OnSizeOrPositionChanged(double left, double top, double width, double height);

        #endregion // Delegates
    }
}
