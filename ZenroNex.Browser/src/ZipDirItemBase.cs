using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ZenroNex.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace ZenroNex.Browser {

/// <summary>
/// A zip archive shown as a folder: entries for which is_dir holds are grouped into subfolders
/// named by dir_name, the others are offered to the classifiers like files.
/// </summary>
public abstract class ZipDirItemBase : DirItemBase
   {
   /// <summary>
   /// The path of a member of an archive: the archive's path, a slash and the entry name.
   /// Serialized as {"type": "zip", "archive": the archive's, "entry": the entry name}.
   /// </summary>
   public class EntryPath : VirtualPath
      {
      public const string TYPE = "zip";

      public EntryPath(VirtualPath archive, string entry)
         {
         this.archive = archive;
         this.entry   = entry.TrimEnd('/');
         }

      public string full_name
         {
         get
            {
            return archive.full_name + "/" + entry;
            }
         }

      public string name
         {
         get
            {
            return entry.Substring(entry.LastIndexOf('/') + 1);
            }
         }

      public string extension
         {
         get
            {
            return Path.GetExtension(name);
            }
         }

      public Stream open_read()
         {
         // The member is copied out, so the archive is closed before the stream is read.
         using (ZipFile z = new ZipFile(archive.open_read()))
            {
            ZipEntry x = z.GetEntry(entry);
            if (x == null)
               throw new FileNotFoundException(full_name);
            MemoryStream m = new MemoryStream();
            using (Stream s = z.GetInputStream(x))
               s.CopyTo(m);
            m.Position = 0;
            return m;
            }
         }

      public bool has_prefix(VirtualPath x)
         {
         string p = x.full_name.TrimEnd('/', '\\');
         string s = full_name;
         return equals(x) || s.Length > p.Length && (s[p.Length] == '/' || s[p.Length] == '\\') &&
            s.StartsWith(p, StringComparison.InvariantCultureIgnoreCase);
         }

      public bool equals(VirtualPath x)
         {
         EntryPath p = x as EntryPath;
         return p != null && archive.equals(p.archive) && entry == p.entry;
         }

      public Dictionary<string, object> serialize(Serializer x)
         {
         Dictionary<string, object> d = new Dictionary<string, object>();
         d[FilePath.TYPE_KEY] = TYPE;
         d["archive"] = archive.serialize(x);
         d["entry"]   = entry;
         return d;
         }

      public bool Equals(VirtualPath x)
         {
         return equals(x);
         }

      public readonly VirtualPath archive;
      public readonly string entry;
      }

   protected ZipDirItemBase(VirtualPath path, Context c)
      : this(path, path, "", c)
      {
      }

   private ZipDirItemBase(VirtualPath path, VirtualPath archive, string prefix, Context c)
      : base(c)
      {
      this.path    = path;
      this.archive = archive;
      this.prefix  = prefix;
      }

   protected abstract IEnumerable get_entries(ZipFile z);

   protected abstract bool is_dir(ZipEntry x);

   protected abstract string dir_name(ZipEntry x);

   public override VirtualPath get_path()
      {
      return path;
      }

   public override string get_display_name()
      {
      return path.name;
      }

   protected override List<Item> scan()
      {
      List<Item> items = new List<Item>();
      List<string> dirs = new List<string>();
      List<VirtualPath> files = new List<VirtualPath>();
      try
         {
         using (ZipFile z = new ZipFile(archive.open_read()))
            {
            foreach (ZipEntry x in get_entries(z))
               {
               if (!is_dir(x))
                  files.Add(new EntryPath(archive, x.Name));
               else if (!dirs.Contains(dir_name(x)))
                  dirs.Add(dir_name(x));
               }
            }
         }
      catch (Exception e)
         {
         // A damaged archive shows as an empty folder.
         Logger.report(e);
         }
      foreach (string d in dirs)
         items.Add(new Folder(new EntryPath(archive, prefix + d), archive, prefix + d + "/", context));
      // The archive is closed first, since classifying opens each member again.
      foreach (VirtualPath p in files)
         {
         Item x = make_item(p);
         if (x != null)
            items.Add(x);
         }
      return items;
      }

   /// <summary>
   /// A folder inside the archive: the entries under its prefix, grouped again by their next
   /// path segment.
   /// </summary>
   private class Folder : ZipDirItemBase
      {
      public Folder(VirtualPath path, VirtualPath archive, string prefix, Context c)
         : base(path, archive, prefix, c)
         {
         }

      protected override IEnumerable get_entries(ZipFile z)
         {
         foreach (ZipEntry x in z)
            {
            if (x.Name.Length > prefix.Length && x.Name.StartsWith(prefix))
               yield return x;
            }
         }

      protected override bool is_dir(ZipEntry x)
         {
         return x.Name.IndexOf('/', prefix.Length) >= 0;
         }

      protected override string dir_name(ZipEntry x)
         {
         return x.Name.Substring(prefix.Length, x.Name.IndexOf('/', prefix.Length) - prefix.Length);
         }
      }

   protected VirtualPath path;
   private VirtualPath archive;
   private string prefix;
   }
}
