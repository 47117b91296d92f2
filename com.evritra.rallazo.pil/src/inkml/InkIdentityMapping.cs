namespace com.evritra.rallazo.pil.inkml
{
    /// <summary>
    /// Source and target hold the same channels: each value is copied to the column of its
    /// channel, as the unknown mapping does.
    /// </summary>
    internal class InkIdentityMapping : InkUnknownMapping
    {
        public InkIdentityMapping(InkInk ink) : base(ink)
        {
        }

        internal override InkMapping.Type GetType()
        {
            return InkMapping.Type.IDENTITY;
        }
    }
}
