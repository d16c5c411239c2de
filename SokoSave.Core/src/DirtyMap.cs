/*
 * Tracks which cells of a Puzzle's grid have changed since a snapshot. The map holds a clone of
 * puzzle.grid. Enumerating it walks the live grid row by row, left to right, and yields a Cell for
 * each position whose live value differs from the snapshot. Cell.reset copies one live value into
 * the snapshot so that cell stops showing as changed, and reset on the map re-snapshots every cell
 * at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SokoSave.Core
{
    public class DirtyMap: IEnumerable<DirtyMap.Cell>
    {
        // {{{ Cell

        public struct Cell {
            // {{{ location

            private Coord _coord;

            public Coord coord { get { return _coord; } }

            // }}}

            private DirtyMap map;

            public Cell(DirtyMap m, Coord c) { map = m; _coord = c; }

            /// <summary>
            /// Marks just this cell clean. An enumeration in progress is not disturbed, since
            /// MoveNext compares only positions after the current one.
            /// </summary>
            public void reset() {
                map.grid[coord.y, coord.x] = map.puzzle.grid[coord.y, coord.x];
            }
        }

        // }}}

        public class Enumerator: IEnumerator<Cell>
        {
            private DirtyMap map;

            private int x, y;

            public Enumerator(DirtyMap map) {
                this.map = map;
                Reset();
            }

            private Cell get_current()
            {
                // x is -1 before the first MoveNext and y equals the height after the last one.
                // Current is therefore valid only between a MoveNext that returned true and the
                // next call.
                if (x < 0 || y >= map.puzzle.height)
                    throw new InvalidOperationException();

                return new Cell(map, new Coord(x, y));
            }

            public Cell     Current { get { return get_current(); } }
            object IEnumerator.Current { get { return get_current(); } }

            public void Dispose() { map = null; GC.SuppressFinalize(this); }

            public void Reset() { x = -1; y = 0; }
            public bool MoveNext() {
                Puzzle pz = map.puzzle;

                while (y < pz.height) {
                    // x is advanced before each test, so a scan resumes just past the cell last
                    // returned; e.g. after yielding (3, 1) the next call starts at (4, 1).
                    while ((x = x + 1) < pz.width) {
                        if (map.grid[y, x] != pz.grid[y, x])
                            return true;
                    }

                    ++y;
                    x = -1;
                }

                return false;
            }
        }

        Puzzle puzzle;
        CellMask[,] grid;

        public DirtyMap(Puzzle puzzle) {
          this.puzzle = puzzle; reset();
        }
        
        public void reset() {
            // CellMask is a value type, so the cloned array holds independent copies, and later
            // changes to the puzzle's grid show up as differences.
            grid = (CellMask[,]) puzzle.grid.Clone();
        }

        public IEnumerator<Cell> GetEnumerator() {
          return new Enumerator(this);
        }
        IEnumerator IEnumerable.GetEnumerator() {
          return new Enumerator(this);
        }
    }
}
