/*
 * Base for point mappings between trace formats, read and written as mapping elements whose type
 * attribute selects the subclass. MappingFactory picks the identity mapping when the attribute
 * says so and the unknown mapping otherwise, then lets the new object read the node. ExportToInkML
 * writes the type back along the same two-way split.
 */
using System.Xml.Linq;

namespace com.evritra.rallazo.pil.inkml
{
    /// <summary>
    /// Maps points of a source trace format onto a target format (and back when invertible).
    /// </summary>
    internal abstract class InkMapping : InkUniqueElement
    {
        private static readonly string INKML_NAME = "mapping";
        private static readonly string INKML_ATTR_TYPE = "type";
        private static readonly string TYPE_IDENTITY = "identity";
        private static readonly string TYPE_UNKNOWN = "unknown";

        internal enum Type { UNKOWN, IDENTITY }

        public InkMapping() : base()
        {
        }

        public InkMapping(InkInk ink) : base(ink)
        {
        }

        internal abstract Type GetType();

        internal abstract bool IsInvertible();

        internal abstract void Transform(double[,] sourcePoints, double[,] points, InkTraceFormat sourceFormat, InkTraceFormat targetFormat);

        internal abstract void BackTransform(double[,] sourcePoints, double[,] points, InkTraceFormat canvasFormat, InkTraceFormat sourceFormat);

        internal override void BuildFromXMLNode(XElement node)
        {
            base.BuildFromXMLNode(node);
        }

        internal override void ExportToInkML(XElement parent)
        {
            XElement node = new XElement(parent.Name.Namespace + INKML_NAME);
            // Only the two names are written, so any type other than IDENTITY, including UNKOWN,
            // goes out as unknown, and reading it back through MappingFactory yields the same
            // subclass.
            node.SetAttributeValue(INKML_ATTR_TYPE, GetType() == Type.IDENTITY ? TYPE_IDENTITY : TYPE_UNKNOWN);
            base.ExportToInkML(node);
            parent.Add(node);
        }

        /// <summary>
        /// Builds the mapping a mapping element describes; a type other than identity maps
        /// channels by name (unknown mapping).
        /// </summary>
        internal static InkMapping MappingFactory(InkInk ink, XElement node)
        {
            XAttribute type = node.Attribute(INKML_ATTR_TYPE);
            // A missing attribute, or any value but identity, yields the unknown mapping; the
            // comparison is exact, so Identity with a capital letter does not match.
            InkMapping mapping = (type != null && type.Value == TYPE_IDENTITY) ? new InkIdentityMapping(ink) : new InkUnknownMapping(ink);
            mapping.BuildFromXMLNode(node);
            return mapping;
        }

        internal static string GetInkmlName()
        {
            return INKML_NAME;
        }
    }
}
