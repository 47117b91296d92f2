/*
 * Describes a caret-shaped gesture and derives its tip, base line and tail extremes on demand from
 * the points of the gesture's strokes. Each public getter passes the stored gesture and
 * orientation to a private calculator. That calculator flattens every stroke's X and Y coordinates
 * into two parallel lists and picks extreme values according to the orientation. Nothing is
 * cached, so each call rescans all strokes. With the parameterless constructor the gesture stays
 * null, and the getters return a zero point, 0 and {0, 0}.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.evritra.rallazo.pil.results;

namespace com.evritra.rallazo.pil.nodes
{
    class Caret : InkShape
    {
        private RGesture m_RGesture;
        /// <summary>
        /// Selects which side the tip points to; every calculation switches on it.
        /// </summary>
        private RGesture.GestureShapeOrientation m_orientation;
        
        public Caret() : base()
        {
        }

        public Caret(RGesture rGest, RGesture.GestureShapeOrientation orientation) : base(rGest)
        {
            m_RGesture = rGest;
            m_orientation = orientation;
        }

        /// <summary>
        /// Returns the tip: the point with the most extreme coordinate in the orientation's
        /// direction, e.g. the largest Y for bottom.
        /// </summary>
        public Windows.Foundation.Point getVertext()
        {
           return calculateVertex(m_RGesture, m_orientation);
        }

        public double getBaseLine()
        {
            return calculateBaseLine(m_RGesture, m_orientation);
        }

        public double[] getTailWidth()
        {
            return calculateTailWidth(m_RGesture, m_orientation);
        }

        public RGesture.GestureShapeOrientation getOrientaiton()
        {
            return m_orientation;
        }

        /// <summary>
        /// The X and Y lists are built from the same strokes in the same order, so one index
        /// addresses one point in both; this relies on each stroke returning X and Y lists of equal
        /// length. On ties IndexOf returns the first matching point, and a gesture with no points
        /// makes Max or Min throw. An orientation outside the four cases leaves index 0, the first
        /// point.
        /// </summary>
        private Windows.Foundation.Point calculateVertex(RGesture rGest, RGesture.GestureShapeOrientation orientation)
        {
            Windows.Foundation.Point retPt = new Windows.Foundation.Point();

            if (rGest != null)
            {
                List<double> combinedXList = getCombinedXList(rGest);
                List<double> combinedYList = getCombinedYList(rGest);
                int ptIndex = 0;

                switch (orientation)
                {
                    case RGesture.GestureShapeOrientation.bottom:
                        ptIndex = combinedYList.IndexOf(combinedYList.Max());
                        break;
                    case RGesture.GestureShapeOrientation.top:
                        ptIndex = combinedYList.IndexOf(combinedYList.Min());
                        break;
                    case RGesture.GestureShapeOrientation.left:
                        ptIndex = combinedXList.IndexOf(combinedXList.Min());
                        break;
                    case RGesture.GestureShapeOrientation.right:
                        ptIndex = combinedXList.IndexOf(combinedXList.Max());
                        break;
                }

                retPt.X = combinedXList[ptIndex];
                retPt.Y = combinedYList[ptIndex];

            }

            return retPt;
        }

        /// <summary>
        /// Averages, across the two tail ends, the coordinate perpendicular to the opening
        /// direction. For top and bottom the ends are the points with the smallest and largest X,
        /// and their Y values are averaged; for left and right the ends are the smallest and
        /// largest Y, and their X values are averaged. Example for bottom: points (0,10), (5,20),
        /// (10,12) give ends at index 0 and 2, so (10 + 12) / 2 = 11.
        /// </summary>
        private double calculateBaseLine(RGesture rGest, RGesture.GestureShapeOrientation orientation)
        {
            double retBaseLine = 0;

            if (rGest != null)
            {
                List<double> combinedXList = getCombinedXList(rGest);
                List<double> combinedYList = getCombinedYList(rGest);
                int upperEndptIndex = 0;
                int lowerEndptIndex = 0;

                switch (orientation)
                {
                    case RGesture.GestureShapeOrientation.bottom:
                        upperEndptIndex = combinedXList.IndexOf(combinedXList.Max());
                        lowerEndptIndex = combinedXList.IndexOf(combinedXList.Min());
                        retBaseLine = (combinedYList[lowerEndptIndex] + combinedYList[upperEndptIndex]) / 2;
                        break;
                    case RGesture.GestureShapeOrientation.top:
                        upperEndptIndex = combinedXList.IndexOf(combinedXList.Max());
                        lowerEndptIndex = combinedXList.IndexOf(combinedXList.Min());
                        retBaseLine = (combinedYList[lowerEndptIndex] + combinedYList[upperEndptIndex]) / 2;
                        break;
                    case RGesture.GestureShapeOrientation.left:
                        upperEndptIndex = combinedYList.IndexOf(combinedYList.Max());
                        lowerEndptIndex = combinedYList.IndexOf(combinedYList.Min());
                        retBaseLine = (combinedXList[lowerEndptIndex] + combinedXList[upperEndptIndex]) / 2;
                        break;
                    case RGesture.GestureShapeOrientation.right:
                        upperEndptIndex = combinedYList.IndexOf(combinedYList.Max());
                        lowerEndptIndex = combinedYList.IndexOf(combinedYList.Min());
                        retBaseLine = (combinedXList[lowerEndptIndex] + combinedXList[upperEndptIndex]) / 2;
                        break;
                }


            }

            return retBaseLine;
        }

        /// <summary>
        /// Returns {min, max} of the coordinate across the opening: X for top and bottom, Y for
        /// left and right. These are the two extreme coordinates, not a difference; e.g. X values
        /// 3, 8, 14 give {3, 14}. An unmatched orientation leaves {0, 0}.
        /// </summary>
        private double[] calculateTailWidth(RGesture rGest, RGesture.GestureShapeOrientation orientation)
        {
            double[] retTailWidths = new double[2];

            if (rGest != null)
            {
                List<double> combinedXList = getCombinedXList(rGest);
                List<double> combinedYList = getCombinedYList(rGest);
                double upperTailWidth = 0;
                double lowerTailWidth = 0;

                switch (orientation)
                {
                    case RGesture.GestureShapeOrientation.bottom:
                        upperTailWidth = combinedXList.Max();
                        lowerTailWidth = combinedXList.Min();
                        break;
                    case RGesture.GestureShapeOrientation.top:
                        upperTailWidth = combinedXList.Max();
                        lowerTailWidth = combinedXList.Min();
                        break;
                    case RGesture.GestureShapeOrientation.left:
                        upperTailWidth = combinedYList.Max();
                        lowerTailWidth = combinedYList.Min();
                        break;
                    case RGesture.GestureShapeOrientation.right:
                        upperTailWidth = combinedYList.Max();
                        lowerTailWidth = combinedYList.Min();
                        break;
                }
                retTailWidths[0] = lowerTailWidth;
                retTailWidths[1] = upperTailWidth;

            }
            return retTailWidths;
        }

        /// <summary>
        /// Concatenates the X values of every stroke node in the gesture, in stroke order;
        /// getCombinedYList mirrors it for Y so the two lists stay index-aligned.
        /// </summary>
        private List<double> getCombinedXList(RGesture rGest)
        {
            List<double> combinedXList = new List<double>();
            foreach (StrokeNode curStkNode in rGest.GetStrokeNodes())
            {
                combinedXList.AddRange(curStkNode.GetStroke().getXList());
            }
            return combinedXList;
        }
        private List<double> getCombinedYList(RGesture rGest)
        {
            List<double> combinedYList = new List<double>();
            foreach (StrokeNode curStkNode in rGest.GetStrokeNodes())
            {
                combinedYList.AddRange(curStkNode.GetStroke().getYList());
            }
            return combinedYList;
        }
    }
}
