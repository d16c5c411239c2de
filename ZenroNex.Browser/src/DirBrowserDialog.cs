/*
 * Turns BrowserDialog into a directory picker. Its adaptor filters the item cache with DirFilter,
 * accepts only DirItem selections, hides the show-all toggle and stores preferences under the tag
 * "directory". The static helpers convert a DirectoryInfo, a string or a VirtualPath preselection,
 * and run a dialog that is disposed on return.
 */
using System;
using System.IO;
using ZenroNex.Core;

namespace ZenroNex.Browser {

public class DirBrowserDialog : BrowserDialog {

   public static DirectoryInfo choose_dir()
      {
      return choose_dir((VirtualPath)null);
      }

   public static DirectoryInfo choose_dir(DirectoryInfo preselect)
      {
      return choose_dir(preselect != null ? preselect.FullName : null);
      }

   public static DirectoryInfo choose_dir(string preselect)
      {
      // A null or empty string means no preselection.
      VirtualPath x = !String.IsNullOrEmpty(preselect) ? new FilePath(preselect) : null;
      return choose_dir(x);
      }

   public static DirectoryInfo choose_dir(VirtualPath preselect)
      {
      using (DirBrowserDialog dlg = new DirBrowserDialog())
         return dlg.choose(preselect);
      }

   public DirectoryInfo choose()
      {
      return choose(null);
      }

   /// <summary>
   /// Returns null when the dialog is cancelled or the chosen item is not a DirItem.
   /// </summary>
   public DirectoryInfo choose(VirtualPath preselect)
      {
      DirectoryInfo dir = null;
      DirItem item = base.choose(preselect) as DirItem;
      if (item != null)
         dir = item.get_dir();
      return dir;
      }

   public DirBrowserDialog()
      : base(create_adaptor())
      {
      }

   private static Adaptor create_adaptor()
      {
      ResourceManagerJSON res = new ResourceManagerJSON(typeof(DirBrowserDialog));

      Adaptor a = new Adaptor();
      a.form_title          = res["form.title"];
      a.preference_tag      = "directory";
      a.allow_show_all      = false;
      a.selection_validator = valid_selection;
      a.item_cache          = new ItemCache(BrowserView.get_default_roots, null, new DirFilter());

      return a;
      }

   private static bool valid_selection(Item x)
      {
      return x is DirItem;
      }
   }
}
