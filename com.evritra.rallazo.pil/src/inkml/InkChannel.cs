using System;
using System.Xml.Linq;

namespace com.evritra.rallazo.pil.inkml
{
    /**
     * InkChannel represents a single channel in the traceFormat.
     */
    internal abstract class InkChannel : InkUniqueElement
    {
        private static readonly string INKML_NAME = "channel";
        private static readonly string INKML_ATTR_NAME = "name";
        private static readonly string INKML_ATTR_TYPE = "type";
        private static readonly string INKML_ATTR_UNITS = "units";

        private string m_units;
        private bool m_intermittent;
        private bool m_isFinal;
        private ChannelName m_name;

        public enum ChannelName { X, Y, F, T }
        public enum Type { INTEGER, DECIMAL, DOUBLE, BOOLEAN }

        public InkChannel()
        {
        }

        public InkChannel(InkInk ink) : base(ink)
        {
        }

        /**
         * Creates a InkChannel at node and adds it to the ink
         * @param ink The named context
         * @param node A xml channel node, eg. <channel name="X" type="integer" units="mm"/>
         * @return The channel
         */
        internal static InkChannel ChannelFactory(InkInk ink, XElement node)
        {
            // Type names match case-insensitively; a missing or unknown type falls back to a
            // decimal channel.
            if (node.Attribute(INKML_ATTR_TYPE) != null)
            {
                string name = node.Attribute(INKML_ATTR_TYPE).Value;

                foreach (Type t in Enum.GetValues(typeof(Type)))
                {
                    if (name.Equals(t.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        InkChannel c = InkChannel.ChannelFactory(t, ink);
                        c.BuildFromXMLNode(node);

                        return c;
                    }
                }
            }

            InkChannel d = InkChannel.ChannelFactory(Type.DECIMAL, ink);
            d.BuildFromXMLNode(node);

            return d;
        }

        /**
         * Returns the name of the channel
         * @return The channel name
         */
        internal ChannelName GetName()
        {
            return m_name;
        }

        /**
         * Sets the name of the channel, each TraceFormat can have at most 1 channel of each channel name
         * @param name The ChannelName
         * @return
         */
        internal InkChannel SetName(ChannelName name)
        {
            // A channel marked final keeps its name for good.
            if (IsFinal())
            {
                throw new Exception("The name of channel can not be changed any more if it set to final");
            }

            m_name = name;
            return this;
        }

        internal abstract Type GetType();

        /**
         * Returns the units of the channel, eg. 'mm'
         * @return The units
         */
        internal string GetUnits()
        {
            return m_units;
        }

        /**
         * Sets the units of the channel
         * @param units the new unit
         */
        internal void SetUnits(string units)
        {
            m_units = units;
        }

        internal abstract Formatter FormatterFactory();

        /**
         * Returns maximum for intermittent channels is true
         * @return
         */
        internal bool IsIntermittent()
        {
            return m_intermittent;
        }

        internal override void BuildFromXMLNode(XElement node)
        {
            base.BuildFromXMLNode(node);

            if (node.Attribute(INKML_ATTR_NAME) != null)
            {
                // Enum.Parse throws for names outside X, Y, F and T, so the check below is never
                // reached with an unknown name.
                m_name = (ChannelName) Enum.Parse(typeof(ChannelName), node.Attribute(INKML_ATTR_NAME).Value);

                if (m_name.ToString() == null)
                {
                    throw new Exception("A channel has the unsupported name '" + node.Attribute(INKML_ATTR_NAME).Value + "'");
                }
            }

            if (node.Attribute(INKML_ATTR_UNITS) != null)
            {
                m_units = node.Attribute(INKML_ATTR_UNITS).Value;
            }
        }

        internal override void ExportToInkML(XElement tf)
        {
            XNamespace ns = tf.Name.Namespace;
            XElement node = new XElement(ns + INKML_NAME);
            node.SetAttributeValue(INKML_ATTR_NAME, GetName().ToString());

            // Decimal is the default type, so its type attribute is omitted on export.
            if (GetType() != Type.DECIMAL)
            {
                node.SetAttributeValue(INKML_ATTR_TYPE, GetType().ToString().ToLower());
            }

            if (GetUnits() != null)
            {
                node.SetAttributeValue(INKML_ATTR_UNITS, m_units);
            }

            tf.Add(node);
        }

        /**
         * Clones this object creating an identical content.
         *
         * @param ink
         * @return
         */
        internal InkChannel Clone(InkInk ink)
        {
            try
            {
                // The copy takes type, name and units only; id and intermittent flag are not
                // copied. Any failure yields null.
                InkChannel channel = ChannelFactory(GetType(), ink);
                channel.SetName(GetName());
                channel.SetUnits(GetUnits());

                return channel;
            }
            catch (Exception)
            {}

            return null;
        }

        internal void SetFinal()
        {
            m_isFinal = true;
        }

        private static InkChannel ChannelFactory(Type channelType, InkInk ink)
        {
            switch (channelType)
            {
                case Type.INTEGER :
                    return new InkChannelInteger(ink);

                default :
                    return new InkChannelDouble(ink);
            }
        }

        private bool IsFinal()
        {
            return m_isFinal;
        }

        internal static string GetInkmlName()
        {
            return INKML_NAME;
        }
    }
}
