/*
 * A light green prompt bubble, itself a Canvas, that shows an italic hint chosen by the gesture
 * that opened it, inside a parent canvas. The constructor reads the colour setting and builds the
 * hint through the IsDirty setter. Update works out the size and position from a target rectangle.
 * Draw applies them as a margin, adds the bubble to the parent and widens it to fit the measured
 * hint, and Destroy removes it again. Marking the bubble dirty clears the hint, and marking it
 * clean rebuilds it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using com.evritra.rallazo.pil.gesture;
using com.evritra.utilities.Resources.Strings;
using com.evritra.writeanywhere.Settings.Enumerations;

namespace com.evritra.writeanywhere.app
{
    public class EditBubble : Canvas
    {
        private const double DEFAULTWidth = 250.0;
        private const double DEFAULTHeight = 250.0;
        /// <summary>
        /// Canvas that the bubble adds itself to in Draw and removes itself from in Destroy.
        /// </summary>
        private Canvas mParentCanvas;

        /// <summary>
        /// Position in the parent's coordinates; Update and the Left/Top setters write it, and Draw
        /// turns it into the margin.
        /// </summary>
        private double _top = 0;
        private double _left = 0;

        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; }
        }

        private bool _isVisible;
        private bool _isDirty;
        /// <summary>
        /// False until the constructor finishes, so the setter rebuilds the hint even when the
        /// value has not changed.
        /// </summary>
        private bool _isLoaded;

        private GestureType _invokingGesture;

        private System.Windows.Media.Brush _fieldFillBrush;
        private System.Windows.Media.Brush _fieldBorderBrush;
        private System.Windows.Media.DoubleCollection sFieldBorderStrokeDashArrayActive;

        public EditBubble(Canvas grid, GestureType invokingGesture)
            : base()
        {
            sFieldBorderStrokeDashArrayActive = new System.Windows.Media.DoubleCollection();
            sFieldBorderStrokeDashArrayActive.Add(20.0);
            sFieldBorderStrokeDashArrayActive.Add(20.0);

            ReadSettings();
            Background = _fieldFillBrush;
            Opacity = 1.0;
            SnapsToDevicePixels = true;
            Width = DEFAULTWidth;
            Height = DEFAULTHeight;

            mParentCanvas = grid;

            _invokingGesture = invokingGesture;

            // Runs while _isLoaded is still false, which forces the setter to create the hint
            // label.
            IsDirty = false;

            Panel.SetZIndex(this, 0);

            _isLoaded = true;
        }

        public double Left
        {
            get { return _left; }
            set
            {
                // Keeps the other stored coordinate and uses the width and height as the right and
                // bottom margins; Draw later sets those two to zero.
                Margin = new Thickness(value, _top, Width, Height);
                _left = value;
            }
        }

        public double Top
        {
            get { return _top; }
            set
            {
                Margin = new Thickness(_left, value, Width, Height);
                _top = value;
            }
        }

        public bool IsDirty
        {
            get { return _isDirty; }
            set
            {
                // After loading, setting the same value again does nothing.
                if (value != _isDirty || !_isLoaded)
                {
                    this.Children.Clear(); // clear the actual contents

                    if (!value)
                    {

                        String message = "";
                        // Gestures other than the three named here leave the hint as an empty
                        // string.
                        if (_invokingGesture == GestureType.CorrectAnInkStroke || _invokingGesture == GestureType.ScribbleInWriteAnywhereArea)
                            message = Resource.OCRPreview_Gesture_WriteText;
                        else if (_invokingGesture == GestureType.CorrectAWord)
                            message = Resource.OCRPreview_Gesture_WriteReplace;

                        System.Windows.Controls.Label _messageLabel = CreateMessageControl(message);
                        this.Children.Add(_messageLabel); // redraw each time dirty toggles
                    }

                    _isDirty = value;
                }
            }
        }

        private System.Windows.Controls.Label CreateMessageControl(String message)
        {
            System.Windows.Controls.Label controlLabel = new System.Windows.Controls.Label();
            // A disabled label does not respond to input.
            controlLabel.IsEnabled = false;
            controlLabel.FontSize = 15;
            controlLabel.FontStyle = FontStyles.Italic;
            controlLabel.SnapsToDevicePixels = true;
            controlLabel.Height = 30;
            controlLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            controlLabel.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            controlLabel.VerticalAlignment = VerticalAlignment.Center;
            controlLabel.VerticalContentAlignment = VerticalAlignment.Center;
            // Centres the 30-high label vertically in the bubble's own height and indents it 20,
            // relative to the bubble itself.
            controlLabel.Margin = new Thickness(20, Height / 2 - controlLabel.Height / 2, 0, 0);
            Panel.SetZIndex(controlLabel, 1);
            controlLabel.Content = message;
            return controlLabel;
        }

        public void Draw()
        {
            // Only the left and top margins place the bubble, so Update's position takes effect
            // here.
            this.Margin = new Thickness(_left, _top, 0, 0);

            if (!mParentCanvas.Children.Contains(this))
            {
                mParentCanvas.Children.Add(this);
            }

            // Forces a layout pass so that the label's ActualWidth is measured before it is read
            // below.
            mParentCanvas.UpdateLayout();

            // now that the controls are loaded, we can get their actual width and size them correct if necessary
            if (this.Children != null && this.Children.Count > 0)
            {
                // When the bubble is clean, its only child is the hint label; when it is dirty,
                // the children are empty and this block is skipped.
                System.Windows.Controls.Label label = (System.Windows.Controls.Label)this.Children[0];
                // Adds 40, twice the label's 20 indent. A 230-wide label gives 270, which is over
                // 250 and widens the bubble; a 180-wide label leaves the width at 250.
                double actualWidth = label.ActualWidth + 40;
                if (actualWidth > DEFAULTWidth)
                {
                    this.Width = actualWidth;
                }
            }
        }

        public void Destroy()
        {
            if (mParentCanvas.Children.Contains(this))
            {
                mParentCanvas.Children.Remove(this);
                // Layout is refreshed only when the bubble was present.
                mParentCanvas.UpdateLayout();
            }
        }

        /// <summary>
        /// Checks to see if the supplied point is contained in the supplied rectangle
        /// </summary>
        internal static Boolean IsPointInRectangle(double x, double y, Rect rect)
        {
            Boolean rc = false;
            double rectLeft = rect.Left;
            double rectTop = rect.Top;
            double rectWidth = rect.Width;
            double rectHeight = rect.Height;

            // The rectangle qualifies if its left, top and width are all positive, or if its
            // height alone is positive; otherwise the result is false for any point.
            if ((rectLeft > 0.0 && rectTop > 0.0 && rectWidth > 0.0) || (rectHeight > 0.0))
            {
                // Edges count as inside: for a rectangle at 10,10 sized 100 by 50, the point
                // 110,60 is inside and 111,60 is not.
                if (x >= rectLeft && x <= rectWidth + rectLeft)
                {
                    if (y >= rectTop && y <= rectHeight + rectTop)
                    {
                        rc = true;
                    }
                }
            }

            return rc;
        }

        private void ReadSettings()
        {
            String color = com.evritra.writeanywhere.Settings.SettingsManager.Instance.Get<String>(SettingsKey.SEG_Color, SettingsLocation.Current);
            System.Windows.Media.Color settingsColor;

            if (!String.IsNullOrEmpty(color))
            {
                // A value that is not a valid colour string falls back to green, as null or empty does.
                try
                {
                    settingsColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(color);
                }
                catch (Exception)
                {
                    settingsColor = System.Windows.Media.Colors.Green;
                }

            }
            else
            {
                settingsColor = System.Windows.Media.Colors.Green;
            }

            _fieldBorderBrush = new SolidColorBrush(settingsColor);
            // The fill is always light green; only the border brush follows the setting.
            _fieldFillBrush = new SolidColorBrush(System.Windows.Media.Colors.LightGreen);
        }

        public void Update(Rect parentRectangle, Rect currentRectangle)
        {
            // Gap between the bubble and the rectangle's centre, also added to the width when the
            // rectangle is at least as wide as the bubble.
            double OffSetDistance = 20;

            // The width only grows: with a 250-wide bubble, a 300-wide rectangle gives 320, while
            // a 200-wide one leaves 250.
            this.Width = currentRectangle.Width >= this.Width ? currentRectangle.Width + OffSetDistance : this.Width;

            double centerX = currentRectangle.Left + currentRectangle.Width / 2;
            double centerY = currentRectangle.Top + currentRectangle.Height / 2;

            // Only the stored fields change here, so Draw must run afterwards to move the bubble.
            _left = centerX - this.Width / 2;
            _top = centerY - (this.Height) - (OffSetDistance); //always position it above by the height of the rectangle

            // With a parent from 0,0 to 800,600 and a rectangle at 100,100 sized 200 by 40, the
            // centre is 200,120. 120 + 270 = 390 is not past 600, but 120 - 270 = -150 is above 0,
            // so the bubble goes below, at top 140. This first branch keeps the bubble above the
            // centre.
            if (centerY + this.Height + (OffSetDistance) > parentRectangle.Bottom)
            {
                _top = centerY - this.Height - (OffSetDistance); //below border
            }
            else if (centerY - this.Height - (OffSetDistance) < parentRectangle.Top) //above border
            {
                _top = centerY + (OffSetDistance);
            }

            // The bubble spans centerX +/- Width/2; only a bubble crossing the parent's edge is
            // pulled back against it.
            if (centerX + this.Width / 2 > parentRectangle.Right)
            {
                // Aligns the bubble's right side with the parent's right edge.
                _left = parentRectangle.Right - this.Width;
            }
            else if (centerX - this.Width / 2 < parentRectangle.Left) //outside of border
            {
                _left = parentRectangle.Left;
            }
        }
    }
}
