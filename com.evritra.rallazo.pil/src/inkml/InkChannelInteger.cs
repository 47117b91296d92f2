/*
 * A channel reporting the INTEGER type that still uses NumberFormatter, so its values print like
 * decimal ones, with up to three decimals.
 */
namespace com.evritra.rallazo.pil.inkml
{
    internal class InkChannelInteger : InkChannel
    {
        public InkChannelInteger() : base ()
        {}

        public InkChannelInteger(InkInk ink) : base(ink)
        {}

        internal override Type GetType()
        {
            return Type.INTEGER;
        }

        internal override Formatter FormatterFactory()
        {
            return new NumberFormatter(this);
        }
    }
}
