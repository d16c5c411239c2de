/*
 * Builds a skin from a single sheet image by cutting square tiles out of it and keying each by the
 * CellMask it draws. A layout definition is chosen from a JSON file by the sheet's reduced
 * width/height ratio, or by a guessed row count. Definitions inherit keys through their "parents"
 * lists. The tile size is the sheet height divided by the deepest row any entry uses. Walls get
 * one image per neighbour combination plus a measured slice size. The nested Tiles class scales
 * tiles lazily for one display size and composes each wall from four quadrant rectangles.
 */
using System;
using System.Drawing;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using SokoSave.Core;
using ZenroNex.Core;
using ZenroNex.JSON;
using ZenroNex.Visual;

namespace SokoSave.Visual
{
/// <summary>
/// Cuts every tile once in the constructor and keeps them unscaled; each Tiles object from
/// get_tiles scales them for the size it was given.
/// </summary>
public class SkinCommon : SkinBase {
	/// <summary>
	/// The set of tile cell masks and their corresponding images.
	/// Tile images are not scaled.
	/// </summary>
	public Dictionary<CellMask,Image> unscaled_tiles { get { return _unscaled_tiles; } }

	/// <summary>
	/// The dimensions of the top-left slice of a wall tile, as measured from the wall meta tile.
	/// </summary>
	public Size wall_slice { get { return _wall_slice; } }

	/// <summary>
	/// Creates a new common skin.
	/// </summary>
	public SkinCommon(VirtualPath path): this(path, false) { }

	/// <summary>
	/// Creates a new common skin.
	/// </summary>
	public SkinCommon(VirtualPath path, bool shared): base(shared) {
		// Both fields must be set before load_tiles, which overwrites them as a side effect;
		// assigning them afterwards would discard the loaded values.
		animation_frame_count = 0;
		_wall_slice = Size.Empty;
		_unscaled_tiles = load_tiles(path);
	}

	/// <inheritdoc />
	public override SkinTiles get_tiles(int s) { return new Tiles(this, s); }

	/// <inheritdoc />
	public override int tile_size { get { return _unscaled_tiles[CellMask.WALL].Width; } }

	/// <inheritdoc />
	public override int pusher_frame_count { get { return animation_frame_count; } }

	/// <inheritdoc />
	public override int box_frame_count { get { return animation_frame_count; } }

	/// <summary>
	/// Carries the sheet path along with each definition, parents included, so any error raised
	/// while reading a parent still names the sheet file.
	/// </summary>
	private struct SkinDef {
		public IDictionary dict;
		public VirtualPath path;
		public SkinDef(IDictionary dict, VirtualPath path) { this.dict = dict; this.path = path; }
	}
	/// <summary>
	/// Frames per animated row: 0 when neither pusher nor box frames are defined, otherwise the
	/// sheet width in tiles.
	/// </summary>
	private int animation_frame_count;
	private Dictionary<CellMask,Image> _unscaled_tiles;
	private Size _wall_slice;

	/// <summary>
	/// Releases every cut tile; clearing the field makes a second call do nothing.
	/// </summary>
	protected override void dispose_resources() {
		if(_unscaled_tiles != null) {
			ListUtil.dispose(_unscaled_tiles.Values);
			_unscaled_tiles = null;
		}
	}

	/// <summary>
	/// Lists the parent definitions consulted when a key is missing; after chain_parents it holds
	/// the definition dictionaries rather than their names.
	/// </summary>
	private const string PARENTS_KEY = "parents";

	private const string EMPTY_KEY = "empty";
	private const string PUSHER_KEY = "pusher";
	private const string BOX_KEY = "box";
	private const string EMPTY_GOAL_KEY = "emptygoal";
	private const string PUSHER_GOAL_KEY = "pushergoal";
	private const string BOX_GOAL_KEY = "boxgoal";

	private const string WALL_CORNER_KEY = "wallcorner";
	private const string WALL_HORIZ_KEY = "wallhoriz";
	private const string WALL_VERT_KEY = "wallvert";
	private const string WALL_EMBED_KEY = "wallembed";
	private const string WALL_SOLO_KEY = "wallsolo";
	private const string WALL_META_KEY = "wallmeta";

