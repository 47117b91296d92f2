using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;

namespace com.evritra.rallazo.pil.inkml
{
    /// <summary>
    /// The ordered channels of a trace, e.g. X Y F T; each channel name stands at most once.
    /// </summary>
    internal class InkTraceFormat : InkUniqueElement, IEnumerable<InkChannel>
    {
        private static readonly string INKML_NAME = "traceFormat";
        private static readonly string ID_PREFIX = "tf";

        private List<InkChannel> m_channels = new List<InkChannel>();
        private bool m_final;

        public InkTraceFormat(InkInk ink) : base(ink)
        {
        }

        internal int GetChannelCount()
        {
            return m_channels.Count;
        }

        /// <summary>
        /// The column of the named channel, or -1 when the format has no such channel.
        /// </summary>
        internal int IndexOf(InkChannel.ChannelName name)
        {
            return m_channels.FindIndex(c => c.GetName() == name);
        }

        internal Dictionary<InkChannel.ChannelName, int> GetIndex()
        {
            Dictionary<InkChannel.ChannelName, int> index = new Dictionary<InkChannel.ChannelName, int>();
            for (int i = 0; i < m_channels.Count; i++)
            {
                index[m_channels[i].GetName()] = i;
            }
            return index;
        }

        internal bool ContainsChannel(InkChannel.ChannelName name)
        {
            return IndexOf(name) >= 0;
        }

        internal void AddChannel(InkChannel channel)
        {
            if (m_final)
            {
                throw new Exception("A final traceFormat takes no more channels");
            }
            if (ContainsChannel(channel.GetName()))
            {
                throw new Exception("The traceFormat already has a channel " + channel.GetName());
            }
            m_channels.Add(channel);
        }

        /// <summary>
        /// Freezes the channel list and the channels' names.
        /// </summary>
        internal void SetFinal()
        {
            m_final = true;
            foreach (InkChannel channel in m_channels)
            {
                channel.SetFinal();
            }
        }

        /// <summary>
        /// A copy with cloned channels and no id, not final.
        /// </summary>
        internal InkTraceFormat Clone(InkInk ink)
        {
            InkTraceFormat format = new InkTraceFormat(ink);
            foreach (InkChannel channel in m_channels)
            {
                format.AddChannel(channel.Clone(ink));
            }
            return format;
        }

        internal override void BuildFromXMLNode(XElement node)
        {
            base.BuildFromXMLNode(node);
            foreach (XElement child in node.Elements())
            {
                if (child.Name.LocalName == InkChannel.GetInkmlName())
                {
                    AddChannel(InkChannel.ChannelFactory(GetInk(), child));
                }
            }
        }

        internal override void ExportToInkML(XElement parent)
        {
            // An inline format is found again by its id on load, so it always gets one.
            GetIdNow(ID_PREFIX);
            XElement node = new XElement(parent.Name.Namespace + INKML_NAME);
            base.ExportToInkML(node);
            foreach (InkChannel channel in m_channels)
            {
                channel.ExportToInkML(node);
            }
            parent.Add(node);
        }

        public IEnumerator<InkChannel> GetEnumerator()
        {
            return m_channels.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal static InkTraceFormat GetDefaultTraceFormat(InkInk ink)
        {
            return new DefaultInkTraceFormat(ink);
        }

        internal static string GetInkmlName()
        {
            return INKML_NAME;
        }
    }
}
