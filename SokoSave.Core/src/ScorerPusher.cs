/*
 * Counts how often a move starts from a cell other than where the previous move left the pusher,
 * for pushes and plain moves alike. Each such start saves the step number and the old pusher cell
 * as a mark, and the score is the mark count. revert undoes one move at a time in reverse order.
 */
using System.Collections.Generic;
using System.Linq;

namespace SokoSave.Core
{
    public class ScorerPusher : Scorer
    {
        private int steps;
        private Stack<Mark> marks;
        private Coord pusher;

        public ScorerPusher()
        {
            steps = 0;
            marks = new Stack<Mark>();
            pusher = Coord.null_coord();
        }

        public int get_score()
        {
            return marks.Count;
        }

        public string get_name()
        {
            return "Pusher Changes";
        }

        public string get_short_name()
        {
            return "C";
        }

        public string get_description()
        {
            return "Number of times focus shifts from one pusher to another.";
        }

        public void apply(Coord c, Direction d, bool is_push)
        {
            steps++;
            if (c != pusher)
            {
                marks.Push(new Mark(steps, pusher));
            }
            pusher = c.move(d);
        }

        public void revert(Coord c, Direction d, bool is_push)
        {
            // With no marks, or a top mark from an earlier step, this move made no mark, so the
            // pusher steps back from c against d.
            if (marks.Count == 0 || steps != marks.Peek().steps)
            {
                pusher = c.move(d.opposite());
            }
            else
            {
                pusher = marks.Pop().pusher;
            }
            steps--;
        }

        private struct Mark
        {
            public int steps;
            public Coord pusher;

            public Mark(int s, Coord c) {
                steps = s;
                pusher = c;
            }
        }
    }
}