	private const string PUSHER_ORIENT_KEY = "pusherorient";
	private const string PUSHER_GOAL_ORIENT_KEY = "pushergoalorient";
	/// <summary>
	/// Joined with each direction's ToString() to form the key whose value is that direction's
	/// sheet column.
	/// </summary>
	private const string PUSHER_ORIENT_BASE_KEY = "pusher";

	/// <summary>
	/// Each frames key holds one row number; the frames run across that row from column 0.
	/// </summary>
	private const string PUSHER_FRAMES_KEY = "pusherframes";
	private const string PUSHER_GOAL_FRAMES_KEY = "pushergoalframes";
	private const string BOX_FRAMES_KEY = "boxframes";
	private const string BOX_GOAL_FRAMES_KEY = "boxgoalframes";

	/// <summary>
	/// Top-level list of row counts, tried in order, when the sheet's ratio has no definition of
	/// its own.
	/// </summary>
	private const string GUESS_ROWS_KEY = "guessrows";

	private Dictionary<CellMask,Image> load_tiles(VirtualPath path) {
		Dictionary<CellMask,Image> tiles = new Dictionary<CellMask,Image>();
		// Every tile is drawn into a new Bitmap, so the tiles outlive the sheet disposed at the
		// end of this block.
		using(Image t = ImageUtil.load_image(path)) {
			SkinDef def = get_skin_def(t, path);
			// The size must be known before any cut, since every extract works in tile units.
			int size = infer_tile_size(def, t);
			assign(tiles, CellMask.EMPTY, false, t, EMPTY_KEY, def, size);
			assign(tiles, CellMask.GOAL, false, t, EMPTY_GOAL_KEY, def, size);
			assign(tiles, CellMask.PUSHER_OFF_GOAL, false, t, PUSHER_KEY, def, size);
			assign(tiles, CellMask.PUSHER_ON_GOAL, false, t, PUSHER_GOAL_KEY, def, size);
			assign(tiles, CellMask.BOX_OFF_GOAL, false, t, BOX_KEY, def, size);
			assign(tiles, CellMask.BOX_ON_GOAL, false, t, BOX_GOAL_KEY, def, size);
			// The solo wall must be stored before the next call, which reads it as the fallback
			// for every missing wall variant.
			assign(tiles, CellMask.WALL, false, t, WALL_SOLO_KEY, def, size);
			extract_continuous_walls(tiles, t, def, size);
			extract_animations(tiles, t, def, size);
			extract_oriented(tiles, t, def, size);
			_wall_slice = parse_wall_meta(t, def, size);
		}
		return tiles;
	}

	/// <summary>
	/// Measures how far the meta tile's top-left colour runs along its top row and its left column,
	/// giving the width and height of the top-left slice.
	/// </summary>
	private static Size parse_wall_meta(Image src, SkinDef def, int size) {
		using(Bitmap meta = extract(src, WALL_META_KEY, def, size)) {
			return new Size(measure_slice(meta, Direction.right, meta.Width),
			                measure_slice(meta, Direction.down,  meta.Height));
		}
	}

	/// <summary>
	/// Steps p from the corner in direction d until a pixel differs from the corner's colour, and
	/// returns that index. Example: in a 32-pixel row whose first 10 pixels match, this returns 10.
	/// If all 32 match, it returns lim/2 = 16.
	/// </summary>
	private static int measure_slice(Bitmap meta, Direction d, int lim) {
		Color c = meta.GetPixel(0,0);
		Coord p = new Coord(0,0);
		int i = 0;
		while(i < lim) {
			if(c != meta.GetPixel(p.x,p.y)) { return i; }
			++i;
			p = p.move(d);
		}
		return lim/2;
	}

