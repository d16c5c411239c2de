using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace ZenroNex.Visual
{
	/// <summary>
	/// Paints an image at its own size; pixels of the key colour are left transparent.
	/// </summary>
	public class ImageOverlay : OverlayBase
	{
		private Image image;
		private ImageAttributes attributes;

		public ImageOverlay(Image image, Color key_color) : base()
		{
			this.image = image;
			this.attributes = new ImageAttributes();
			this.attributes.SetColorKey(key_color, key_color);
		}

		public override Size get_size(Graphics g)
		{
			return this.image.Size;
		}

		public override void paint(Graphics g, Point origin, Rectangle clip)
		{
			Rectangle r = new Rectangle(origin, this.image.Size);
			if (r.IntersectsWith(clip))
				g.DrawImage(this.image, r, 0, 0, r.Width, r.Height, GraphicsUnit.Pixel, this.attributes);
		}
	}
}
