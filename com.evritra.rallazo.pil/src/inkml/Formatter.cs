/*
 * Abstract base for a channel's value codec. Subclasses encode numbers into InkML tokens with
 * GetNext and ValueOf, and decode them with Consume. The base holds the owning channel and a last
 * value with its set flag.
 */
namespace com.evritra.rallazo.pil.inkml
{
    internal abstract class Formatter
    {
        private InkChannel c;
        private double m_lastValue;
        private bool m_hasLastValue;

        internal abstract string GetNext(double next);

        internal abstract string ValueOf(double n);

        internal abstract double Consume(string result);

        public Formatter()
        {}

        public Formatter(InkChannel c)
        {
            this.c = c;
        }

        internal InkChannel GetChannel()
        {
            return c;
        }

        internal double GetLastValue()
        {
            return m_lastValue;
        }

        internal bool HasLastValue()
        {
            return m_hasLastValue;
        }

        internal void UnsetLastValue()
        {
            m_lastValue = 0;
            m_hasLastValue = false;
        }
    }
}
