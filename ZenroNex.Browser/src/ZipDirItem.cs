/*
 * Exposes a zip archive as a browsable directory: it hands the base class every archive entry,
 * marks which entries count as folders, and names the top-level folder each one falls under.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using ZenroNex.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace ZenroNex.Browser
{
  public class ZipDirItem : ZipDirItemBase
  {
    public ZipDirItem (string path, Context c)
      : this (new FilePath (path), c)
    {
    }
    public ZipDirItem (FileInfo path, Context c)
      : this (new FilePath (path), c)
    {
    }
    public ZipDirItem (VirtualPath path, Context c)
      : base (path, c)
    {
    }

    protected override IEnumerable get_entries (ZipFile z)
    {
      return z;
    }

    protected override bool is_dir (ZipEntry x)
    {
      // Any name containing a slash also counts, so "docs/a.txt" is grouped under a folder.
      return x.IsDirectory || x.Name.IndexOf ('/') >= 0;
    }

    protected override string dir_name (ZipEntry x)
    {
      // Keeps the text before the first slash, so "docs/a.txt" gives "docs"; a name with no slash
      // is returned whole.
      int index = x.Name.IndexOf ('/');
      if (index < 0)
	return x.Name;
      else
	return x.Name.Substring (0, index);
    }

    public override VirtualPath get_path ()
    {
      return path;
    }

    public override string get_display_name ()
    {
      return get_path ().name;
    }
  }
}