	/// <summary>
	/// Assign the wall tiles for each combination of neighbouring walls.
	/// </summary>
	private static void extract_continuous_walls(
		Dictionary<CellMask,Image> tiles, Image src, SkinDef def, int size) {
		CellMask WALL = CellMask.WALL;
		CellMask N = CellMask.UP;
		CellMask NE = CellMask.NORTH;
		CellMask E = CellMask.RIGHT;
		CellMask SE = CellMask.EAST;
		CellMask S = CellMask.DOWN;
		CellMask SW = CellMask.SOUTH;
		CellMask W = CellMask.LEFT;
		CellMask NW = CellMask.WEST;
		Image default_wall = tiles[CellMask.WALL];
		Image wall;
		// Diagonal-only neighbours reuse the solo wall image.
		tiles[WALL|NE] = tiles[WALL|SE] = tiles[WALL|SW] = tiles[WALL|NW] = default_wall;
		wall = extract_wall_tile(src, WALL_CORNER_KEY, def, size, default_wall);
		// Two orthogonal neighbours without the diagonal between them use the corner tile.
		tiles[WALL|W|N] = tiles[WALL|N|E] = tiles[WALL|E|S] = tiles[WALL|S|W] = wall;
		wall = extract_wall_tile(src, WALL_HORIZ_KEY, def, size, default_wall);
		// A single left or right neighbour, alone or with one adjacent diagonal, uses the
		// horizontal tile.
		tiles[WALL|W]    = tiles[WALL|W|NW] = tiles[WALL|NE|E] = tiles[WALL|E] =
			tiles[WALL|E|SE] = tiles[WALL|SW|W] = wall;
		wall = extract_wall_tile(src, WALL_VERT_KEY, def, size, default_wall);
		// A single up or down neighbour, alone or with one adjacent diagonal, uses the vertical
		// tile.
		tiles[WALL|NW|N] = tiles[WALL|N] = tiles[WALL|N|NE] =
			tiles[WALL|SE|S] = tiles[WALL|S] = tiles[WALL|S|SW] = wall;
		wall = extract_wall_tile(src, WALL_EMBED_KEY, def, size, default_wall);
		// Two orthogonal neighbours plus the diagonal between them, such as W|NW|N, use the
		// embedded tile.
		tiles[WALL|W|NW|N] = tiles[WALL|N|NE|E] = tiles[WALL|E|SE|S] =
			tiles[WALL|S|SW|W] = wall;
	}

	/// <summary>
	/// Lets a sheet omit any wall variant; the solo wall is shown in its place.
	/// </summary>
	private static Image extract_wall_tile(
		Image src, string key, SkinDef def, int size, Image fallback) {
		Image i = extract(src, key, def, size);
		return (i == null ? fallback : i);
	}

	private void extract_oriented(Dictionary<CellMask,Image> tiles, Image src, SkinDef def, int size) {
		// Orientation tiles are read only when the definition has a pusher orientation row;
		// otherwise the pusher keeps its single tile.
		bool has_orientation = (search(PUSHER_ORIENT_KEY, def) != null);
		if(has_orientation) {
			extract_oriented(tiles, CellMask.PUSHER_OFF_GOAL, src, PUSHER_ORIENT_KEY, def, size);
			extract_oriented(tiles, CellMask.PUSHER_ON_GOAL, src, PUSHER_GOAL_ORIENT_KEY, def, size);
		}
	}

	private void extract_oriented(
		Dictionary<CellMask,Image> tiles, CellMask m, Image src, string key, SkinDef def, int size) {
		// The key gives the row, and each direction's own key gives the column within it. The tile
		// is stored under the pusher mask plus that direction's bit from Puzzle.to_mask.
		int row = Convert.ToInt32(search(key, def));
		foreach(Direction d in Direction.all_square) {
			int col = Convert.ToInt32(search(PUSHER_ORIENT_BASE_KEY + d.ToString(), def));
			tiles[m|Puzzle.to_mask(d)] = extract(src, new Coord(col, row), size);
		}
	}

