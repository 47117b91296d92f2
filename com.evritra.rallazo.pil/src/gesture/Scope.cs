using System.Collections.Generic;
using com.evritra.rallazo.pil.nodes;

namespace com.evritra.rallazo.pil.gesture
{
    class Scope
    {
        /// <summary>
        /// Null when the list constructor is given null, since that constructor never assigns a
        /// fallback list.
        /// </summary>
        private List<Node> scopeNode;

        public Scope()
        {
            scopeNode = new List<Node>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Scope"/> class.
        /// </summary>
        /// <param name="node">The node.</param>
        public Scope(List<Node> node)
        {         
            // A null argument leaves scopeNode null, so AddNode, clear and getNodesAverageHeight
            // then throw; only NodeContained tolerates it.
            if (node != null)
            {
                // The caller's list is adopted by reference, so adding to the scope also adds to
                // that list.
                scopeNode = node;
            }
        }
        
        /// <summary>
        /// Adds the node.
        /// </summary>
        /// <param name="node">The node.</param>
        internal void AddNode(InkWord node)
        {
            scopeNode.Add(node);
        }
        
        /// <summary>
        /// Gets the nodes.
        /// </summary>
        /// <value>The nodes.</value>
        public List<com.evritra.rallazo.pil.nodes.Node> Nodes
        {
            get { return scopeNode; }
        }
        
        /// <summary>
        /// Gets a value indicating whether [node contained].
        /// </summary>
        /// <value><c>true</c> if [node contained]; otherwise, <c>false</c>.</value>
        public bool NodeContained
        {
            get
            {
                // Guards against the null left by the list constructor as well as an empty list.
                if (scopeNode != null && scopeNode.Count > 0)
                {
                    return true;
                }

                return false;
            }
        }
        
        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void clear()
        {
            scopeNode.Clear();
        }

        /// <summary>
        /// Gets the nodes average height.
        /// </summary>
        /// <returns></returns>
        internal float getNodesAverageHeight()
        {
            float nodesHeightTotal = 0.0f;
            foreach (Node item in scopeNode)
            {
                nodesHeightTotal += (float)item.GetBoundingRegion().getHeight();
            }
            // Float division, so an empty scope gives NaN rather than throwing. Example: heights
            // 10 and 20 give 15.
            return nodesHeightTotal / scopeNode.Count;
        }
    }
}
