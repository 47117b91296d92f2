/*
 * Replaces the page's copy set with the current selection. It clears earlier copies first, then
 * copies each selected node.
 */
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;

using System.Collections.Generic;


namespace com.evritra.rallazo.pil.command_controller
{
    class CopySelectedCommand : PageCommand
    {
        public CopySelectedCommand()
        {
        }

        public void Execute(PageAccess _pageAccess)
        {
            _pageAccess.DecopyAllNodes();     


            // Loops over a snapshot of the selection rather than over the collection the page
            // returns.
            List<Node> slist = new
                List<Node>(_pageAccess.GetSelectedNodes());
            foreach (Node n in slist)
                _pageAccess.CopyNode(n);
        }
    }
}
