using System;
using System.Collections.Generic;
using System.IO;

using ZenroNex.Core;
using ZenroNex.JSON;

namespace SokoSave.Core
{
    /// <summary>
    /// Saved games per puzzle, kept in one JSON file in the user data folder:
    /// {"next_id": n, "puzzles": {"puzzle full name": [{"id", "name", "history", "attributes"}, ...]}}.
    /// Every change is written at once. Dispositions are derived from the stored snapshots.
    /// </summary>
    public class GameCache : IDisposable
    {
        public static readonly string FILE_NAME = "games.json";

        private string file;
        private int next_id;
        private Dictionary<string, List<GameSnapshot>> puzzles;

        public GameCache()
        {
            file = Path.Combine(CoreOptions.path_expander.expand(CoreOptions.path_sokouser), FILE_NAME);
            next_id = 1;
            puzzles = new Dictionary<string, List<GameSnapshot>>();

            if (File.Exists(file))
            {
                try
                {
                    read();
                }
                catch (Exception e)
                {
                    // An unreadable store starts empty; it is replaced by the next save.
                    Logger.report(e);
                    puzzles.Clear();
                }
            }
        }

        public void Dispose()
        {
            // Every change has been written already.
        }

        /// <summary>
        /// The autosave (no name) comes first. Null when the puzzle has none.
        /// </summary>
        public List<GameSnapshot> get_snapshots(string puzzle_full_name)
        {
            List<GameSnapshot> snaps;
            return puzzles.TryGetValue(puzzle_full_name, out snaps) ? new List<GameSnapshot>(snaps) : null;
        }

        /// <summary>
        /// Replaces the stored snapshot of the same id; -1 when there is none.
        /// </summary>
        public int save_snapshot(GameSnapshot snap)
        {
            foreach (List<GameSnapshot> snaps in puzzles.Values)
            {
                int i = snaps.FindIndex(delegate(GameSnapshot s) { return s.id == snap.id; });
                if (i >= 0)
                {
                    snaps[i] = snap;
                    write();
                    return snap.id;
                }
            }
            return -1;
        }

        /// <summary>
        /// Stores a new snapshot of the puzzle and returns its id.
        /// </summary>
        public int save_snapshot(GameSnapshot snap, string puzzle_full_name)
        {
            List<GameSnapshot> snaps;
            if (!puzzles.TryGetValue(puzzle_full_name, out snaps))
            {
                snaps = new List<GameSnapshot>();
                puzzles[puzzle_full_name] = snaps;
            }

            snap.id = next_id++;
            if (snap.name == null)
                snaps.Insert(0, snap);
            else
                snaps.Add(snap);

            write();
            return snap.id;
        }

        public void delete_snapshot(int id)
        {
            foreach (KeyValuePair<string, List<GameSnapshot>> e in puzzles)
            {
                if (e.Value.RemoveAll(delegate(GameSnapshot s) { return s.id == id; }) > 0)
                {
                    if (e.Value.Count == 0)
                        puzzles.Remove(e.Key);
                    write();
                    return;
                }
            }
        }

        /// <summary>
        /// Dispositions of the puzzles stored under a folder or a collection file, keyed by the
        /// puzzle's full name: SOLVED when a snapshot is a solution, else TOUCHED.
        /// </summary>
        public Dictionary<string, PuzzleDisposition> get_dispositions(string folder_or_archive_full_name)
        {
            Dictionary<string, PuzzleDisposition> result = new Dictionary<string, PuzzleDisposition>();

            foreach (KeyValuePair<string, List<GameSnapshot>> e in puzzles)
            {
                if (e.Key.Length > folder_or_archive_full_name.Length && has_prefix(e.Key, folder_or_archive_full_name))
                {
                    PuzzleDisposition d = PuzzleDisposition.TOUCHED;
                    foreach (GameSnapshot s in e.Value)
                    {
                        if (s.attributes.contains(GameSnapshot.ATTR_SOLUTION))
                            d = PuzzleDisposition.SOLVED;
                    }
                    result[e.Key] = d;
                }
            }
            return result;
        }

        /// <summary>
        /// Moves the entries of a renamed file or folder (and all below it) to the new path.
        /// </summary>
        public void rename_path(string old_path, string new_path)
        {
            List<string> keys = new List<string>(puzzles.Keys);
            bool changed = false;

            foreach (string key in keys)
            {
                if (has_prefix(key, old_path))
                {
                    List<GameSnapshot> snaps = puzzles[key];
                    puzzles.Remove(key);
                    puzzles[new_path + key.Substring(old_path.Length)] = snaps;
                    changed = true;
                }
            }

            if (changed)
                write();
        }

        /// <summary>
        /// True when path is prefix itself or lies below it: a separator parts the two.
        /// </summary>
        private static bool has_prefix(string path, string prefix)
        {
            return path.StartsWith(prefix, StringComparison.Ordinal)
                && (path.Length == prefix.Length || prefix.Length == 0
                    || is_separator(path[prefix.Length]) || is_separator(prefix[prefix.Length - 1]));
        }

        private static bool is_separator(char c)
        {
            return c == '/' || c == '\\';
        }

        private void read()
        {
            JSON_Object root;
            using (TextReader r = File.OpenText(file))
            {
                root = (JSON_Object)new JSON_Parser(r, file).parse();
            }

            Dictionary<string, JSON_Value> values = root.get_values();
            next_id = ((JSON_Number)values["next_id"]).get_int();

            foreach (KeyValuePair<string, JSON_Value> e in (JSON_Object)values["puzzles"])
            {
                List<GameSnapshot> snaps = new List<GameSnapshot>();
                foreach (JSON_Value v in (JSON_Array)e.Value)
                {
                    Dictionary<string, JSON_Value> o = ((JSON_Object)v).get_values();
                    GameSnapshot s = new GameSnapshot();
                    s.id = ((JSON_Number)o["id"]).get_int();
                    s.name = o["name"] is JSON_String ? ((JSON_String)o["name"]).get_string() : null;
                    s.history = ((JSON_String)o["history"]).get_string();
                    foreach (JSON_Value a in (JSON_Array)o["attributes"])
                        s.attributes.add(((JSON_String)a).get_string());
                    snaps.Add(s);
                }
                puzzles[e.Key] = snaps;
            }
        }

        private void write()
        {
            JSON_Object list = new JSON_Object();
            foreach (KeyValuePair<string, List<GameSnapshot>> e in puzzles)
            {
                JSON_Array snaps = new JSON_Array();
                foreach (GameSnapshot s in e.Value)
                {
                    JSON_Object o = new JSON_Object();
                    o.add_value("id", new JSON_Number(s.id));
                    o.add_value("name", JSON_Factory.create(s.name));
                    o.add_value("history", JSON_Factory.create(s.history));
                    o.add_value("attributes", JSON_Factory.create(s.attributes.to_array()));
                    snaps.add_value(o);
                }
                list.add_value(e.Key, snaps);
            }

            JSON_Object root = new JSON_Object();
            root.add_value("next_id", new JSON_Number(next_id));
            root.add_value("puzzles", list);

            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, root.ToString());
        }
    }
}
