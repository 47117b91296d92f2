/*
 * Tutorial page where the user types into tutorialWriteArea, and typing is kept within the box's
 * width. On each text change the text is measured with FormattedText, and characters are trimmed
 * from the end of the inserted run until it fits. The shortened text is then written back, and
 * ActionControl keystrokes are sent. The try-again button raises a hand-written event whose
 * built-in subscriber clears the box and refocuses it.
 */
using com.evritra.writeanywhere.Core;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace com.evritra.writeanywhere.tutorial
{
    /// <summary>
    /// Interaction logic for TutorialWriteText.xaml
    /// </summary>
    public partial class TutorialWriteText : TutorialPage
    {
        int textChangeTimes = 1;
        public TutorialWriteText()
        {
            InitializeComponent();
            // Subscribing here means every try-again click clears and refocuses the box, along
            // with any subscribers added later.
            TryAginWriteNameClick += () => TutorialClearCanvasClick(this, null);
        }

        private Action tryAgainCB;

        private void TryAgainTutorialClick(object sender, RoutedEventArgs e)
        {
            // The delegate is copied first so that a concurrent remove between the null check and
            // the call can't turn it into null.
            Action handler = tryAgainCB;
            if (handler != null)
            {
                handler();
            }
        }
        
        public event Action TryAginWriteNameClick
        {
            add
            {
                // Lock-free add: the new list is combined from a snapshot and stored only if the
                // field still equals that snapshot, otherwise the loop retries with the newer
                // value; adding one handler twice stores it twice.
                Action prevHandler = this.tryAgainCB;
                Action newHandler = (Action)Delegate.Combine(prevHandler, value);
                Action ret = System.Threading.Interlocked.CompareExchange<Action>(ref this.tryAgainCB, newHandler, prevHandler);
                while (ret != prevHandler)
                {
                    prevHandler = ret;
                    newHandler = (Action)Delegate.Combine(prevHandler, value);
                    ret = System.Threading.Interlocked.CompareExchange<Action>(ref this.tryAgainCB, newHandler, prevHandler);
                }
            }
            remove
            {
                Action prevHandler = this.tryAgainCB;
                // Remove takes out the last occurrence of the handler, leaves the list alone if it
                // is absent, and yields null when the final handler goes.
                Action newHandler = (Action)Delegate.Remove(prevHandler, value);
                Action ret = System.Threading.Interlocked.CompareExchange<Action>(ref this.tryAgainCB, newHandler, prevHandler);
                while (ret != prevHandler)
                {
                    prevHandler = ret;
                    newHandler = (Action)Delegate.Remove(prevHandler, value);
                    ret = System.Threading.Interlocked.CompareExchange<Action>(ref this.tryAgainCB, newHandler, prevHandler);
                }
            }
        }

        private void Label_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the press handled keeps the label from acting on it, and focus moves so that
            // clicking the caption puts the caret in the write area.
            e.Handled = true;
            if (tutorialWriteArea != null)
            {
                tutorialWriteArea.Focus();
            }
        }

        private void TutorialClearCanvasClick(object sender, RoutedEventArgs e)
        {
            tutorialWriteArea.Clear();
            tutorialWriteArea.Focus();
        }

        private void TutorialBackClick(object sender, RoutedEventArgs e)
        {
            GoBack();
        }

        private void TutorialNextClick(object sender, RoutedEventArgs e)
        {
            GoForward();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            tutorialWriteArea.Focus();
        }

        private void tutorialWriteArea_TextChanged(object sender, TextChangedEventArgs e)
        {
            e.Handled = true;

            FormattedText fText = null;
            string tbText = tutorialWriteArea.Text;

            Typeface fTypeFace = new Typeface(tutorialWriteArea.FontFamily, tutorialWriteArea.FontStyle, tutorialWriteArea.FontWeight, tutorialWriteArea.FontStretch);
            // The limit is the box's rendered width minus a 30-pixel margin.
            double areaWidth = tutorialWriteArea.ActualWidth - 30;
            TextChange textChange = e.Changes.First();

            int addSize = textChange.AddedLength;
            int removeSize = textChange.RemovedLength;

            // A MaxLength of 0 means no limit, so any cap set by an earlier trim is lifted before
            // measuring.
            tutorialWriteArea.MaxLength = 0;
            // Each pass measures the whole text and, if it is too wide, removes the last remaining
            // inserted character. For example, pasting "abc" at offset 10 first removes index 12
            // ('c'); if the text then fits, the loop breaks with addSize 2. At addSize 0 the
            // character just before the insertion point is the one removed.
            for (; addSize >= 0 && textChange.Offset + addSize > 0; addSize--)
            {
                fText = new FormattedText(tbText, System.Threading.Thread.CurrentThread.CurrentUICulture, FlowDirection.LeftToRight, fTypeFace, tutorialWriteArea.FontSize, Brushes.Black);

                if ((fText.WidthIncludingTrailingWhitespace) > areaWidth)
                {
                    tbText = tbText.Remove(textChange.Offset + addSize - 1, 1);
                }
                else
                {
                    break;
                }
            }

            // True only if at least one character was removed, since a first pass that fits breaks
            // with addSize equal to AddedLength.
            if (addSize < textChange.AddedLength)
            {
                // Setting Text raises TextChanged again, so this handler reruns on the trimmed
                // text; the caret goes after the kept part of the insert, and MaxLength is capped
                // at the current length.
                tutorialWriteArea.Text = tbText;
                tutorialWriteArea.Select(textChange.Offset + addSize, 0);
                tutorialWriteArea.MaxLength = tbText.Length;
                ActionControl.SendSpace();
                string endWord = tutorialWriteArea.Text;
                // The text is read again after SendSpace, and the position of its last space
                // decides which branch runs.
                int index = endWord.LastIndexOf(" ");

                if (index != -1)
                {
                    // A space at or beyond the trimmed length means it lies past the kept text, so
                    // the caret moves past it and a backspace is sent.
                    if (index >= tbText.Length)
                    {
                        tutorialWriteArea.Select(tbText.Length + 1, 0);
                        ActionControl.SendBackspace();
                        return;
                    }
                    else
                    {
                        fText = new FormattedText(endWord, System.Threading.Thread.CurrentThread.CurrentUICulture, FlowDirection.LeftToRight, fTypeFace, tutorialWriteArea.FontSize, Brushes.Black);
                        if (fText.WidthIncludingTrailingWhitespace >= areaWidth)
                        {
                            endWord = endWord.Remove(endWord.Length - 1, 1);
                        }
                        if (tutorialWriteArea.Text.EndsWith(" "))
                        {
                            tutorialWriteArea.Select(tbText.Length + 1, 0);
                            ActionControl.SendBackspace();
                            return;
                        }
                    }
                }
                else
                {
                    // The text has no space at all, so the caret is simply moved to the end.
                    fText = new FormattedText(endWord, System.Threading.Thread.CurrentThread.CurrentUICulture, FlowDirection.LeftToRight, fTypeFace, tutorialWriteArea.FontSize, Brushes.Black);
                    if (fText.WidthIncludingTrailingWhitespace >= areaWidth)
                    {
                        endWord = endWord.Remove(endWord.Length - 1, 1);
                    }
                    tutorialWriteArea.Select(tbText.Length + 1, 0);
                    return;
                }
            }
            else
            {
                string finalStr = tutorialWriteArea.Text;

                fText = new FormattedText(finalStr, System.Threading.Thread.CurrentThread.CurrentUICulture, FlowDirection.LeftToRight, fTypeFace, tutorialWriteArea.FontSize, Brushes.Black);
                // This check uses >= while the loop uses >, so text exactly at the limit loses its
                // last character here and is then trimmed of surrounding whitespace.
                if (fText.WidthIncludingTrailingWhitespace >= areaWidth)
                {
                    finalStr = finalStr.Remove(finalStr.Length - 1, 1);
                    finalStr = finalStr.Trim();
                }
                tutorialWriteArea.Text = finalStr;
                tutorialWriteArea.Select(finalStr.Length + 1, 0);
            }
        }
    }
}
