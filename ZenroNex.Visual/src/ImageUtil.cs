using System;
using System.Drawing;
using System.IO;

using ZenroNex.Core;

namespace ZenroNex.Visual {
  /// <summary>
  /// Loads images from files and virtual paths. The image does not hold on to the file, and the
  /// caller disposes it.
  /// </summary>
  public class ImageUtil {
    public static Image load_image(FileInfo file) {
      return load_image(new FilePath(file));
    }

    public static Image load_image(VirtualPath path) {
      using (Stream s=path.open_read()) {
        return load_image(s);
      }
    }

    private static Image load_image(Stream s) {
      // GDI+ may read the stream for as long as the image lives, so it gets a copy of its own.
      MemoryStream m=new MemoryStream();
      s.CopyTo(m);
      m.Position=0;
      return Image.FromStream(m);
    }

    /// <summary>
    /// Here name is a file path; subclasses look it up elsewhere.
    /// </summary>
    public virtual Image load_image(string name) {
      return load_image(new FileInfo(name));
    }
  }
}
