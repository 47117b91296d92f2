/*
 * Keeps a page point given at construction and, when executed, passes it to the page access to
 * insert a paragraph there; the command holds no other state.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation.Collections;

using com.evritra.rallazo.pil.model;

namespace com.evritra.rallazo.pil.command_controller
{
    class InsertParagraphCommand : PageCommand
    {
        private Windows.Foundation.Point m_insertLocation;

        public InsertParagraphCommand(Windows.Foundation.Point location)
            : base()
        {
            m_insertLocation = location;
        }

        public void Execute (PageAccess _pageAccess)
        {
            _pageAccess.InsertParagraph(m_insertLocation);
        }
    }
}
