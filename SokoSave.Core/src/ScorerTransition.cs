using System.Collections.Generic;

namespace SokoSave.Core
{
    /// <summary>
    /// Counts the changes between walking and pushing; the game starts walking.
    /// </summary>
    public class ScorerTransition : ScorerBase
    {
        int                 steps;
        Stack<int>          marks = new Stack<int>();
        bool                pushing;

        public override int get_score() {
            return marks.Count;
        }

        public override void apply(Coord c, Direction d, bool is_push) {
          steps++;
          if (is_push != pushing)
            marks.Push(steps);
          pushing = is_push;
        }

        public override void revert(Coord c, Direction d, bool is_push) {
          // A move that made a change was preceded by the other kind.
          if (marks.Count != 0 && steps == marks.Peek()) {
            marks.Pop();
            pushing = !is_push;
          } else {
            pushing = is_push;
          }
          steps--;
        }
    }
}
