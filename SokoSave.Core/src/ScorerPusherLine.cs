using System.Collections.Generic;

namespace SokoSave.Core
{
    /// <summary>
    /// Counts pusher lines: a new mark starts whenever a move, push or not, starts from another
    /// cell than where the last one ended or changes direction.
    /// </summary>
    public class ScorerPusherLine : ScorerBase
    {
        private struct Mark
        {
            public int steps;
            public Coord pusher;
            public Direction dir;

            public Mark(int s, Coord c, Direction d) { steps = s; pusher = c; dir = d; }
        }

        int                 steps;
        Stack<Mark>         marks = new Stack<Mark>();

        Direction           dir = Direction.illegal;
        Coord               pusher = Coord.null_coord();

        public override int get_score() {
            return marks.Count;
        }

        public override void apply(Coord c, Direction d, bool is_push) {
          steps++;
          if (c != pusher || d != dir)
            marks.Push(new Mark(steps, pusher, dir));

          pusher = c.move(d);
          dir = d;
        }

        public override void revert(Coord c, Direction d, bool is_push) {
          // c is where the move ended; a move that continued a line started one step back.
          if (marks.Count != 0 && steps == marks.Peek().steps) {
            var m = marks.Pop();
            pusher = m.pusher;
            dir = m.dir;
          } else {
            pusher = c.move(d.opposite());
            dir = d;
          }
          steps--;
        }
    }
}
