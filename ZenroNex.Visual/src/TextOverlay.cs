/*
 * Draws a block of text lines as an overlay. Text is trimmed, CRLF breaks become LF, and it is
 * split into lines. A real change marks the overlay dirty and raises invalidated. get_size
 * measures only when dirty, caching each line's size and the total. paint relies on that cache to
 * place each line within the block width and skips lines outside the clip.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenroNex.Visual
{
	public class TextOverlay : OverlayBase
	{
		private Font font;
		private Color color;
		private HorizontalAlignment align;
		/// <summary>
		/// Null means no text: paint draws nothing and the measured size is margin x 0.
		/// </summary>
		private string[] lines;
		private Size[] line_sizes;
		private Size size;
		private bool dirty;
		public const int MARGIN_LORES = 1;
		private int margin;

		public TextOverlay(Font font, Color color, HorizontalAlignment align, string text) : base()
		{
			this.font = font;
			this.color = color;
			this.align = align;
			this.dirty = false;

			this.margin = Device.Dpi.scale_lores_metric(MARGIN_LORES);

			this.parse_text(text);
		}

		public string text
		{
			get
			{
				return this.lines == null ? null : String.Join("\r\n", this.lines);
			}
			set
			{
				this.parse_text(value);
			}
		}

		private void parse_text(string s)
		{
			if (s != null)
			{
				string normalized = this.normalize(s);
				// Comparing normalized forms means text that differs only in surrounding
				// whitespace or CRLF versus LF keeps the old lines and sizes.
				if (normalized != this.normalize(this.text))
				{
					this.lines = normalized.Split('\n');		
					this.line_sizes = new Size[this.lines.Length];
					this.dirty = true;
				}
			}
			else
			{
				if (this.lines != null)
				{
					this.lines = null;
					this.line_sizes = null;
					this.dirty = true;
				}
			}

			// dirty is cleared only by get_size, so setting the same text again before the next
			// measure still raises invalidated.
			if (this.dirty) this.on_invalidated();
		}

		private string normalize(string s)
		{
			return s == null ? null : s.Trim().Replace("\r\n", "\n");
		}

		protected virtual Size measure(Graphics g)
		{
			int w = 0; int h = 0;
			if (this.lines != null)
			{
				for (int i = 0; i < this.lines.Length; i++)
				{
					SizeF rawsize = g.MeasureString(this.lines[i], this.font);
					// Rounding up keeps text from being clipped, e.g. a width of 42.3 becomes 43.
					Size size = new Size((int)Math.Ceiling(rawsize.Width), (int)Math.Ceiling(rawsize.Height));
					this.line_sizes[i] = size;
					h += size.Height;
					if (size.Width > w) w = size.Width;
				}
			}
			// The margin is added once, to the width only; left alignment indents by it and right
			// alignment keeps it clear at the right edge.
			return new Size(w + this.margin, h);
		}

		public override void paint(Graphics g, Point origin, Rectangle clip)
		{
			if (this.lines != null)
			{
				// Calling get_size here fills line_sizes and size, which paint_lines reads.
				Size size = this.get_size(g);
				Rectangle rIntersect = new Rectangle(origin.X, origin.Y, size.Width, size.Height);
				if (rIntersect.IntersectsWith(clip))
				{
					this.paint_text(g, origin, clip);
				}
			}
		}

		protected virtual void paint_text(Graphics g, Point p, Rectangle clip)
		{
			this.paint_lines(g, p.X, p.Y, this.color, clip);
		}

		protected virtual void paint_lines(Graphics g, int x, int y, Color c, Rectangle clip)
		{
			int yy = y;
			using (Brush b = new SolidBrush(c))
			{
				for (int i = 0; i < this.lines.Length; i++)
				{
					Size rsize = this.line_sizes[i];
					int xx;
					
					switch (this.align)
					{
						case HorizontalAlignment.Center:
							// Example: block width 100 and line width 40 put the line at x+30.
							xx = x + (this.size.Width - rsize.Width) / 2;
							break;
						case HorizontalAlignment.Right:
							// With the same numbers and a margin of 1, the line starts at x+59.
							xx = x + this.size.Width - rsize.Width - this.margin;
							break;
						case HorizontalAlignment.Left:
						default:
							xx = x + this.margin;
							break;
					}

					Rectangle rIntersect = new Rectangle(xx, yy, rsize.Width, rsize.Height);
					if (rIntersect.IntersectsWith(clip))
					{
						g.DrawString(this.lines[i], this.font, b, rIntersect.X, rIntersect.Y);
					}
					
					yy += rsize.Height;
				}
			}
		}
		
		public override Size get_size(Graphics g)
		{
			if (this.dirty)
			{
				this.size = this.measure(g);
				this.dirty = false;
			}
			return this.size;
		}
	}
}
