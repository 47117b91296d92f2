/*
 * Builds and runs the delete action for a gesture. The factory wraps each packet in a
 * DeleteHandler. Execute first calls OnDelete on the gesture's own strokes. It then groups the ink
 * words in the gesture's scope by their oldest ancestor layout, calls OnDelete on each word's
 * strokes, and removes the words from that layout. Any layout left empty is removed as a root
 * node, and finally every node on the page is deselected.
 */
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.gesture;
using com.evritra.rallazo.pil.nodes;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace com.evritra.rallazo.pil.command_controller
{
    class DeleteHandlerFactory : InkCommandFactory
    {
        public override InkCommandHandler GetHandler(GesturePacket p)
        {
            return new DeleteHandler(p);
        }
    }

    class DeleteHandler : InkCommandHandler
    {
        public DeleteHandler(GesturePacket p)
            : base(p)
        {
        }

        public override async Task Execute(PageAccess m_pageAccess)
        {
            // OnDelete runs for each stroke child of the gesture ink itself, not only for the
            // strokes of the words it covers.
            foreach (var child in m_gesture.GetChildren())
            {
                if (child is StrokeNode)
                {
                    ((StrokeNode)child).OnDelete();
                }
            }
            
            // all ink words that should be deleted
            Dictionary<NodeLayout, List<InkWord>> mapNodeLayoutToRemovedWords = new Dictionary<NodeLayout, List<InkWord>>();

           
            // Words whose oldest ancestor is not a NodeLayout are skipped and stay on the page.
            // Example: three words in scope, two under layout A and one under B, give A→[w1,w2]
            // and B→[w3].
            foreach (var t in this.m_scope.Nodes)
            {
                if (t is InkWord)
                {
                    var oldestA = t.OldestAncestor();
                    if (oldestA is NodeLayout)
                    {
                        NodeLayout v = (NodeLayout)oldestA;
                        if (mapNodeLayoutToRemovedWords.ContainsKey(v))
                        {
                            List<InkWord> iwl = null;
                            mapNodeLayoutToRemovedWords.TryGetValue(v, out iwl);
                            iwl.Add((InkWord)t);
                        }
                        else //create new entry in dictionary and push 
                        {
                            var iwl = new List<InkWord>();
                            iwl.Add((InkWord)t);
                            mapNodeLayoutToRemovedWords.Add(v, iwl);
                        }
                    }
                }
            }

            // Removal is batched by layout, so removeWords gets every affected word of that layout
            // in a single call.
            foreach (var NodeLayout in mapNodeLayoutToRemovedWords.Keys)
            {
                List<InkWord> currIwl;
                mapNodeLayoutToRemovedWords.TryGetValue(NodeLayout, out currIwl);

                foreach (InkWord word in currIwl)
                {  
                    foreach (var n in word.GetChildren())
                    {
                        if (n is StrokeNode)
                        {
                            ((StrokeNode)n).OnDelete();
                        }
                    }
                }

                NodeLayout.removeWords(currIwl);
                // A layout left with no children is detached from the page; a layout that still
                // has other children stays.
                if (NodeLayout.HasNoChildren())
                {
                    m_pageAccess.RemoveRootNode(NodeLayout);
                }
            }
            //After Deletion
            m_pageAccess.DeselectAllNodes();
        }

        public override async Task Undo(PageAccess page)
        {
            return;
        }
    }
}
