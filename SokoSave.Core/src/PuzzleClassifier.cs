using System;

using ZenroNex.Core;

namespace SokoSave.Core
{
    /// <summary>
    /// Tells a text of one puzzle from a collection, or from neither. The Input is read, not
    /// disposed.
    /// </summary>
    public static class PuzzleClassifier
    {
        public enum Type { NONE, SINGLE, COLLECTION, }

        public static Type classify(Input input)
        {
            string[] lines = PuzzleLoader.read_lines(input);
            int boards = PuzzleLoader.find_boards(lines).Count;

            if (boards > 1)
                return Type.COLLECTION;
            if (boards == 1 || (lines.Length > 0 && Array.TrueForAll(lines, PuzzleSource.Util.is_puzzle_line)))
                return Type.SINGLE;
            return Type.NONE;
        }
    }
}
