/*
 * Carries one pointer input sample as event data: its id, position, pressure, action, input source
 * and pen-button state. Every field is settable through a property, and Clone gives an independent
 * copy.
 */
using System;

namespace com.evritra.rallazo.pil.model
{
    public class MotionEvent : EventArgs
    {
        private UInt32 m_id;
        private double m_x;
        private double m_y;
        private double m_pressure;
        /// <summary>
        /// Inside this class, Action names the nested enum below, not System.Action.
        /// </summary>
        private Action m_action;
        private SourceType m_sourcetype;
        private bool m_penButtonPressed;

        public MotionEvent(UInt32 id, double x, double y, double pressure, Action action, SourceType source, bool penbuttonstate)
        {
            m_id = id;
            m_x = x;
            m_y = y;
            m_pressure = pressure;
            m_action = action;
            m_sourcetype = source;
            m_penButtonPressed = penbuttonstate;
        }

        /// <summary>
        /// All seven fields are value types, so the new instance shares nothing with this one, and
        /// later setter calls on either do not affect the other.
        /// </summary>
        public MotionEvent Clone()
        {
            return new MotionEvent(m_id, m_x, m_y, m_pressure, m_action, m_sourcetype, m_penButtonPressed);
        }

        /// <summary>
        /// Down, Move, Up, HoverEnter, Hover, HoverLeave and OutOfRange take 0 to 6; the remaining
        /// names are aliases with the same values, so ACTION_UP equals Up (2) and HoverExit equals
        /// HoverLeave (5).
        /// </summary>
        public enum Action
        {
            Down = 0,
            Move,
            Up,
            HoverEnter,
            Hover,
            HoverLeave,
            OutOfRange,
            ACTION_DOWN = Down,
            ACTION_MOVE = Move,
            ACTION_UP = Up,
            HoverExit = HoverLeave
        };

        /// <summary>
        /// Pen, Finger and Mouse take 0, 1 and 2; every other member is an alias of one of them, so
        /// a check against Touch matches Finger and one against PEN matches Pen.
        /// </summary>
        public enum SourceType
        {
            Pen = 0,
            Finger,
            Mouse,
            PEN = Pen,
            pen = Pen,
            TYPE_Pen = Pen,
            FINGER = Finger,
            TYPE_Finger = Finger,
            Touch = Finger,
            mouse = Mouse
        };

        public UInt32 PointerID
        {
            get
            {
                return m_id;
            }
            set
            {
                m_id = value;
            }
        }

        public double X
        {
            get
            {
                return m_x;
            }
            set
            {
                m_x = value;
            }
        }

        public double Y
        {
            get
            {
                return m_y;
            }
            set
            {
                m_y = value;
            }
        }

        public double Pressure
        {
            get
            {
                return m_pressure;
            }
            set
            {
                m_pressure = value;
            }
        }

        public Action InputAction
        {
            get
            {
                return m_action;
            }
            set
            {
                m_action = value;
            }
        }

        public SourceType InputSource
        {
            get
            {
                return m_sourcetype;
            }
            set
            {
                m_sourcetype = value;
            }
        }

        public bool PenButtonPressed
        {
            get
            {
                return m_penButtonPressed;
            }
            set
            {
                m_penButtonPressed = value;
            }
        }
    }
}
