/*
 * Models a grid step as a small value type that wraps one of nine enum codes: four axis moves,
 * four diagonal moves named by compass points, and an illegal marker. Shared instances and
 * per-grid-shape lists are built once in static fields. Lookups for the opposite move, the
 * perpendicular moves and x/y offsets are switch tables over the enum. Each overload that takes a
 * Direction, or works on this, unwraps to the enum version and, where needed, maps the result back
 * through to_direction.
 */
using System;

namespace SokoSave.Core {
	public struct Direction : ICloneable, IEquatable<Direction> {
		/// <summary>
		/// Counts every enum member including ILLEGAL, so it is one more than the eight real moves.
		/// </summary>
		public const int count = 9;

		public enum D : byte {ILLEGAL, UP, NORTH, RIGHT, EAST, DOWN, SOUTH, LEFT, WEST};
		/// <summary>
		/// ILLEGAL is the enum's zero value, so a default or uninitialised Direction is illegal.
		/// </summary>
		private D _dir;

		public D dir {get {return _dir;}}

		public Direction(D d) {
			_dir = d;
		}

		public Direction(Direction x) {
			_dir = x.dir;
		}

		private static Direction
			_illegal = new Direction(D.ILLEGAL),
			_up      = new Direction(D.UP),
			_north   = new Direction(D.NORTH),
			_right   = new Direction(D.RIGHT),
			_east    = new Direction(D.EAST),
			_down    = new Direction(D.DOWN),
			_south   = new Direction(D.SOUTH),
			_left    = new Direction(D.LEFT),
			_west    = new Direction(D.WEST);

		/// <summary>
		/// These initialisers read the properties that return the single-direction fields above;
		/// static initialisers run in textual order, so those fields are already set here. The
		/// triangle and hexagon lists hold the same six entries. The properties hand out these
		/// shared arrays, so a caller writing into one changes it for every other caller.
		/// </summary>
		private static Direction[]
			_all          = new Direction[] {up, north, right, east, down, south, left, west},
			_all_square   = new Direction[] {up, right, down, left},
			_all_triangle = new Direction[] {up, north, right, down, south, left},
			_all_hexagon  = new Direction[] {up, north, right, down, south, left};

		public static Direction illegal {get {return _illegal;}}

		public static Direction up      {get {return _up;}}
		public static Direction north   {get {return _north;}}
		public static Direction right   {get {return _right;}}
		public static Direction east    {get {return _east;}}
		public static Direction down    {get {return _down;}}
		public static Direction south   {get {return _south;}}
		public static Direction left    {get {return _left;}}
		public static Direction west    {get {return _west;}}

		public static Direction[] all          {get {return _all;}}
		public static Direction[] all_square   {get {return _all_square;}}
		public static Direction[] all_triangle {get {return _all_triangle;}}
		public static Direction[] all_hexagon  {get {return _all_hexagon;}}
		/// <summary>
		/// Returns the very same array object as all.
		/// </summary>
		public static Direction[] all_octagon  {get {return all;}}

		public static Direction
		to_direction(D d) {
			switch (d) {
				case     D.UP:    return up;
				case     D.NORTH: return north;
				case     D.RIGHT: return right;
				case     D.EAST:  return east;
				case     D.DOWN:  return down;
				case     D.SOUTH: return south;
				case     D.LEFT:  return left;
				case     D.WEST:  return west;
				default:          return illegal;
			}
		}

		public static D
		opposite(D d) {
			switch (d) {
				case     D.UP:    return D.DOWN;
				case     D.NORTH: return D.SOUTH;
				case     D.RIGHT: return D.LEFT;
				case     D.EAST:  return D.WEST;
				case     D.DOWN:  return D.UP;
				case     D.SOUTH: return D.NORTH;
				case     D.LEFT:  return D.RIGHT;
				case     D.WEST:  return D.EAST;
				default:          return D.ILLEGAL;
			}
		}

		public static Direction
		opposite(Direction d) {
			// Example: NORTH maps to SOUTH, and their deltas (1,-1) and (-1,1) are negations of
			// each other.
			return to_direction(opposite(d.dir));
		}

