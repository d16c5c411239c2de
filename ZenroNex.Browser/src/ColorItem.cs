/*
 * Presents one named colour as a browsable item. Its path is a ColorPath keyed by "@color:" plus
 * the colour name. Its icon is a swatch bitmap that is drawn on first request and cached in a
 * TaggedImageList under that same key, so later lookups reuse the index. SwatchInfo supplies the
 * swatch geometry: its size matches the generic document icon, and its widths are scaled from
 * low-resolution metrics.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using ZenroNex.Core;
using ZenroNex.Visual;

namespace ZenroNex.Browser {
public class ColorItem : Item
   {
   /// <summary>
   /// Its fields are public and can be changed after construction; ColorDirItem, for example,
   /// replaces inset_color.
   /// </summary>
   public class SwatchInfo
      {
      public Size  size;
      public int   inset_width;
      public Color inset_color;
      public int   border_width;
      public Color border_color;

      public SwatchInfo()
         {
         size         = infer_swatch_size();
         inset_width  = ZenroNex.Visual.Device.Dpi.scale_lores_metric(INSET_WIDTH_LORES);
         inset_color  = SystemColors.Window;
         border_width = ZenroNex.Visual.Device.Dpi.scale_lores_metric(BORDER_WIDTH_LORES);
         border_color = Color.Black;
         }
      }

   /// <summary>
   /// The path can be neither opened nor serialized; both throw NotSupportedException. Two paths
   /// are equal when their full names match without regard to case. has_prefix is the same as
   /// equality, so a colour path has no descendants.
   /// </summary>
   public class ColorPath : VirtualPath
      {
      public ColorPath(NamedColor c)
         {
         color = c;
         }

      public string full_name
         {
         get
            {
            return ColorItem.TAG_PREFIX + color.name;
            }
         }

      public string name
         {
         get
            {
            return color.name;
            }
         }

      public string extension
         {
         get
            {
            return String.Empty;
            }
         }

      public Stream open_read()
         {
         throw new NotSupportedException();
         }

      public bool has_prefix(VirtualPath x)
         {
         return equals(x);
         }

      public bool equals(VirtualPath x)
         {
         ColorPath p = x as ColorPath;
         return p != null && String.Equals(full_name, p.full_name, StringComparison.InvariantCultureIgnoreCase);
         }

      public Dictionary<string, object> serialize(Serializer x)
         {
         throw new NotSupportedException();
         }

      public bool Equals(VirtualPath x)
         {
         return equals(x);
         }

      private NamedColor color;
      }

   public ColorItem(NamedColor c, SwatchInfo info)
      {
      _color     = c;
      this.info  = info;
      }

   public NamedColor named_color
      {
      get
         {
         return _color;
         }
      }

   public VirtualPath get_path()
      {
      return new ColorPath(named_color);
      }

   public string get_display_name()
      {
      return named_color.display_name;
      }

   /// <summary>
   /// The first request for a colour in a given list draws and registers the swatch; later requests
   /// return the stored index.
   /// </summary>
   public int get_icon(TaggedImageList images)
      {
      return images.lookup(compose_image_tag(), create_swatch);
      }

   private string compose_image_tag()
      {
      return TAG_PREFIX + named_color.name;
      }

   /// <summary>
   /// Draws three nested bands: an outer ring inset_width wide in the inset colour, a ring
   /// border_width wide in the border colour, and the colour itself inside. For a 16x16 swatch with
   /// both widths 1, the ring at pixels 0 and 15 is inset, the ring at 1 and 14 is border, and
   /// pixels 2 to 13 (12x12) are filled.
   /// </summary>
   private Image create_swatch()
      {
      Rectangle r = new Rectangle(0, 0, info.size.Width, info.size.Height);
      Bitmap    b = new Bitmap(r.Width, r.Height);
      using (Graphics g = Graphics.FromImage(b))
         {
         using (Brush inset_brush = new SolidBrush(info.inset_color))
            {
            using (Brush border_brush = new SolidBrush(info.border_color))
               {
               using (Brush brush = new SolidBrush(named_color.color))
                  {
                  Rectangle r1 = r;
                  r1.Inflate(-info.inset_width, -info.inset_width);

                  Rectangle r2 = r1;
                  r2.Inflate(-info.border_width, -info.border_width);

                  Region reg1 = new Region(r);
                  reg1.Exclude(r1);

                  Region reg2 = new Region(r1);
                  reg2.Exclude(r2);

                  g.FillRegion(inset_brush, reg1);
                  g.FillRegion(border_brush, reg2);
                  reg1.Dispose();
                  reg2.Dispose();
                  g.FillRectangle(brush, r2);
                  }
               }
            }
         }
      return b;
      }

   /// <summary>
   /// Uses a temporary image list that is disposed afterwards. If the generic document icon lookup
   /// gives a negative index, the swatch keeps the 16x16 default.
   /// </summary>
   private static Size infer_swatch_size()
      {
      Size s = new Size(SWATCH_SIZE_LORES, SWATCH_SIZE_LORES);

      using (TaggedImageList l = new TaggedImageList())
         {
         int i = TaggedImageList.lookup_generic_document(l, false);
         if (i >= 0)
            s = l.image_list.Images[i].Size;
         }

      return s;
      }

   private static readonly string TAG_PREFIX = "@color:";

   public const int SWATCH_SIZE_LORES = 16;
   public const int INSET_WIDTH_LORES = 1;
   public const int BORDER_WIDTH_LORES = 1;

   private SwatchInfo info;

   private NamedColor _color;
   }
}
