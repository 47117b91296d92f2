/*
 * Grows or shrinks a shape's height in one storyboard while moving its top margin by half the
 * change, so the shape's vertical center stays in place. The constructor works out the target
 * margin once, from the shape's margin and height at that moment, and binds both animations to the
 * shape. Start then copies the shape's current left margin into that target before beginning, so a
 * horizontal move made after construction is kept.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace com.evritra.writeanywhere.view
{
    public class HeightAnimator: Storyboard
    {
        private Shape mShape;

        private ThicknessAnimation mTopAnim;
        private DoubleAnimation mHeightAnim;

        public HeightAnimator(Shape shape, double finalHeight, double durationMS)
        {
            mShape = shape;

            double left = shape.Margin.Left;
            double top = shape.Margin.Top;

            // Example: growing from 40 to 60 with top 100 gives top 90, and shrinking from 60 to
            // 40 gives top 110; the target margin's right and bottom end at 0.
            if (finalHeight >= shape.Height)
            {
                top -= (finalHeight - shape.Height) / 2;
            }
            else
            {
                top += (shape.Height - finalHeight) / 2;
            }

            mTopAnim = new ThicknessAnimation(new Thickness(left, top, 0, 0),
                new Duration(TimeSpan.FromMilliseconds(durationMS)));

            mHeightAnim = new DoubleAnimation(finalHeight, new Duration(TimeSpan.FromMilliseconds(durationMS)));

            Children.Add(mTopAnim);
            Children.Add(mHeightAnim);

            Storyboard.SetTarget(mTopAnim, shape);
            Storyboard.SetTarget(mHeightAnim, shape);

            Storyboard.SetTargetProperty(mTopAnim, new PropertyPath(Shape.MarginProperty));
            Storyboard.SetTargetProperty(mHeightAnim, new PropertyPath(Shape.HeightProperty));
        }

        public void Start()
        {
            Thickness finalMargin = mTopAnim.To.Value;
            finalMargin.Left = mShape.Margin.Left;
            mTopAnim.To = finalMargin;
            this.Begin();
        }
    }
}
