using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace RobRunCN
{
    /// <summary>
    /// The window's flat, owner-drawn button. Accent makes it the lime main button.
    /// </summary>
    class FlatBtn : Control
    {
        public bool Accent { get; set; }

        public FlatBtn()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                     | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = Theme.Bg2;
            Font = Theme.UiFont(10.5f, FontStyle.Bold);
            Cursor = Cursors.Hand;
        }

        protected override void OnMouseEnter(EventArgs e) { Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { Invalidate(); base.OnMouseLeave(e); }
        protected override void OnEnabledChanged(EventArgs e) { Invalidate(); base.OnEnabledChanged(e); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Hover is read from the pointer itself, so a dialog that opens under the pointer
            // leaves no button stuck in its hover look.
            bool hover = ClientRectangle.Contains(PointToClient(MousePosition));
            Color fill, edge, fore;
            if (!Enabled)
            {
                fill = Theme.Card; edge = Theme.CardEdge; fore = Theme.Dim;
            }
            else if (Accent)
            {
                fill = hover ? ControlPaint.Light(Theme.Accent) : Theme.Accent;
                edge = fill;
                fore = Color.FromArgb(16, 20, 16);
            }
            else
            {
                fill = hover ? Theme.CardEdge : Theme.Card;
                edge = hover ? Theme.Accent : Theme.CardEdge;
                fore = Theme.Text;
            }
            using (GraphicsPath p = Theme.Round(new Rectangle(0, 0, Width - 1, Height - 1), 10))
            {
                using (SolidBrush b = new SolidBrush(fill)) g.FillPath(b, p);
                using (Pen pen = new Pen(edge)) g.DrawPath(pen, p);
            }
            Theme.DrawText(g, Text, Font, fore, ClientRectangle,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}
