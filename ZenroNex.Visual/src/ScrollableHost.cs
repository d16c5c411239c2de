using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenroNex.Visual {
  public interface Scrollable {
    Size minimum_size { get; }
  }
  
  public class ScrollableHost<T> : UserControl where T : Control, Scrollable, new() {
    /// <summary>
    /// This control will host a Scrollable control instead.
    /// 
    /// To make full use of it, your Scrollable control should implement its OnResize
    /// event. Ideally it will use DockStyle.Fill and be design flexible as you'll be
    /// limited in calculating the scrollable area. I mean, you can do it, but then it's
    /// just pointless.
    /// </summary>
    private static Size _scrollbar_size = new Size(-1,-1);
    /// <summary>
    /// Measured once per closed generic type on first use and cached; -1 marks not yet measured.
    /// </summary>
    public static Size scrollbar_size {
      get {
        if (_scrollbar_size.Width < 0) {
          _scrollbar_size = compute_scrollbar_size();
        }
        
        return _scrollbar_size;
      }
    }
    
    private T _view;
    public T view { get { return _view; } }
    
    public ScrollableHost() {
      this.SuspendLayout();
      
      this.AutoScroll = true;
      _view = new T();
      // Top-left anchoring keeps the host from stretching the view, leaving its size to
      // evaluate_hosted_size.
      _view.Anchor = AnchorStyles.Top | AnchorStyles.Left;
      evaluate_hosted_size();
      this.Controls.Add(_view);
      
      this.ResumeLayout();
    }
    protected override void OnResize(EventArgs e) {
      base.OnResize(e);
      
      evaluate_hosted_size();
    }
    
    public void evaluate_hosted_size(){
      Size smin = _view.minimum_size;
      Size ssb = scrollbar_size;
      int w = this.Width;
      int h = this.Height;
      // When only one axis overflows, its scrollbar takes room from the other axis, e.g. height
      // 200, scrollbar 17, minimum 150 gives h = 183.
      if (smin.Width > this.Width && smin.Height > this.Height) {
        w = smin.Width;
        h = smin.Height;
      } else if (smin.Width > this.Width) {
        w = smin.Width;
        h = smin.Height <= this.Height - ssb.Height
          ? this.Height - ssb.Height
          : smin.Height;
      } else if (smin.Height > this.Height) {
        w = smin.Width <= this.Width - ssb.Width
          ? this.Width - ssb.Width
          : smin.Width;
        h = smin.Height;
      }
      
      // Setting the minimum first makes the view get a resize even when the final size repeats the
      // old one.
      _view.Size = smin; // evaluate_hosted_size() is fired any time the scrollable
      _view.Size = new Size(w, h); // size is calculated; do a Size=min Size=calculated.
    }
    
    private static Size compute_scrollbar_size() {
      // To compute the size of the system's standard scrollbar, I have to create
      // two elements: a panel, and a control that's bigger than it.
      
      Control c = new Control();
      // Larger than the 100x100 panel on both axes so both scrollbars appear.
      c.Size = new Size(200, 200);
      c.Anchor = AnchorStyles.Top | AnchorStyles.Left;
      Panel p = new Panel();
      p.SuspendLayout();
      
      p.AutoScroll = true;
      p.Size = new Size(100, 100);
      p.Controls.Add(c);
      p.ResumeLayout();
      
      // With both scrollbars shown, the outer size minus the client size gives the scrollbar
      // thickness on each axis.
      int w = p.Size.Width - p.ClientSize.Width;
      int h = p.Size.Height - p.ClientSize.Height;
      p.Dispose();
      
      return new Size(w, h);
    }
  }
}