	private void extract_animations(Dictionary<CellMask,Image> tiles, Image src, SkinDef def, int size) {
		int nframes = compute_animation_frame_count(src, def, size);
		animation_frame_count = nframes;
		// With no frames, no animated masks exist and render_tile falls back to the still tiles.
		if(nframes != 0) {
			assign_frames(tiles, CellMask.PUSHER_OFF_GOAL | CellMask.SELECTED, src, PUSHER_FRAMES_KEY, def, size, nframes);
			assign_frames(tiles, CellMask.PUSHER_ON_GOAL | CellMask.SELECTED, src, PUSHER_GOAL_FRAMES_KEY, def, size, nframes);
			assign_frames(tiles, CellMask.BOX_OFF_GOAL | CellMask.SELECTED, src, BOX_FRAMES_KEY, def, size, nframes);
			assign_frames(tiles, CellMask.BOX_ON_GOAL | CellMask.SELECTED, src, BOX_GOAL_FRAMES_KEY, def, size, nframes);
		}
	}

	/// <summary>
	/// Every column of the sheet counts as a frame. Example: a 320-pixel-wide sheet with 32-pixel
	/// tiles gives 10 frames, and integer division drops any partial column.
	/// </summary>
	private static int compute_animation_frame_count(Image src, SkinDef def, int size) {
		bool has_pusher = (search(PUSHER_FRAMES_KEY, def) != null);
		bool has_box = (search(BOX_FRAMES_KEY, def) != null);
		return ((has_pusher || has_box) ? src.Width / size : 0);
	}

	private static void assign_frames(
		Dictionary<CellMask,Image> tiles, CellMask m, Image src, string key, SkinDef def,
		int size, int nframes) {
		Image[] frames = extract_frames(src, key, def, size, nframes);
		if(frames != null) {
			// Frame 0 is stored under m itself, so the first frame has no animation bits set.
			uint frame = 0;
			foreach(Image i in frames) {
				// The frame index is packed into the mask's top bits in steps of ANIMATION_BASE;
				// once the step wraps uint back to 0, further frames are dropped, so at most 4096
				// frames are stored.
				tiles[(CellMask) ((uint) m | frame)] = i;
				frame += (uint) CellMask.ANIMATION_BASE;
				if(frame == 0) { break; }
			}
		}
	}

	/// <summary>
	/// Returns null when the key is absent, which makes assign_frames skip that object.
	/// </summary>
	private static Image[] extract_frames(
		Image src, string key, SkinDef def, int size, int nframes) {
		Image[] frames = null;
		object a = search(key, def);
		if(a != null) {
			frames = new Image[nframes];
			int row = Convert.ToInt32(a);
			for(int i = 0; i < nframes; ++i) {
				frames[i] = extract(src, new Coord(i, row), size);
			}
		}
		return frames;
	}

	/// <summary>
	/// Stores the tile cut for key under mask m. A missing required key aborts loading with an
	/// error naming that key.
	/// </summary>
	private static void assign(
		Dictionary<CellMask,Image> tiles, CellMask m, bool optional, Image src,
		string key, SkinDef def, int size) {
		Image t = extract(src, key, def, size);
		if(t != null) {
			tiles[m] = t;
		} else if(!optional) {
			// The skin is not made, so the tiles cut so far are released here.
			ListUtil.dispose(tiles.Values);
			throw new Exception(def.path, "error.missing", key);
		}
	}

	/// <summary>
	/// Cuts the tile named by key out of the skin sheet. If the key name is not found, then this function
	/// returns null.
	/// </summary>
	private static Bitmap extract(Image src, string key, SkinDef def, int size) {
		Bitmap t = null;
		object a = search(key, def);
		if(a != null) {
			// The key's value is a [column, row] pair in tile units.
			object[] b = (object[]) a;
			Coord c = new Coord(Convert.ToInt32(b[0]), Convert.ToInt32(b[1]));
			t = extract(src, c, size);
		}
		return t;
	}

