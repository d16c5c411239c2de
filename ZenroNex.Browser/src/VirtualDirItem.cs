/*
 * Acts as an in-memory folder item that wraps a sequence of items supplied by the caller, under a
 * display name. It has no path, shows the small closed-folder icon, always reports itself as
 * cached, and does nothing on purge. Enumerating it enumerates the supplied sequence directly.
 * Because it is an EnumerableItem, BrowserDialog's default rule lets the user browse into it but
 * not choose it.
 */
using System.Collections;
using System.Collections.Generic;
using ZenroNex.Core;

namespace ZenroNex.Browser {

public class VirtualDirItem : EnumerableItem
   {
   public VirtualDirItem(string name, IEnumerable<Item> items)
      {
      this.name  = name;
      this.items = items;
      }

   public IEnumerable<Item> get_items()
      {
      return items;
      }

   public VirtualPath get_path()
      {
      return null;
      }

   public string get_display_name()
      {
      return name;
      }

   public int get_icon(TaggedImageList list)
      {
      return TaggedImageList.lookup_folder(list, false, false);
      }

   public bool is_cached()
      {
      return true;
      }

   public void purge()
      {
      }

   public IEnumerator<Item> GetEnumerator()
      {
      return get_items().GetEnumerator();
      }

   IEnumerator IEnumerable.GetEnumerator()
      {
      return get_items().GetEnumerator();
      }

   private string name;
   private IEnumerable<Item> items;
   }
}
