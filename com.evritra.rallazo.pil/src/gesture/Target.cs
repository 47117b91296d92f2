/*
 * Holds a gesture target, which is a list of ink words plus one point. The target is filled at
 * construction or through addNode and setTipPoint, read back with getNode and getPoint, and reset
 * as a whole by clear.
 */
using System.Collections.Generic;
using com.evritra.rallazo.pil.nodes;
using Windows.Foundation;
namespace com.evritra.rallazo.pil.gesture
{
    class Target
    {
        public List<InkWord> targetNode;
        public Point targetCoordinates;

        public Target()
        {
            targetNode = new List<InkWord>();
            targetCoordinates = new Point();        
        }

        /// <summary>
        /// targetCoordinates is not assigned here, so it keeps the struct default of (0,0).
        /// </summary>
        public Target(List<InkWord> node)
        {
            if (node != null)
            {
                // The list is copied, so later changes to the caller's list do not reach this
                // target; a null list becomes an empty one.
                targetNode = new List<InkWord>(node);
            }
            else
            {
                targetNode = new List<InkWord>();
            }
        }

        public Target(List<InkWord> node,Point point)
        {
            if (node != null)
            {
                targetNode = new List<InkWord>(node);
            }
            else
            {
                targetNode = new List<InkWord>();
            }

            // Point is a struct, so the coordinates are copied by value and stay independent of
            // the caller's point.
            targetCoordinates = new Point();
            
            targetCoordinates.X = point.X;
            targetCoordinates.Y = point.Y;
        }

        public void addNode(InkWord node)
        {
            targetNode.Add(node);
        }

        public List<InkWord> getNode()
        {
            // Returns the internal list itself, not a copy, so a caller that modifies it changes
            // this target.
            return targetNode;
        }

        public int getNodeNum()
        {
            return targetNode.Count;
        }

        public Point getPoint()
        {
            return this.targetCoordinates;
        }

        public void setTipPoint(Point point)
        {
            targetCoordinates.X = point.X;
            targetCoordinates.Y = point.Y;
        }

        public void clear()
        {
            if (targetNode.Count > 0)
            {
                targetNode.Clear();
            }
            targetCoordinates.X = 0;
            targetCoordinates.Y = 0;        
        }

        public bool isNodeContained()
        {
            return true;
        }
        
        public bool isPointContained()
        {
            return true;
        }
    }
}
