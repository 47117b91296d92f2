/*
 * Holds one input sample: a movable position plus a pressure and time stamp set only by the
 * constructors.
 */
using Windows.Foundation;

namespace com.evritra.rallazo.pil.model
{
    public class StrokePoint
    {
        private double m_x;
        private double m_y;
        /// <summary>
        /// Zero means no time; Stroke.AddStrokePoint then stamps the point with the current time.
        /// </summary>
        private double m_timeStamp;
        /// <summary>
        /// Constructors without a pressure argument keep this default of 1.
        /// </summary>
        private double m_pressure = 1;

        public StrokePoint(double x, double y)
        {
            m_x = x;
            m_y = y;
        }

        public StrokePoint(double x, double y, double pressure)
        {
            m_x = x;
            m_y = y;
            m_pressure = pressure;
        }

        public StrokePoint(double x, double y, double timeStamp, double pressure)
        {
            m_x = x;
            m_y = y;
            m_timeStamp = timeStamp;
            m_pressure = pressure;
        }

        public StrokePoint()
        {
        }

        /// <summary>
        /// Copies all four values, so the copy can be moved without changing sp.
        /// </summary>
        public StrokePoint(StrokePoint sp)
            : this(sp.X, sp.Y, sp.TimeStamp, sp.Pressure)
        {
        }

        public double X
        {
            get { return m_x; }
            set { m_x = value; }
        }
        public double Y
        {
            get { return m_y; }
            set { m_y = value; }
        }
        public double Pressure
        {
            get { return m_pressure; }
        }
        public double TimeStamp
        {
            get { return m_timeStamp; }
        }
    }
}
