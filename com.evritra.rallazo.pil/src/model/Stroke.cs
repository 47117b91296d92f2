using com.evritra.rallazo.pil.model;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;
using com.evritra.rallazo.pil.nodes;

namespace com.evritra.rallazo.pil.model
{
    /// <summary>
    /// Holds one stroke twice over: as StrokePoint objects and as parallel mX, mY, mPressure lists
    /// kept index-aligned, plus bounds, coordinate sums and arc length kept up to date as points
    /// arrive.
    /// </summary>
    public class Stroke
    {

        // Members

        // List of StrokePoint objects.
        private List<StrokePoint> m_strokePoints;
        private Pen m_pen;

        // Temporary stroke object member
        private bool mSmoothApplied;

        private Windows.Foundation.Point mOffset = new Windows.Foundation.Point(0, 0);

        // Needed for space partitioning.
        protected double minX = Double.PositiveInfinity;
        /// <summary>
        /// Bounds start at +/- infinity so the first added point sets all four through the
        /// comparisons. A stroke with no points reports an inverted, infinite region.
        /// </summary>
        protected double minY = Double.PositiveInfinity;
        protected double maxX = Double.NegativeInfinity;
        protected double maxY = Double.NegativeInfinity;

        // Draw objects
        protected List<double> mX;
        protected List<double> mY;
        /// <summary>
        /// Running sums of x and y. The centre is sum divided by count, e.g. points
        /// (0,0),(2,0),(4,6) give x_tot 6, y_tot 6 and centre (2,2).
        /// </summary>
        protected double x_tot;
        protected double y_tot;
        /// <summary>
        /// Milliseconds since the same epoch used for m_timeStamp. getAge subtracts it from the
        /// current time.
        /// </summary>
        protected long draw_time;

        // Uniquely identifies this stroke
        protected Guid id;

        // How hard was the pen pushed to the surface at each screen location.
        protected List<double> mPressure;

        // The time stamps of when this stroke was created (in milliseconds)
        protected List<long> mEventTime;

        // Used by solver to rank strokes.
        protected double arcLength;

        // The number of points on the stroke.
        protected int m_PointCount;

        // The time when the stroke is created.
        protected long m_timeStamp;

        // The flag indicates whether input mode is ink or stroke eraser
        protected InputMode m_strokeInputMode = InputMode.Ink;

        // The customized property for the stroke, used to distinguish different objects for shapes
        protected string m_customizedProperty;

        /// <summary>
        /// Set by StrokeBuilder on the stroke it creates. The copy constructors leave it at its
        /// default value.
        /// </summary>
        MotionEvent.SourceType m_strokeInputSource;
        /// <summary>
        /// Guards applyFilter so a stroke is smoothed at most once; setSmoothApplied sets it too.
        /// </summary>
        private bool m_smoothApplied = false;

        public Stroke()
        {
            m_strokePoints = new List<StrokePoint>();
            mX = new List<double>();
            mY = new List<double>();
            mPressure = new List<double>();
            mEventTime = new List<long>();
            
            // Every stroke gets a pen so callers can read pen without a null check, unless a null
            // pen is passed in.
            m_pen = new Pen();

            // the ID is created in constructor
            id = Guid.NewGuid();
        }

        /// <summary>
        /// Deep-copies the points and per-point lists but shares the same Pen instance. A null
        /// source yields an empty stroke with a fresh ID.
        /// </summary>
        public Stroke(Stroke stroke) : this()
        {
            if (stroke != null)
            {
                foreach (StrokePoint sp in stroke.m_strokePoints)
                {
                    this.m_strokePoints.Add(new StrokePoint(sp));
                }

                minX = stroke.minX;
                minY = stroke.minY;
                maxX = stroke.maxX;
                maxY = stroke.maxY;

                x_tot = stroke.x_tot;
                y_tot = stroke.y_tot;

                this.mPressure.AddRange(stroke.mPressure);

                this.mEventTime.AddRange(stroke.mEventTime);

                arcLength = stroke.arcLength;
                m_PointCount = stroke.m_PointCount;
                m_timeStamp = stroke.m_timeStamp;
                this.mX.AddRange(stroke.mX);
                this.mY.AddRange(stroke.mY);
                // Copies the source's creation time rather than its draw_time, so the copy's age
                // is measured from when the source was started.
                draw_time = stroke.m_timeStamp;

                // Set the pen.
                m_pen = stroke.pen;
                m_customizedProperty = stroke.m_customizedProperty;
                m_strokeInputMode = stroke.m_strokeInputMode;
            }
        }

