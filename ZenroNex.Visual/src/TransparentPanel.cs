/*
 * Lets child controls appear transparent: a child whose parent is a TransparentControlHost has
 * that parent paint its background. Each host forwards the request upward until the topmost host
 * fills the child's area with its own BackColor.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZenroNex.Visual
{
    public class TransparentPanel : UserControl, TransparentControlHost
    {
        private IContainer components;

        public TransparentPanel()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = SystemColors.Window;
            Name = "TransparentPanel";
            ResumeLayout(false);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            var h = Parent as TransparentControlHost;
            // Without a host parent the panel paints its background normally.
            if (h != null)
                h.paint_child_background(this, e);
            else
                base.OnPaintBackground(e);
        }

        public void paint_child_background(Control c, PaintEventArgs e)
        {
            var h = Parent as TransparentControlHost;
            if (h != null) {
                h.paint_child_background(c, e);
                return;
            }

            // The fill uses the child's client coordinates on the child's Graphics, clipped to the
            // repaint area when one is given; an empty result paints nothing.
            Rectangle r = c.ClientRectangle;
            if (!e.ClipRectangle.IsEmpty)
                r = Rectangle.Intersect(r, e.ClipRectangle);

            if (!r.IsEmpty) {
                using (Brush brush = new SolidBrush(BackColor))
                    e.Graphics.FillRectangle(brush, r);
            }
        }
    }
}