	/// <summary>
	/// Copies the size-by-size square at pixel (c.x*size, c.y*size). Example: c=(2,1) with size 32
	/// reads the source rectangle (64,32,32,32).
	/// </summary>
	private static Bitmap extract(Image src, Coord c, int size) {
		Bitmap t = new Bitmap(size, size);
		using(Graphics g = Graphics.FromImage(t)) {
			g.DrawImage(src, 0, 0, new Rectangle(c.x*size, c.y*size, size, size),
				GraphicsUnit.Pixel);
		}
		return t;
	}

	/// <summary>
	/// Checks the definition's own keys first, then each parent depth-first in listed order; the
	/// first non-null value wins.
	/// </summary>
	private static object search(string key, SkinDef def) {
		object result = null;
		if(def.dict.Contains(key)) {
			result = def.dict[key];
		} else if(def.dict.Contains(PARENTS_KEY)) {
			foreach(object o in (object[]) def.dict[PARENTS_KEY]) {
				SkinDef s = new SkinDef((IDictionary) o, def.path);
				if((result = search(key, s)) != null) { break; }
			}
		}
		return result;
	}

	/// <summary>
	/// Example: a sheet 256 pixels high whose deepest entry needs 8 rows gives 32-pixel tiles. A
	/// height of 250 would throw, as would a definition with no entries.
	/// </summary>
	private static int infer_tile_size(SkinDef def, Image i) {
		int rows = infer_composite_rows(def);
		if(rows == 0 || (i.Height % rows) != 0) {
			throw new Exception(def.path, "error.size");
		}
		return i.Height/rows;
	}

	/// <summary>
	/// Count how many rows do all the images demand, according to this skin's definition.
	/// </summary>
	private static int infer_composite_rows(SkinDef def) {
		int biggest_row = 0;
		// A [column, row] pair contributes its row, and a bare number is itself taken as a row
		// index. Either way the count is index plus one, so "box": [3,5] demands 6 rows.
		foreach(DictionaryEntry e in def.dict) {
			int my_row = 0;
			if(e.Key.Equals(PARENTS_KEY)) {
				int parents_row;
				foreach(object o in (object[]) e.Value) {
					SkinDef parent = new SkinDef((IDictionary) o, def.path);
					parents_row = infer_composite_rows(parent);
					my_row = (parents_row > my_row ? parents_row : my_row);
				}
			} else {
				object[] a = e.Value as object[];
				my_row = 1 + Convert.ToInt32(a == null ? e.Value : a[1]);
			}
			biggest_row = (my_row > biggest_row ? my_row : biggest_row);
		}
		return biggest_row;
	}

	/// <summary>
	/// Search the image to see which skin this is.
	/// </summary>
	private static SkinDef get_skin_def(Image i, VirtualPath path) {
		int w = i.Width;
		int h = i.Height;
		int gcd = compute_gcd(w, h);
		// The ratio is reduced by the gcd. Example: a 640x384 sheet reduces to "5/3".
		string format = (w/gcd) + "/" + (h/gcd);
		IDictionary skins = get_skin_defs();
		if(!skins.Contains(format)) {
			int rows = guess_rows(w, h, skins);
			if(rows > 0) {
				format = "?/" + rows;
			} else {
				throw new Exception(path, "error.ratio", format);
			}
		}
		// Reaching here means either the ratio key or the guessed "?/rows" key exists in the
		// definitions.
		return new SkinDef((IDictionary) skins[format], path);
	}

	/// <summary>
	/// Returns the first candidate that splits the height into whole rows and the width into whole
	/// tiles of that height. Example: for 320x96 with candidates [4,3], 4 gives 24-pixel tiles and
	/// 320%24=8, so it fails; 3 gives 32-pixel tiles, which fit, so this returns 3.
	/// </summary>
	private static int guess_rows(int w, int h, IDictionary defs) {
		object[] rows = (object[]) defs[GUESS_ROWS_KEY];
		foreach(object o in rows) {
			int i = Convert.ToInt32(o);
			if((h % i) == 0 && (w % (h/i)) == 0) {
				return i;
			}
		}
		return 0;
	}

