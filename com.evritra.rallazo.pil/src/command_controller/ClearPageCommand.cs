/*
 * Empties the whole page through the given PageAccess; the class holds no state of its own, so
 * nothing here keeps the cleared content.
 */
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;

namespace com.evritra.rallazo.pil.command_controller
{
    class ClearPageCommand : PageCommand
    {
        public ClearPageCommand()
        {
        }

        public void Execute(PageAccess _pageAccess)
        {
            _pageAccess.Clear();
        }

    }
}
