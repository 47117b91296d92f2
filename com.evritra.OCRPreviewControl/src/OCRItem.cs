/*
 * Wraps one recognised ink word as a bindable item that holds up to five candidate strings, the
 * chosen text, a display width and a font brush. The brush is red while the word fails the spell
 * check and black once it passes. Update loads the word through Initialize and then raises change
 * notices. Choosing text through SelectedItem spell-checks it, writes it back to the ink word and
 * logs a metric. When a word fails the check, a separator and an add-to-dictionary entry are
 * appended to the candidate list, and they are removed once it passes. An ink word and a list must
 * be in place, normally through Update, before IsProperWord or SelectedItem is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;
using com.evritra.utilities.Hunspell;
using com.evritra.utilities.Resources.Strings;
using com.evritra.utilities.writeit.metrics;
using static com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations.Metrics;
using com.evritra.rallazo.pil.nodes;

namespace com.evritra.OCRPreviewControl
{
    public class OCRItem : INotifyPropertyChanged
    {
        #region private members
        private InkWord _inkWord;
        private Guid _id;
        private ObservableCollection<string> _ocrWordsList;
        private double _width;
        private int _selectedIndex;
        private string _selectedItem = "";
        private bool _isProperWord;
        private Brush _fontColor = new SolidColorBrush(System.Windows.Media.Colors.Red);
        private bool _hasWordWithCharacterRecognised;
        /// <summary>
        /// The literal is only an initial value. The constructor replaces it with the localised
        /// resource string, and selections are compared against that string to tell the command
        /// entry apart from a word.
        /// </summary>
        public readonly string ADDTODICTIONARY_COMMAND = "Add to Dictionary";
        #endregion
        public OCRItem(Guid guid)
        {
            ADDTODICTIONARY_COMMAND = Resource.AddToDictionary;            
            _id = guid;
        }

        public bool HasWordWithCharacterRecognised
        {
            set
            {
                _hasWordWithCharacterRecognised = value;
            }
            get { return _hasWordWithCharacterRecognised; }
        }
        /// <summary>
        /// True paints the text black and strips the command entries. False paints it red and
        /// appends them. Both branches use OcrWordsList, so the list must not be null. Repeating
        /// the same value is harmless because the add and remove steps check for presence first.
        /// Only FontColor raises a change notice here.
        /// </summary>
        public bool IsProperWord
        {
            set
            {
                if (value)
                {
                    FontColor = new SolidColorBrush(System.Windows.Media.Colors.Black);
                    RemoveItemCommands();
                }
                else
                {
                    FontColor = new SolidColorBrush(System.Windows.Media.Colors.Red);
                    AddItemCommands();
                }
                _isProperWord = value;
            }
            get { return _isProperWord; }
        }

        public Brush FontColor
        {
            set
            {
                _fontColor = value;
                OnPropertyChanged("FontColor");
            }
            get { return _fontColor; }
        }

        public InkWord InkWord
        {
            set
            {
                _inkWord = value;
            }
            get { return _inkWord; }
        }

        public Guid Id
        {
            set { _id = value; }
            get { return _id; }
        }

        public ObservableCollection<string> OcrWordsList
        {
            set
            {
                _ocrWordsList = value;
                OnPropertyChanged("OcrWordsList");
            }
            get { return _ocrWordsList; }
        }

        /// <summary>
        /// Read-only. It adds an ellipsis while the ink word is still being built or moved, so a
        /// selected "cat" shows as "cat...". Because it has no setter, Update raises its notice
        /// explicitly.
        /// </summary>
        public string DisplayValue
        {
            get
            {
                string display = _selectedItem;
                if (_inkWord.IsBuilding || _inkWord.IsMoving)
                {
                    display = _selectedItem + "...";
                }
                return display;
            }
        }

        public string SelectedItem
        {
            // Null or empty values, unchanged values and any change while the ink word is still
            // building are ignored. For a real word, IsProperWord is set first, so the command
            // entries are adjusted before the ink text changes. Picking the add-to-dictionary
            // entry skips the spell check and the ink update, but it is still logged and stored as
            // the selection.
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    if (_selectedItem != value)
                    {
                        if (_inkWord.IsBuilding == false)
                        {
                            if (value != ADDTODICTIONARY_COMMAND)
                            {
                                IsProperWord = SpellCheckManager.Instance().IsAWord(SpellCheck.TrimNonAlphabetic(value));
                                _inkWord.SetText(value);
                                _inkWord.Marked = true;
                            }

                            SendOCRItemChangedMetric(value);
                            _selectedItem = value;
                            OnPropertyChanged("SelectedItem");
                        }
                    }
                }
            }
            get { return _selectedItem; }
        }

        public double Width
        {
            set { _width = value; }
            get { return _width; }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // The handler is copied to a local so that an unsubscribe between the null test and
            // the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Initialize writes the fields directly and raises no notices. These three tell bindings
        /// to re-read the list, the selection and the display text. Width and FontColor get no
        /// notice.
        /// </summary>
        public void Update(InkWord word)
        {
            Initialize(word);
            OnPropertyChanged("OcrWordsList");
            OnPropertyChanged("SelectedItem");
            OnPropertyChanged("DisplayValue");
        }

        private void Initialize(InkWord word)
        {
            _inkWord = word;
            _ocrWordsList = new ObservableCollection<string>();

            List<string> suggestedwords = word.GetTextCandidates();
            // Only return five candidates
            if (suggestedwords.Count > 5)
            {
                // With seven candidates, indices 0 to 4 are copied and the last two are dropped.
                for (int i = 0; i < 5; i++)
                {
                    _ocrWordsList.Add(suggestedwords[i]);
                }
            }
            else
            {
                foreach (string wordString in suggestedwords)
                    _ocrWordsList.Add(wordString);
            }

            // The selection comes from the ink word's own text, not from the candidate list.
            _selectedItem = word.GetText();

            // When the recognised text equals this literal in any casing, a fixed reply is placed
            // at the top of the list and selected. The width is then measured from that reply
            // instead of from the ink.
            if (_selectedItem.ToLower() == "xyzzy")
            {
                _ocrWordsList.Insert(0, "Nothing happens.");
                _selectedItem = "Nothing happens.";
                FormattedText formattedText = new FormattedText(_selectedItem, System.Globalization.CultureInfo.CurrentCulture,
                    System.Windows.FlowDirection.LeftToRight,
                    new Typeface(new FontFamily("Verdana, Arial"),
                    System.Windows.FontStyles.Normal,
                    System.Windows.FontWeights.Bold,
                    System.Windows.FontStretches.Normal),
                    18.0, FontColor);
                // Measured at 18 points bold with the current font brush, plus 10 units of
                // padding. The return skips the bounding-region width below.
                _width = formattedText.WidthIncludingTrailingWhitespace + 10;
                return;
            }
            _width = word.GetBoundingRegion().getWidth();
        }

        /// <summary>
        /// The presence checks keep at most one copy of each entry. The separator is added first,
        /// so the command comes last when both were missing.
        /// </summary>
        private void AddItemCommands()
        {
            if (!OcrWordsList.Contains(OCRItem.SEPERATOR))
                OcrWordsList.Add(OCRItem.SEPERATOR);

            if (!OcrWordsList.Contains(ADDTODICTIONARY_COMMAND))
                OcrWordsList.Add(ADDTODICTIONARY_COMMAND);
        }

        private void RemoveItemCommands()
        { 
            if (OcrWordsList.Contains(OCRItem.SEPERATOR))
                OcrWordsList.Remove(OCRItem.SEPERATOR);

            if (OcrWordsList.Contains(ADDTODICTIONARY_COMMAND))
                OcrWordsList.Remove(ADDTODICTIONARY_COMMAND);
        }

        /// <summary>
        /// Logs only when metrics are enabled. The command entry counts as a dictionary click and
        /// any other selection as a suggestion click.
        /// </summary>
        private void SendOCRItemChangedMetric(string value)
        {
            if (WRITEitMetricsManager.Instance.IsEnabled)
            {
                if (value == ADDTODICTIONARY_COMMAND)
                {
                    WRITEitMetricsManager.Instance.LogBubbleWordClick(BubbleSelection.Dictionary);                    
                }
                else
                {
                    WRITEitMetricsManager.Instance.LogBubbleWordClick(BubbleSelection.Suggestion);                    
                }
            }
        }

        /// <summary>
        /// Static, so all items share it. AddItemCommands and RemoveItemCommands find the separator
        /// entry by this value.
        /// </summary>
        public static string SEPERATOR = "";
    }
}
