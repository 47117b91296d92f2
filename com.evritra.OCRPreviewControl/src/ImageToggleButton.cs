/*
 * ToggleButton counterpart of ImageButton, with the same three Brush dependency properties for the
 * active, default and disabled backgrounds, registered against this type. Registering them here
 * keeps the values separate from ImageButton's properties of the same names. The class holds no
 * logic that maps checked, unchecked or disabled state to a brush; a template or style must read
 * these properties for them to have any visible effect.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace com.evritra.OCRPreviewControl
{
    public class ImageToggleButton : ToggleButton
    {
        /// <summary>
        /// No metadata is given, so every image defaults to null and setting one triggers no
        /// callback.
        /// </summary>
        public static readonly DependencyProperty ActiveBackgroundImageProperty
            = DependencyProperty.Register("ActiveBackgroundImage", typeof(Brush),
            typeof(ImageToggleButton));

        public static readonly DependencyProperty DefaultBackgroundImageProperty
            = DependencyProperty.Register("DefaultBackgroundImage", typeof(Brush),
            typeof(ImageToggleButton));

        public static readonly DependencyProperty DisabledBackgroundImageProperty
            = DependencyProperty.Register("DisabledBackgroundImage", typeof(Brush),
            typeof(ImageToggleButton));

        public Brush ActiveBackgroundImage
        {
            get { return (Brush)GetValue(ActiveBackgroundImageProperty); }
            set { SetValue(ActiveBackgroundImageProperty, value); }
        }

        public Brush DefaultBackgroundImage
        {
            get { return (Brush)GetValue(DefaultBackgroundImageProperty); }
            set { SetValue(DefaultBackgroundImageProperty, value); }
        }

        public Brush DisabledBackgroundImage
        {
            get { return (Brush)GetValue(DisabledBackgroundImageProperty); }
            set { SetValue(DisabledBackgroundImageProperty, value); }
        }
    }
}
