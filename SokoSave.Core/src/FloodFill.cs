using System.Collections.Generic;

namespace SokoSave.Core
{
    /// <summary>
    /// Breadth-first flood over a 2-D grid in the given directions, into a map the caller
    /// allocates. The seed is visited with distance 0 and Direction.illegal, each neighbour inside
    /// the grid with distance + 1 and the direction stepped into it. visit records into the map and
    /// returns whether the fill goes on through that cell. Floods from further seeds go into the
    /// same map.
    /// </summary>
    public class FloodFill<G, M>
    {
        public delegate M Allocate(int width, int height);
        public delegate bool Visit(Coord c, M map, G[,] grid, int dist, Direction dir);

        private G[,] grid;
        private Direction[] dirs;
        private Visit visit;
        private M map;

        public FloodFill(G[,] grid, Allocate allocate, Direction[] dirs, Visit visit)
        {
            this.grid  = grid;
            this.dirs  = dirs;
            this.visit = visit;
            this.map   = allocate(grid.get_width(), grid.get_height());
        }

        public M get_map()
        {
            return map;
        }

        public M flood(Coord src)
        {
            fill(src, Coord.null_coord());
            return map;
        }

        public M flood(int x, int y)
        {
            return flood(new Coord(x, y));
        }

        /// <summary>
        /// Stops once dest is visited; null when it is never reached.
        /// </summary>
        public M flood(Coord src, Coord dest)
        {
            return fill(src, dest) ? map : default(M);
        }

        private bool fill(Coord src, Coord dest)
        {
            int width = grid.get_width(), height = grid.get_height();
            var cells = new Queue<KeyValuePair<Coord, int>>();

            if (visit(src, map, grid, 0, Direction.illegal)) {
                if (src == dest)
                    return true;
                cells.Enqueue(new KeyValuePair<Coord, int>(src, 0));
            }

            while (cells.Count != 0) {
                var cell = cells.Dequeue();
                int dist = cell.Value + 1;

                foreach (Direction d in dirs) {
                    Coord c = cell.Key.move(d, width, height);
                    if (!c.is_null() && visit(c, map, grid, dist, d)) {
                        if (c == dest)
                            return true;
                        cells.Enqueue(new KeyValuePair<Coord, int>(c, dist));
                    }
                }
            }

            return false;
        }
    }

    /// <summary>
    /// The flood with a map of T[height, width].
    /// </summary>
    public class FloodFill2D<G, T> : FloodFill<G, T[,]>
    {
        public FloodFill2D(G[,] grid, Direction[] dirs, Visit visit)
            : base(grid, (int w, int h) => new T[h, w], dirs, visit)
        {
        }
    }

    public static class GridUtil
    {
        public static int get_width<T>(this T[,] grid)  { return grid.GetLength(1); }
        public static int get_height<T>(this T[,] grid) { return grid.GetLength(0); }
    }
}
