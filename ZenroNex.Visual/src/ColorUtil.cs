using System;
using System.Drawing;

namespace ZenroNex.Visual {
  public static class ColorUtil {
    /// <summary>calculate HVS color-space coordinates</summary>
    /// <param name="c">color to convert to HVS</param>
    /// <param name="h">hue; -1 if (timely) undefined</param>
    /// <param name="s">saturation</param>
    /// <param name="v">value</param>
    public static void calc_hsv(Color c, out float h, out float s, out float v) {
      float r = c.R / 255f;
      float g = c.G / 255f;
      float b = c.B / 255f;
  
      float min = Math.Min(r, Math.Min(g, b));
      float max = Math.Max(r, Math.Max(g, b));
      
      // Greys get hue -1, so in sorting they all come before any chromatic colour.
      if (max == min) {
        h = -1; //undefined
      } else {
        // Hue lands in [0,360): red-dominant colours with g < b get 360 added so they wrap instead
        // of going negative.
        int off = max == b ? 240 : (max == g ? 120 : (g < b ? 360 : 0));
        float hp = max == b
          ? r - g
          : (max == g
            ? b - r
            : g - b);
        h = 60 * hp / (max - min) + off;
      }
      
      s = max == 0 ? 0 : 1f - min / max;
      v = max;
    }
    
    /// <summary>compare two colors based on HSV color space</summary>
    /// <param name="c1">comparand 1</param>
    /// <param name="c2">comparand 2</param>
    public static int cmp_hvs(Color c1, Color c2) {
      float h1, s1, v1;
      calc_hsv(c1, out h1, out s1, out v1);
      
      float h2, s2, v2;
      calc_hsv(c2, out h2, out s2, out v2);
      
      int h_cmp = h1.CompareTo(h2);
      int s_cmp = s1.CompareTo(s2);
      // Value is compared reversed, so within a hue brighter colours come first; saturation only
      // breaks value ties.
      int v_cmp = v2.CompareTo(v1); //reverse order
      
      // Equal hue ties, then value, then saturation; e.g. two pure reds differing only in
      // brightness put the brighter first.
      return h_cmp == 0
        ? (v_cmp != 0 ? v_cmp : s_cmp)
        : h_cmp;
    }
  }
}
