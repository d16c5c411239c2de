/*
 * Label control that draws its text in up to three layers with pixel offsets: highlight at (0,0),
 * shadow at (2,2), then the fore color at (1,1). A layer whose color equals Color.Transparent is
 * skipped. Background painting goes to a TransparentControlHost parent when there is one and to
 * the default otherwise. The three style setters invalidate the control so a change repaints.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZenroNex.Visual
{
	public class TransparentLabel : Control
	{
		private StringAlignment _string_align;		
		private Color _shadow_color;
		private Color _highlight_color;
		private System.ComponentModel.IContainer components;

		public StringAlignment string_align
		{
			get
			{
				return this._string_align;
			}
			set
			{
				this._string_align = value;
				this.Invalidate();
			}
		}

		public Color shadow_color
		{
			get
			{
				return this._shadow_color;
			}
			set
			{
				this._shadow_color = value;
				this.Invalidate();
			}
		}

		public Color highlight_color
		{
			get
			{
				return this._highlight_color;
			}
			set
			{
				this._highlight_color = value;
				this.Invalidate();
			}
		}

		public TransparentLabel()
		{
			this.InitializeComponent();
			this._string_align = StringAlignment.Near;
			this._shadow_color = Color.Transparent;
			this._highlight_color = Color.Transparent;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			// An empty clip rectangle means drawing with the Graphics as given, with no extra
			// clip.
			if (e.ClipRectangle.IsEmpty)
			{
				this.paint_layers(g);
				return;
			}
			// The previous clip is saved and put back once the layers are drawn, and the temporary
			// region is disposed in all cases.
			Region clip = g.Clip;
			Region region = new Region(e.ClipRectangle);

			try
			{
				g.Clip = region;
				this.paint_layers(g);
				g.Clip = clip;
			}
			finally
			{
				if (region != null) region.Dispose();
			}
		}

		private void paint_layers(Graphics g)
		{
			using (StringFormat format = new StringFormat())
			{
				format.Alignment = this.string_align;
				// Later layers cover earlier ones, so the fore-color text ends on top of the
				// shadow and highlight.
				this.paint_text(g, 0, 0, this.highlight_color, format);
				this.paint_text(g, 2, 2, this.shadow_color, format);
				this.paint_text(g, 1, 1, this.ForeColor, format);
			}
		}

		private void paint_text(Graphics g, int dx, int dy, Color c, StringFormat f)
		{
			if (c != Color.Transparent)
			{
				// Each layer uses the full client rectangle shifted by dx,dy, so alignment is the
				// same for all three.
				RectangleF layoutRectangle = new RectangleF(this.ClientRectangle.X + dx, this.ClientRectangle.Y + dy, this.ClientRectangle.Width, this.ClientRectangle.Height);
				using (Brush b = new SolidBrush(c))
				{
					g.DrawString(this.Text, this.Font, b, layoutRectangle, f);
				}
			}
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			TransparentControlHost h = this.Parent as TransparentControlHost;
			if (h != null)
			{
				h.paint_child_background(this, e);
				return;
			}
			base.OnPaintBackground(e);
		}

		protected override void OnTextChanged(EventArgs e)
		{
			this.Invalidate();
			base.OnTextChanged(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
	}
}
