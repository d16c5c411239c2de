/*
 * Shows a DirItem under a name given by the caller rather than the one the base class would
 * display; all other behaviour comes from DirItem.
 */
using ZenroNex.Core;

namespace ZenroNex.Browser {

public class NamedDirItem : DirItem
   {
   public NamedDirItem(string name, string path, Context c)
      : base(path, c)
      {
      this.name = name;
      }

   public NamedDirItem(string name, System.IO.DirectoryInfo dir, Context c)
      : base(dir, c)
      {
      this.name = name;
      }

   public override string get_display_name()
      {
      return name;
      }

   private string name;
   }
}
