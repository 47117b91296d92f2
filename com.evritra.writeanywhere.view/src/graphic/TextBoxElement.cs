/*
 * Draws a rounded, half-transparent label box above a word's bounding region. Command state is
 * held only as the label text: any non-null CommandInterpretation means command. In that state the
 * gesture name is shown in parentheses, in red italics with a red outline. Otherwise the word text
 * is shown with two scores, each cut to four characters, in navy with a gray outline. Add puts a
 * text visual and then a box visual into the element's drawing list before calling the base Add.
 */
using System;
using System.Windows;
using System.Windows.Media;
using com.evritra.rallazo.pil.nodes;
using System.Globalization;

namespace com.evritra.writeanywhere.view.graphic
{
    public class TextBoxElement : GraphicElement
    {
        public TextBoxElement(InkWord word)
            : base(word)
        {
            CommandInterpretation = null;
        }

        public string CommandInterpretation { get; set; }

        public bool IsInterpretedAsCommand
        {
            get
            {
                return (CommandInterpretation != null);
            }
        }
        public override void Add(WAInkCanvas canvas, Node node)
        {
            if (node is InkWord)
            {
                //
                // Draw a text box with the appropriate text
                //
                double FontSizeInPoints = 14;

                String text;
                Brush br, wbBrush, textBrush;
                Pen pen;
                FontStyle fontStyle;

                if (IsInterpretedAsCommand)
                {
                    text = "(" + CommandInterpretation + ")";
                    br = new SolidColorBrush(Colors.Gray);
                    br.Opacity = 0.4;
                    pen = new Pen(new SolidColorBrush(Colors.Red), 0.5);

                    textBrush = new SolidColorBrush(Colors.Red);
                    fontStyle = FontStyles.Italic;
                }
                else
                {
                    // Each score's string is cut to its first four characters, for example 0.87654
                    // is shown as "0.87".
                    string[] score = { "", "" };
                    score[0] = ((InkWord)node).GetResemblanceScore().ToString();
                    if (score[0].Length > 4)
                    {
                        score[0] = score[0].Substring(0, 4);
                    }

                    score[1] = ((InkWord)node).GetNormalizedRecognitionScore().ToString();
                    if (score[1].Length > 4)
                    {
                        score[1] = score[1].Substring(0, 4);
                    }

                    text = node.GetText() + " [" + score[0] + "][" + score[1] + "]";
                    br = new SolidColorBrush(Colors.Gray);
                    br.Opacity = 0.4;
                    pen = new Pen(br, 0.5);

                    textBrush = new SolidColorBrush(Colors.Navy);
                    fontStyle = FontStyles.Normal;
                }

                // centerX is the midpoint of the region's left and right edges after conversion to
                // canvas-relative X.
                double centerX = ConvertXToRelative(node.GetBoundingRegion().getLeft(), canvas)
                                    + ConvertXToRelative(node.GetBoundingRegion().getRight(), canvas);
                centerX = centerX / 2;

                // The label starts 10 units above the word's converted top edge.
                double centerY = ConvertYToRelative(node.GetBoundingRegion().getTop(), canvas) - 10;

                FormattedText txt = null;
                if (text != null)
                {
                    DrawingVisual textVisual = new DrawingVisual();
                    txt = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                        new Typeface(new FontFamily("Verdana"), fontStyle, FontWeights.Normal, FontStretches.Normal),
                        FontSizeInPoints, textBrush
                        );

                    txt.TextAlignment = TextAlignment.Center;

                    // Raising by the text height puts the bottom of the text 10 units above the
                    // word. With centered alignment the text is laid out around centerX.
                    centerY -= txt.Height;

                    Point textBoxLoc = new Point(centerX, centerY);

                    using (DrawingContext dc = textVisual.RenderOpen())
                    {
                        dc.DrawText(txt, textBoxLoc);
                    }
                    m_DrawingElementList.Add(textVisual);
                }

                // The box is at least 22 tall. Taller text gets 4 units of padding, for example a
                // text height of 25 gives 29.
                double renderedBoxHeight = 22;
                if (txt != null && (txt.Height > renderedBoxHeight))
                {
                    renderedBoxHeight = txt.Height + 4;
                }

                // The width starts as the word's bounding width. Wider text replaces it with the
                // text width plus 4, for example text 80 wide over a word 50 wide gives 84.
                double renderedBoxWidth = node.GetBoundingRegion().getWidth();
                if (txt != null && (txt.Width > renderedBoxWidth))
                {
                    renderedBoxWidth = txt.Width + 4;
                }

                if (txt != null)
                {
                    // Moving left by half the width centers the box on the text. Moving up 2 gives
                    // the text top padding inside the box.
                    centerX -= renderedBoxWidth / 2;
                    centerY -= 2;
                }

                Rect rect1 = new Rect(centerX, centerY, renderedBoxWidth, renderedBoxHeight);

                DrawingVisual visual1 = new DrawingVisual();
                using (DrawingContext dc = visual1.RenderOpen())
                {
                    // The box uses a corner radius of 6 on both axes.
                    dc.DrawRoundedRectangle(br, pen, rect1, 6, 6);
                }

                m_DrawingElementList.Add(visual1);

                base.Add(canvas, node);
            }
        }
    }
}