	/// <summary>
	/// Apply Euclid's algorithm, and return the greatest common divisor of the two values.
	/// </summary>
	private static int compute_gcd(int a, int b) {
		while(b != 0) {
			int c = b;
			b = a % b;
			a = c; 
		}
		return a;
	}

	/// <summary>
	/// Parse the JSON file containing the skin definitions, and link each definition to
	/// its parents.
	/// </summary>
	private static IDictionary get_skin_defs() {
		IDictionary result;
		// The file is read and parsed on every call, so each new skin reads the definitions
		// afresh.
		string path = CoreOptions.path_expander.expand(Properties.Resources.skin_common_defs);
		using(TextReader t = File.OpenText(path)) {
			JSON_Parser parser = new JSON_Parser(t, path, false);
			result = (IDictionary) parser.parse().to_native();
		}
		chain_parents(result);
		return result;
	}

	/// <summary>
	/// Link each skin def to its parents, dereferencing any mentions by name.
	/// </summary>
	private static void chain_parents(IDictionary defs) {
		foreach(DictionaryEntry d in defs) {
			IDictionary e = d.Value as IDictionary;
			if(e != null && e.Contains(PARENTS_KEY)) {
				object[] o = (object[]) e[PARENTS_KEY];
				for(int i = 0; i < o.Length; ++i) {
					o[i] = defs[o[i]];
				}
			}
		}
	}

	private static string localize(string error) {
		return new ResourceManagerJSON(typeof(SkinCommon))[error];
	}

	public class Exception: SokoException {
		public VirtualPath path { get { return _path; } }
		private VirtualPath _path;
		public Exception(VirtualPath path, string error, params object[] x):
			base(string.Format(localize(error), x) + ": " + path) {
			_path = path;
		}
	}

	/// <summary>
	/// Renders cells at one display size. It caches scaled tiles per mask and composes walls at the
	/// unscaled size before scaling the result.
	/// </summary>
	private class Tiles: SkinTilesBase<SkinCommon> {

		/// <summary>
		/// Keeps the bits that select a tile image; a non-wall cell with none of them set draws
		/// nothing but a possible cursor.
		/// </summary>
		private const CellMask TILE_MASK      = ~(CellMask) 0xFA1;

		/// <summary>
		/// splat_wall_quadrant tests each quadrant for the UP and LEFT bits to place its rectangle,
		/// and ANDs it with the cell mask to pick the source wall tile.
		/// </summary>
		private const CellMask QUADRANT0      = (CellMask)  0xC1000;
		private const CellMask QUADRANT1      = (CellMask)   0x7000;
		private const CellMask QUADRANT2      = (CellMask)  0x1C000;
		private const CellMask QUADRANT3      = (CellMask)  0x70000;

		/// <summary>
		/// Missing masks are cached as null so their failed lookups are not repeated.
		/// </summary>
		private Dictionary<CellMask,Image> scaled_tiles;
		/// <summary>
		/// Sized to the unscaled tile and shared by every render_wall call, which clears it first.
		/// </summary>
		private Image canvas;

		public Tiles(SkinCommon owner, int size): base(owner, size) {
			scaled_tiles = new Dictionary<CellMask,Image>();
			canvas = new Bitmap(owner.tile_size, owner.tile_size);
		}

		public override void render(CellMask mask, Graphics g, Point p) {
			bool is_wall = ((mask & CellMask.WALL) != 0);
			bool has_tile = ((mask & TILE_MASK) != 0);
			if(is_wall) {
				render_wall(mask, g, p);
			} else if(has_tile) {
				render_tile(mask, g, p);
			}
			// The cursor overlay is drawn after a wall, after a tile, or alone.
			if((mask & CellMask.CURSOR) != 0) { render_cursor(mask, g, p); }
		}

