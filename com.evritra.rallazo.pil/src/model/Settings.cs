/*
 * Keeps application-wide pen, recognition, gesture and page settings in one lazily created
 * instance returned by GetInstance. The pen methods share a registry, m_availablePens, and each of
 * them scans it for a pen with equal color, width and property before making a new one. Repeated
 * requests through the same method therefore reuse the stored Pen object and its ID. Several
 * setters raise OnSettingChanged with the property's name, and they do so only when the new value
 * differs from the stored one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;


using Windows.Foundation;
using Windows.UI;
using com.evritra.rallazo.pil.gesture;


namespace com.evritra.rallazo.pil.model
{
    public class Settings
    {

        private static Settings singleInstance = null;

        /// <summary>
        /// Defaults used when the singleton builds its four fixed pens; DEFAULT_DENSITY is 1.0, so
        /// widths pass through unchanged (1.0 for drawing pens, 100 for the eraser).
        /// </summary>
        private static readonly Color DEFAULT_CURRENTPEN_COLOR = Colors.Black;
        private static readonly Color DEFAULT_COMMANDPEN_COLOR = Colors.Red;
        private static readonly double DEFAULT_WIDTH = 1.0;
        private static readonly double DEFAULIT_ERASER_WIDTH = 100;
        private static readonly double DEFAULT_DENSITY = 1.0;
        private const String DEFAULT_PROPERTY = "Default";


        private Pen m_currentPen;
        /// <summary>
        /// Starts at 1.0 × 1.0 = 1.0; nothing in this class reads or writes it afterwards.
        /// </summary>
        private double m_currentPenWidth = Settings.DEFAULT_WIDTH * Settings.DEFAULT_DENSITY;
        private Pen m_commandPen;
        private Pen m_eraserPen;
        private Pen m_selectPen;

        /// <summary>
        /// Registry of distinct pens handed out by SetCurrentPen, GetPen and AddPen; entries are
        /// only ever added here, never removed.
        /// </summary>
        private List<Pen> m_availablePens;

        private InputMode m_mode;
        private RecoLanguage m_language;
        private RecoEngine m_engine;
        private Boolean m_recoEnabled = true;

        private Boolean m_writingAdaptionEnabled = true;

        /// <summary>
        /// Stored inverted relative to DoesNotHaveLeadingQuote, so the default false means that
        /// property reads true.
        /// </summary>
        private bool m_LeadingQuoteCancelNodeRemoved = false;

        /// <summary>
        /// The eraser, command, select and current pens are built here but are not put into
        /// m_availablePens, so the first matching request creates a separate registry pen.
        /// </summary>
        private Settings()
        {
            m_currentPen = new Pen(Settings.DEFAULT_CURRENTPEN_COLOR, Settings.DEFAULT_WIDTH * Settings.DEFAULT_DENSITY, Settings.DEFAULT_PROPERTY);
            m_eraserPen = new Pen(Colors.White, Settings.DEFAULIT_ERASER_WIDTH * Settings.DEFAULT_DENSITY, Settings.DEFAULT_PROPERTY);
            m_commandPen = new Pen(Settings.DEFAULT_COMMANDPEN_COLOR, Settings.DEFAULT_WIDTH * Settings.DEFAULT_DENSITY, Settings.DEFAULT_PROPERTY);
            m_selectPen = new Pen(Colors.White, Settings.DEFAULT_WIDTH * Settings.DEFAULT_DENSITY, Settings.DEFAULT_PROPERTY);
            
            m_availablePens = new List<Pen>();
        }

        public static Settings GetInstance()
        {
            // Creation is lazy and happens on the first call; there is no lock around the null
            // check.
            if (singleInstance == null)
            {
                singleInstance = new Settings();
            }

            return singleInstance;
        }

        public void SetCurrentPen(Pen pen)
        {
            if (pen != null)
            {
                // A null check is made here (and in the sibling overloads) even though the
                // constructor already creates the list.
                if (this.m_availablePens == null)
                {
                    this.m_availablePens = new List<Pen>();
                }

                Boolean availableflag = false;

                if (this.m_availablePens.Count > 0)
                {
                    foreach (Pen p in this.m_availablePens)
                    {
                        // Matching uses the Color form; the first equal entry becomes current and
                        // the caller's object is dropped, so the caller may hold a different Pen
                        // than GetCurrentPen returns.
                        if (p.RGBcolor == pen.RGBcolor && p.LineWidth == pen.LineWidth
                            && p.CustomizedProperty == pen.CustomizedProperty)
                        {
                            m_currentPen = p;
                            availableflag = true;
                            break;
                        }
                    }
                }

                // The caller's own Pen object is stored and becomes current when no registry pen
                // matches.
                if (!availableflag)
                {
                    //Create new one as current pen and add it to available pens list
                    m_currentPen = pen;
                    this.m_availablePens.Add(m_currentPen);
                }
            }
        }

        public void SetCurrentPen(Color color, double width, String customizedproperty = Settings.DEFAULT_PROPERTY)
        {
            if (this.m_availablePens == null)
            {
                this.m_availablePens = new List<Pen>();
            }

            Boolean availableflag = false;

            if (this.m_availablePens.Count > 0)
            {
                foreach (Pen p in this.m_availablePens)
                {
                    // Unlike GetPen, the width is compared and stored as given, without the
                    // DEFAULT_DENSITY factor.
                    if (p.RGBcolor == color && p.LineWidth == width
                        && p.CustomizedProperty == customizedproperty)
                    {
                        m_currentPen = p;
                        availableflag = true;
                        break;
                    }
                }
            }

            if (!availableflag)
            {
                //Create new one as current pen and add it to available pens list
                m_currentPen = new Pen(color, width, customizedproperty);
                this.m_availablePens.Add(m_currentPen);
            }
        }

        public void SetCurrentPen(int color, double width, String customizedproperty = Settings.DEFAULT_PROPERTY)
        {
            if (this.m_availablePens == null)
            {
                this.m_availablePens = new List<Pen>();
            }

            Boolean availableflag = false;

            if (this.m_availablePens.Count > 0)
            {
                foreach (Pen p in this.m_availablePens)
                {
                    // Matching here is on IntColor, so a pen built from a Color carries its alpha
                    // byte in that int. It matches only if the caller's int includes the same
                    // alpha, e.g. -16777216 for opaque black rather than 0.
                    if (p.IntColor == color && p.LineWidth == width
                        && p.CustomizedProperty == customizedproperty)
                    {
                        m_currentPen = p;
                        availableflag = true;
                        break;
                    }
                }
            }

            if (!availableflag)
            {
                //Create new one as current pen and add it to available pens list
                m_currentPen = new Pen(color, width, customizedproperty);
                this.m_availablePens.Add(m_currentPen);
            }
        }

        public Pen GetCurrentPen()
        {
            Pen val;
            // Reads of the current pen lock on the instance, but the SetCurrentPen overloads write
            // it without taking that lock.
            lock (this)
            {
                val = this.m_currentPen;
            }

            return val;
        }

        public Pen EraserPen
        {
            get { return m_eraserPen; }
            set { m_eraserPen = value; }
        }

        public Pen CommandPen
        {
            get { return m_commandPen; }
            set { m_commandPen = value; }
        }

        public Pen SelectPen
        {
            get { return m_selectPen; }
            set { m_selectPen = value; }
        }

        public Pen GetPen(Color color, double width, String customizedproperty = Settings.DEFAULT_PROPERTY)
        {
            Pen mycurrentpen = null;

            lock (this)
            {
                // The Color is turned into its packed int form, including alpha, so it can be
                // compared by matchPen against IntColor. The pen created below from the same Color
                // gets an equal IntColor and will match next time.
                int intcolor = colorToInt(color);
                // Width is scaled before matching and before creating the pen, so the stored width
                // is width × DEFAULT_DENSITY; at the default density of 1.0, a request for 3.0
                // stores 3.0.
                width = width * Settings.DEFAULT_DENSITY;

                mycurrentpen = this.matchPen(intcolor, width, customizedproperty);

                if (mycurrentpen == null)
                {
                    //Create new one as current pen and add it to available pens list
                    mycurrentpen = new Pen(color, width, customizedproperty);
                    // Only a pen that was newly built is added; a found pen is returned as is and
                    // does not become the current pen.
                    if (this.m_availablePens != null)
                    {
                        this.m_availablePens.Add(mycurrentpen);
                    }
                }
            }

            return mycurrentpen;
        }

        public Pen GetPen(int color, double width, String customizedproperty = Settings.DEFAULT_PROPERTY)
        {
            Pen mycurrentpen = null;

            lock (this)
            {
                width = width * Settings.DEFAULT_DENSITY;

                // The int is compared as given, so an int without an alpha byte matches pens built
                // from ints but not pens built from Color.
                mycurrentpen = this.matchPen(color, width, customizedproperty);

                if (mycurrentpen == null)
                {
                    //Create new one as current pen and add it to available pens list
                    mycurrentpen = new Pen(color, width, customizedproperty);
                    if (this.m_availablePens != null)
                    {
                        this.m_availablePens.Add(mycurrentpen);
                    }
                }
            }

            return mycurrentpen;
        }

        public void AddPen(Pen pen)
        {
            if (pen != null)
            {
                if (this.m_availablePens == null)
                {
                    this.m_availablePens = new List<Pen>();
                }

                Boolean availableflag = false;
                if (this.m_availablePens.Count > 0)
                {
                    foreach (Pen p in this.m_availablePens)
                    {
                        // Duplicates by color, width and property are silently ignored, leaving
                        // the earlier registry entry and not storing the new object.
                        if (p.RGBcolor == pen.RGBcolor && p.LineWidth == pen.LineWidth
                             && p.CustomizedProperty == pen.CustomizedProperty)
                        {
                            availableflag = true;
                            break;
                        }
                    }
                }

                if (!availableflag)
                {
                    this.m_availablePens.Add(pen);
                }
            }
        }

        public List<Pen> getAvailablePens()
        {
            List<Pen> availablepen;
            lock (this)
            {
                // The lock guards only the read of the field; the live list is returned, so later
                // adds are visible through it.
                availablepen =this.m_availablePens;
            }

            return availablepen;
        }
        
        public Boolean RecognitionEnalbed
        {
            get { return this.m_recoEnabled; }
            set { this.m_recoEnabled = value; }
        }

        public InputMode InputPenMode
        {
            get { return m_mode; }
            set { this.m_mode = value; }
        }

        public RecoLanguage RecoLanguage
        {
            get { return m_language; }
            set
            {
                // Listeners are told only on a real change, with the property name passed as the
                // argument.
                if (value != this.m_language)
                {
                    this.m_language = value;
                    if (OnSettingChanged != null)
                    {
                        OnSettingChanged("RecoLanguage");
                    }
                }
            }
        }

        public RecoEngine RecoEngine
        {

            get { return m_engine; }
            set
            {
                if (value != this.m_engine)
                {
                    this.m_engine = value;
                    if (OnSettingChanged != null)
                    {
                        OnSettingChanged("RecoEngine");
                    }
                }
            }
        }

        // writing adaptation
        private String m_writingAdaptationFilePath;

        public Boolean WritingAdaptationEnabled
        {
            get { return m_writingAdaptionEnabled; }
            set
            {
                if (value != this.m_writingAdaptionEnabled)
                {
                    this.m_writingAdaptionEnabled = value;
                    if (OnSettingChanged != null)
                    {
                        OnSettingChanged("WritingAdaptation");
                    }
                }
            }
        }

        public String WritingAdaptationProfilePath
        {
            get { return m_writingAdaptationFilePath; }
            set
            {
                // The value is stored silently; unlike the neighbouring settings, no change
                // notification is raised.
                if (value != m_writingAdaptationFilePath)
                {
                    m_writingAdaptationFilePath = value;
                }
            }
        }

        /// <summary>
        /// Reading negates the stored flag and writing stores the negation, so setting true records
        /// false in m_LeadingQuoteCancelNodeRemoved.
        /// </summary>
        public Boolean DoesNotHaveLeadingQuote
        {
            get { return !m_LeadingQuoteCancelNodeRemoved; }
            set
            {
                this.m_LeadingQuoteCancelNodeRemoved = !value;
            }
        }

        /// <summary>
        /// Starting with a no-op handler keeps the event non-null, which is why the timing setters
        /// below can raise it without a null check.
        /// </summary>
        public event OnSettingChangedDelegate OnSettingChanged = (string param) =>
                        {
                            return;
                        };
        public Boolean BackspaceGestureEnabled
        {
            get { return _BackspaceGestureEnabled; }
            set
            {
                if (value != this._BackspaceGestureEnabled)
                {
                    this._BackspaceGestureEnabled = value;
                    if (this.OnSettingChanged != null)
                    {
                        OnSettingChanged("BackspaceGestureEnabled");
                    }
                }
            }
        }

        private Boolean _BackspaceGestureEnabled;

        public readonly double TapTimerThresholdMillisecondsMax = 300;
        public readonly double TapTimerThresholdMillsecondsMin = 100;
        private double _TapTimerThresholdMillseconds = 200;
        /// <summary>
        /// Defaults to 200 ms; the Min (100) and Max (300) fields beside it are not applied by the
        /// setter, so any value is stored.
        /// </summary>
        public double TapTimerThresholdMilliseconds
        {
            get { return this._TapTimerThresholdMillseconds; }
            set
            {
                if (value != this._TapTimerThresholdMillseconds)
                {
                    this._TapTimerThresholdMillseconds = value;
                    OnSettingChanged("TapTimerThresholdMilliseconds");
                }
            }
        }

        public readonly double MultiTapTimerThresholdMillisecondsMax = 1000;
        public readonly double MultiTapTimerThresholdMillsecondsMin = 200;
        private double _MultiTapTimerThresholdMillseconds = 500;
        /// <summary>
        /// Defaults to 500 ms, with companion bounds of 200 and 1000 that this setter does not
        /// enforce.
        /// </summary>
        public double MultiTapTimerThresholdMilliseconds
        {
            get { return this._MultiTapTimerThresholdMillseconds; }
            set
            {
                if (value != this._MultiTapTimerThresholdMillseconds)
                {
                    this._MultiTapTimerThresholdMillseconds = value;
                    OnSettingChanged("MultiTapTimerThresholdMilliseconds");
                }
            }
        }

        public readonly double MultiTapMovementThresholdMin = 20;
        public readonly double MultiTapMovementThresholdMax = 500;
        private double _MultiTapMovementThreshold = 100;
        /// <summary>
        /// Defaults to 100, with bounds of 20 and 500 kept alongside but not checked here.
        /// </summary>
        public double MultiTapMovementThreshold
        {
            get { return this._MultiTapMovementThreshold; }
            set
            {
                if (value != this._MultiTapMovementThreshold)
                {
                    this._MultiTapMovementThreshold = value;
                    OnSettingChanged("MultiTapMovementThreshold");
                }
            }
        }

        private double _HoldTimerThresholdMilliseconds = 800;
        /// <summary>
        /// Defaults to 800 ms; no bounds fields exist for this one.
        /// </summary>
        public double HoldTimerThresholdMilliseconds
        {
            get { return this._HoldTimerThresholdMilliseconds; }
            set
            {
                if (value != this._HoldTimerThresholdMilliseconds)
                {
                    this._HoldTimerThresholdMilliseconds = value;
                    OnSettingChanged("HoldTimerThresholdMilliseconds");
                }
            }
        }

        private double _StrokeHoldTimerInterval = 200;         // time to move before it's considered a hold event
        public double StrokeHoldTimerThresholdMilliseconds
        {
            get { return this._StrokeHoldTimerInterval; }
            set
            {
                if (value != this._StrokeHoldTimerInterval)
                {
                    this._StrokeHoldTimerInterval = value;
                    OnSettingChanged("StrokeHoldTimerThresholdMilliseconds");
                }
            }
        }

        private double _StrokeHoldDistanceSquaredThreshold = 1;
        /// <summary>
        /// Held as a squared distance so it can be compared with squared point offsets; the default
        /// of 1 corresponds to a movement of 1 unit.
        /// </summary>
        public double StrokeHoldDistanceSquaredThreshold
        {
            get { return this._StrokeHoldDistanceSquaredThreshold; }
            set
            {
                if (value != this._StrokeHoldDistanceSquaredThreshold)
                {
                    this._StrokeHoldDistanceSquaredThreshold = value;
                    OnSettingChanged("StrokeHoldDistanceSquaredThreshold");
                }
            }
        }

        public readonly double StrokeHoldStrokeLengthSquaredMinimumMax = 100;
        public readonly double StrokeHoldStrokeLengthSquaredMinimumMin = 10;
        private double _StrokeHoldStrokeLengthSquaredMinimum = 10;
        /// <summary>
        /// Also a squared length; the default of 10 equals the Min field, and the Max of 100 is not
        /// enforced.
        /// </summary>
        public double StrokeHoldStrokeLengthSquaredMinimum
        {
            get { return this._StrokeHoldStrokeLengthSquaredMinimum; }
            set
            {
                if (value != this._StrokeHoldStrokeLengthSquaredMinimum)
                {
                    this._StrokeHoldStrokeLengthSquaredMinimum = value;
                    OnSettingChanged("StrokeHoldStrokeLengthSquaredMinimum");
                }
            }
        }

        /// <summary>
        /// Plain flags with no change notification; both start off.
        /// </summary>
        private bool m_deleteAutoReflow = false;
        private bool m_insertAutoReflow = false;

        public bool DeleteAutoReflow
        {
            get { return this.m_deleteAutoReflow; }
            set { this.m_deleteAutoReflow = value; }
        }

        public bool InsertAutoReflow
        {
            get { return this.m_insertAutoReflow; }
            set { this.m_insertAutoReflow = value; }
        }

        private Point m_pageLeftMargin = new Point(0.0, 0.0);
        /// <summary>
        /// Computed once when the singleton is created, from the primary screen size: a 1920-wide
        /// screen gives X = 1920 × 4 / 5 = 1536, and Y is the full screen height.
        /// </summary>
        private Point m_pageRightMargin = new Point((System.Windows.SystemParameters.PrimaryScreenWidth)*4.0/5.0, System.Windows.SystemParameters.PrimaryScreenHeight);
        private double m_insertSpaceWidth = 50;

        public Point PageLeftMargin
        {
            get { return this.m_pageLeftMargin; }
            set
            {
                // The components are copied into the stored struct; the getter returns a copy of
                // that struct, so changing its X or Y does not alter the setting.
                this.m_pageLeftMargin.X = value.X;
                this.m_pageLeftMargin.Y = value.Y;
            }
        }

        public Point PageRightMargin
        {
            get { return this.m_pageRightMargin; }
            set
            {
                this.m_pageRightMargin.X = value.X;
                this.m_pageRightMargin.Y = value.Y;
            }
        }

        public double InsertSpaceWidth
        {
            get { return this.m_insertSpaceWidth; }
            set { this.m_insertSpaceWidth = value; }
        }

        bool _m_isStrokeReflow = false;

        public bool M_isStrokeReflow
        {
            get { return this._m_isStrokeReflow; }
            set { this._m_isStrokeReflow = value; }
        }

        bool m_StrokeApplyFilterFlag = true;

        public bool StrokeApplyFilterFlag
        {
            get { return this.m_StrokeApplyFilterFlag; }
            set { this.m_StrokeApplyFilterFlag = value; }
        }

        /// <summary>
        /// Returns the first registry pen whose IntColor, width and property all equal the
        /// arguments, or null when the list is null or empty or nothing matches.
        /// </summary>
        private Pen matchPen(int color, double width, String customizedproperty)
        {
            Pen mycurrentpen = null;
            if (m_availablePens != null)
            {
                if (m_availablePens.Count != 0)
                {
                    foreach (Pen p in m_availablePens)
                    {
                        if (p.IntColor == color && p.LineWidth == width && p.CustomizedProperty == customizedproperty)
                        {
                            mycurrentpen = p;
                            break;
                        }
                    }
                }
            }

            return mycurrentpen;
        }

        private int colorToInt(Color c)
        {
            // The color is parsed from its #AARRGGBB text with the alpha byte kept, so opaque
            // Colors.Black (#FF000000) gives 0xFF000000, which is -16777216 as an Int32.
            return Convert.ToInt32(c.ToString().Replace("#", "0x"),16);
        }
    }
}
