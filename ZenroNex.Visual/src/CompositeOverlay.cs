/*
 * Lays several overlays out in one row or column and presents them as a single overlay. get_size
 * runs refresh_rects, which asks each child for its size and stacks the children from the origin
 * along the orientation axis. It then returns the union of their bounds. paint and mouse_down
 * reuse those cached bounds, so get_size must run first for positions to be current. An
 * invalidated event from any child is re-raised as this overlay's own, and collect drops null
 * items and builds a composite only when two or more remain.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ZenroNex.Visual
{
	public class CompositeOverlay : OverlayBase
	{
		/// <summary>
		/// Each child with its last computed bounds, relative to this overlay's top-left corner;
		/// only refresh_rects writes the bounds.
		/// </summary>
		private OverlayInfo[] children;
		private Orientation orientation;
		/// <summary>
		/// When false, children are pushed to the far edge across the stacking axis: right for a
		/// vertical stack, bottom for a horizontal one.
		/// </summary>
		private bool align_min_edge;

		public CompositeOverlay(Orientation orientation, bool align_min_edge, IEnumerable<Overlay> items) : base()
		{
			List<OverlayInfo> builder = new List<OverlayInfo>();
			foreach (Overlay o in items)
			{
				builder.Add(new OverlayInfo(o));
				// Forwarding lets whoever watches this composite repaint when any one child
				// changes.
				o.invalidated += new EventHandler(child_invalidated);
			}

			this.children = builder.ToArray();
			this.orientation = orientation;
			this.align_min_edge = align_min_edge;
		}

		private void child_invalidated(object sender, EventArgs e)
		{
			this.on_invalidated();
		}
		
		private void refresh_rects(Graphics g)
		{
			// Exactly one factor is 1, so the offset advances only along the stacking axis.
			// Example: horizontal children of 30x10 and 20x15 get bounds (0,0,30,10) and
			// (30,0,20,15).
			int x_expand_factor = this.orientation == Orientation.Horizontal ? 1 : 0;
			int y_expand_factor = 1 - x_expand_factor;

			int x = 0;
			int y = 0;
			int n = this.children.Length;
			for (int i = 0; i < n; i++)
			{
				Size size = this.children[i].overlay.get_size(g);
				this.children[i].bounds = new Rectangle(x, y, size.Width, size.Height);
				x += x_expand_factor * size.Width;
				y += y_expand_factor * size.Height;
			}

			if (!this.align_min_edge)
			{
				// compute_size reads the bounds set in the first pass, so it must come after it.
				// Continuing the example, the total is 50x15, so the first child's Y moves to
				// 15-10=5.
				Size size = this.compute_size();
				for (int i = 0; i < n; i++)
				{
					Rectangle r = this.children[i].bounds;
					r.X += y_expand_factor * (size.Width - r.Width);
					r.Y += x_expand_factor * (size.Height - r.Height);
					this.children[i].bounds = r;
				}
			}

		}


		private Size compute_size()
		{
			// The union starts from (0,0,0,0), so it always includes the origin, and no children
			// gives a 0x0 size.
			Rectangle r = Rectangle.Empty;
			foreach (OverlayInfo info in this.children)
			{
				r = Rectangle.Union(r, info.bounds);
			}
			return r.Size;
		}

		public override Size get_size(Graphics g)
		{
			this.refresh_rects(g);
			return this.compute_size();
		}

		public override void paint(Graphics g, Point origin, Rectangle clip)
		{
			foreach (OverlayInfo info in this.children)
			{
				Rectangle r = info.bounds;
				Point pp = r.Location;
				// Child bounds are local to this overlay, so they are shifted by the origin the
				// composite is painted at.
				pp.Offset(origin.X, origin.Y);
				info.overlay.paint(g, pp, clip);
			}
		}

		public override bool mouse_down(Point plocal, Point phost, Control host)
		{
			foreach (OverlayInfo info in this.children)
			{
				// The first child whose bounds contain the point gets the press, in coordinates
				// relative to that child; if none matches, the base returns false.
				if (info.bounds.Contains(plocal))
				{
					Point pnew = plocal;
					pnew.Offset(-info.bounds.X, -info.bounds.Y);
					return info.overlay.mouse_down(pnew, phost, host);
				}
			}
			return base.mouse_down(plocal, phost, host);
		}

		/// <summary>
		/// Returns null when every item is null or there are none, the lone item itself when one
		/// remains, otherwise a new composite over the non-null items.
		/// </summary>
		public static Overlay collect(Orientation o, bool align_min_edge, IEnumerable<Overlay> items)
		{
			List<Overlay> filtered = new List<Overlay>();
			foreach(Overlay q in items)
			{
				if (q != null)
				{
					filtered.Add(q);
				}
			}
			
			if (filtered.Count == 0)
			{
				return null;
			}
			else if (filtered.Count == 1)
			{
				return filtered[0];
			}
			else
			{
				return new CompositeOverlay(o, align_min_edge, filtered);
			}
		}

		/// <summary>
		/// Lets callers pass overlays inline, nulls included, e.g. for optional parts.
		/// </summary>
		public static Overlay collect(Orientation o, bool align_min_edge, params Overlay[] items)
		{
			return CompositeOverlay.collect(o, align_min_edge, (IEnumerable<Overlay>)items);
		}

		/// <summary>
		/// A struct held in an array: assigning to children[i].bounds changes the array element
		/// itself, while a foreach copy would not.
		/// </summary>
		struct OverlayInfo
		{
			public Overlay overlay;
			public Rectangle bounds;

			public OverlayInfo(Overlay o)
			{
				this.overlay = o;
				this.bounds = Rectangle.Empty;
			}
		}
	}
}
