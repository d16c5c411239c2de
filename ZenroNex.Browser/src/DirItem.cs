using System;
using System.Collections.Generic;
using System.IO;
using ZenroNex.Core;

namespace ZenroNex.Browser {

/// <summary>
/// A file-system folder. Subfolders come first, then files, each sorted by name; folders are never
/// filtered. Backslashes in the path are taken as separators, so "\" is the root.
/// </summary>
public class DirItem : DirItemBase
   {
   public DirItem(string path, Context c)
      : this(new DirectoryInfo(path.Replace('\\', Path.DirectorySeparatorChar)), c)
      {
      }

   public DirItem(DirectoryInfo dir, Context c)
      : base(c)
      {
      this.dir  = dir;
      this.path = new FilePath(dir.FullName);
      }

   public DirectoryInfo get_dir()
      {
      return dir;
      }

   public override VirtualPath get_path()
      {
      return path;
      }

   public override string get_display_name()
      {
      return dir.Name;
      }

   protected override List<Item> scan()
      {
      List<Item> items = new List<Item>();
      try
         {
         DirectoryInfo[] dirs = dir.GetDirectories();
         Array.Sort(dirs, delegate(DirectoryInfo a, DirectoryInfo b) { return String.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase); });
         foreach (DirectoryInfo d in dirs)
            items.Add(new DirItem(d, context));

         FileInfo[] files = dir.GetFiles();
         Array.Sort(files, delegate(FileInfo a, FileInfo b) { return String.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase); });
         foreach (FileInfo f in files)
            {
            Item x = make_item(new FilePath(f));
            if (x != null)
               items.Add(x);
            }
         }
      catch (Exception e)
         {
         // An unreadable or vanished folder shows what was listed so far.
         Logger.report(e);
         }
      return items;
      }

   private DirectoryInfo dir;
   private VirtualPath path;
   }
}
