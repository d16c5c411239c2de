/*
 * Counts how often a push moves a different box from the one the previous push moved, with the
 * score being the size of a stack of marks. apply tracks where the last pushed box landed and adds
 * a mark when a push starts elsewhere, and revert must undo moves in reverse order to remove those
 * marks again.
 */
using System.Collections.Generic;
using System.Linq;

namespace SokoSave.Core
{
    public class ScorerFocus : Scorer
    {
        private int steps;
        private Stack<Mark> marks;
        private Coord box;

        public ScorerFocus()
        {
            steps = 0;
            marks = new Stack<Mark>();
            box = Coord.null_coord();
        }

        public int get_score()
        {
            return marks.Count;
        }

        public string get_name()
        {
            return "Focus";
        }

        public string get_short_name()
        {
            return "F";
        }

        public string get_description()
        {
            return "Number of times focus shifts from one box to another";
        }

        public void apply(Coord c, Direction d, bool is_push)
        {
            steps++;
            if (is_push)
            {
                Coord b = c.move(d);
                if (b != box)
                {
                    marks.Push(new Mark(steps, box));
                }
                box = b.move(d);
            }
        }

        public void revert(Coord c, Direction d, bool is_push)
        {
            if (is_push)
            {
                // steps is decremented only afterwards, so a match means this push created the top
                // mark; otherwise the box goes back to c, the cell the pusher moved into.
                if (steps != marks.Peek().steps)
                {
                    box = c;
                }
                else
                {
                    box = marks.Pop().box;
                }
            }
            steps--;
        }

        private struct Mark
        {
            public int steps;
            public Coord box;
            public Mark(int s, Coord c) {
                steps = s;
                box = c;
            }
        }
    }
}
