/*
 * Draws text inside a filled, outlined box with one-pixel notched corners and an optional
 * triangular foot at one corner. paint builds the outline as a closed polygon, walking relative
 * moves clockwise from the lower left and adding the foot on the top or bottom edge. It then draws
 * the base class's text inside the padding. get_size reserves the same margin, padding and foot
 * height that paint uses.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ZenroNex.Visual {
  /// <summary>
  /// Small overlay for annotating desktop UI elements.
  /// </summary>
  public class TooltipOverlay:TextOverlay {
    public enum Foot {
      NONE,
      TOP_LEFT,
      TOP_RIGHT,
      BOTTOM_LEFT,
      BOTTOM_RIGHT,
    }

    /// <summary>
    /// jump adds an absolute vertex and each move adds one relative to the last vertex, so a move
    /// needs a prior jump.
    /// </summary>
    private class Points {
      private List<Point> _vertices;

      public List<Point> vertices {
        get {
          return _vertices;
        }
      }

      public Points() {
        _vertices=new List<Point>();
      }

      public void jump(int x,int y) {
        _vertices.Add(new Point(x,y));
      }

      public void move(int dx,int dy) {
        Point p=_vertices[_vertices.Count-1];

        _vertices.Add(new Point(p.X+dx,p.Y+dy));
      }
    }

    private const int BORDER_COLOR=0x333333;
    private const int FILL_COLOR=0xFFFF80;
    private const int FILL_DARK_COLOR=0xB5B55B;
    private const int HPADDING=2+4;
    private const int VPADDING=2+2;
    private const int FOOT_SIZE=10;

    private int margin;
    private Foot foot;
    private bool _highlighted;

    public bool highlighted {
      get {
        return _highlighted;
      }
      set {
        if (_highlighted!=value) {
          _highlighted=value;
          on_invalidated();
        }
      }
    }

    public TooltipOverlay(Font font,Foot foot,String text):base(font,Color.Black,
                                                                HorizontalAlignment.Left,
                                                                text) {
      margin=Device.Dpi.scale_lores_metric(1);
      this.foot=foot;
    }

    public override void paint(Graphics g,Point origin,Rectangle clip) {
      Point o=origin;
      o.Offset(margin,margin);

      Region old_clip=g.Clip;

      g.SetClip(clip);

      Size s=base.get_size(g);
      // The body is kept at least as wide as the foot, as get_size makes room for.
      if (foot!=Foot.NONE) {
        s.Width=Math.Max(s.Width,FOOT_SIZE);
      }
      // A top foot pushes the body down by FOOT_SIZE; a bottom foot hangs below the body, within
      // the height that get_size adds.
      int foot_height=(foot==Foot.TOP_LEFT||foot==Foot.TOP_RIGHT)?FOOT_SIZE:0;
      Points points=new Points();

      // With no foot, origin (0,0), text size W by H and padding 6 and 4, the outline runs from
      // (6,8+H) round through (0,1), (6,0) and (12+W,1) and back, giving a box W+12 by H+8.
      points.jump(o.X+HPADDING,o.Y+VPADDING*2+s.Height+foot_height);
      points.move(-(HPADDING-1),0);
      points.move(0,-1);
      points.move(-1,0);
      points.move(0,-(HPADDING+s.Height));
      points.move(+1,0);
      points.move(0,-1);
      points.move(+(HPADDING-1),0);

      // HPADDING+VPADDING equals FOOT_SIZE, so the foot is a right triangle 10 on each side.
      // TOP_LEFT puts its tip at (6,0), above a body that starts at y 10.
      if (foot==Foot.TOP_LEFT) {
        points.move(0,-(HPADDING+VPADDING));
        points.move(FOOT_SIZE,FOOT_SIZE);
        points.move(s.Width-FOOT_SIZE,0);
      }
      else
      if (foot==Foot.TOP_RIGHT) {
        points.move(s.Width-FOOT_SIZE,0);
        points.move(FOOT_SIZE,-(HPADDING+VPADDING));
        points.move(0,FOOT_SIZE);
      }
      else {
        points.move(s.Width,0);
      }

      points.move(HPADDING-1,0);
      points.move(0,+1);
      points.move(+1,0);
      points.move(0,HPADDING+s.Height);
      points.move(-1,0);
      points.move(0,+1);
      points.move(-(HPADDING-1),0);

      // Bottom feet mirror the top ones: BOTTOM_RIGHT drops from the right end of the bottom edge
      // to a tip FOOT_SIZE lower, then returns diagonally.
      if (foot==Foot.BOTTOM_RIGHT) {
        points.move(0,FOOT_SIZE);
        points.move(-(HPADDING+VPADDING),-(HPADDING+VPADDING));
        points.move(-(s.Width-FOOT_SIZE),0);
      }
      else
      if (foot==Foot.BOTTOM_LEFT) {
        points.move(-(s.Width-FOOT_SIZE),0);
        points.move(-(HPADDING+VPADDING),FOOT_SIZE);
        points.move(0,-(HPADDING+VPADDING));
      }
      else {
        points.move(-s.Width,0);
      }

      Point[] vertices=points.vertices.ToArray();
      int fill_color=highlighted?FILL_DARK_COLOR:FILL_COLOR;

      // Color.FromArgb of a bare RGB constant has alpha 0, so alpha is forced to 255.
      using (Brush fill=new SolidBrush(Color.FromArgb(255,Color.FromArgb(fill_color)))) {
        g.FillPolygon(fill,vertices);
      }

      using (Pen line=new Pen(Color.FromArgb(255,Color.FromArgb(BORDER_COLOR)))) {
        g.DrawPolygon(line,vertices);
      }

      g.Clip=old_clip;
      old_clip.Dispose();

      Point text_origin=o;
      text_origin.Offset(HPADDING,VPADDING+foot_height);
      base.paint(g,text_origin,clip);
    }

    public override Size get_size(Graphics g) {
      Size s=base.get_size(g);
      int width=s.Width;
      int height=s.Height;

      if (foot!=Foot.NONE) {
        width=Math.Max(width,FOOT_SIZE);
        height+=FOOT_SIZE;
      }

      // For example, text 50 by 12 with a foot and margin m gives a size of 62+2m by 30+2m.
      return new Size(width+(margin+HPADDING)*2,height+(margin+VPADDING)*2);
    }
  }
}
