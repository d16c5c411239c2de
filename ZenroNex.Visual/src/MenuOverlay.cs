/*
 * An image overlay with cyan as its key colour; on mouse down it opens the host's context menu at
 * the click point, or falls back to the base behaviour.
 */
using System.Drawing;
using System.Windows.Forms;

using ZenroNex.Core;

namespace ZenroNex.Visual {
  public class MenuOverlay:ImageOverlay {
    private static readonly Color KEY_COLOR=Color.Cyan;

    public MenuOverlay():base(load_image(),KEY_COLOR) {
    }

    private static Image load_image() {
      return ImageUtilDPIAware.load_image
               ("menuoverlay",Properties.Resources.ResourceManager);
    }

    public override bool mouse_down(Point plocal,Point phost,Control host) {
      if (host.ContextMenu!=null) {
        host.ContextMenu.Show(host,phost);
        return true;
      }
      else {
        return base.mouse_down(plocal,phost,host);
      }
    }
  }
}
