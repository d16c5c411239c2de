/*
 * Counts straight pushing runs, where a new run starts when a push moves a different box than the
 * last push did or moves it in another direction. The box cell and direction after the last push
 * are kept, and each run start saves the step and the prior state as a mark; the score is the mark
 * count.
 */
using System.Collections.Generic;

namespace SokoSave.Core
{
    public class ScorerRun : Scorer
    {
        private int steps;
        private Stack<Mark> marks;
        private Direction push_dir;
        private Coord box;

        public ScorerRun()
        {
            steps = 0;
            marks = new Stack<Mark>();
            push_dir = Direction.illegal;
            box = Coord.null_coord();
        }

        public int get_score()
        {
            return marks.Count;
        }

        public string get_name()
        {
            return "Runs";
        }

        public string get_short_name()
        {
            return "R";
        }

        public string get_description()
        {
            return "Number of straight-line pushing runs";
        }

        public void apply(Coord c, Direction d, bool is_push)
        {
            steps++;
            if (is_push) {
                Coord b = c.move(d);
                // Example: pushing one box twice in the same direction gives one mark, because the
                // second push starts at box and matches push_dir; then turning it adds a second
                // mark.
                if (b != box || d != push_dir)
                {
                    marks.Push(new Mark(steps, box, push_dir));
                }
                box = b.move(d);
                push_dir = d;
            }
        }

        public void revert(Coord c, Direction d, bool is_push)
        {
            if (is_push)
            {
                // A mismatch means the previous push was part of this same run, so its box cell is
                // taken as c and its direction as d.
                if (steps != marks.Peek().steps)
                {
                    box = c;
                    push_dir = d;
                }
                else
                {
                    Mark r = marks.Pop();
                    box = r.box;
                    push_dir = r.push_dir;
                }
            }
            steps--;
        }

        private struct Mark
        {
            public int steps;
            public Coord box;
            public Direction push_dir;

            public Mark(int s, Coord c, Direction d) {
                steps = s;
                box = c;
                push_dir = d;
            }
        }
    }
}
