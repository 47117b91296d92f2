/*
 * Keeps a list of ink canvases and a reference to one of them as the active canvas. The
 * constructor creates the first canvas from the controller and stroke builder and makes it active.
 * ClearAll, which Dispose calls, disposes each listed canvas and then empties the list.
 */
using System;
using System.Collections.Generic;

namespace com.evritra.writeanywhere.view
{
    public class WAInkCanvasGroup : IDisposable
    {
        private bool _disposed = false;

        private List<WAInkCanvas> m_canvaslist = new List<WAInkCanvas>();
        private WAInkCanvas m_activeCanvas;

        /// <summary>
        /// The group starts with one canvas on the given controller and stroke builder, and that
        /// canvas is the active one.
        /// </summary>
        public WAInkCanvasGroup(com.evritra.rallazo.pil.controller_engine.PageController controller, com.evritra.rallazo.pil.model.StrokeBuilder strokebuilder)
        {
            m_activeCanvas = new WAInkCanvas(controller, strokebuilder);
            m_canvaslist.Add(m_activeCanvas);
        }
        ~WAInkCanvasGroup()
        {
            Dispose(false);
        }

        /// <summary>
        /// Duplicates are not checked. A canvas listed twice is disposed twice by ClearAll, and the
        /// second call does nothing.
        /// </summary>
        public void Add(WAInkCanvas canvas)
        {
            m_canvaslist.Add(canvas);
        }

        /// <summary>
        /// Removing a canvas does not dispose it, so it stays registered with its controller.
        /// </summary>
        public void Remove(WAInkCanvas canvas)
        {
            m_canvaslist.Remove(canvas);
        }

        /// <summary>
        /// Returns the live list, so the caller's changes alter the group.
        /// </summary>
        public List<WAInkCanvas> GetWAInkCanvasList()
        {
            return m_canvaslist;
        }

        public int CanvasCount()
        {
            return m_canvaslist.Count;
        }

        public WAInkCanvas ActiveCanvas
        {
            get
            {
                return m_activeCanvas;
            }

            // The value does not have to be in the list, and ClearAll leaves this pointing at a
            // disposed canvas.
            set
            {
                m_activeCanvas = value;
            }
        }

        public void ClearAll()
        {
            if(m_canvaslist != null)
            {
                foreach (WAInkCanvas canvas in m_canvaslist)
                {
                    canvas.Dispose();
                }
                m_canvaslist.Clear();
            }
        }

        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer passes false, which skips ClearAll, so only an explicit Dispose disposes
        /// the canvases.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
                ClearAll();
            // Indicate that the instance has been disposed.
            _disposed = true;
        }
        
    }
}
