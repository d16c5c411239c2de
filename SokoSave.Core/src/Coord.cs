namespace SokoSave.Core {
    public struct Coord : System.IEquatable<Coord> {
        public int x;
        public int y;

        public Coord(int x,int y) {
            this.x = x;
            this.y = y;
        }

        public Coord( Coord c ) {
            this.x = c.x;
            this.y = c.y;
        }

        /// <summary>
        /// The null coord has int.MinValue in both fields and marks "no coordinate"; is_null checks
        /// both fields, so a coord with only one field at MinValue is not null.
        /// </summary>
        public static Coord null_coord() {
            return new Coord(int.MinValue,int.MinValue);
        }
        public bool is_null() {
            return this.x == int.MinValue && this.y == int.MinValue;
        }

        /// <summary>
        /// == and != both use the typed Equals, so two coords match exactly when x and y both
        /// match.
        /// </summary>
        public static bool operator == (Coord c0,Coord c1) {
            return c0.Equals( c1 );
        }
        public static bool operator != (Coord c0,Coord c1) {
            return !( c0.Equals( c1 ) );
        }
        /// <summary>
        /// Null or any object that is not a Coord compares unequal; a boxed Coord is unboxed and
        /// compared field by field.
        /// </summary>
        public override bool Equals (object c) {
            if ( c == null || !( c is Coord ) ) { 
                return false;
            }
            return Equals( (Coord) c );
        }
        public override int GetHashCode () {
            return this.x.GetHashCode() | this.y.GetHashCode();
        }
        public bool Equals( Coord c ) {
            return this.x == c.x && this.y == c.y;
        }

        public override string ToString() {
            return "(" + this.x + ',' + this.y + ')';
        }

        /// <summary>
        /// A null coord is returned unchanged instead of being shifted by the direction's delta, so
        /// the null marker is kept through moves.
        /// </summary>
        public Coord move( Direction d ) {
            if ( !this.is_null() ) {
                int dx,dy;
                d.delta( out dx,out dy );
                return new Coord( this.x + dx,this.y + dy );
            }
            return this;
        }
        /// <summary>
        /// The bounds are half-open, with min included and lim excluded; a result outside them
        /// becomes the null coord, which callers can check with is_null.
        /// </summary>
        public Coord move( Direction d , int min_x,int lim_x,int min_y,int lim_y ) {
            Coord res = this.move( d );
            if ( min_x <= res.x && res.x < lim_x &&
                 min_y <= res.y && res.y < lim_y )
                return res;
            return Coord.null_coord();
        }
        /// <summary>
        /// Shorthand for a grid whose indices start at 0 on both axes.
        /// </summary>
        public Coord move( Direction d , int lim_x,int lim_y ) {
            return this.move( d , 0,lim_x , 0,lim_y );
        }
        /// <summary>
        /// Each axis wraps to the opposite edge: with min_x 0 and lim_x 5, a result x of -1 becomes
        /// 4 and an x of 5 becomes 0.
        /// </summary>
        public Coord move_wrap( Direction d , int min_x,int lim_x,int min_y,int lim_y ) {
            if ( !this.is_null() ) {
                Coord res = this.move( d );
                if ( res.x < min_x ) res.x = lim_x - 1;
                if ( res.y < min_y ) res.y = lim_y - 1;
                if ( res.x >= lim_x ) res.x = min_x;
                if ( res.y >= lim_y ) res.y = min_y;
                return res;
            }
            return Coord.null_coord();
        }
        public Coord move_wrap( Direction d , int lim_x,int lim_y ) {
            return this.move_wrap( d , 0,lim_x , 0,lim_y );
        }
        /// <summary>
        /// Uses the same half-open test as the bounded move but returns only whether it passes; a
        /// null coord can never move.
        /// </summary>
        public bool can_move( Direction d , int min_x,int lim_x,int min_y,int lim_y ) {
            if ( !this.is_null() ) {
                Coord res = this.move( d );
                return min_x <= res.x && res.x < lim_x &&
                       min_y <= res.y && res.y < lim_y;
            }
            return false;
        }
        public bool can_move( Direction d , int lim_x,int lim_y ) {
            return this.can_move( d , 0,lim_x , 0,lim_y );
        }
    }
}
