// Stand-in for the ZedGraph chart library (ZedGraph.dll): ZedGraphControl, the window control that shows a GraphPane
// filling its client area.
using System.Drawing;
using System.Windows.Forms;

namespace ZedGraph
{
    public class ZedGraphControl : UserControl
    {
        private GraphPane graphPane = new GraphPane(new RectangleF(0, 0, 100, 100), string.Empty, string.Empty, string.Empty);

        public ZedGraphControl()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        public GraphPane GraphPane
        {
            get { return graphPane; }
            set { graphPane = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (graphPane != null) {
                graphPane.Rect = ClientRectangle;
                graphPane.Draw(e.Graphics);
            }
        }
    }
}
