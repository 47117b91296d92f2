/*
 * A framework element that owns a visual collection and three renderers, each created with a
 * Zorder value. Clear passes the given canvas to every renderer's Clear.
 */
using System;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;


namespace com.evritra.writeanywhere.view
{
    public class WAVisualHost : FrameworkElement
    {
        private VisualCollection m_children;

        private InkRenderer m_inkRenderer;
        public InkRenderer InkRenderer
        {
            get { return m_inkRenderer; }
        }

        private DebugRenderer m_debugRenderer;
        public DebugRenderer DebugRenderer
        {
            get { return m_debugRenderer; }
        }

        private TextBoxRenderer m_textboxRenderer;
        public TextBoxRenderer TextboxRenderer
        {
            get { return m_textboxRenderer; }
        }

        public WAVisualHost()
        {
            // Passing this makes the element the visual parent of whatever is added to Children.
            // The two overrides below let WPF enumerate those visuals for layout and rendering.
            m_children = new VisualCollection(this);

            // Ink gets 4, Textbox 2 and DebugBox 1. Guidelines (3) is not used here.
            m_inkRenderer = new InkRenderer(Zorder.Ink);
            m_debugRenderer = new DebugRenderer(Zorder.DebugBox);
            m_textboxRenderer = new TextBoxRenderer(Zorder.Textbox);
        }

        public void Clear(WAInkCanvas canvas)
        {
            m_inkRenderer.Clear(canvas);
            m_debugRenderer.Clear(canvas);
            m_textboxRenderer.Clear(canvas);
        }

        protected override int VisualChildrenCount
        {
            get { return m_children.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            // Indexes outside 0 to Count-1 throw.
            if (index < 0 || index >= m_children.Count)
            {
                throw new ArgumentOutOfRangeException();
            }

            return m_children[index];
        }

        public VisualCollection Children
        {
            get { return m_children; }
        }
    }
}