        /// <summary>
        /// Builds a stroke from points start to end-1 of another, recomputing bounds, sums and arc
        /// length over just that range. Indices outside the source throw, except for event time,
        /// which reads as 0.
        /// </summary>
        public Stroke(Stroke stroke, int start, int end)
            : this()
        {
            if (stroke != null)
            {
                // Stroketime stamp is also updated 
                m_timeStamp = decimal.ToInt64(decimal.Divide(DateTime.Now.Ticks - new DateTime(1970, 1, 1, 8, 0, 0).Ticks, 10000));
                draw_time = stroke.m_timeStamp;

                // Set the pen.
                m_pen = stroke.pen;
                m_customizedProperty = stroke.m_customizedProperty;
                m_strokeInputMode = stroke.m_strokeInputMode;

                for (int g = start; g < end; g++)
                {
                    double tmpX = stroke.getX(g);
                    double tmpY = stroke.getY(g);
                    double tmpPri = stroke.getPressue(g);
                    long tmpTime = stroke.getPointEventTime(g);
                    this.mX.Add(tmpX);
                    this.mY.Add(tmpY);
                    this.mPressure.Add(tmpPri);
                    this.mEventTime.Add(tmpTime);

                    this.m_strokePoints.Add(new StrokePoint(stroke.m_strokePoints[g]));
                    m_PointCount += 1;

                    // The first copied point sets all four bounds directly, replacing the infinite
                    // starting values.
                    if (m_PointCount == 1)
                    {
                        maxX = tmpX;
                        maxY = tmpY;
                        minX = tmpX;
                        minY = tmpY;
                    }
                    else
                    {

                        if (tmpX > maxX)
                        {
                            maxX = tmpX;
                        }

                        if (tmpY > maxY)
                        {
                            maxY = tmpY;
                        }

                        if (tmpX < minX)
                        {
                            minX = tmpX;
                        }

                        if (tmpY < minY)
                        {
                            minY = tmpY;
                        }
                    }
                    x_tot += tmpX;
                    y_tot += tmpY;
                    if (m_PointCount > 1)
                    {
                        // mX already holds the new point at index m_PointCount-1, so
                        // m_PointCount-2 is the previous point. For (0,0) then (3,4) the arc
                        // length grows by 5.
                        double x1 = (double)mX[m_PointCount - 2];
                        double y1 = (double)mY[m_PointCount - 2];
                        double dx = x1 - tmpX;
                        double dy = y1 - tmpY;
                        arcLength += Math.Sqrt(dx * dx + dy * dy);
                    }

                }
            }
        }

        // Another constructor whose argument is the stroke pen
        public Stroke(Pen pen)
            : this()
        {
            m_pen = pen;
        }


        public List<StrokePoint> StrokePoints
        {
            get
            {
                return this.m_strokePoints;
            }
        }

        /// <summary>
        /// Get the Last Point in this stroke
        /// </summary>
        /// <returns></returns>
        public StrokePoint GetLastPoint()
        {
            // Returns a copy, so changing it leaves the stroke unchanged. An empty stroke throws
            // ArgumentOutOfRangeException.
            return new StrokePoint(this.StrokePoints[this.StrokePoints.Count - 1]);
        }

        /// <summary>
        /// Returns a copy of the mX values.
        /// </summary>
        public List<double> getXList()
        {
            return new List<double>(this.mX);
        }

        /// <summary>
        /// Returns a copy of the mY values.
        /// </summary>
        public List<double> getYList()
        {
            return new List<double>(this.mY);
        }

        /// <summary>
        /// Returns the bounding region of the stroke.
        /// </summary>
        /// <returns></returns>
        public BoundingRegion getBoundingRegion()
        {
            BoundingRegion br = new BoundingRegion(minX, minY, maxX, maxY);
            return br;
        }

        /// <summary>
        /// Returns the length of the Stroke.
        /// </summary>
        /// <returns>The arclength of the Stroke.</returns>
        public double getArcLength()
        {
            return arcLength;
        }

