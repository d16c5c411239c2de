using System;
using System.Collections.Generic;

namespace SokoSave.Core
{
    /// <summary>
    /// One saved game of a puzzle, as GameCache stores it. The autosave has no name.
    /// </summary>
    public class GameSnapshot
    {
        /// <summary>
        /// Marks a history that leads to the solved puzzle.
        /// </summary>
        public static readonly string ATTR_SOLUTION = "solution";

        /// <summary>
        /// A set of attribute names; adding one twice keeps it once.
        /// </summary>
        public class Attributes
        {
            private List<string> items = new List<string>();

            public void add(string attribute)
            {
                if (!items.Contains(attribute))
                    items.Add(attribute);
            }

            public bool contains(string attribute)
            {
                return items.Contains(attribute);
            }

            public string[] to_array()
            {
                return items.ToArray();
            }
        }

        /// <summary>
        /// Key in the store; -1 while the snapshot is not stored yet.
        /// </summary>
        public int id = -1;
        public string name;
        public string history;
        public readonly Attributes attributes = new Attributes();
    }
}
