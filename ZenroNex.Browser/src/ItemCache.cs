using System;
using System.Collections.Generic;
using ZenroNex.Core;

namespace ZenroNex.Browser {

/// <summary>
/// Owns the browsed item tree. The roots come from the retriever; folders reach the classifiers and
/// the filter through the shared context, which holds the cache under CONTEXT_KEY. Scanned items
/// stay cached until purge.
/// </summary>
public class ItemCache
   {
   public delegate IEnumerable<Item> RootsRetriever(Context c);

   public static readonly string CONTEXT_KEY = "browser.itemcache";

   public ItemCache(RootsRetriever roots)
      : this(roots, null, null)
      {
      }

   public ItemCache(RootsRetriever roots, IEnumerable<PathClassifier> classifiers, Filter filter)
      {
      this.roots_retriever = roots;
      this.classifiers     = classifiers;
      this.filter          = filter;
      this.filtered        = true;
      this.context         = new Context();
      context.Add(CONTEXT_KEY, this);
      }

   public IEnumerable<Item> roots
      {
      get
         {
         if (_roots == null)
            _roots = new List<Item>(roots_retriever(context));
         return _roots;
         }
      }

   public void set_filtered(bool x)
      {
      // Cached folders were scanned under the old state, so a change drops them.
      if (x != filtered)
         purge();
      filtered = x;
      }

   public bool is_filtered()
      {
      return filtered;
      }

   public void purge()
      {
      _roots = null;
      }

   /// <summary>
   /// Purges every cached folder that does not lie on the trail to p.
   /// </summary>
   public void purge_unrelated(VirtualPath p)
      {
      IEnumerable<Item> level = roots;
      foreach (int i in trail_to(p))
         {
         Item on_trail = null;
         int k = 0;
         foreach (Item x in level)
            {
            if (k++ == i)
               on_trail = x;
            else if (x is EnumerableItem)
               ((EnumerableItem)x).purge();
            }
         level = on_trail as IEnumerable<Item>;
         if (level == null)
            break;
         }
      }

   public Item find(VirtualPath p)
      {
      List<Item> trail = items_to(p);
      Item x = trail.Count > 0 ? trail[trail.Count - 1] : null;
      return x != null && p.equals(x.get_path()) ? x : null;
      }

   public IEnumerator<Item> siblings_forward(VirtualPath p)
      {
      int i;
      List<Item> L = siblings(p, out i);
      if (L == null)
         return null;
      L.RemoveRange(0, i + 1);
      return L.GetEnumerator();
      }

   public IEnumerator<Item> siblings_backward(VirtualPath p)
      {
      int i;
      List<Item> L = siblings(p, out i);
      if (L == null)
         return null;
      L.RemoveRange(i, L.Count - i);
      // The nearest sibling comes first.
      L.Reverse();
      return L.GetEnumerator();
      }

   public int[] find_closest_breadcrumb_trail(VirtualPath p)
      {
      List<int> trail = trail_to(p);
      return trail.Count > 0 ? trail.ToArray() : null;
      }

   internal bool accept(VirtualPath p)
      {
      return !filtered || filter == null || filter.accept(p);
      }

   /// <summary>
   /// The first classifier that claims the file gives its item; null when none does.
   /// </summary>
   internal Item classify(VirtualPath p)
      {
      if (classifiers != null)
         {
         using (RewindStream s = new RewindStream(p.open_read()))
            {
            foreach (PathClassifier c in classifiers)
               {
               Item x = c.classify(s, p, context);
               if (x != null)
                  return x;
               }
            }
         }
      return null;
      }

   private List<Item> siblings(VirtualPath p, out int index)
      {
      List<Item> trail = items_to(p);
      index = -1;
      if (trail.Count == 0 || !p.equals(trail[trail.Count - 1].get_path()))
         return null;
      IEnumerable<Item> container = trail.Count > 1 ? trail[trail.Count - 2] as IEnumerable<Item> : roots;
      List<Item> L = new List<Item>(container);
      index = L.IndexOf(trail[trail.Count - 1]);
      return L;
      }

   private List<Item> items_to(VirtualPath p)
      {
      List<Item> items = new List<Item>();
      IEnumerable<Item> level = roots;
      foreach (int i in trail_to(p))
         {
         List<Item> L = new List<Item>(level);
         items.Add(L[i]);
         level = L[i] as IEnumerable<Item>;
         }
      return items;
      }

   private List<int> trail_to(VirtualPath p)
      {
      List<int> trail = new List<int>();
      if (p != null)
         trail_to(roots, p, trail);
      return trail;
      }

   /// <summary>
   /// Goes down folders whose path is a prefix of p, and into folders without a path; the trail
   /// stops at the closest folder when p itself is not listed.
   /// </summary>
   private static bool trail_to(IEnumerable<Item> items, VirtualPath p, List<int> trail)
      {
      int i = 0;
      foreach (Item x in items)
         {
         VirtualPath xp = x.get_path();
         IEnumerable<Item> children = x as IEnumerable<Item>;
         if (xp != null && p.has_prefix(xp))
            {
            trail.Add(i);
            if (children != null && !p.equals(xp))
               trail_to(children, p, trail);
            return true;
            }
         if (xp == null && children != null)
            {
            // A folder without a path is searched, and left again when p is not in it.
            trail.Add(i);
            if (trail_to(children, p, trail))
               return true;
            trail.RemoveAt(trail.Count - 1);
            }
         i++;
         }
      return false;
      }

   protected Context context;

   private RootsRetriever roots_retriever;
   private IEnumerable<PathClassifier> classifiers;
   private Filter filter;
   private bool filtered;
   private List<Item> _roots;
   }
}
