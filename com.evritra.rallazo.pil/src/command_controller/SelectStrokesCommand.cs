using System.Collections.Generic;
using com.evritra.rallazo.pil.nodes;
using com.evritra.rallazo.pil.model;

namespace com.evritra.rallazo.pil.command_controller
{
    class SelectStrokesCommand : PageCommand
    {
        List<Node> m_selectNodes;

        public SelectStrokesCommand( List<Node> nodes ) : base()
        {
            // Copied into a new list, so later changes to the caller's list do not change what
            // this command selects.
            m_selectNodes = new List<Node>(nodes);
        }

        /// <summary>
        /// An empty selection skips the page call entirely.
        /// </summary>
        public void Execute(PageAccess _pageAccess)
        {
            if (m_selectNodes.Count > 0)
            {
                _pageAccess.SelectNodes(m_selectNodes);
            }
        }
    }
}
