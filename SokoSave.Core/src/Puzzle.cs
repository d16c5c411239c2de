/*
 * Defines the flag bits that make up a board cell, the navigation, playback and style enums, and
 * Puzzle, which turns a PuzzleSource's board lines into a [y, x] grid of those flags and edits it
 * in place during play. The constructor reads the grid and floods from each pusher to mark the
 * floor they cannot reach as UNKNOWN, counting the pushers to detect a multiban board. It then
 * sets the neighbour direction bits on each wall. Static tests read one CellMask and the Coord
 * overloads index the grid. move_piece, set_orientation and the animation calls rewrite a cell's
 * piece and state bits, leaving its floor, goal and wall bits in place.
 */
using System;
using System.Security.Cryptography;

using ZenroNex.Core;

namespace SokoSave.Core
{
    #region -<< CONSTS >>-------------------------------------------------------------------------------

    [Flags]
    public enum CellMask
    {
        /// <summary>
        /// Zero, so a freshly allocated grid cell reads as outside the board until it is
        /// classified.
        /// </summary>
        UNKNOWN    =        0,
        WALL       =        1,
        EMPTY      =        2,
        GOAL       =        4,
        BOX        =        8,
        PUSHER     =       16,

        DEAD       =       32,
        SELECTED   =       64,
        REACHABLE  =      128,
        CURSOR     =      256,
        LEGAL      =      512,
        ILLEGAL    =     1024,
        INACTIVE   =     2048,

        /// <summary>
        /// to_mask maps a direction whose dir value is k to UP &lt;&lt; (k - 1), so these eight
        /// bits must stay consecutive: k = 1 gives UP and k = 8 gives WEST.
        /// </summary>
        UP         =     4096,
        NORTH      =     8192,
        RIGHT      =    16384,
        EAST       =    32768,
        DOWN       =    65536,
        SOUTH      =   131072,
        LEFT       =   262144,
        WEST       =   524288,

        /// <summary>
        /// Bits from 2^20 upward hold an animation frame number n as n * ANIMATION_BASE. The mask
        /// covers every higher bit, including the sign bit; e.g. frame 3 is stored as 3145728.
        /// </summary>
        ANIMATION_BASE = 1048576,
        ANIMATION_MASK = ~(ANIMATION_BASE - 1),

        // directions
        DIRECTION_MASK = UP | DOWN | LEFT | RIGHT |
                         NORTH | SOUTH | EAST | WEST,

        // extra cursor state flags
        CURSOR_LEGAL    = LEGAL | CURSOR,
        CURSOR_ILLEGAL  = ILLEGAL | CURSOR,
        CURSOR_INACTIVE = INACTIVE | CURSOR,

        CURSOR_MASK     = CURSOR_LEGAL | CURSOR_ILLEGAL | CURSOR_INACTIVE,
        
        // grid cell composites

        BOX_OFF_GOAL = BOX | EMPTY,
        /// <summary>
        /// A piece cell keeps its floor bit: a box on floor is BOX|EMPTY and a box on a goal is
        /// BOX|GOAL, so the floor kind survives when the piece moves away.
        /// </summary>
        BOX_ON_GOAL  = BOX | GOAL,

        PUSHER_OFF_GOAL = PUSHER | EMPTY,
        PUSHER_ON_GOAL  = PUSHER | GOAL,
    }

    public enum NavigationMode
    {
        MOVEMENT,
        PLAYBACK,
        CURSOR,
        PUZZLES,
    }

    public enum PlaybackAction
    {
        UNDO_ALL, UNDO_SMART, UNDO,
        REDO, REDO_SMART, REDO_ALL,
        
        REPLAY,
        JUMP,
    }

    [Flags]
    public enum PuzzleStyle
    {
        UNKNOWN = 0,
        
        SOKOBAN = 1,
        TRIOBAN = 2,
        HEXOBAN = 4,
        OCTOBAN = 8,

        MULTIBAN = 0x10,