		/// <summary>
		/// Falls back in stages until an image exists. First it drops the animation and direction
		/// bits, then the selected bit, drawing a selection overlay instead. Example: a selected
		/// box frame with no frames loaded becomes BOX|SELECTED, then BOX with an overlay.
		/// </summary>
		private void render_tile(CellMask mask, Graphics g, Point p) {
			bool selected = false;
			CellMask m = mask & TILE_MASK;
			Image i = get_scaled_tile(m);
			if(i == null && (m & (CellMask.ANIMATION_MASK|CellMask.DIRECTION_MASK)) != 0) {
				m &= ~(CellMask.ANIMATION_MASK | CellMask.DIRECTION_MASK);
				i = get_scaled_tile(m);
			}
			if(i == null && (m & CellMask.SELECTED) != 0) {
				m &= ~CellMask.SELECTED;
				selected = true;
				i = get_scaled_tile(m);
			}
			if(i == null && (m & (CellMask.ANIMATION_MASK|CellMask.DIRECTION_MASK|
				                   CellMask.SELECTED)) != 0) {
				m &= ~(CellMask.ANIMATION_MASK | CellMask.DIRECTION_MASK | CellMask.SELECTED);
				selected = true;
				i = get_scaled_tile(m);
			}
			g.DrawImage(i, p.X, p.Y);
			// Overlays are drawn after the tile so they sit on top of it.
			if(highlight_deadlocked && ((mask & CellMask.DEAD) != 0)) {
				render_deadlocked(g, p);
			}
			if((mask & CellMask.REACHABLE) != 0) { render_highlighted(g, p); }
			if(selected) { render_selected(g, p); }
		}

		private void render_wall(CellMask mask, Graphics g, Point p) {
			using(Graphics d = Graphics.FromImage(canvas)) {
				d.Clear(Color.Transparent);
				splat_wall_quadrant(QUADRANT0, mask, d);
				splat_wall_quadrant(QUADRANT1, mask, d);
				splat_wall_quadrant(QUADRANT2, mask, d);
				splat_wall_quadrant(QUADRANT3, mask, d);
			}
			// The whole canvas is scaled into the tile_size square at p in one draw.
			g.DrawImage(canvas, new Rectangle(p.X, p.Y, tile_size, tile_size),
				new Rectangle(0, 0, canvas.Width, canvas.Height), GraphicsUnit.Pixel);
		}

		private void splat_wall_quadrant(CellMask quadrant, CellMask mask, Graphics g) {
			int size = owner.tile_size;
			Size slice = owner.wall_slice;
			bool top = ((quadrant & CellMask.UP) != 0);
			bool left = ((quadrant & CellMask.LEFT) != 0);
			// Left quadrants span x from 0 to the slice width and right quadrants the remainder;
			// top and bottom split y the same way. Example: size 32 with a (10,12) slice gives the
			// bottom-right rectangle (10,12,22,20).
			Rectangle rect = new Rectangle(left ? 0 : slice.Width, top ? 0 : slice.Height,
				left ? slice.Width : size - slice.Width, top ? slice.Height : size - slice.Height);
			if(rect.Width != 0 && rect.Height != 0) {
				// The masked combination must have been stored in extract_continuous_walls, or the
				// indexer throws. Source and destination rectangles match, so each quadrant keeps
				// its position from the chosen tile.
				CellMask m = (mask & (CellMask.WALL | quadrant));
				Image i = owner.unscaled_tiles[m];
				g.DrawImage(i, rect, rect, GraphicsUnit.Pixel);
			}
		}

		private Image get_scaled_tile(CellMask m) {
			Image tile;
			if(!scaled_tiles.TryGetValue(m, out tile)) {
				Image q;
				if(owner.unscaled_tiles.TryGetValue(m, out q)) {
					// Scaled copies are made on first use only.
					tile = scale_image(q, new Size(tile_size, tile_size));
				}
				scaled_tiles[m] = tile;
			}
			return tile;
		}

		/// <summary>
		/// Frees only the scaled copies and the canvas; the unscaled tiles belong to the owner. The
		/// null check makes a repeat call harmless.
		/// </summary>
		public override void Dispose() {
			if(scaled_tiles != null) {
				ListUtil.dispose(scaled_tiles.Values);
				scaled_tiles = null;
				canvas.Dispose();
				canvas = null;
			}
			GC.SuppressFinalize(this);
		}
	}
}}
