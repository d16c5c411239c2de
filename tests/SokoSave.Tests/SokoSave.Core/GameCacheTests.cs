/*
 * Checks GameCache storage of game snapshots keyed by puzzle path. Each step works through a new
 * GameCache instance, so what it finds must come from storage. Entries of a collection sit under
 * its path as "<archive>/<n>", and lookups by path must not take in a sibling whose name merely
 * starts with the same text.
 */
using System.Collections.Generic;
using System.IO;
using SokoSave.Core;
using Xunit;

namespace SokoSave.Tests.Core
{
    public class GameCacheTests : UserDataFolder
    {
        /// <summary>
        /// The history text and the solution attribute are all these tests vary.
        /// </summary>
        static GameSnapshot snapshot(string history, bool solution)
        {
            GameSnapshot s = new GameSnapshot();
            s.history = history;
            if (solution)
                s.attributes.add(GameSnapshot.ATTR_SOLUTION);
            return s;
        }

        [Fact]
        public void snapshot_is_saved_found_updated_and_deleted_across_instances()
        {
            string puzzle = Path.Combine(folder, "a.xsb");
            int id;
            using (GameCache c = new GameCache())
            {
                // A path with no snapshots gives null, not an empty list.
                Assert.Null(c.get_snapshots(puzzle));
                id = c.save_snapshot(snapshot("rrU", false), puzzle);
            }

            using (GameCache c = new GameCache())
            {
                GameSnapshot s = c.get_snapshots(puzzle)[0];
                Assert.Equal(id, s.id);
                Assert.Equal("rrU", s.history);
                Assert.Null(s.name);

                // Saved with an id and no path, it replaces snapshot id: one snapshot remains,
                // with the new history and the solution attribute.
                GameSnapshot u = snapshot("rrUL", true);
                u.id = id;
                c.save_snapshot(u);
            }

            using (GameCache c = new GameCache())
            {
                GameSnapshot s = Assert.Single(c.get_snapshots(puzzle));
                Assert.Equal("rrUL", s.history);
                Assert.True(s.attributes.contains(GameSnapshot.ATTR_SOLUTION));
                // A snapshot of another puzzle gets an id of its own.
                Assert.NotEqual(id, c.save_snapshot(snapshot("d", false), Path.Combine(folder, "b.xsb")));
                c.delete_snapshot(id);
            }

            Assert.Null(new GameCache().get_snapshots(puzzle));
        }

        [Fact]
        public void dispositions_of_a_collection_come_from_its_snapshots()
        {
            string archive = Path.Combine(folder, "set.txt");
            GameCache c = new GameCache();
            c.save_snapshot(snapshot("u", false), archive + "/1");
            c.save_snapshot(snapshot("uU", true), archive + "/2");
            // set.txt2 shares the archive's text prefix but is not inside it, so the count stays
            // 2.
            c.save_snapshot(snapshot("l", false), Path.Combine(folder, "set.txt2/1"));

            Dictionary<string, PuzzleDisposition> d = new GameCache().get_dispositions(archive);

            Assert.Equal(2, d.Count);
            // A snapshot without the solution attribute gives TOUCHED; one with it, SOLVED.
            Assert.Equal(PuzzleDisposition.TOUCHED, d[archive + "/1"]);
            Assert.Equal(PuzzleDisposition.SOLVED, d[archive + "/2"]);
        }

        [Fact]
        public void rename_path_moves_the_entries_below_the_old_path()
        {
            string old_dir = Path.Combine(folder, "Puzzles"), new_dir = Path.Combine(folder, "Rätsel");
            GameCache c = new GameCache();
            c.save_snapshot(snapshot("u", false), Path.Combine(old_dir, "a.xsb"));
            // Puzzles-2 starts with the old folder's name but is not below it; the rename must
            // leave it alone.
            c.save_snapshot(snapshot("r", false), Path.Combine(folder, "Puzzles-2", "b.xsb"));

            new GameCache().rename_path(old_dir, new_dir);

            GameCache r = new GameCache();
            Assert.Null(r.get_snapshots(Path.Combine(old_dir, "a.xsb")));
            Assert.Equal("u", r.get_snapshots(Path.Combine(new_dir, "a.xsb"))[0].history);
            Assert.NotNull(r.get_snapshots(Path.Combine(folder, "Puzzles-2", "b.xsb")));
        }
    }
}
