/*
 * Base for the renderers that draw a skin at one tile size. It holds the owning skin, the tile
 * size and the deadlock-highlight option, and leaves render and Dispose to subclasses. The
 * protected helpers draw overlays sized from tile_size: corner brackets, cursor ticks, a selection
 * ring and a deadlock cross. Each overlay is drawn twice, first as a black shadow, then in colour
 * on top. scale_image stretches a whole image to a target size.
 */
using System;
using System.Drawing;

using SokoSave.Core;

namespace SokoSave.Visual
{
public abstract class SkinTilesBase<T>: SkinTiles, IDisposable {
	public abstract void render(CellMask mask, Graphics g, Point p);
	public int tile_size { get { return _tile_size; } }
	public abstract void Dispose();
	protected T owner { get { return _owner; } }
	protected bool highlight_deadlocked { get { return _highlight_deadlocked; } }

	private int _tile_size;
	private T _owner;
	private bool _highlight_deadlocked;

	public SkinTilesBase(T owner, int tile_size) {
		_owner = owner;
		_tile_size = tile_size;
		// The option is read once here, and highlight_deadlocked returns this stored copy for the
		// life of the instance.
		_highlight_deadlocked = CoreOptions.highlight_static_deadlocks;
	}

	/// <summary>
	/// The black copy drawn one pixel down-right acts as a shadow so the mark shows on any
	/// background.
	/// </summary>
	protected void render_highlighted(Graphics g, Point p) {
		using(Pen b = new Pen(Color.Black, 1), w = new Pen(Color.White, 1)) {
			render_highlighted(g, b, new Point(p.X+1, p.Y+1));
			render_highlighted(g, w, p);
		}
	}

	/// <summary>
	/// Each call draws one of the four corner brackets, one for each rightward/downward
	/// combination.
	/// </summary>
	private void render_highlighted(Graphics g, Pen c, Point p) {
		render_angle(g, c, p, true, true);
		render_angle(g, c, p, false, true);
		render_angle(g, c, p, true, false);
		render_angle(g, c, p, false, false);
	}

	private void render_angle(
		Graphics g, Pen c, Point p, bool rightward, bool downward) {
		// For 48-pixel tiles the corner arms sit 6 pixels from the edge and are 8 long.
		int ofs_out = tile_size/8;
		int ofs_in = tile_size/6;
		// Traced for a 48-pixel tile at the top-left bracket: ax is p.X+14 and ay is p.Y+6, the
		// arm runs left to p.X+6, then down 9 pixels to p.Y+15.
		int ax = p.X + (rightward ? ofs_in + ofs_out : tile_size - ofs_in - ofs_out - 1);
		int ay = p.Y + (downward ? ofs_out : tile_size - ofs_out - 1);
		int bx = ax + ofs_in*(rightward ? -1 : 1);
		int by = ay;
		int cx = bx;
		int cy = by + (ofs_in + 1)*(downward ? 1 : -1);
		Point[] lines = { new Point(ax, ay), new Point(bx, by), new Point(cx, cy) };
		g.DrawLines(c, lines);
	}

	protected void render_cursor(CellMask m, Graphics g, Point p) {
		// LEGAL takes precedence if both bits are set; with neither bit the cursor is light gray.
		Color color = ((m & CellMask.LEGAL) != 0 ? Color.Lime :
			             ((m & CellMask.ILLEGAL) != 0 ? Color.Red : Color.LightGray));
		using(Brush b = new SolidBrush(Color.Black), c = new SolidBrush(color)) {
			render_cursor(g, b, new Point(p.X+1, p.Y+1));
			render_cursor(g, c, p);
		}
	}

	private void render_cursor(Graphics g, Brush b, Point p) {
		// Four 2-pixel-thick ticks point at the tile centre, each tile_size/6 long, starting
		// tile_size/4 in from the edge.
		int ofs_tick = tile_size/4;
		int len_tick = tile_size/6;
		int ofs_x = p.X + tile_size/2 - 1;
		int ofs_y = p.Y + tile_size/2 - 1;
		g.FillRectangle(b, new Rectangle(
			p.X + ofs_tick, ofs_y, len_tick, 2));
		g.FillRectangle(b, new Rectangle(
			p.X - ofs_tick - len_tick + tile_size, ofs_y, len_tick, 2));
		g.FillRectangle(b, new Rectangle(
			ofs_x, p.Y + ofs_tick, 2, len_tick));
		g.FillRectangle(b, new Rectangle(
			ofs_x, p.Y - ofs_tick - len_tick + tile_size, 2, len_tick));
	}

	protected void render_selected(Graphics g, Point p) {
		using(Pen blk = new Pen(Color.Black, 1), wht = new Pen(Color.White, 1)) {
			render_selected(g, blk, new Point(p.X+1, p.Y+1));
			render_selected(g, wht, p);
		}
	}

	private void render_selected(Graphics g, Pen c, Point p) {
		// Inset on every side by a sixth of the tile, so a 48-pixel tile gets a 32-by-32 ring.
		int ofs = tile_size/6;
		Rectangle rect = new Rectangle(p.X, p.Y, tile_size, tile_size);
		rect.Inflate(-ofs, -ofs);
		g.DrawEllipse(c, rect);
	}

	protected void render_deadlocked(Graphics g, Point p) {
		using(Pen blk = new Pen(Color.Black, 1), red = new Pen(Color.Red, 1)) {
			// The shadow is offset downward only, unlike the other markers.
			render_deadlocked(g, blk, new Point(p.X, p.Y+1));
			render_deadlocked(g, red, p);
		}
	}

	private void render_deadlocked(Graphics g, Pen c, Point p) {
		// The cross spans the middle third of the tile, from 16 to 32 on a 48-pixel tile.
		int ofs = tile_size/3;
		g.DrawLine(c, p.X + ofs, p.Y + ofs, p.X + tile_size - ofs, p.Y + tile_size - ofs);
		g.DrawLine(c, p.X + ofs, p.Y + tile_size - ofs, p.X + tile_size - ofs, p.Y + ofs);
	}

	protected static Bitmap scale_image(Image p, Size s) {
		// The caller owns the returned bitmap and must dispose it.
		Bitmap b = new Bitmap(s.Width, s.Height);
		scale_image(p, b);
		return b;
	}

	protected static void scale_image(Image src, Image dst) {
		using(Graphics g = Graphics.FromImage(dst)) {
			// The source rectangle is the whole image, so a non-square source is stretched to fill
			// dst.
			g.DrawImage(src, new Rectangle(0, 0, dst.Width, dst.Height),
				new Rectangle(0, 0, src.Width, src.Height), GraphicsUnit.Pixel);
		}
	}
}}
