/*
 * A channel whose GetType reports DECIMAL; InkChannel's factory builds it for every type except
 * INTEGER, and it encodes values with NumberFormatter.
 */
namespace com.evritra.rallazo.pil.inkml
{
    internal class InkChannelDouble : InkChannel
    {
        public InkChannelDouble() : base()
        {}

        public InkChannelDouble(InkInk ink) : base(ink)
        {}

        internal override Type GetType()
        {
            return Type.DECIMAL;
        }

        internal override Formatter FormatterFactory()
        {
            return new NumberFormatter(this);
        }
    }
}
