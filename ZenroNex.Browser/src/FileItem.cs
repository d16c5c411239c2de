/*
 * Holds one path as a leaf of the browsed tree; it is not enumerable, so trail searches stop here,
 * and it shows the path's name with the generic document icon.
 */
using ZenroNex.Core;

namespace ZenroNex.Browser {

/// <summary>
/// A plain file that no classifier claimed.
/// </summary>
public class FileItem : Item
   {
   public FileItem(VirtualPath path)
      {
      this.path = path;
      }

   public VirtualPath get_path()
      {
      return path;
      }

   public string get_display_name()
      {
      return path.name;
      }

   public int get_icon(TaggedImageList list)
      {
      return TaggedImageList.lookup_generic_document(list, false);
      }

   public readonly VirtualPath path;
   }
}
