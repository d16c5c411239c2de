/*
 * Opens the application's HTML help file for the current UI culture, falling back through the
 * parent cultures to the neutral file, and returns false if none exists in help_folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

using ZenroNex.Core;

namespace ZenroNex.Visual {
  public static class HelpManager {
    public static readonly String EXT=".htm";
    public static readonly String TAG_SUFFIX="help";

    private static String _application_id=default_id();
    private static String _help_folder=default_folder();

    public static String application_id {
      get {
        return _application_id;
      }

      set {
        _application_id=value;
      }
    }

    public static String help_folder {
      get {
        return _help_folder;
      }

      set {
        _help_folder=value;
      }
    }

    public static bool show(Control parent) {
      return show(parent,null);
    }

    public static bool show(Control parent,String section) {
      CultureInfo culture=CultureInfo.CurrentUICulture;

      // For an executable Foo.exe and culture fr-CA, the loop tries Foohelp.fr-CA.htm, then
      // Foohelp.fr.htm, then Foohelp.htm, and it stops after the invariant culture.
      for (;;) {
        bool invariant=culture.Name==String.Empty;
        String localized_id=application_id+(invariant?"":"."+culture.Name);
        String path=Path.Combine(help_folder,localized_id+EXT);

        if (File.Exists(path)) {
          // With no section given, the Main_Contents anchor is opened.
          String specific=path+"#"+(section!=null?section:"Main_Contents");
          Help.ShowHelp(parent,specific);
          return true;
        }
        else
        if (invariant) {
          break;
        }
        else {
          culture=culture.Parent;
        }
      }

      return false;
    }

    private static String default_folder() {
      return PathUtil.system_folder;
    }

    private static String default_id() {
      return Path.GetFileNameWithoutExtension(PathUtil.app_path)+TAG_SUFFIX;
    }
  }
}
