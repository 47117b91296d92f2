/*
 * Describes one ink pen by its color, line width and a free-form property string. Each value
 * constructor gives the pen a new Guid and derives the second form of the color (packed int or
 * Windows.UI.Color) from the one passed in.
 */
using System;
using Windows.UI.Input.Inking;

using Windows.UI;

namespace com.evritra.rallazo.pil.model
{
    public class Pen
    {
        private int m_color;
        private double m_lineWidth;
        private Guid m_ID;
        private Color m_RgbColor;
        private string m_Property;

        public Pen()
        {

        }

        public Pen(int color, double linewidth, string customizedproperty)
        {
            this.m_color = color;
            this.m_lineWidth = linewidth;
            this.m_Property = customizedproperty;
            this.m_ID = Guid.NewGuid();

            this.m_RgbColor = this.IntToColor(this.m_color); 
        }

        public Pen(Color RGBcolor, double linewidth, string customizedproperty)
        {
            this.m_RgbColor = RGBcolor;
            this.m_lineWidth = linewidth;
            this.m_Property = customizedproperty;
            this.m_ID = Guid.NewGuid();
            // Color.ToString gives #AARRGGBB text, and swapping # for 0x before parsing base 16
            // keeps the alpha byte. For example, opaque Colors.Red (#FFFF0000) becomes 0xFFFF0000,
            // which as an Int32 is -65536.
            this.m_color = Convert.ToInt32(m_RgbColor.ToString().Replace("#", "0x"), 16);
        }

        public Guid GetID()
        {
            return this.m_ID;
        }

        public bool IsSame(Pen pen)
        {
            bool sameornot = false;
            if (pen != null)
            {
                // Pens count as the same by RGB color, line width and property alone; neither the
                // ID nor IntColor is compared.
                if (this.m_RgbColor == pen.RGBcolor
                    && this.m_lineWidth == pen.LineWidth
                    && this.m_Property == pen.CustomizedProperty)
                {
                    sameornot = true;
                }
            }

            return sameornot;
        }

        public Color RGBcolor
        {
            get { return m_RgbColor; }
        }

        public int IntColor
        {
            get { return m_color; }
        }

        public double LineWidth
        {
            get { return this.m_lineWidth; }
        }

        public String CustomizedProperty
        {
            get { return m_Property; }
        }

        /// <summary>
        /// The top byte of the input is dropped and opacity is forced to 255, so 0x336699 yields
        /// red 51, green 102 and blue 153.
        /// </summary>
        public Color IntToColor(int intcolor)
        {
            int rgbcolor = intcolor;
            //Extract each color component
            int red = (rgbcolor & 0xFF0000) >> 16;
            int green = (rgbcolor & 0x00FF00) >> 8;
            int blue = (rgbcolor & 0x0000FF);

            Color TempColor = Color.FromArgb(255, (byte)red, (byte)green, (byte)blue);

            return TempColor;
        }



    }
}
