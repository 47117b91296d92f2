namespace com.evritra.rallazo.pil.inkml
{
    /// <summary>
    /// The format of InkML when a document names none: decimal X and Y.
    /// </summary>
    internal class DefaultInkTraceFormat : InkTraceFormat
    {
        public DefaultInkTraceFormat(InkInk ink) : base(ink)
        {
            AddChannel(new InkChannelDouble(ink).SetName(InkChannel.ChannelName.X));
            AddChannel(new InkChannelDouble(ink).SetName(InkChannel.ChannelName.Y));
            SetFinal();
        }
    }
}
