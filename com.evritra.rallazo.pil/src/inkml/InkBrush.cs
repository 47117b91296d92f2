using System.Xml;
using System.Xml.Linq;

namespace com.evritra.rallazo.pil.inkml
{
    /// <summary>
    /// A brush keeps its color, width and flags as annotations keyed by fixed names.
    /// </summary>
    internal class InkBrush : InkAnnotatedElement
    {
        private static readonly string INKML_NAME = "brush";
        private static readonly string ID_PREFIX = "brush";

        private static readonly string COLOR = "color";
        private static readonly string WIDTH = "width";
        private static readonly string PROPERTY = "property";
        private static readonly string IGNORE_PRESSURE = "ignorePressure";
        private static readonly string FIT_TO_CURVE = "fitToCurve";

        /**
         * InkBrush
         */
        public InkBrush() : base()
        {
        }

        /**
         * InkBrush
         * @param ink The InkInkInterface in which the element is defined
         * @param id The id of the brush
         */
        public InkBrush(InkInk ink, string id) : base(ink, id)
        {
        }

        /**
         * InkBrush
         * @param ink The InkInkInterface in which the element is defined
         */
        public InkBrush(InkInk ink) : base(ink)
        {
        }

        /**
         * Gets the color of the brush.
         * @return The annotation value for key "color"
         */
        internal string GetColor()
        {
            return GetAnnotation(COLOR);
        }

        /**
         * Gets the width of the brush.
         * @return The annotation value for key "width"
         */
        internal string GetWidth()
        {
            return GetAnnotation(WIDTH);
        }

        /**
         * Gets the property of the brush.
         * @return The annotation value for key "property"
         */
        internal string GetProperty()
        {
            return GetAnnotation(PROPERTY);
        }

        /**
         * Gets the ignorePressure of the brush, if the pressure channel of the ink must be ignored.
         * @return The annotation value for key "ignorePressure"
         */
        internal string GetIgnorePressure()
        {
            return GetAnnotation(IGNORE_PRESSURE);
        }

        /**
         * Gets the value of the brush for the attribute "fitToCurve", if the ink node should be smoothed
         * @return The annotation for key "fitToCurve"
         */
        internal string GetFitToCurve()
        {
            return GetAnnotation(FIT_TO_CURVE);
        }

        internal override void ExportToInkML(XElement parent)
        {
            XNamespace ns = parent.Name.Namespace;
            // The id is set here and again by the base export; when no id exists, XAttribute with
            // a null value throws.
            XElement node = new XElement(ns + INKML_NAME, "", new XAttribute(XNamespace.Xml + "id", GetId()));
            // Annotations are added as children of the new brush element, not of the parent.
            base.ExportToInkML(node);

            parent.Add(node);
        }

        internal override void BuildFromXMLNode(XElement node)
        {
            // Ids and annotations are loaded by the base class; a brush has no attributes of its
            // own.
            base.BuildFromXMLNode(node);
        }

        internal static string GetInkmlName()
        {
            return INKML_NAME;
        }

        /**
         * @return The string   brush color
         */
        internal static string GetInkmlBrushColor()
        {
            return COLOR;
        }

        /**
         * @return The string brush width
         */
        internal static string GetInkmlBrushWidth()
        {
            return WIDTH;
        }

        /**
         * @return The string brush property
         */
        internal static string GetInkmlBrushProperty()
        {
            return PROPERTY;
        }

        /**
         * @return The string brush ignorePressure
         */
        internal static string GetInkmlBrushIgnorePressure()
        {
            return IGNORE_PRESSURE;
        }

        /**
         * @return The string brush fitToCurve
         */
        internal static string GetInkmlBrushFitToCurve()
        {
            return FIT_TO_CURVE;
        }

        /**
         * @return The string brush
         */
        internal static string GetInkmlBrushIdPrefiX()
        {
            return ID_PREFIX;
        }
    }
}
