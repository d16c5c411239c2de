/*
 * Scores a move list by box lines. A push starts a new line unless it moves the box the previous
 * push left behind, in the same direction, so walking moves between such pushes do not break a
 * line. Each start is recorded as a Mark, and revert uses the step count to undo it.
 */
using System.Collections.Generic;

namespace SokoSave.Core
{
    public class ScorerBoxLine : ScorerBase
    {
        /// <summary>
        /// Holds the step count at which a line began, with the box position and direction in force
        /// before it, so revert can restore them.
        /// </summary>
        private struct Mark
        {
            public int steps;
            public Coord box;
            public Direction push_dir;

            public Mark(int s, Coord c, Direction d) { steps = s; box = c; push_dir = d;  }
        }
        
        int                 steps;
        Stack<Mark>         marks;

        Direction           push_dir;
        Coord               box;

        public ScorerBoxLine()
        {
            this.steps    = 0;
            this.marks    = new Stack<Mark>();

            this.push_dir = Direction.illegal;
            this.box      = Coord.null_coord();
        }

        public override int get_score() {
            return marks.Count;
        }

        public override void apply(Coord c, Direction d, bool is_push) {
          steps++;
          if (is_push) {
            var pushed_box = c.move(d);

            if (pushed_box != box || d != push_dir)
              marks.Push(new Mark(steps, box, push_dir));

            box = pushed_box.move(d);
            push_dir = d;
          }
        }
        public override void revert(Coord c, Direction d, bool is_push) {
          if (is_push) {
            // steps still counts the push being reverted, so it equals the top mark's steps only
            // for the push that opened that line.
            if (steps == marks.Peek().steps) {
              var m = marks.Pop();
              box = m.box;
              push_dir = m.push_dir;
            } else {
              // This push continued a line. After reverting it, the box stands where the pusher
              // ended, c.
              box  = c;
              push_dir = d;
            }
          }

          steps--;
        }
    }
}
