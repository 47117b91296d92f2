/*
 * Defines a recognized gesture whose label is the type string given at construction, and
 * RBracketPair, a gesture that combines an opening and a closing bracket gesture into one result
 * covering both stroke sets.
 */
using System;
using System.Collections.Generic;
using System.Windows;


using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using com.evritra.utilities;

namespace com.evritra.rallazo.pil.results
{
	public class RGesture : RShape
	{
		private String m_gestureType;
        static readonly String TAG = typeof(RGesture).Name; // TAG is used for logging

        public enum GestureShapeOrientation
        {
            left, right, top, bottom
        }
        public RGesture()
		{

		}

		public RGesture(List<StrokeNode> sl, double resScore, String type): base(sl,resScore)
		{
			m_gestureType = type;
		}

		public override String GetLabel()
		{
			// The label is whatever type string was passed to the constructor, or null after the
			// parameterless constructor.
			return m_gestureType;
		}

        public override double GetProbabilityWeight()
        {
            // A fixed weight that RBracketPair also inherits.
            return 0.2;
        }
    }

    public class RBracketPair : RGesture
    {
        RGesture m_open, m_close;
        static readonly String TAG = typeof(RBracketPair).Name; // TAG is used for logging

        /// <summary>
        /// The label is the class name "RBracketPair", and the score comes from the opening bracket
        /// only. RShape copies the opening bracket's stroke list, so appending the closing strokes
        /// does not change the opening gesture's own list.
        /// </summary>
        public RBracketPair(RGesture openBracket, RGesture closeBracket)
            : base(openBracket.GetStrokeNodes(), openBracket.GetResemblanceScore(), TAG)
        {
            m_open = openBracket;
            m_close = closeBracket;
            m_strokeList.AddRange(closeBracket.GetStrokeNodes());
        }

        public RGesture getOpenBracket()
        {
            return m_open;
        }

        public RGesture getCloseBracket()
        {
            return m_close;
        }

        public string getTag()
        {
            return TAG;
        }
    }
}