        /// <summary>
        /// directions_of masks a style with GEOMETRY, so the MULTIBAN modifier does not change
        /// which directions are valid.
        /// </summary>
        GEOMETRY  = SOKOBAN | TRIOBAN | HEXOBAN | OCTOBAN,
        MODIFIERS = MULTIBAN,
    }

    public enum PuzzleDisposition { NONE, TOUCHED, SOLVED, }

    #endregion
    /// <summary>
    /// The live board of one puzzle, built from a PuzzleSource. grid is indexed [y, x]. Floor the
    /// pushers cannot reach is UNKNOWN (outside the board), and wall cells carry the direction
    /// bits of their neighbouring walls. A piece carries its selection, orientation and animation
    /// bits when it moves.
    /// </summary>
    public class Puzzle
    {
        /// <summary>
        /// State bits that travel with a moving piece; REACHABLE, CURSOR and the cursor legality
        /// bits stay with the cell.
        /// </summary>
        private const CellMask PIECE_STATE = CellMask.SELECTED | CellMask.DIRECTION_MASK | CellMask.ANIMATION_MASK;

        private PuzzleSource _source;
        private CellMask[,] _grid;
        private Direction[] _valid_directions;
        private bool multiban;

        public PuzzleSource source { get { return _source; } }
        public CellMask[,] grid { get { return _grid; } }
        public int width { get { return _grid.get_width(); } }
        public int height { get { return _grid.get_height(); } }
        public Direction[] valid_directions { get { return _valid_directions; } }

        public Puzzle(PuzzleSource source)
        {
            string[] lines = source.puzzle;
            // puzzle is null when the source has no board range.
            if (lines == null)
                throw new PuzzleException(source.path, new ResourceManagerJSON(typeof(Puzzle))["error.noboard"]);

            _source = source;
            _valid_directions = directions_of(source.geometry);
            _grid = read_grid(lines);

            // mark_outside both clears unreachable floor and returns how many pusher cells it
            // found; more than one makes the board multiban.
            int pushers = mark_outside();
            multiban = pushers > 1;
            mark_walls();
        }

        private static Direction[] directions_of(PuzzleStyle style)
        {
            switch (style & PuzzleStyle.GEOMETRY) {
            case PuzzleStyle.TRIOBAN:  return Direction.all_triangle;
            case PuzzleStyle.HEXOBAN:  return Direction.all_hexagon;
            case PuzzleStyle.OCTOBAN:  return Direction.all_octagon;
            default:                   return Direction.all_square;
            }
        }

        /// <summary>
        /// Trailing whitespace is trimmed in place on the given array, which is a fresh copy from
        /// PuzzleSource.puzzle. Example: lines "  ###", "  #@#" and "   #" give indent 2 and width
        /// 3. The last row becomes EMPTY, WALL, UNKNOWN: the space is classified as floor, and the
        /// cell past the line's end stays at zero.
        /// </summary>
        private static CellMask[,] read_grid(string[] lines)
        {
            // The indentation common to all lines is dropped; cells past a line's end are outside.
            int indent = int.MaxValue, w = 0;
            for (int i = 0; i < lines.Length; i++) {
                lines[i] = lines[i].TrimEnd();
                int n = lines[i].Length - lines[i].TrimStart().Length;
                if (lines[i].Length > 0)
                    indent = Math.Min(indent, n);
            }
            // Happens only when every line is blank; the grid then has zero width.
            if (indent == int.MaxValue)
                indent = 0;
            foreach (string line in lines)
                w = Math.Max(w, line.Length - indent);

            // New cells are UNKNOWN (zero), and that is the value cells past a short line's end
            // keep.
            CellMask[,] grid = new CellMask[lines.Length, w];
            for (int y = 0; y < lines.Length; y++)
                for (int x = 0; x + indent < lines[y].Length; x++)
                    grid[y, x] = PuzzleSource.classify_puzzle_token(lines[y][x + indent]);

            return grid;
        }

