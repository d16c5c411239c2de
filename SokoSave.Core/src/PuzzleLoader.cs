using System;
using System.Collections.Generic;
using System.IO;

using ZenroNex.Core;

namespace SokoSave.Core
{
    /// <summary>
    /// Splits a puzzle text into PuzzleSources. A board is a run of at least MIN_PUZZLE_LINES
    /// puzzle lines. With one board (or a short text of board lines only) the whole text is the one
    /// puzzle, under the file's own path. With several, each puzzle begins after the last blank
    /// line before its board (or at the board); the lines before the first puzzle are the header
    /// they share, and each puzzle's path is its number below the file's path.
    /// </summary>
    public static class PuzzleLoader
    {
        public static PuzzleSource[] load_puzzle_archive(Input input, VirtualPath path)
        {
            string[] lines = read_lines(input);
            List<Range> boards = find_boards(lines);

            if (boards.Count <= 1) {
                var source = new PuzzleSource(path, new PuzzleSource.Header(new string[0]), lines);
                return source.puzzle == null ? new PuzzleSource[0] : new PuzzleSource[] { source };
            }

            int[] starts = new int[boards.Count + 1];
            for (int i = 0; i < boards.Count; i++)
                starts[i] = puzzle_start(lines, i == 0 ? 0 : boards[i - 1].limit, boards[i].start);
            starts[boards.Count] = lines.Length;

            var header = new PuzzleSource.Header(slice(lines, 0, starts[0]));
            var result = new PuzzleSource[boards.Count];
            for (int i = 0; i < boards.Count; i++)
                result[i] = new PuzzleSource(
                    path == null ? null : new PuzzlePath(path, i + 1),
                    header,
                    slice(lines, starts[i], starts[i + 1] - starts[i]));

            return result;
        }

        internal static string[] read_lines(Input input)
        {
            var lines = new List<string>();
            string line;
            while ((line = input.get_line()) != null)
                lines.Add(line);
            return lines.ToArray();
        }

        internal static List<Range> find_boards(string[] lines)
        {
            var boards = new List<Range>();
            for (int pos = 0; pos < lines.Length; ) {
                int start = pos;
                while (pos < lines.Length && PuzzleSource.Util.is_puzzle_line(lines[pos]))
                    pos++;
                if (pos - start >= PuzzleSource.MIN_PUZZLE_LINES)
                    boards.Add(new Range(start, pos - start));
                if (pos == start)
                    pos++;
            }
            return boards;
        }

        private static int puzzle_start(string[] lines, int from, int board)
        {
            for (int i = board - 1; i >= from; i--)
                if (PuzzleSource.Util.is_blank_line(lines[i]))
                    return i;
            return board;
        }

        private static string[] slice(string[] lines, int start, int length)
        {
            var ret = new string[length];
            Array.Copy(lines, start, ret, 0, length);
            return ret;
        }

        /// <summary>
        /// A puzzle inside a collection file: its number below the file's path.
        /// </summary>
        public class PuzzlePath : VirtualPath
        {
            public const string TYPE = "puzzle";

            private VirtualPath archive;
            private int number;

            public PuzzlePath(VirtualPath archive, int number)
            {
                this.archive = archive;
                this.number  = number;
            }

            public string full_name { get { return archive.full_name + Path.DirectorySeparatorChar + number; } }
            public string name { get { return number.ToString(); } }
            public string extension { get { return String.Empty; } }

            public bool equals(VirtualPath x)
            {
                return x != null && String.Equals(full_name, x.full_name, StringComparison.InvariantCultureIgnoreCase);
            }

            public bool has_prefix(VirtualPath x)
            {
                return equals(x) || archive.has_prefix(x);
            }

            public Stream open_read()
            {
                throw new NotSupportedException();
            }

            public Dictionary<string, object> serialize(Serializer x)
            {
                var ret = new Dictionary<string, object>();
                ret["type"] = TYPE;
                ret["archive"] = archive.serialize(x);
                ret["number"] = number;
                return ret;
            }

            public bool Equals(VirtualPath x)
            {
                return equals(x);
            }
        }
    }
}
