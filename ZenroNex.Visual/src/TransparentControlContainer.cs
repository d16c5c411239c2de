using System.Drawing;
using System.Windows.Forms;

namespace ZenroNex.Visual
{
    /// <summary>
    /// Paints a background image stretched over its client area, and the same image behind its
    /// transparent children (at any depth), so they appear drawn on it.
    /// </summary>
    public class TransparentControlContainer : Control, TransparentControlHost
    {
        private Image _image;
        public Image image
        {
            get { return _image; }
            set {
                _image = value;
                Invalidate(true);
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            paint_background(e.Graphics);
        }

        public void paint_child_background(Control c, PaintEventArgs e)
        {
            Point p = PointToClient(c.PointToScreen(Point.Empty));
            var state = e.Graphics.Save();
            e.Graphics.TranslateTransform(-p.X, -p.Y);
            paint_background(e.Graphics);
            e.Graphics.Restore(state);
        }

        private void paint_background(Graphics g)
        {
            using (Brush brush = new SolidBrush(BackColor))
                g.FillRectangle(brush, ClientRectangle);
            if (_image != null)
                g.DrawImage(_image, ClientRectangle);
        }
    }
}
