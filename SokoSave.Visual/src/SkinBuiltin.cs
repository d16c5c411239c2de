using System;
using System.Drawing;

using SokoSave.Core;

namespace SokoSave.Visual
{
/// <summary>
/// Skin that needs no picture sheet: every tile is drawn from plain shapes at the size asked for.
/// Used when no skin file is chosen or the chosen one fails to load.
/// </summary>
public class SkinBuiltin : SkinBase {
	/// <summary>
	/// This is the size reported to callers. get_tiles still draws at whatever size s it is given.
	/// </summary>
	private const int TILE_SIZE = 16;

	public SkinBuiltin(): base(false) { }

	/// <inheritdoc />
	public override SkinTiles get_tiles(int s) { return new Tiles(this, s); }

	/// <inheritdoc />
	public override int tile_size { get { return TILE_SIZE; } }

	/// <inheritdoc />
	public override int pusher_frame_count { get { return 0; } }

	/// <inheritdoc />
	public override int box_frame_count { get { return 0; } }

	/// <summary>
	/// The skin owns nothing; each Tiles instance owns and frees its own brushes and pen.
	/// </summary>
	protected override void dispose_resources() { }

	private class Tiles: SkinTilesBase<SkinBuiltin> {
		/// <summary>
		/// These GDI objects belong to this Tiles instance and are released in Dispose.
		/// </summary>
		private Brush wall, floor, goal, box, box_g, pusher, nose;
		private Pen edge;

		public Tiles(SkinBuiltin owner, int size): base(owner, size) {
			wall = new SolidBrush(Color.DimGray);
			floor = new SolidBrush(Color.Gainsboro);
			goal = new SolidBrush(Color.IndianRed);
			box = new SolidBrush(Color.Peru);
			box_g = new SolidBrush(Color.Gold);
			pusher = new SolidBrush(Color.RoyalBlue);
			nose = new SolidBrush(Color.White);
			edge = new Pen(Color.Black, 1);
		}

		public override void render(CellMask mask, Graphics g, Point p) {
			int s = tile_size;
			Rectangle cell = new Rectangle(p.X, p.Y, s, s);
			// A wall takes precedence over every other flag. Only the cursor is still drawn on top
			// of it.
			if((mask & CellMask.WALL) != 0) {
				g.FillRectangle(wall, cell);
			} else if((mask & (CellMask.EMPTY | CellMask.GOAL)) != 0) {
				g.FillRectangle(floor, cell);
				// The outline uses s - 1 because DrawRectangle covers width + 1 pixels. This keeps
				// the edge inside the cell.
				g.DrawRectangle(edge, p.X, p.Y, s - 1, s - 1);
				if((mask & CellMask.GOAL) != 0) {
					// Inset 3/8 on each side leaves a dot a quarter of the tile wide. For s = 16,
					// that is 4x4 at offset 6.
					g.FillEllipse(goal, inset(cell, s*3/8));
				}
				// A box hides the goal dot and turns gold on a goal. Box and pusher are exclusive,
				// and the box wins.
				if((mask & CellMask.BOX) != 0) {
					// For s = 16, the inset is 2, so the box is 12x12.
					Rectangle r = inset(cell, s/8);
					g.FillRectangle((mask & CellMask.GOAL) != 0 ? box_g : box, r);
					g.DrawRectangle(edge, r);
				} else if((mask & CellMask.PUSHER) != 0) {
					render_pusher(mask, g, cell);
				}
				// Markers are drawn after the contents so they stay visible, in the order dead,
				// reachable, selected.
				if(highlight_deadlocked && ((mask & CellMask.DEAD) != 0)) {
					render_deadlocked(g, p);
				}
				if((mask & CellMask.REACHABLE) != 0) { render_highlighted(g, p); }
				if((mask & CellMask.SELECTED) != 0) { render_selected(g, p); }
			}
			if((mask & CellMask.CURSOR) != 0) { render_cursor(mask, g, p); }
		}

		/// <summary>
		/// A round pusher; when the cell carries a direction, a dot marks the side it faces.
		/// </summary>
		private void render_pusher(CellMask mask, Graphics g, Rectangle cell) {
			Rectangle r = inset(cell, tile_size/8);
			g.FillEllipse(pusher, r);
			g.DrawEllipse(edge, r);
			foreach(Direction d in Direction.all) {
				if((mask & Puzzle.to_mask(d)) != 0) {
					int dx, dy;
					d.delta(out dx, out dy);
					// The nose is at least 2 px wide. For s = 16 it is 2; for s = 48 it is 8.
					int n = Math.Max(2, tile_size/6);
					// The nose is centred a quarter tile from the centre toward the facing side.
					// For s = 16, n = 2 and dx = 1, cx = X + 8 + 4 - 1 = X + 11.
					int cx = cell.X + tile_size/2 + dx*tile_size/4 - n/2;
					int cy = cell.Y + tile_size/2 + dy*tile_size/4 - n/2;
					g.FillEllipse(nose, cx, cy, n, n);
					// Only the first direction found is marked.
					break;
				}
			}
		}

		private static Rectangle inset(Rectangle r, int n) {
			// A negative Inflate shrinks each side by n, so width and height drop by 2n. r is a
			// struct copy, so the caller's value is unchanged.
			r.Inflate(-n, -n);
			return r;
		}

		public override void Dispose() {
			// A null wall marks the brushes as disposed, so a second Dispose frees nothing twice.
			if(wall != null) {
				wall.Dispose(); floor.Dispose(); goal.Dispose(); box.Dispose();
				box_g.Dispose(); pusher.Dispose(); nose.Dispose(); edge.Dispose();
				wall = null;
			}
			GC.SuppressFinalize(this);
		}
	}
}}
