using System;
using System.Windows;
using System.Windows.Media.Animation;
using com.evritra.writeanywhere.view;
using com.evritra.rallazo.pil.nodes;
using System.Windows.Media.Effects;
using com.evritra.utilities;
using System.Windows.Shapes;
using System.Windows.Controls;

namespace com.evritra.writeanywhere.view
{
    /// <summary>
    /// Animates the left and width of a shape.
    /// Used by the undo-override feature to squish and expand a strokenode
    /// </summary>
    public class WidthAnimator : Storyboard
    {
        private Shape mShape;

        private ThicknessAnimation mLeftAnim;
        private DoubleAnimation mWidthAnim;

        //shape is the shape to animate.
        //finalWidth is width in pixels you want the image to be scaled to.
        //durationMS is how long you want to animation to last.
        public WidthAnimator(Shape shape, double finalWidth, double durationMS)
        {
            mShape = shape;

            //Animate the Left and Width at the same time
            double left;
            double top;
            left = shape.Margin.Left;
            top = shape.Margin.Top;
            // This keeps the shape horizontally centred by moving Left by half the width change.
            // Example: Left 50 and Width 100 animating to 60 gives Left 70. A shape whose Width is
            // unset (NaN) gives NaN.
            if(finalWidth >= shape.Width){
                left -= (finalWidth - shape.Width) / 2d;
            }
            else
            {
                left += (shape.Width - finalWidth) / 2d;
            }
            // The target margin sets the right and bottom margins to 0.
            Thickness finalLeft = new Thickness(left, top, 0, 0);
            mLeftAnim = new ThicknessAnimation(finalLeft, new Duration(TimeSpan.FromMilliseconds(durationMS)));
            mWidthAnim = new DoubleAnimation(finalWidth, new Duration(TimeSpan.FromMilliseconds(durationMS)));
            Children.Add(mLeftAnim);
            Children.Add(mWidthAnim);

            // Margin and Width animate on the same shape in parallel, over the same duration.
            Storyboard.SetTarget(mLeftAnim, shape);
            Storyboard.SetTarget(mWidthAnim, shape);
            Storyboard.SetTargetProperty(mLeftAnim, new PropertyPath(Shape.MarginProperty));
            Storyboard.SetTargetProperty(mWidthAnim, new PropertyPath(Shape.WidthProperty));
        }
        public void Start()
        {
            //So that the startingpoint isn't wrong.
            Thickness toValue = (Thickness)mLeftAnim.To;
            toValue.Top = mShape.Margin.Top;
            mLeftAnim.To = toValue;

            Begin();
        }
    }
}