        // Floods from every pusher through all but walls; plain floor not reached is outside.
        private int mark_outside()
        {
            // The flood uses the four square directions whatever the geometry; outside_visit
            // decides which cells it enters.
            var ff = new FloodFill2D<CellMask, bool>(_grid, Direction.all_square, outside_visit);
            int pushers = 0;
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    if (is_pusher(_grid[y, x])) {
                        ff.flood(x, y);
                        pushers++;
                    }

            bool[,] inside = ff.get_map();
            // Only cells that are exactly EMPTY change; unreached goals, boxes and walls keep
            // their bits.
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    if (!inside[y, x] && _grid[y, x] == CellMask.EMPTY)
                        _grid[y, x] = CellMask.UNKNOWN;

            return pushers;
        }

        /// <summary>
        /// Refuses cells already visited, walls and UNKNOWN cells. Otherwise it marks the cell and
        /// returns true, the value of the assignment.
        /// </summary>
        private static bool outside_visit(Coord c, bool[,] map, CellMask[,] grid, int dist, Direction dir)
        {
            if (map[c.y, c.x] || !is_valid(grid[c.y, c.x]))
                return false;

            return map[c.y, c.x] = true;
        }

        /// <summary>
        /// Checks neighbours in Direction.all, not only the puzzle's valid directions, and ORs
        /// to_mask(d) into the wall for each neighbouring wall. A neighbour off the grid comes back
        /// as a null coord and is skipped. mark_outside runs first but never alters wall cells.
        /// </summary>
        private void mark_walls()
        {
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    if ((_grid[y, x] & CellMask.WALL) != 0)
                        foreach (Direction d in Direction.all) {
                            Coord n = new Coord(x, y).move(d, width, height);
                            if (!n.is_null() && (_grid[n.y, n.x] & CellMask.WALL) != 0)
                                _grid[y, x] |= to_mask(d);
                        }
        }

        public bool is_multiban()
        {
            return multiban;
        }

        // {{{ cell tests

        public static bool is_box(CellMask m)    { return (m & CellMask.BOX) != 0; }
        public static bool is_goal(CellMask m)   { return (m & CellMask.GOAL) != 0; }
        public static bool is_pusher(CellMask m) { return (m & CellMask.PUSHER) != 0; }
        public static bool is_dead(CellMask m)   { return (m & CellMask.DEAD) != 0; }

        /// <summary>
        /// Floor or goal with no box and no pusher on it; dead cells are tested apart.
        /// </summary>
        public static bool is_empty(CellMask m)
        {
            // E.g. GOAL is empty and BOX_ON_GOAL is not; the DEAD bit is ignored here.
            return (m & (CellMask.EMPTY | CellMask.GOAL)) != 0 && (m & (CellMask.BOX | CellMask.PUSHER)) == 0;
        }

        /// <summary>
        /// Floor or goal, whatever stands on it, that is not dead.
        /// </summary>
        public static bool is_accessible(CellMask m)
        {
            return (m & (CellMask.EMPTY | CellMask.GOAL)) != 0 && !is_dead(m);
        }

        /// <summary>
        /// A cell inside the board that is not a wall.
        /// </summary>
        public static bool is_valid(CellMask m)
        {
            return m != CellMask.UNKNOWN && (m & CellMask.WALL) == 0;
        }

        /// <summary>
        /// An illegal direction gives UNKNOWN (zero), which set_orientation uses to clear all
        /// direction bits; otherwise a dir value of 3 gives UP &lt;&lt; 2, which is RIGHT.
        /// </summary>
        public static CellMask to_mask(Direction d)
        {
            return d.is_illegal() ? CellMask.UNKNOWN : (CellMask) ((int) CellMask.UP << ((int) d.dir - 1));
        }

        private bool inside(Coord c)
        {
            return !c.is_null() && c.x >= 0 && c.y >= 0 && c.x < width && c.y < height;
        }

