/*
 * Forwards page change notifications to every registered observer, on the SynchronizationContext
 * that observer was registered with. Add, update, remove and clear notifications are posted to
 * that context, and delivered directly on the calling thread when the context is null.
 * SetPageComplete, PageLocked and PageUnLocked always call observers directly and ignore any
 * context. The list fixes the order of notification and the dictionary maps each observer to its
 * context; registration and removal keep the two in step. Posted notifications run later, so the
 * method can return before observers have handled them.
 */
using com.evritra.rallazo.pil.nodes;
using System;
using System.Collections.Generic;
using System.Threading;
using com.evritra.rallazo.pil.model;

namespace com.evritra.rallazo.pil.controller_engine
{
    /// <summary>
    /// The class is to implement the observer pattern, to enable the notification sending rom PageCommandController to Render Module
    /// </summary>
    public class MsgToViewThread : PageUpdateObserver
    {
        /// <summary>
        /// Registration order, which is also the order in which observers are notified.
        /// </summary>
        List<PageUpdateObserver> m_pageUpdateObserver = new List<PageUpdateObserver>();

        Dictionary<PageUpdateObserver, SynchronizationContext> m_dict = new Dictionary<PageUpdateObserver, SynchronizationContext>();

        public void RegUpdateObserver(PageUpdateObserver observer, SynchronizationContext context)
        {
            // A repeat registration is ignored and keeps the first context; without this check
            // Dictionary.Add would throw on the duplicate key.
            if(!m_pageUpdateObserver.Contains(observer))
            { m_pageUpdateObserver.Add(observer); m_dict.Add(observer, context); }
        }

        public void UnRegisterObserver(PageUpdateObserver observer)
        {
            // Unregistering an observer that was never registered does nothing.
            if (m_dict.ContainsKey(observer))
            { m_pageUpdateObserver.Remove(observer); m_dict.Remove(observer); }
        }

        public void NodeUpdated(List<Node> nodelist)
        {
            foreach (PageUpdateObserver observer in m_pageUpdateObserver)
            {
				// A registered null context makes TryGetValue yield null, which selects the direct
				// call below.
				SynchronizationContext context = null; m_dict.TryGetValue(observer, out context);
				if (context != null)
				{
					// The lambda captures nodelist itself, so changes made to that list before the
					// posted call runs are visible to the observer.
					context.Post((o) =>
					{
						observer.NodeUpdated(nodelist);
					}, null);
				}
				else
				{
                	observer.NodeUpdated(nodelist);
				}

            }
        }

        public void UpdateGraphic(Node node)
        {
            List<Node> ns = new List<Node>(); ns.Add(node);
            if(ns.Count>0)NodeUpdated(ns);
        }

        public void NodeAdded(List<Node> nodelist)
        {
            foreach (PageUpdateObserver observer in m_pageUpdateObserver)
            {
				SynchronizationContext context = null; m_dict.TryGetValue(observer, out context);
				if (context != null)
				{
					context.Post((o) =>
					{
						observer.NodeAdded(nodelist);
					}, null);
				}
				else
				{
                	observer.NodeAdded(nodelist);
				}

            }
        }

        public void AddGraphic(Node node)
        {
            List<Node> ns = new List<Node>(); ns.Add(node);
            NodeAdded(ns);
        }

        public void NodeRemoved(List<Node> nodelist)
        {
            foreach (PageUpdateObserver observer in m_pageUpdateObserver)
            {
				SynchronizationContext context = null; m_dict.TryGetValue(observer, out context);
				if (context != null)
				{
					context.Post((o) =>
					{
						observer.NodeRemoved(nodelist);
					}, null);
				}
				else if (Settings.GetInstance().DoesNotHaveLeadingQuote)
				{
                	observer.NodeRemoved(nodelist);
				}
            }
        }

        public void RemoveGraphic(Node node)
        {
            List<Node> ns = new List<Node>(); ns.Add(node);
            // When the setting is false, nothing is forwarded, so no observer is notified,
            // including those with a context.
            if(ns.Count>0 && Settings.GetInstance().DoesNotHaveLeadingQuote)NodeRemoved(ns);
        }
        /// <summary>
        /// Nothing is awaited here, so the loop runs to completion before the call returns.
        /// </summary>
        public async void PageCleared()
        {
            foreach (PageUpdateObserver observer in m_pageUpdateObserver)
            {
				SynchronizationContext context = null; m_dict.TryGetValue(observer, out context);
				if (context != null)
				{
					context.Post(o =>
					{
						observer.PageCleared();
					}, null);
				}
				else
				{
					observer.PageCleared();
				}
            }
        }

        public void SetPageComplete()
        {
            foreach (PageUpdateObserver observer in m_pageUpdateObserver)
            {
                // Runs on the caller's thread even for observers that were registered with a
                // context.
                observer.SetPageComplete();
            }
        }

        public void PageLocked()
        {
            foreach (PageUpdateObserver observer in m_pageUpdateObserver)
            {
                observer.PageLocked();
            }
        }

        public void PageUnLocked()
        {
            foreach (PageUpdateObserver observer in m_pageUpdateObserver)
            {
                observer.PageUnLocked();
            }
        }
    }
}
