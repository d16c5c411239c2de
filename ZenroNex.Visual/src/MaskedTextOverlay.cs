using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenroNex.Visual
{
	/// <summary>
	/// One copy of the text drawn under the real one, shifted by dx, dy in the mask colour.
	/// </summary>
	public class MaskInfo
	{
		public const int OUTLINE_LORES = 1;

		public readonly int dx;
		public readonly int dy;
		public readonly Color color;

		public MaskInfo(int dx, int dy, Color color)
		{
			this.dx = dx;
			this.dy = dy;
			this.color = color;
		}

		public static MaskInfo[] outline_masks()
		{
			return outline_masks(Color.Black);
		}

		/// <summary>
		/// The eight neighbours one (DPI-scaled) pixel away, which outline the text.
		/// </summary>
		public static MaskInfo[] outline_masks(Color mask_color)
		{
			int d = Device.Dpi.scale_lores_metric(OUTLINE_LORES);
			MaskInfo[] masks = new MaskInfo[8];
			int i = 0;
			for (int y = -d; y <= d; y += d)
				for (int x = -d; x <= d; x += d)
					if (x != 0 || y != 0)
						masks[i++] = new MaskInfo(x, y, mask_color);
			return masks;
		}
	}

	/// <summary>
	/// Text drawn over its masks so it stays readable on any background.
	/// </summary>
	public class MaskedTextOverlay : TextOverlay
	{
		private MaskInfo[] masks;
		private int extent;

		public MaskedTextOverlay(Font font, Color color, HorizontalAlignment align, string text, MaskInfo[] masks)
			: base(font, color, align, text)
		{
			this.masks = masks;
			this.extent = 0;
			foreach (MaskInfo m in masks)
				this.extent = Math.Max(this.extent, Math.Max(Math.Abs(m.dx), Math.Abs(m.dy)));
		}

		/// <summary>
		/// The text margin already leaves room on one side; the masks need the other side and
		/// above and below.
		/// </summary>
		protected override Size measure(Graphics g)
		{
			Size s = base.measure(g);
			return new Size(s.Width + this.extent, s.Height + 2 * this.extent);
		}

		protected override void paint_text(Graphics g, Point p, Rectangle clip)
		{
			p.Y += this.extent;
			foreach (MaskInfo m in this.masks)
				this.paint_lines(g, p.X + m.dx, p.Y + m.dy, m.color, clip);
			base.paint_text(g, p, clip);
		}
	}
}