        /// <summary>
        /// Returns the number of points in the Stroke.
        /// </summary>
        /// <returns>The number of points in the Stroke.</returns>
        public int getPointCount()
        {
            // Counts StrokePoint objects, not m_PointCount. ClearStrokePoints makes it 0 while the
            // per-point lists and sums remain.
            return m_strokePoints.Count;
        }

        /// <summary>
        /// Returns the center of gravity of the Stroke.
        /// </summary>
        /// <returns>The center of gravity of the Stroke.</returns>
        public Windows.Foundation.Point getCOG()
        {
            // With no points the division by zero yields NaN (or infinity) coordinates, not an
            // exception.
            return new Windows.Foundation.Point(x_tot / getPointCount(), y_tot / getPointCount());
        }

        /// <summary>
        /// Returns the center bottom of the Stroke
        /// </summary>
        /// <returns>The center bottom of the Stroke</returns>
        public Windows.Foundation.Point getInsertionPoint()
        {
            // Returns the mean x at the smallest y.
            return new Windows.Foundation.Point(x_tot / getPointCount(), minY);
        }

        /// <summary>
        /// Gets the Stroke age in ms.
        /// </summary>
        /// <returns>An age in ms ago that this Stroke was created.</returns>
        public long getAge()
        {
            long age;
            DateTime d1 = System.DateTime.Now;
            age = decimal.ToInt64(decimal.Divide(d1.Ticks - new DateTime(1970, 1, 1, 8, 0, 0).Ticks, 10000)) - draw_time;
            return age;
        }

        /// <summary>
        /// Gets the Stroke time stamp when it was creating.
        /// </summary>
        /// <returns>A time stamp that this Stroke was created.</returns>
        public long getTimeStamp()
        {
            return m_timeStamp;
        }

        /// <summary>
        /// getting data via iterator
        /// </summary>
        public double getX(int i)
        {
            return mX[i];
        }

        public double getY(int i)
        {
            return mY[i];
        }

        public double getminX()
        {
            return minX;
        }

        public double getminY()
        {
            return minY;
        }

        public double getmaxX()
        {
            return maxX;
        }

        public double getmaxY()
        {
            return maxY;
        }


        public double getPressue(int i)
        {
            return mPressure[i];
        }

        public long getPointEventTime(int i)
        {
            // An index past the stored times reads as 0 instead of throwing.
            if (mEventTime != null && mEventTime.Count > i)
            {
                return mEventTime[i];
            }
            else
            {
                return 0;
            }
        }

        public InputMode InputMode
        {
            get { return m_strokeInputMode; }
            set { m_strokeInputMode = value; }
        }

        public string CustomizedProperty
        {
            get { return m_customizedProperty; }
            set { m_customizedProperty = value; }
        }

        public Pen pen
        {
            get
            {
                return m_pen;
            }
            set
            {
                // Skips re-registering when the same pen is assigned again.
                if (value == m_pen)
                {
                    return;
                }
                m_pen = value;

                // Add the pen to the manager, if it has a reference ID.
                Settings.GetInstance().AddPen(m_pen);
            }
        }

        public Guid ID
        {
            get { return id; }
        }

        public MotionEvent.SourceType InputSource
        {
            get
            {
                return this.m_strokeInputSource;
            }
            set
            {
                this.m_strokeInputSource = value;
            }
        }

        // Setter members (At this point, make a more intelligent way of doing this)
        // WILL DIRTY (needs to RE-MEAUSE STROKE)
        internal void AddStrokePoint(StrokePoint sp)
        {
            if (m_PointCount == 0)
            {
                // Stamped before the null check, so a null first point still sets the creation
                // time even though nothing is added.
                m_timeStamp = decimal.ToInt64(decimal.Divide(DateTime.Now.Ticks - new DateTime(1970, 1, 1, 8, 0, 0).Ticks, 10000));
                if (draw_time == 0)
                {
                    draw_time = m_timeStamp;
                }
            }

            if (sp == null)
                return;

            // corresponding data is saved to 3 vector 
            mX.Add(sp.X);
            mY.Add(sp.Y);
            mPressure.Add(sp.Pressure);
            // A point without a time of its own is stamped now, on the clock of m_timeStamp.
            mEventTime.Add(sp.TimeStamp != 0 ? (long)sp.TimeStamp : decimal.ToInt64(decimal.Divide(DateTime.Now.Ticks - new DateTime(1970, 1, 1, 8, 0, 0).Ticks, 10000)));
            // The count is raised before the arc-length step so that m_PointCount-2 indexes the
            // previous point.
            m_PointCount++;

            if (sp.X > maxX)
                maxX = (float)sp.X;
            if (sp.Y > maxY)
                maxY = (float)sp.Y;
            if (sp.X < minX)
                minX = (float)sp.X;
            if (sp.Y < minY)
                minY = (float)sp.Y;


            // Add the point to the GC point list.
            x_tot += sp.X;
            y_tot += sp.Y;
            // Stores the caller's instance, not a copy, so later changes to it through offset or
            // elsewhere show up here.
            m_strokePoints.Add(sp);

            if (m_PointCount > 1)
            {
                double x1 = (double)mX[m_PointCount - 2];
                double y1 = (double)mY[m_PointCount - 2];
                double dx = x1 - sp.X;
                double dy = y1 - sp.Y;
                arcLength += Math.Sqrt(dx * dx + dy * dy);

            }
        }

