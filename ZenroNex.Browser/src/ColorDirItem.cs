/*
 * Acts as a folder item with no path, whose children are one ColorItem for each entry in
 * NamedColor.all. The swatch inset is painted in the given background colour, which defaults to
 * the system window colour.
 */
using System.Collections.Generic;
using System.Drawing;
using ZenroNex.Core;
using ZenroNex.Visual;

namespace ZenroNex.Browser {

public class ColorDirItem : DirItemBase
   {
   public ColorDirItem(string name) 
      : this(name, SystemColors.Window)
      {
      }

   public ColorDirItem(string name, Color back_color)
      : base(new Context())
      {
      this.name       = name;
      this.back_color = back_color;
      }

   public override VirtualPath get_path()
      {
      return null;
      }

   public override string get_display_name()
      {
      return name;
      }

   /// <summary>
   /// Returns an empty list when NamedColor.all is null. A single SwatchInfo is shared by every
   /// child, so all the swatches have the same size and colours.
   /// </summary>
   protected override List<Item> scan()
      {
      List<Item> items = new List<Item>();
      List<NamedColor> colors = NamedColor.all;
      if (colors != null)
         {
         ColorItem.SwatchInfo info = new ColorItem.SwatchInfo();
         info.inset_color = back_color;
         foreach (NamedColor c in colors)
            items.Add(new ColorItem(c, info));
         }
      return items;
      }

   private string name;
   private Color back_color;
   }
}
