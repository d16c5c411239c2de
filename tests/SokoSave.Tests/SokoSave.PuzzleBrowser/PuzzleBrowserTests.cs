/*
 * Tests the puzzle item cache and the puzzle browser dialog against puzzle files written into a
 * temporary user folder. The cache test saves game snapshots for some puzzles and then checks
 * puzzle lookup, names and authors, and the solved or touched disposition taken from those
 * snapshots. It also checks how siblings are walked, with or without solved puzzles, and how items
 * are rebuilt after a purge or after the puzzles folder changes. The other tests check the error
 * raised for a single-puzzle file that holds no board or two boards, and drive the modal dialog
 * with Shown handlers and a timer.
 */
using System.IO;
using System.Text;
using System.Windows.Forms;
using ZenroNex.Core;
using SokoSave.Core;
using SokoSave.PuzzleBrowser;
using SokoSave.Tests.Core;
using Xunit;

namespace SokoSave.Tests.PuzzleBrowser
{
    public class PuzzleBrowserTests : UserDataFolder
    {
        /// <summary>
        /// A one-row board with the pusher, one box and the goal in a line, so a single move right
        /// solves it.
        /// </summary>
        static readonly string BOARD = "#####\n#@$.#\n#####\n";

        /// <summary>
        /// A one-move history; the solution attribute is what makes the cache report SOLVED rather
        /// than TOUCHED.
        /// </summary>
        static GameSnapshot snapshot(bool solution)
        {
            GameSnapshot s = new GameSnapshot();
            s.history = "R";
            if (solution)
                s.attributes.add(GameSnapshot.ATTR_SOLUTION);
            return s;
        }

        [Fact]
        public void cache_finds_puzzles_marks_dispositions_and_walks_siblings()
        {
            string dir = Path.Combine(folder, "puzzles");
            Directory.CreateDirectory(dir);
            string set = Path.Combine(dir, "set.txt"), one = Path.Combine(dir, "one.xsb");
            File.WriteAllText(set, "Author: Tester\n\nTitle: First\n" + BOARD + "\nTitle: Second\n" + BOARD + "\nTitle: Third\n" + BOARD);
            File.WriteAllText(one, "Title: Only\n" + BOARD);
            File.WriteAllText(Path.Combine(dir, "none.txt"), "no puzzle here\n");
            // The cache reads the puzzles under path_puzzles, so it is set before the cache is
            // created.
            CoreOptions.path_puzzles = dir;

            VirtualPath p1 = new PuzzleLoader.PuzzlePath(new FilePath(set), 1);
            VirtualPath p2 = new PuzzleLoader.PuzzlePath(new FilePath(set), 2);
            VirtualPath p3 = new PuzzleLoader.PuzzlePath(new FilePath(set), 3);
            GameCache games = new GameCache();
            games.save_snapshot(snapshot(true), p2.full_name);
            games.save_snapshot(snapshot(true), p3.full_name);
            games.save_snapshot(snapshot(false), one);
            PuzzleItemCache cache = Dialog.create_item_cache(games);

            PuzzleSource s2 = cache.find_puzzle(p2);
            Assert.Contains("Second", s2.name);
            Assert.Equal("Tester", s2.author);
            Assert.Contains("Only", cache.find_puzzle(new FilePath(one)).name);
            // none.txt holds no board, so no puzzle is found for it.
            Assert.Null(cache.find_puzzle(new FilePath(Path.Combine(dir, "none.txt"))));

            Assert.Equal(PuzzleDisposition.NONE, cache.get_puzzle_disposition(p1));
            Assert.Equal(PuzzleDisposition.SOLVED, cache.get_puzzle_disposition(p2));
            Assert.Equal(PuzzleDisposition.TOUCHED, cache.get_puzzle_disposition(new FilePath(one)));

            Assert.True(p2.equals(cache.sibling_next(p1, false).get_path()));
            // With the flag set, sibling_next skips solved puzzles; p2 and p3 are both solved, so
            // nothing follows p1.
            Assert.Null(cache.sibling_next(p1, true));
            Assert.True(p2.equals(cache.sibling_previous(p3, false).get_path()));
            // Skipping the solved p2 leads from p3 back to p1.
            Assert.True(p1.equals(cache.sibling_previous(p3, true).get_path()));
            Assert.Equal(PuzzleItemCache.SiblingState.FOUND, cache.check_siblings(p1, true));
            // From p3, the only unsolved sibling is p1, which gives FOUND_UNSOLVED; after p1 is
            // marked solved below, the same call gives FOUND.
            Assert.Equal(PuzzleItemCache.SiblingState.FOUND_UNSOLVED, cache.check_siblings(p3, false));
            Assert.Equal(PuzzleItemCache.SiblingState.NOT_FOUND, cache.check_siblings(p1, false));

            // Items built again after a purge take the dispositions the game cache holds then.
            VirtualPath two = new FilePath(Path.Combine(dir, "two.xsb"));
            File.WriteAllText(two.full_name, "Title: Two\n" + BOARD);
            games.save_snapshot(snapshot(false), two.full_name);
            // purge drops the built items, so the next lookup builds them again and reads the
            // snapshot saved just before.
            cache.purge();
            Assert.Equal(PuzzleDisposition.TOUCHED, cache.get_puzzle_disposition(two));
            games.save_snapshot(snapshot(true), two.full_name);
            cache.purge();
            Assert.Equal(PuzzleDisposition.SOLVED, cache.get_puzzle_disposition(two));

            // A disposition set on the cache is seen at once; another user folder drops the items,
            // which are read again from the game cache.
            cache.set_puzzle_disposition(p1, PuzzleDisposition.SOLVED);
            Assert.Equal(PuzzleItemCache.SiblingState.FOUND, cache.check_siblings(p3, false));
            CoreOptions.path_puzzles = Path.Combine(folder, "other");
            // p1 was marked solved only on the item cache, not in the game cache, so once the
            // items are dropped it reads NONE again.
            Assert.Equal(PuzzleDisposition.NONE, cache.get_puzzle_disposition(p1));
        }