        /// <summary>
        /// Translates every representation together. The sums move by delta times count, e.g. 3
        /// points shifted 2 in x add 6 to x_tot. Arc length does not change under translation.
        /// </summary>
        public void offset(double dx, double dy)
        {
            this.mOffset.X += dx;
            this.mOffset.Y += dy;

            foreach (StrokePoint sp in m_strokePoints)
            {
                sp.X += dx;
                sp.Y += dy;
            }

            for (int g = 0; g < mX.Count; g++)
            {
                mX[g] += dx;
            }

            for (int g = 0; g < mY.Count; g++)
            {
                mY[g] += dy;
            }
            this.maxX += dx;
            this.minX += dx;
            this.maxY += dy;
            this.minY += dy;
            this.x_tot += dx * this.m_PointCount;
            this.y_tot += dy * this.m_PointCount;
        }

        internal void ClearStrokePoints()
        {
            if (this.m_strokePoints != null)
            {
                this.m_strokePoints.Clear();
            }
        }

        internal void setSmoothApplied(bool mSmoothApplied)
        {
            this.m_smoothApplied = mSmoothApplied;
        }

        internal void setTimeStamp(long timeStamp)
        {
            this.m_timeStamp = timeStamp;
        }

        ///<summary>
        /// apply the filter to the x and y axis
        ///</summary>
        ///<para>
        ///Filter could be {GAUSSIAN, EMA}
        ///</para>
        internal void applyFilter(Filter filter = Filter.GAUSSIAN_5)
        {
            // Filters the coordinate and pressure lists in place, then rebuilds the points and all
            // derived values from the filtered data. New points keep no timestamp.
            if (!this.m_smoothApplied)
            {
                LinearFilter f = LinearFilter.Get(filter);
                f.Apply(this.mX);
                f.Apply(this.mY);
                f.Apply(this.mPressure);
                this.m_strokePoints.Clear();
                this.arcLength = 0;
                this.x_tot = 0;
                this.y_tot = 0;

                // Loops over m_PointCount, which must equal the length of mX, mY and mPressure.
                for (int g = 0; g < this.m_PointCount; g++)
                {
                    double tmpX = this.mX.ElementAt(g);
                    double tmpY = this.mY.ElementAt(g);
                    double tmpPri = this.mPressure.ElementAt(g);
                    this.m_strokePoints.Add(new StrokePoint(tmpX, tmpY, tmpPri));

                    if (g == 0)
                    {
                        maxX = tmpX;
                        maxY = tmpY;
                        minX = tmpX;
                        minY = tmpY;
                    }
                    else
                    {
                        if (tmpX > maxX)
                        {
                            maxX = tmpX;
                        }

                        if (tmpY > maxY)
                        {
                            maxY = tmpY;
                        }

                        if (tmpX < minX)
                        {
                            minX = tmpX;
                        }

                        if (tmpY < minY)
                        {
                            minY = tmpY;
                        }
                    }

                    x_tot += tmpX;
                    y_tot += tmpY;

                    if (g > 0)
                    {
                        double x1 = (double)mX[g - 1];
                        double y1 = (double)mY[g - 1];
                        double dx = x1 - tmpX;
                        double dy = y1 - tmpY;
                        arcLength += Math.Sqrt(dx * dx + dy * dy);
                    }
                }

                this.m_smoothApplied = true;
            }
        }
    }
}
