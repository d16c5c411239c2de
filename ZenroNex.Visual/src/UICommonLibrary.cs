using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenroNex.Visual {

  public interface TransparentControlHost {
    void paint_child_background(Control c, PaintEventArgs e);
  }
  
  public interface Overlay {
    event EventHandler invalidated;
    Size get_size(Graphics g);
    void paint(Graphics g, Point origin, Rectangle clip);
    
    /**
     * There is an idea of first refusal using this. Generally speaking, if a control overlay
     * should process this event, it should return true, else false. This will allow the container
     * to allow the case that none of them are interested in the event, and process it itself. This
     * is really useful in things like toolbars, where your click may be anywhere and you'd think
     * the control hosting the toolbar would do something about it...
     */
    bool mouse_down(Point plocal, Point phost, Control host);
  }
  
  public interface ToolbarItem {
    void orientation_changed(Orientation o);
  }
}
