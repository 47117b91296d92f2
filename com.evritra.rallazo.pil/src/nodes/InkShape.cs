/*
 * InkShape is the base for ink recognized as a shape. It keeps the recognition result together
 * with its label and resemblance score, and can turn the result's stroke points into a polygon of
 * at most 200 vertices. Subclasses such as Arc and Arrow add the shape's own geometry. The
 * containment and intersection tests here answer false unless a subclass overrides them.
 */
using System;
using System.Collections.Generic;
using com.evritra.rallazo.pil.model;

using Windows.Foundation;

using com.evritra.rallazo.pil.results;

namespace com.evritra.rallazo.pil.nodes
{
    using ArtificialPolygon = com.evritra.rallazo.pil.gesture.ArtificialPolygon;
    using Builder = com.evritra.rallazo.pil.gesture.ArtificialPolygon.Builder;
    
    public abstract class InkShape : InkNode
    {
        private static readonly string TAG = typeof(InkShape).Name;

	    private double m_resemblanceScore;
        private string m_label;                                       // label of the shape
        protected List<Stroke> m_strokeList;  // list of strokes that make up the shape
        protected RShape m_RShape;

        public InkShape()
            : base()
        {
        }

        /// <summary>
        /// Only the recognition result's label and score are copied; the result's stroke nodes are
        /// not added as children, so a shape built this way starts with no children.
        /// </summary>
        public InkShape(RShape rShape)
        {
            if (rShape != null)
            {
                List<StrokeNode> temp = rShape.GetStrokeNodes();

                this.m_RShape = rShape;
	            this.m_label = rShape.GetLabel();
                this.m_resemblanceScore = rShape.GetResemblanceScore();
            }
        }

	    public double getResemblanceScore()
		{
			return this.m_resemblanceScore;
		}
	
	    public string getLabel()
		{
			return this.m_label;
		}

	    public RShape getRShape()
		{
			return this.m_RShape;
		}
	
	    internal ArtificialPolygon toPolygon()
        {
		    // Convert polygon to artificial polygon
		    ArtificialPolygon polygon;

            polygon = InkShape.buildPolygon(this.m_RShape);
		    return polygon;
	    }

        /// <summary>
        /// Concatenates the X values of every stroke, then the Y values in the same order, so index
        /// k in both lists is one point. At most 200 of these are sampled at the stride from
        /// getStep, and the bound check skips any index that would pass the end. A null result
        /// yields a polygon built with no vertices.
        /// </summary>
        internal static ArtificialPolygon buildPolygon(RShape rshape)
        {
			// Convert polygon to artificial polygon
			ArtificialPolygon.Builder builder = ArtificialPolygon.Build();
			int num = 0, step;
			List<double> xList = new List<double>();
			List<double> yList = new List<double>();

			if (rshape != null) {
				for (int i = 0; i < rshape.GetStrokeNodes().Count; i++) {
					xList.AddRange(rshape.GetStrokeNodes()[i].GetStroke().getXList());
				}
				for (int i = 0;i < rshape.GetStrokeNodes().Count;i++) {
					yList.AddRange(rshape.GetStrokeNodes()[i].GetStroke().getYList());
				}
			}

			step = ArtificialPolygon.getStep(xList.Count, 200);
			if (xList.Count < 200)
				num = xList.Count;
			else
				num = 200;

			for (int i = 0; i < num; i++) {
				if (i*step < xList.Count) {
					Point p = new Point(xList[i*step], yList[i*step]);
					builder.addVertex(p);
				}
			}
			return builder.build();
		}

        public override String GetText()
        {
            return "";
        }

        public virtual bool contains(Node node)
        {
            return false;
        }

        public virtual bool intersects(Node node)
        {
            return false;
        }

        public override String ToString()
        {
            return GetID() + ": \"" + this.getRShape().GetLabel() + "\"";
        }

        protected override string printContents(int level)
        {
            return Node.indent(level) + "IS" + this.m_ID + ": \"" + this.getLabel() + "\"";
        }
    }
}
