/*
 * Represents one sampled point with X, Y, F and T values, and also acts as a list holder. The
 * array constructor copies each row of a points array into a new point and reads columns 0 to 3 as
 * X, Y, F and T, so the array needs at least four columns.
 */
using System;
using System.Collections.Generic;

namespace com.evritra.rallazo.pil.inkml
{
   internal class InkTracePoint
    {

        private double m_x;
        private double m_y;
        private double m_f;
        private double m_t;

        /// <summary>
        /// Only the array constructor fills this list; points made by the empty constructor keep it
        /// empty.
        /// </summary>
        List<InkTracePoint> m_inkTracePoint = new List<InkTracePoint>();
        public InkTracePoint()
        {
        }

        public InkTracePoint(double[,] points)
        {
            for (int i = 0; i < points.GetLength(0); i++)
            {
                InkTracePoint m_point = new InkTracePoint();
                m_point.m_x = points[i, 0];
                m_point.m_y = points[i, 1];
                m_point.m_f = points[i, 2];
                m_point.m_t = points[i, 3];
                m_inkTracePoint.Add(m_point);
            }
        }
        

        internal double GetX()
        {
            return Get(InkChannel.ChannelName.X);
        }

        internal double GetY()
        {
            return Get(InkChannel.ChannelName.Y);
        }

      

        internal List<InkTracePoint> GetPoints()
        {
            return m_inkTracePoint;
        }

        internal double Get(InkChannel.ChannelName channel)
        {
            if (channel.Equals(InkChannel.ChannelName.X))
            {
                return m_x;
            }
            else if (channel.Equals(InkChannel.ChannelName.Y))
            {
                return m_y;
            }
            else if (channel.Equals(InkChannel.ChannelName.F))
            {
                return m_f;
            }
            else if (channel.Equals(InkChannel.ChannelName.T))
            {
                return m_t;
            }
            // Any other channel yields NaN instead of throwing.
            return Double.NaN;
        }

        

    }
}