        /// <summary>
        /// These overloads index the grid directly and need c inside it; only is_selected checks
        /// for nulls and bounds.
        /// </summary>
        public bool is_box(Coord c)       { return is_box(_grid[c.y, c.x]); }
        public bool is_goal(Coord c)      { return is_goal(_grid[c.y, c.x]); }
        public bool is_pusher(Coord c)    { return is_pusher(_grid[c.y, c.x]); }
        public bool is_empty(Coord c)     { return is_empty(_grid[c.y, c.x]); }
        public bool is_dead(Coord c)      { return is_dead(_grid[c.y, c.x]); }
        public bool is_reachable(Coord c) { return (_grid[c.y, c.x] & CellMask.REACHABLE) != 0; }

        /// <summary>
        /// False, not an exception, for a null or invalid coord.
        /// </summary>
        public bool is_selected(Coord c)
        {
            return inside(c) && (_grid[c.y, c.x] & CellMask.SELECTED) != 0;
        }

        // }}}
        // {{{ pieces

        /// <summary>
        /// One step from c in d is possible: onto an empty cell, or pushing a box onto one.
        /// </summary>
        public bool can_move_pusher(Coord c, Direction d)
        {
            // c1 is the target cell and c2 the cell beyond it. E.g. a pusher at (1,1) moving right
            // with a box at (2,1) needs (3,1) to be floor or goal with no piece on it. Since
            // is_empty ignores DEAD, a dead cell counts as a landing spot here.
            Coord c1 = c.move(d, width, height);
            if (c1.is_null())
                return false;
            if (is_box(c1)) {
                Coord c2 = c1.move(d, width, height);
                return !c2.is_null() && is_empty(c2);
            }
            return is_empty(c1);
        }

        public bool pusher_movable(Coord c)
        {
            // Returns true as soon as one of the geometry's directions allows a step.
            foreach (Direction d in _valid_directions)
                if (can_move_pusher(c, d))
                    return true;
            return false;
        }

        public void move_pusher(Coord src, Coord dst)
        {
            move_piece(src, dst, CellMask.PUSHER);
        }

        public void move_box(Coord src, Coord dst)
        {
            move_piece(src, dst, CellMask.BOX);
        }

        private void move_piece(Coord src, Coord dst, CellMask piece)
        {
            if (src != dst) {
                // No check is made that dst is free, so callers must ensure it. Example: src
                // BOX|GOAL|SELECTED|RIGHT, dst EMPTY and piece BOX leave src as GOAL and make dst
                // EMPTY|BOX|SELECTED|RIGHT. Any piece state already on dst is dropped first.
                CellMask m = _grid[src.y, src.x] & (piece | PIECE_STATE);
                _grid[src.y, src.x] &= ~(piece | PIECE_STATE);
                _grid[dst.y, dst.x] = (_grid[dst.y, dst.x] & ~PIECE_STATE) | m;
            }
        }

        public void set_orientation(Coord c, Direction d)
        {
            _grid[c.y, c.x] = (_grid[c.y, c.x] & ~CellMask.DIRECTION_MASK) | to_mask(d);
        }

        // }}}
        // {{{ animation: frame n is kept as n * ANIMATION_BASE

        public void animation_start(Coord c)
        {
            // Resets the frame to zero; animation_stop does the same.
            _grid[c.y, c.x] &= ~CellMask.ANIMATION_MASK;
        }

        public void animation_step(Coord c, int max_frames)
        {
            // The masked value is read unsigned because it includes the sign bit. The frame
            // advances by one and wraps at max_frames; e.g. stored frame 3 with max_frames 4
            // becomes 0. A max_frames of zero throws DivideByZeroException.
            uint frame = ((uint) (_grid[c.y, c.x] & CellMask.ANIMATION_MASK) / (uint) CellMask.ANIMATION_BASE + 1) % (uint) max_frames;
            _grid[c.y, c.x] = (_grid[c.y, c.x] & ~CellMask.ANIMATION_MASK) | (CellMask) (frame * (uint) CellMask.ANIMATION_BASE);
        }

        public void animation_stop(Coord c)
        {
            _grid[c.y, c.x] &= ~CellMask.ANIMATION_MASK;
        }

        // }}}
    }
}
