/*
 * A control that draws every NamedColor as a square grid of swatches and tracks one selected index
 * into the sorted list. calc_metrics derives the grid, swatch size and centering offset from the
 * control size, and swatch_rect turns an index into a rectangle from those values. Painting,
 * invalidation and mouse hit-testing all go through swatch_rect, so they stay consistent with each
 * other. A selection change redraws only the old and new swatches, and a mouse press or move
 * selects the swatch under the pointer.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using ZenroNex.Core;

namespace ZenroNex.Visual {
  public class ColorPalette : Control {
    /// <summary>
    /// Each swatch gets a black frame of this width; the selected swatch also gets a highlight ring
    /// of the same width just inside it.
    /// </summary>
    private const int BORDER_SIZE_LORES = 1;
    
    /// <summary>The space between swatches</summary>
    private const int INTERCELL_LORES = 2;
    
    private System.ComponentModel.IContainer components;
    
    //--- state
    private List<NamedColor> colors;
    /// <summary>
    /// Columns and rows, both ceil(sqrt(count)), so the last rows may be partly empty; it is an
    /// empty size until metrics can be computed.
    /// </summary>
    private Size grid_size;
    /// <summary>
    /// Top-left corner of the grid, which centers the pixels left over by integer division.
    /// </summary>
    private Point offset;
    private Size swatch_size;
    
    //--- static resources
    private Brush black_brush;
    private Brush white_brush;
    
    //--- dpi-correctified cached-values
    private CacheVar<int> border_size;
    private CacheVar<int> intercell;
    
    //--- atomics
    /// <summary>Index into colors.  -1 = nothing selected.</summary>
    private int selected_swatch;
    
    protected override void Dispose(bool disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }
      if (disposing) {
        black_brush.Dispose();
        white_brush.Dispose();
      }
      base.Dispose (disposing);
    }
    
    #region Component Designer generated code
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
    }
    #endregion
    
    /// <summary>
    /// Setting a color that is not in the list finds index -1, which clears any current selection.
    /// </summary>
    public NamedColor? selected {
      get {
        if (selected_swatch >= 0) {
          return colors[selected_swatch];
        }
        return null;
      }
      set { select(value); }
    }
    
    public ColorPalette() {
      InitializeComponent();
      
      BackColor = SystemColors.Window;
      
      //--- init gdi
      black_brush = new SolidBrush(Color.Black);
      white_brush = new SolidBrush(Color.White);
      
      //--- init DPI-corrected values
      border_size = new CacheVar<int>(
        delegate { return Device.Dpi.scale_lores_metric(BORDER_SIZE_LORES); });
      intercell = new CacheVar<int>(
        delegate { return Device.Dpi.scale_lores_metric(INTERCELL_LORES); });
    
      //--- initialized derived values
      colors = NamedColor.get_all_colors();
      // Sorts by hue, then by value from bright to dark, then by saturation; a gray has hue -1 and
      // so sorts before every colored entry.
      colors.Sort(delegate(NamedColor c0, NamedColor c1) {
        return ColorUtil.cmp_hvs(c0.color, c1.color);
      });
      // Parent is still null here, so this leaves the metrics empty until OnResize recomputes
      // them.
      calc_metrics();
      
      //--- init atomic values    
      selected_swatch = -1;
    }
    
    /// <param name="swatch">an index into <code>colors</code>, or -1</param>
    private void select(int swatch) {
      // Indices at or past Count and repeated selections are ignored. The old rectangle is
      // invalidated before selected_swatch changes, so both the old and the new swatch get
      // repainted.
      if (swatch < colors.Count && swatch != selected_swatch) {
        if (selected_swatch >= 0) {
          Invalidate(swatch_rect(selected_swatch));
        }
        if (swatch >= 0) {
          Invalidate(swatch_rect(swatch));
        }
        selected_swatch = swatch;
      }
    }
    
    public void select(Color c) {
      // Matches by exact Color equality, and the first match wins.
      select(colors.FindIndex(delegate(NamedColor x) { return c == x.color; }));
    }
    
    public void select(NamedColor? c) {
      if (c != null) {
        select(c.Value.color);
      } else {
        select(-1);
      }
    }
    
    public void select(string name) {
      select(colors.FindIndex(delegate(NamedColor x) { return name == x.name; }));
    }

    private void calc_metrics() {
      if (Parent != null && colors != null && colors.Count > 0) {
        // Example: 20 colors and a gap of 2 give gw = 5 and 8 pixels of gaps. A width of 200 gives
        // swatches (200 - 8) / 5 = 38 wide, uses 198 pixels, and leaves an x offset of 1.
        int gw = (int)Math.Ceiling(Math.Sqrt(colors.Count));
        int t_intercell = (gw - 1) * intercell.value; 
        grid_size = new Size(gw, gw);
        swatch_size = new Size(
          (Width - t_intercell) / gw, (Height - t_intercell) / gw);
        offset = new Point(
          ((Width - (swatch_size.Width*gw + t_intercell)) / 2),
          ((Height - (swatch_size.Height*gw + t_intercell)) / 2));
          
      } else {
        grid_size = new Size();
        swatch_size = new Size();
        offset = new Point();
      }
    }
    
    protected override void OnPaintBackground(PaintEventArgs e) {
      //NB: 'clip' might be required when the parent does not support transparency
      
      Rectangle clip = e.ClipRectangle.IsEmpty
        ? ClientRectangle
        : e.ClipRectangle;
        
      // Fills BackColor only in the clipped area outside the swatches, so swatch areas are painted
      // once, by OnPaint.
      using (Region bkgd = new Region(ClientRectangle)) {
        bkgd.Intersect(clip);
        
        //exclude color swatches
        for (int c = 0; c < colors.Count; c++) {
          bkgd.Exclude(swatch_rect(c));
        }
        
        if (!bkgd.IsEmpty(e.Graphics)) {
          using (Brush b = new SolidBrush(BackColor)) {
            e.Graphics.FillRegion(b, bkgd);
          }
        }
      }
    }
    
    protected override void OnPaint(PaintEventArgs e) {
      Rectangle clip = e.ClipRectangle.IsEmpty
        ? ClientRectangle
        : e.ClipRectangle;
      
      for (int c = 0; c < colors.Count; c++) {
        paint_swatch(e.Graphics, c, clip);
      }
    }
    
    /// <param name="g">graphics object created from PaintEventArgs</param>
    /// <param name="swatch">swatch to paint</param>
    /// <param name="clip">clipping rectangle from a WM_PAINT message</param>
    private void paint_swatch(Graphics g, int swatch, Rectangle clip) {
      // Layers from the outside in: a black ring, then the highlight ring if this swatch is
      // selected, then the color fill in what remains.
      Rectangle sr = swatch_rect(swatch);
      if (clip.IntersectsWith(sr)) {
        //paint swatch background
        paint_border(g, sr, black_brush);
        
        //paint selected swatch border
        if (selected_swatch == swatch) {
          sr.Inflate(-border_size.value, -border_size.value);
          paint_border(g, sr, get_highlight_brush(colors[swatch].color));
        }
        
        //paint swatch
        sr.Inflate(-border_size.value, -border_size.value);
        using (Brush brush = new SolidBrush(colors[swatch].color)) {
          g.FillRectangle(brush, sr);
        }
      }
    }
    
    private void paint_border(Graphics g, Rectangle r, Color c) {
      using (Brush brush = new SolidBrush(c)) {
        paint_border(g, r, brush);
      }
    }
    
    /// <summary>
    /// Draws a ring border_size wide just inside r by cutting the inner rectangle out of r's
    /// region.
    /// </summary>
    private void paint_border(Graphics g, Rectangle r, Brush b) {
      using (Region border = new Region(r)) {
      
	      Rectangle r_inner = r;
	      r_inner.Inflate(-border_size.value, -border_size.value);
	
	      border.Exclude(r_inner);
	      if (!border.IsEmpty(g)) {
	        g.FillRegion(b, border);
	      }
      }
    }
    /// <summary>
    /// Returns white for colors whose value is below 0.7 and black otherwise; both are shared
    /// brushes that the caller must not dispose.
    /// </summary>
    private Brush get_highlight_brush(Color c) {
      float h, s, v;
      ColorUtil.calc_hsv(c, out h, out s, out v);
      return v < 0.7f
        ? white_brush
        : black_brush;
    }
    
    private Rectangle swatch_rect(int swatch) {
      // Row-major layout: with 5 columns, index 7 is row 1, column 2.
      int row = swatch / grid_size.Width;
      int col = swatch % grid_size.Width;
      
      return new Rectangle(
        offset.X + (intercell.value + swatch_size.Width) * col,
        offset.Y + (intercell.value + swatch_size.Height) * row,
        swatch_size.Width,
        swatch_size.Height);
    }
    
    protected override void OnResize(EventArgs e) {
      base.OnResize (e);
      calc_metrics();
    }
    
    protected override void OnMouseDown(MouseEventArgs e) {
      mouse_hit(new Point(e.X, e.Y));
    }
    protected override void OnMouseMove(MouseEventArgs e) {
      mouse_hit(new Point(e.X, e.Y));
    }
    private void mouse_hit(Point p0) {
      Point p = p0;
      p.Offset(-offset.X, -offset.Y);
      
      //NB: we assume all 'columns' are the same width and all gaps are the same
      int col = p.X / (swatch_size.Width + intercell.value);
      int row = p.Y / (swatch_size.Height + intercell.value);
      int swatch = row * grid_size.Width + col;
      
      if (swatch_rect(swatch).Contains(p0)) {
        select(swatch);
      }
    }
    
    protected override void OnKeyPress(KeyPressEventArgs e) {
      base.OnKeyPress(e);
    }
  }
}
