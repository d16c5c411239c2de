using System;
using System.Collections.Generic;
using System.Text;

using ZenroNex.Core;

namespace SokoSave.Core
{
    /// <summary>
    /// The moves of a game, for undo and redo, with the scorers attached: a recorded or redone move
    /// is applied to every scorer from the cell it starts on, an undone one reverted from the cell
    /// it ended on.
    /// </summary>
    /// <remarks>
    /// The snapshot text has three lines: the checksum of the puzzle's board, the history position,
    /// and the moves as movement characters. The cell a move starts from is written as (x,y) before
    /// the first move and before any move that does not start where the previous one ended.
    /// </remarks>
    public class History
    {
        private struct Move
        {
            public Coord pusher;
            public Direction dir;
            public bool is_push;

            public Move(Coord c, Direction d, bool p) { pusher = c; dir = d; is_push = p; }

            public Coord end { get { return pusher.move(dir); } }
        }

        private List<Scorer> _scorers;
        private List<Move> moves;
        private int pos;
        private int pushes;  // pushes before pos

        public IEnumerable<Scorer> scorers { get { return _scorers.ToArray(); } }

        public History(IEnumerable<Scorer> scorers)
        {
            _scorers = new List<Scorer>(scorers);
            moves = new List<Move>();
            pos = 0;
            pushes = 0;
        }

        /// <summary>
        /// Where the last recorded move left the pusher; null at the start.
        /// </summary>
        public Coord previous_pusher { get { return pos > 0 ? moves[pos - 1].end : Coord.null_coord(); } }

        public void push(Coord pusher, Direction d, bool is_push)
        {
            moves.RemoveRange(pos, moves.Count - pos);
            moves.Add(new Move(pusher, d, is_push));
            redo(out pusher, out is_push);
        }

        public Direction undo(out Coord pusher, out bool is_push)
        {
            Move m = moves[--pos];
            pusher = m.end;
            is_push = m.is_push;
            if (is_push)
                pushes--;
            foreach (Scorer s in _scorers)
                s.revert(pusher, m.dir, is_push);
            return m.dir;
        }

        public Direction redo(out Coord pusher, out bool is_push)
        {
            Move m = moves[pos++];
            pusher = m.pusher;
            is_push = m.is_push;
            if (is_push)
                pushes++;
            foreach (Scorer s in _scorers)
                s.apply(pusher, m.dir, is_push);
            return m.dir;
        }

        public bool can_undo()    { return pos > 0; }
        public bool can_redo()    { return pos < moves.Count; }
        public int history_max()  { return moves.Count; }
        public int history_pos()  { return pos; }

        /// <summary>
        /// A push has been made; a board that starts solved is not solved by walking.
        /// </summary>
        public bool push_seen()   { return pushes > 0; }

        /// <summary>
        /// A batch is a walk and the pushes that follow it: undo takes back the last pushes and
        /// the walk before them (or a trailing walk alone).
        /// </summary>
        public int undo_batch_size()
        {
            int i = pos;
            while (i > 0 && moves[i - 1].is_push)
                i--;
            while (i > 0 && !moves[i - 1].is_push)
                i--;
            return pos - i;
        }

        public int redo_batch_size()
        {
            int i = pos;
            while (i < moves.Count && !moves[i].is_push)
                i++;
            while (i < moves.Count && moves[i].is_push)
                i++;
            return i - pos;
        }

        /// <summary>
        /// The plain moves at the end that form one walk of one pusher.
        /// </summary>
        public int trailing_moves_count()
        {
            int i = pos;
            while (i > 0 && !moves[i - 1].is_push && (i == pos || moves[i - 1].end == moves[i].pusher))
                i--;
            return pos - i;
        }

        private static string checksum(PuzzleSource source)
        {
            return new Checksum(string.Join("\n", source.puzzle)).serialize();
        }

        public string serialize(PuzzleSource source)
        {
            var sb = new StringBuilder();
            sb.Append(checksum(source)).Append('\n').Append(pos).Append('\n');

            Coord at = Coord.null_coord();
            foreach (Move m in moves) {
                if (m.pusher != at)
                    sb.Append(m.pusher.ToString());
                sb.Append(PuzzleSource.movement_token_char(m.dir, m.is_push));
                at = m.end;
            }

            return sb.ToString();
        }

        /// <summary>
        /// The history comes back at position 0 with its scorers untouched; pos is where the game
        /// is to jump. Text that does not fit the puzzle throws SokoException.
        /// </summary>
        public static History deserialize(PuzzleSource source, string snapshot, IEnumerable<Scorer> scorers, out int pos)
        {
            History h = new History(scorers);
            try {
                string[] lines = snapshot.Replace("\r", "").Split('\n');
                if (lines.Length != 3 || lines[0] != checksum(source))
                    throw new FormatException();

                string s = lines[2];
                Coord at = Coord.null_coord();
                for (int i = 0; i < s.Length; i++) {
                    if (s[i] == '(') {
                        int close = s.IndexOf(')', i);
                        string[] xy = s.Substring(i + 1, close - i - 1).Split(',');
                        at = new Coord(int.Parse(xy[0]), int.Parse(xy[1]));
                        i = close;
                        continue;
                    }

                    bool is_push;
                    Direction d = PuzzleSource.classify_movement_token(s[i], out is_push);
                    if (d.is_illegal() || at.is_null())
                        throw new FormatException();
                    h.moves.Add(new Move(at, d, is_push));
                    at = at.move(d);
                }

                pos = int.Parse(lines[1]);
                if (pos < 0 || pos > h.moves.Count)
                    throw new FormatException();
            } catch (Exception e) when (!(e is SokoException)) {
                throw new SokoException(new ResourceManagerJSON(typeof(History))["error.snapshot"]);
            }

            return h;
        }
    }
}
