/*
 * Drives the game form the way a user would, each test against its own temporary preferences and
 * user folder. Tests open a real GameForm, pump the message loop, and use reflection to reach its
 * private fields and the puzzle view's protected key and mouse handlers. They then check the game
 * state behind the form: pusher and box cells, history position, menu and button states, saved
 * dispositions and restored progress. The last two classes use the same temporary folder to check
 * the About dialog's update check and the upgrade step.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZenroNex.Core;
using SokoSave.Core;
using SokoSave.Mobile;
using SokoSave.Visual;
using SokoSave.Tests.Core;

namespace SokoSave.Tests.Mobile
{
    /// <summary>
    /// The game form as Program opens it, on the factory puzzles, with keys and taps sent to the
    /// puzzle view and menu items performed.
    /// </summary>
    public class GameFormTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so XDG_CONFIG_HOME already points at
        /// the temporary folder when the constructor writes preferences below.
        /// </summary>
        private readonly UserDataFolder user = new UserDataFolder();
        private GameForm form;

        public GameFormTests()
        {
            // These settings are written before any test opens a form, so every form reads them at
            // start-up.
            Preferences.user.set_bool("product.offered_help", true);
            CoreOptions.product_update_check_auto = false;
            // With no movement delay, the asserts that follow key() and tap() can read the
            // finished moves.
            CoreOptions.movement_delay_ms = 0;
        }

        /// <summary>
        /// The form is closed before the folder is deleted, because closing it stores the progress
        /// that closing_and_reopening_restores_the_progress reads back.
        /// </summary>
        public void Dispose()
        {
            if(form != null)
                close();
            user.Dispose();
        }

        void open()
        {
            // Showing the form and pumping the queue lets its load handlers open the active puzzle
            // before a test reads game.
            form = new GameForm();
            form.Show();
            Application.DoEvents();
        }

        void close()
        {
            // DoEvents lets the closing handlers run before Dispose, and clearing form keeps
            // Dispose from closing it a second time.
            form.Close();
            Application.DoEvents();
            form.Dispose();
            form = null;
        }

        /// <summary>
        /// Reads a non-public instance field by name; GetField returns null for a missing name, and
        /// GetValue then throws NullReferenceException.
        /// </summary>
        static object member(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        Game game { get { return (Game)member(form, "game"); } }
        PuzzleView view { get { return ((PuzzleControl)member(form, "puzzle_control")).view; } }

        /// <summary>
        /// Each key goes through the view's own OnKeyDown override, since Invoke on the virtual
        /// Control method dispatches to it. The queue is pumped once, after all keys are sent.
        /// </summary>
        void key(params Keys[] keys)
        {
            MethodInfo m = typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach(Keys k in keys)
                m.Invoke(view, new object[] { new KeyEventArgs(k) });
            Application.DoEvents();
        }

        /// <summary>
        /// Scans the view in 2-pixel steps for the first point that cell_at_point maps to the board
        /// cell (x, y), then presses the left button there. Throws if no scanned point lands on
        /// that cell.
        /// </summary>
        void tap(int x, int y)
        {
            Coord c = new Coord(x, y);
            for(int py = 0; py < view.Height; py += 2)
                for(int px = 0; px < view.Width; px += 2)
                    if(view.cell_at_point(new Point(px, py)) == c)
                    {
                        typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
                            .Invoke(view, new object[] { new MouseEventArgs(MouseButtons.Left, 1, px, py, 0) });
                        Application.DoEvents();
                        return;
                    }
            throw new ArgumentException("no point of the view shows " + x + "," + y);
        }

        void start_game(params Keys[] keys)
        {
            open();
            key(keys);
        }

        void perform(string item)
        {
            ((MenuItem)member(form, item)).PerformClick();
            Application.DoEvents();
        }

        [Fact]
        public void starts_on_the_default_puzzle_and_a_move_and_a_push_change_the_board()
        {
            // First Steps: ######/#    #/#@$ .#/#    #/######
            open();
            // With no saved active puzzle, the form opens the factory FirstSteps puzzle. From the
            // board above, the pusher is at (1,2), the box at (2,2) and the goal at (4,2).
            Assert.Equal("FirstSteps.xsb", Path.GetFileName(game.puzzle.source.path.full_name));
            // Tapping the empty cell (2,1) walks the pusher there in a single tap.
            tap(2, 1);
            Assert.True(game.puzzle.is_pusher(new Coord(2, 1)));
            key(Keys.Left, Keys.Down);
            Assert.True(game.puzzle.is_pusher(new Coord(1, 2)));
            // From (1,2), Right pushes the box from (2,2) to (3,2). That is still one cell short
            // of the goal at (4,2), so the puzzle is not solved.
            key(Keys.Right);
            Assert.True(game.puzzle.is_pusher(new Coord(2, 2)));
            Assert.True(game.puzzle.is_box(new Coord(3, 2)));
            Assert.False(game.is_solved());
        }

        [Fact]
        public void undo_redo_and_their_all_forms_walk_the_history()
        {
            // Up to (1,1), Right to (2,1), then Down pushes the box from (2,2) down to (2,3). That
            // gives three steps of history.
            start_game(Keys.Up, Keys.Right, Keys.Down);
            Assert.Equal(3, game.history_pos());
            perform("game_undo_item");
            Assert.Equal(2, game.history_pos());
            perform("game_undo_all_item");
            Assert.Equal(0, game.history_pos());
            Assert.True(game.puzzle.is_pusher(new Coord(1, 2)));
            perform("game_redo_item");
            Assert.Equal(1, game.history_pos());
            perform("game_redo_all_item");
            Assert.Equal(3, game.history_pos());
            Assert.True(game.puzzle.is_pusher(new Coord(2, 2)));
            // At the end of the history there is nothing left to redo, so the redo item is
            // disabled.
            Assert.False(((MenuItem)member(form, "game_redo_item")).Enabled);
        }

        [Fact]
        public void playback_toolbar_enables_its_buttons_as_the_history_allows()
        {
            // The saved active puzzle is gone, so no puzzle is open.
            Preferences.user.set_string("game.active_puzzle_path", "{\"type\": \"file\", \"path\": \"%program%/Puzzles/Gone.xsb\"}");
            open();
            // With no puzzle open, game is null, and pressing every playback button must not
            // throw.
            Assert.Null(game);
            foreach(Control b in playback_controls)
                if(b is Button)
                    ((Button)b).PerformClick();
            close();
            Preferences.user.set_string("game.active_puzzle_path", "{\"type\": \"file\", \"path\": \"%program%/Puzzles/FirstSteps.xsb\"}");
            // After one move nothing can be redone, so only the three forward buttons are
            // disabled.
            start_game(Keys.Up);
            foreach(Control b in playback_controls)
                if(b is Button)
                    Assert.Equal(b.Text != ">" && b.Text != ">>" && b.Text != ">|", b.Enabled);
        }

        Control.ControlCollection playback_controls
        {
            get { return ((PlaybackToolbar)member(form, "playback_toolbar")).playback_controls.Controls; }
        }

        [Fact]
        public void an_unreadable_background_picture_leaves_the_stored_colour()
        {
            string bad = Path.Combine(user.folder, "bad.png");
            File.WriteAllText(bad, "no picture");
            // The colour and image are set before the form opens, so the view reads both while
            // loading.
            VisualOptions.puzzle_background_color = ZenroNex.Visual.NamedColor.find("Navy");
            VisualOptions.puzzle_background_image = new FilePath(bad);
            try
            {
                open();
                Assert.Equal(Color.Navy.ToArgb(), view.BackColor.ToArgb());
                // The options dialog's preview opens on the same settings.
                new SokoSave.Options.PuzzlePreview().Dispose();
            }
            finally
            {
                // The image is reset even when an assert fails.
                VisualOptions.puzzle_background_image = null;
            }
        }

        [Fact]
        public void solving_marks_the_puzzle_solved()
        {
            // Two pushes to the right move the box from (2,2) to the goal at (4,2).
            start_game(Keys.Right, Keys.Right);
            Assert.True(game.is_solved());
            Assert.True((bool)member(form, "solved_overlay_visible"));
            VirtualPath path = game.puzzle.source.path;
            // The disposition is read after the form closes, through a new GameCache, so SOLVED
            // must have been stored and not just held by the open game.
            close();
            using(GameCache cache = new GameCache())
                Assert.Equal(PuzzleDisposition.SOLVED,
                    SokoSave.PuzzleBrowser.Dialog.create_item_cache(cache).get_puzzle_disposition(path));
        }

        [Fact]
        public void next_and_previous_puzzle_open_the_siblings()
        {
            // The first puzzle of the Starters collection.
            Preferences.user.set_string("game.active_puzzle_path",
                "{\"type\": \"puzzle\", \"archive\": {\"type\": \"file\", \"path\": \"%program%/Puzzles/Starters.txt\"}, \"number\": 1}");
            open();
            VirtualPath first = game.puzzle.source.path;
            // Starting on puzzle 1 of the collection, a next sibling exists, so the item is
            // enabled.
            Assert.True(((MenuItem)member(form, "game_sib_next_item")).Enabled);
            perform("game_sib_next_item");
            Assert.NotEqual(first.full_name, game.puzzle.source.path.full_name);
            perform("game_sib_prev_item");
            Assert.Equal(first.full_name, game.puzzle.source.path.full_name);
        }

        [Fact]
        public void closing_and_reopening_restores_the_progress()
        {
            start_game(Keys.Up, Keys.Right);
            close();
            open();
            Assert.Equal("FirstSteps.xsb", Path.GetFileName(game.puzzle.source.path.full_name));
            // Reopening restores both the puzzle and its history: Up then Right leaves the pusher
            // at (2,1) at position 2.
            Assert.Equal(2, game.history_pos());
            Assert.True(game.puzzle.is_pusher(new Coord(2, 1)));
        }
    }
}

namespace SokoSave.Tests.Mobile
{
    public class AboutDialogTests
    {
        [Fact]
        public void about_shows_the_product_and_its_update_check_reports_a_failure()
        {
            // A fresh temporary folder for this test alone, since this class does not share
            // GameFormTests' setup.
            using(UserDataFolder user = new UserDataFolder())
            {
                // Nothing serves the manifest address of product.json here, so the check fails.
                CoreOptions.product_update_check_auto = true;
                using(AboutDialog about = new AboutDialog())
                {
                    // ABORTED marks that no check has been reported yet; the loop below waits
                    // while result still holds it.
                    ZenroNex.Visual.ProductUpdatePanel.Result result = ZenroNex.Visual.ProductUpdatePanel.Result.ABORTED;
                    AboutView view = (AboutView)about.GetType().GetField("about_control", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(about);
                    view.product_update_panel.product_checked += delegate(ZenroNex.Visual.ProductUpdatePanel p, ZenroNex.Visual.ProductUpdatePanel.ProductCheckedArgs e) { result = e.result; };
                    about.Show();
                    // Pumps messages for up to 20 seconds until the update panel reports a result.
                    for(DateTime end = DateTime.Now.AddSeconds(20); result == ZenroNex.Visual.ProductUpdatePanel.Result.ABORTED && DateTime.Now < end; )
                        Application.DoEvents();
                    Assert.Equal("About SokoSave", about.Text);
                    Assert.Equal(ZenroNex.Visual.ProductUpdatePanel.Result.FAILED, result);
                    Assert.NotNull(view.product_update_panel.failure_reason);
                    // The labels are looked up by name on the view's first child control.
                    Control.ControlCollection labels = view.Controls[0].Controls;
                    Assert.Equal("SokoSave", labels["app_name_label"].Text);
                    Assert.Equal("by the SokoSave authors", labels["author_label"].Text);
                    Assert.Equal("\u00A9 2009 the SokoSave authors", labels["copyright_label"].Text);
                    about.Close();
                }
            }
        }
    }

    public class UpgradeTests
    {
        [Fact]
        public void upgrade_from_an_old_version_replaces_the_smooth_skins_and_records_the_version()
        {
            using(UserDataFolder user = new UserDataFolder())
            {
                string factory = CoreOptions.path_skins_factory;
                Directory.CreateDirectory(factory);
                string smooth = Path.Combine(factory, "SokoSave Smooth Wall - Sam Rivers.png");
                File.WriteAllText(smooth, "");
                Directory.CreateDirectory(CoreOptions.path_puzzles);
                try
                {
                    // An old stored version makes check() run the upgrade steps.
                    Preferences.app.set_string("product.upgrade.version", "300");
                    VisualOptions.skin = new FilePath(smooth);
                    new Upgrade().check();
                    Assert.False(File.Exists(smooth));
                    Assert.Equal(Path.Combine(factory, "SokoSave Seamless Wall - Sam Rivers.png"), VisualOptions.skin.full_name);
                    // The folder names are not localized here, so the puzzles folder stays.
                    Assert.Equal(Path.Combine(user.folder, "user", "Puzzles"), CoreOptions.path_puzzles);
                    Assert.Equal(Product.local_detail[ProductDetail.VERSION], Preferences.app.get_string("product.upgrade.version"));
                }
                finally
                {
                    // The factory folder and the skin setting made by this test are removed even
                    // when an assert fails.
                    Directory.Delete(factory, true);
                    VisualOptions.skin = null;
                }
            }
        }
    }
}
