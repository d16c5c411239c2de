/*
 * Abstract base for overlays: subclasses supply sizing and painting, and it provides the
 * invalidated event and a mouse_down that reports the press as not handled.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenroNex.Visual
{
	public abstract class OverlayBase : Overlay
	{
		public abstract Size get_size(Graphics g);
		public abstract void paint(Graphics g, Point origin, Rectangle clip);

		public event EventHandler invalidated;
		protected virtual void on_invalidated() {
			EventHandler e = this.invalidated;
			if (e != null) e(this, new EventArgs());
		}
		
		public virtual bool mouse_down(Point plocal, Point phost, Control c) { return false; }
	}
}