		public Direction
		opposite() {
			return opposite(this);
		}

		/// <summary>
		/// Returns a new two-element array holding the moves a quarter turn each way, e.g. UP gives
		/// LEFT then RIGHT; ILLEGAL gives null.
		/// </summary>
		public static D[]
		orthogonal(D d) {
			switch (d) {
				case     D.UP:    return new D[] {D.LEFT, D.RIGHT};
				case     D.NORTH: return new D[] {D.EAST, D.WEST};
				case     D.RIGHT: return new D[] {D.DOWN, D.UP};
				case     D.EAST:  return new D[] {D.NORTH, D.SOUTH};
				case     D.DOWN:  return new D[] {D.RIGHT, D.LEFT};
				case     D.SOUTH: return new D[] {D.WEST, D.EAST};
				case     D.LEFT:  return new D[] {D.UP, D.DOWN};
				case     D.WEST:  return new D[] {D.SOUTH, D.NORTH};
				default:          return null;
			}
		}

		public static Direction[]
		orthogonal(Direction d) {
			// For an illegal d, x is null, so the indexing on the next line throws
			// NullReferenceException.
			D[] x = orthogonal(d.dir);
			return new Direction[] {to_direction(x[0]), to_direction(x[1])};
		}

		public Direction[]
		orthogonal() {
			return orthogonal(this);
		}

		/// <summary>
		/// y grows downward, so UP is (0,-1). The compass names are the diagonals, turned 45
		/// degrees from the axis names: NORTH is (1,-1), up and to the right, and WEST is (-1,-1).
		/// ILLEGAL gives (0,0).
		/// </summary>
		public static void
		delta(D d, out int dx, out int dy) {
			switch (d) {
				case     D.UP:    dx = 0;  dy = -1; break;
				case     D.RIGHT: dx = 1;  dy =  0; break;
				case     D.DOWN:  dx = 0;  dy =  1; break;
				case     D.LEFT:  dx = -1; dy =  0; break;
				case     D.NORTH: dx = 1;  dy = -1; break;
				case     D.EAST:  dx = 1;  dy =  1; break;
				case     D.SOUTH: dx = -1; dy =  1; break;
				case     D.WEST:  dx = -1; dy = -1; break;
				default:          dx = 0;  dy =  0; break;
			}
		}

		public static void
		delta(Direction d, out int dx, out int dy) {
			delta(d.dir, out dx, out dy);
		}

		public void
		delta(out int dx, out int dy) {
			delta(this, out dx, out dy);
		}

		public static bool
		is_illegal(Direction d) {
			return d.dir == D.ILLEGAL;
		}

		public bool
		is_illegal() {
			return is_illegal(this);
		}

		public static bool
		operator == (Direction x, Direction y) { return x.Equals(y); }

		public static bool
		operator != (Direction x, Direction y) { return !x.Equals(y); }

		public override bool
		Equals(object x) {
			// The type test also rejects null, so any object that is not a Direction, including a
			// boxed D, compares unequal.
			if (x == null || !(x is Direction)) return false;
			return Equals((Direction)x);
		}

		/// <summary>
		/// Hashes only the enum value, which keeps it consistent with Equals, since that compares
		/// only dir.
		/// </summary>
		public override int
		GetHashCode() {
			return dir.GetHashCode();
		}

		public override string
		ToString() {
			switch (dir) {
				case     D.UP   : return "up";
				case     D.NORTH: return "north";
				case     D.RIGHT: return "right";
				case     D.EAST : return "east";
				case     D.DOWN : return "down";
				case     D.SOUTH: return "south";
				case     D.LEFT : return "left";
				case     D.WEST : return "west";
				default         : return "illegal";
			}
		}

		public object
		Clone() {
			// The copy constructor carries over the same enum value, and the copy is returned
			// boxed as object.
			return new Direction(this);
		}

		public bool
		Equals(Direction other) {
			return dir == other.dir;
		}
	}
}
