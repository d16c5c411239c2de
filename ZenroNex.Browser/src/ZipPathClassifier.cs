/*
 * Returns a ZipDirItem for the path when Util.is_zip recognises the stream content as a zip;
 * otherwise, including for a null stream, it returns null.
 */
using ZenroNex.Core;
using ZenroNex.Core.Zip;

namespace ZenroNex.Browser {
public class ZipPathClassifier : PathClassifier
   {
   public Item classify(RewindStream s, VirtualPath p, Context c)
      {
      Item x = null;
      if (s != null)
         {
         bool is_zip = Util.is_zip(s);
         // Rewinds after the check so that whoever reads the stream next starts at the beginning.
         s.rewind();
         if (is_zip)
            x = new ZipDirItem(p, c);
         }
      return x;
      }
   }
}
