/*
 * Lists the opaque, non-system named colours of Color, each with its property name and a display
 * name from JSON resources, falling back to the property name. The list is built on first use of
 * all and sorted with CompareTo, which find's binary search depends on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Text;

using ZenroNex.Core;

namespace ZenroNex.Visual {
  public struct NamedColor:IComparable<NamedColor> {
    private static List<NamedColor> _all=null;

    public static List<NamedColor> all {
      get {
        if (_all==null) {
          _all=get_all_colors();
        }

        return _all;
      }
    }

    private String _name;
    private String _display_name;
    private Color _color;

    private NamedColor(String name,String display_name,Color color) {
      _name=name;
      _display_name=display_name;
      _color=color;
    }

    public String name {
      get {
        return _name;
      }
    }

    public String display_name {
      get {
        return _display_name;
      }
    }

    public Color color {
      get {
        return _color;
      }
    }

    public static NamedColor find(String name) {
      int i=all.BinarySearch(new NamedColor(name,null,Color.Empty));

      if (i<0) {
        // A miss returns the default value, whose name and display name are null.
        return new NamedColor();
      }
      else {
        return all[i];
      }
    }

    public static List<NamedColor> get_all_colors() {
      List<NamedColor> colors=new List<NamedColor>();
      PropertyInfo[] properties=typeof(Color).GetProperties(BindingFlags.Static|
                                                            BindingFlags.Public);

      if (properties!=null) {
        ResourceManagerJSON res=new ResourceManagerJSON(typeof(NamedColor));

        foreach (PropertyInfo property in properties) {
          Object value=property.GetValue(null,null);

          if (value!=null) {
            Color c=(Color)value;

            // Only fully opaque, non-system colours are kept, so Transparent is left out.
            if ((!c.IsSystemColor)&&(!c.IsEmpty)&&(c.A==255)) {
              String enum_name=property.Name;
              String res_name=res.GetString(enum_name);
              String display_name=(res_name!=null)?res_name:enum_name;

              colors.Add(new NamedColor(enum_name,display_name,c));
            }
          }
        }
      }

      colors.TrimExcess();
      colors.Sort();
      return colors;
    }

    public int CompareTo(NamedColor other) {
      // Uses case-sensitive, culture-invariant ordering of the property name. Display names play
      // no part, so find must be given the property name, such as "Red".
      return String.Compare(name,other.name,StringComparison.InvariantCulture);
    }
  }
}
