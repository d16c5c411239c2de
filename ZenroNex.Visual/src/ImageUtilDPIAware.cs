using System.Drawing;
using System.Resources;

namespace ZenroNex.Visual {
  /// <summary>
  /// Loads the bitmap resource drawn for the screen's DPI: name96 or name192.
  /// </summary>
  public class ImageUtilDPIAware:ImageUtil {
    private ResourceManager rm;

    public ImageUtilDPIAware(ResourceManager rm) {
      this.rm=rm;
    }

    public override Image load_image(string name) {
      return load_image(name,rm);
    }

    public static Image load_image(string name,ResourceManager rm) {
      int dpi=Device.Dpi.coerce_dpi(Device.Dpi.current_dpi);
      return (Image)rm.GetObject(name+dpi);
    }
  }
}
