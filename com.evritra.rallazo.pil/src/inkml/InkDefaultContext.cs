using System.Xml.Linq;

namespace com.evritra.rallazo.pil.inkml
{
    /// <summary>
    /// The context registered under the fixed id "DefaultContext".
    /// </summary>
    internal class InkDefaultContext : InkContext {

        /**
         * InkDefaultContext
         */
        public InkDefaultContext() : base()
        {
        }

        /**
         * InkDefaultContext
         * @param ink The inkInk containing the InkDefaultContext
         */
        public InkDefaultContext(InkInk ink) : base(ink, "DefaultContext")
        {
        }

        /**
         * This is the default context.
         * @return true
         */
        internal bool IsDefaultContext() {
            return true;
        }

        /// <summary>
        /// Differs in case from ExportToInkML, so it does not override it and the inherited export
        /// still runs.
        /// </summary>
        internal void exportToInkML(XElement parent) {}
    }
}
