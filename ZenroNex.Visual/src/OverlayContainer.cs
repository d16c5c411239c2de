/*
 * Draws a set of registered overlays on top of the control's own painting and routes mouse clicks
 * to them. Each overlay's position is worked out again from its anchor, its stored size and the
 * current ClientSize every time it is needed, so resizing needs no bookkeeping. Registration
 * measures the overlay, keeps the list sorted by ascending priority and subscribes to its
 * invalidated event. Painting walks the list in order, so higher priorities are drawn last and
 * appear on top. Clicks walk the list in reverse, so the topmost overlay gets first refusal.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ZenroNex.Visual {
  public class OverlayContainer : Control {
    public const int DEFAULT_OVERLAY_PRIORITY = 1000;
    private List<OverlayInfo> overlays;
    
    public OverlayContainer() {
      overlays = new List<OverlayInfo>();
    }
    
    public void add_overlay(Overlay x, AnchorStyles a) {
      add_overlay(x, a, DEFAULT_OVERLAY_PRIORITY);
    }
    
    public void add_overlay(Overlay x, AnchorStyles a, int priority) {
      if (!is_overlay_registered(x)) {
        Size s = overlay_size(x);
        overlays.Add(new OverlayInfo(x, a, priority, s));
        // Keeps the list in ascending priority. List.Sort is not stable, so overlays with equal
        // priority may swap places on any later add.
        overlays.Sort(delegate(OverlayInfo o0, OverlayInfo o1) {
          return o0.priority.CompareTo(o1.priority);
        });
        x.invalidated += new EventHandler(overlay_invalidated);
        overlay_added(x, a, priority, overlay_rect(s, a));
      }
    }
    
    protected virtual void overlay_added(Overlay x, AnchorStyles a, int priority, Rectangle dirty) {
      Invalidate(dirty);
    }
    
    public void remove_overlay(Overlay x) {
      int index = find_overlay(x);
      if (index >= 0) {
        Rectangle r = overlay_rect(overlays[index]);
        overlays.RemoveAt(index);
        // A newly built delegate unsubscribes the original because delegates compare equal when
        // their target and method match.
        x.invalidated -= new EventHandler(overlay_invalidated);
        overlay_removed(x, r);
      }
    }
    
    protected virtual void overlay_removed(Overlay x, Rectangle dirty) {
      Invalidate(dirty);
    }
    
    public bool is_overlay_registered(Overlay x) {
      return find_overlay(x) >= 0;
    }
    
    private int find_overlay(Overlay x) {
      return overlays.FindIndex(delegate(OverlayInfo i) {
        return x == i.overlay;
      });
    }
    
    private Size overlay_size(Overlay x) {
      // Not really ideal. We want to allow early queries of the size, but
      // MS doesn't provide a way of doing that. We could be lazy and delay
      // the query until the first redraw, but I'd like to handle that in
      // management of the OverlayInfo structs.
      
      using (Graphics g = CreateGraphics()) {
        return x.get_size(g);
      }
    }
    
    private Rectangle overlay_rect(Size s, AnchorStyles a) {
      int x, y;
      // On each axis, one anchor side pins the overlay to that edge, and both or neither centers
      // it. For example, with width 300 and overlay width 100, Right gives x=200 and Left|Right
      // gives x=100.
      bool top = (a & AnchorStyles.Top) != 0;
      bool right = (a & AnchorStyles.Right) != 0;
      bool bottom = (a & AnchorStyles.Bottom) != 0;
      bool left = (a & AnchorStyles.Left) != 0;
      
      if (left && !right)
        x = 0;
      else if (!left && right)
        x = ClientSize.Width - s.Width;
      else
        x = (ClientSize.Width - s.Width) / 2;
      
      if (top && !bottom)
        y = 0;
      else if (!top && bottom)
        y = ClientSize.Height - s.Height;
      else
        y = (ClientSize.Height - s.Height) / 2;
      
      return new Rectangle(x, y, s.Width, s.Height);
    }
    
    private Rectangle overlay_rect(OverlayInfo i){
      return overlay_rect(i.size, i.anchor);
    }
    protected void paint_overlays(Graphics g) {
      paint_overlays(g, Rectangle.Empty);
    }
    
    protected void paint_overlays(Graphics g, Rectangle clip) {
      // An empty clip means the whole client area.
      if (clip.IsEmpty)
        clip = ClientRectangle;
      
      // Only draw overlays which actually intersect the clip rect.
      
      foreach (OverlayInfo i in overlays) {
        Rectangle r = overlay_rect(i);
        if (r.IntersectsWith(clip)) {
          i.overlay.paint(g, r.Location, clip);
        }
      }
    }
    
    private void overlay_invalidated(object sender, EventArgs e) {
      Overlay o = sender as Overlay;
      if (o == null)
        return; // shouldn't happen
      
      int index = find_overlay(o);
      if (index < 0)
        return; // shouldn't happen
      
      OverlayInfo i = overlays[index];
      
      AnchorStyles a = i.anchor;
      Size s = i.size;
      // The overlay is measured again on every invalidation because its size may have changed.
      Size news = overlay_size(o);
      if (s != news)
        overlays[index] = new OverlayContainer.OverlayInfo(o, a, i.priority, news);
      
      // The union covers both the old and the new area, so shrinking leaves no stale pixels. For
      // example, a Top|Left overlay growing from 50x20 to 80x20 dirties (0,0,80,20).
      Rectangle dirty = Rectangle.Union(overlay_rect(s, a), overlay_rect(news, a));
      overlay_invalidated(o, dirty);
    }
    
    protected virtual void overlay_invalidated(Overlay x, Rectangle dirty) {
      Invalidate(dirty);
    }
    
    protected override void OnPaint(PaintEventArgs e) {
      base.OnPaint(e);
      paint_overlays(e.Graphics, e.ClipRectangle);
    }
    
    protected override void OnMouseDown(MouseEventArgs e) {
      // Run through each overlay in reverse order. Stop as soon as some overlay
      // accepts the mouse event.
      for (int i = overlays.Count; i-- > 0; ) {
        OverlayInfo info = overlays[i];
        Rectangle r = overlay_rect(info);
        
        if (r.Contains(e.X, e.Y)
          && info.overlay.mouse_down(
            new Point(e.X-r.X, e.Y-r.Y),
            new Point(e.X, e.Y),
            this
            )
          )
          return;
      }
      
      // Otherwise pass it along.
      
      base.OnMouseDown(e);
    }
    
    // Registration record of an overlay.
    
    private struct OverlayInfo {
      public Overlay overlay;
      public AnchorStyles anchor;
      public int priority;
      public Size size;
      public OverlayInfo(Overlay o, AnchorStyles a, int p, Size s) {
        overlay = o;
        anchor = a;
        priority = p;
        size = s;
      }
    }
  }
}