        [Theory]
        [InlineData("no puzzle\n", "error.empty")]
        [InlineData("#####\n#@$.#\n#####\n\n#####\n#@$.#\n#####\n", "error.multiple")]
        public void single_puzzle_file_must_hold_one_puzzle(string text, string key)
        {
            VirtualPath path = new FilePath(Path.Combine(folder, "x.xsb"));
            // The PuzzleItem constructor itself throws for a text holding no board or more than
            // one board.
            PuzzleException e = Assert.ThrowsAny<PuzzleException>(delegate {
                new PuzzleItem(path, new MemoryStream(Encoding.ASCII.GetBytes(text)), PuzzleDisposition.NONE);
            });
            // The message must end with the localized text stored under the given key.
            Assert.EndsWith(new ResourceManagerJSON(typeof(PuzzleItem))[key], e.Message);
        }

        [Fact]
        public void dialog_previews_and_chooses_a_factory_puzzle()
        {
            VirtualPath first = new FilePath(Path.Combine(CoreOptions.path_puzzles_factory, "FirstSteps.xsb"));
            Dialog dialog = new Dialog(Dialog.create_item_cache(new GameCache()));
            Puzzle shown = null;
            Timer timer = new Timer();
            timer.Interval = 200;
            // The timer is stopped first so this handler runs once; it reads the previewed puzzle
            // and then closes the dialog, which makes choose return.
            timer.Tick += delegate {
                timer.Stop();
                shown = find_preview(dialog).view.puzzle;
                dialog.Close();
            };
            dialog.Shown += delegate { timer.Start(); };

            PuzzleSource chosen = dialog.choose(first);

            Assert.True(first.equals(shown.source.path));
            Assert.True(first.equals(chosen.path));
        }

        [Fact]
        public void dialog_made_without_a_cache_opens_and_cancels()
        {
            using (Dialog dialog = new Dialog())
            {
                // Cancelling as soon as the dialog shows makes choose return null.
                dialog.Shown += delegate { dialog.DialogResult = DialogResult.Cancel; };
                Assert.Null(dialog.choose());
            }
        }

        /// <summary>
        /// Depth-first search for the first PuzzleControl, used to read the dialog's preview;
        /// returns null when there is none.
        /// </summary>
        static SokoSave.Visual.PuzzleControl find_preview(Control c)
        {
            if (c is SokoSave.Visual.PuzzleControl)
                return (SokoSave.Visual.PuzzleControl)c;
            foreach (Control x in c.Controls)
            {
                SokoSave.Visual.PuzzleControl p = find_preview(x);
                if (p != null)
                    return p;
            }
            return null;
        }
    }
}
