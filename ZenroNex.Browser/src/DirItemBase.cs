using System;
using System.Collections;
using System.Collections.Generic;
using ZenroNex.Core;

namespace ZenroNex.Browser {

/// <summary>
/// A folder-like item: scans its children on the first enumeration and keeps them until purge.
/// Files are offered to the classifiers and the filter of the ItemCache found in the context.
/// </summary>
public abstract class DirItemBase : EnumerableItem
   {
   protected DirItemBase(Context c)
      {
      context = c;
      items   = null;
      }

   public abstract VirtualPath get_path();

   public abstract string get_display_name();

   public int get_icon(TaggedImageList list)
      {
      return TaggedImageList.lookup_folder(list, false, false);
      }

   public bool is_cached()
      {
      return items != null;
      }

   public void purge()
      {
      items = null;
      }

   public IEnumerator<Item> GetEnumerator()
      {
      return get_items().GetEnumerator();
      }

   IEnumerator IEnumerable.GetEnumerator()
      {
      return get_items().GetEnumerator();
      }

   protected abstract List<Item> scan();

   /// <summary>
   /// The item for a file: null when the filter hides it, else the first classifier's item, else a
   /// FileItem. A file that cannot be read is left unclassified.
   /// </summary>
   protected Item make_item(VirtualPath p)
      {
      ItemCache cache = context.lookup<ItemCache>(ItemCache.CONTEXT_KEY, null);
      Item x = null;
      if (cache != null)
         {
         if (!cache.accept(p))
            return null;
         try
            {
            x = cache.classify(p);
            }
         catch (Exception e)
            {
            Logger.report(e);
            }
         }
      return x != null ? x : new FileItem(p);
      }

   private List<Item> get_items()
      {
      if (items == null)
         items = scan();
      return items;
      }

   protected Context context;
   private List<Item> items;
   }
}
