/*
 * Exercises the options dialog through Dialog.show, its real modal entry point, with each test run
 * against a temporary user folder. Each test gives run() a callback; a WinForms timer calls it
 * from inside the dialog's message loop. The callback finds panes and controls by name, reads and
 * edits them, and answers whether to press OK. After show returns, the test checks the values
 * saved into CoreOptions and VisualOptions, or checks that they are unchanged. Message boxes shown
 * while OK is validated are closed by the same timer, and their captions are reported back to the
 * test.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using SokoSave.Core;
using SokoSave.Options;
using SokoSave.Tests.Core;
using SokoSave.Visual;
using ZenroNex.Options;
using Xunit;

namespace SokoSave.Tests.SokoOptions
{
    /// <summary>
    /// Deriving from UserDataFolder gives each test its own temporary preferences and user folder;
    /// xUnit disposes the instance after each test, which restores them.
    /// </summary>
    public class DialogTests : UserDataFolder
    {
        /// <summary>
        /// Opens the dialog as the program does (Dialog.show) and runs act inside its message loop;
        /// act answers whether to press OK. A message box shown meanwhile is closed and its caption
        /// kept in message; the dialog is then cancelled.
        /// </summary>
        static bool run(Func<Form, bool> act, out string message)
        {
            // error, text and acted are captured by the tick handler and read after Dialog.show
            // returns.
            Exception error = null;
            string text = null;
            bool acted = false;
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) => {
                // The form list is copied first, because closing a form inside the loop changes
                // Application.OpenForms.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) {
                    // Any open form other than the Dialog is taken to be a message box.
                    if (!(f is Dialog)) {
                        text = f.Text;
                        f.Close();
                    } else if (!acted) {
                        // acted makes act run only once, on the first tick that finds the dialog.
                        acted = true;
                        DialogResult r = DialogResult.Cancel;
                        try {
                            r = act(f) ? DialogResult.OK : DialogResult.Cancel;
                        } catch (Exception x) {
                            // An exception thrown inside the tick would not reach the test, so it
                            // is kept and rethrown after show returns.
                            error = x;
                        }
                        // Closed after this tick, so that the timer still ticks while a message shows.
                        f.BeginInvoke(new Action(() => f.DialogResult = r));
                    } else {
                        // The dialog is still open on a later tick, for example after OK failed
                        // validation and showed a message. It is then cancelled, so show returns
                        // false.
                        f.DialogResult = DialogResult.Cancel;
                    }
                }
            };
            timer.Start();
            bool result = Dialog.show();
            // Disposing the timer stops its ticks before the next test opens another dialog.
            timer.Dispose();
            if (error != null) {
                throw new Exception("in the dialog", error);
            }
            message = text;
            return result;
        }

        static bool run(Func<Form, bool> act)
        {
            string message;
            return run(act, out message);
        }

        /// <summary>
        /// Selects the tab whose Name equals tag and returns its page, so the pane on it gets
        /// shown.
        /// </summary>
        static TabPage select(Form d, string tag)
        {
            TabControl tabs = find<TabControl>(d);
            tabs.SelectedIndex = tabs.TabPages.IndexOfKey(tag);
            return tabs.TabPages[tag];
        }

        /// <summary>
        /// Depth-first search that checks c itself before its children. It returns the first
        /// control of type T with the given Name, or null when there is none.
        /// </summary>
        static T find<T>(Control c, string name = null) where T : Control
        {
            if (c is T && (name == null || c.Name == name)) {
                return (T)c;
            }
            foreach (Control x in c.Controls) {
                T t = find<T>(x, name);
                if (t != null) {
                    return t;
                }
            }
            return null;
        }

        /// <summary>
        /// Keeps the message queue running for ms milliseconds so that timers inside the dialog,
        /// such as the preview animation, can fire.
        /// </summary>
        static void pump(int ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end) {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Counts the board cells marked reachable; zero means no highlight is shown on the
        /// preview.
        /// </summary>
        static int count_reachable(Puzzle p)
        {
            int n = 0;
            for (int y = 0; y < p.height; y++) {
                for (int x = 0; x < p.width; x++) {
                    n += p.is_reachable(new Coord(x, y)) ? 1 : 0;
                }
            }
            return n;
        }

        [Fact]
        public void panes_load_the_settings_and_ok_saves_the_changes()
        {
            string puzzles = Path.Combine(folder, "puzzles");
            CoreOptions.show_score_overlay = true;
            CoreOptions.show_title_overlay = false;
            CoreOptions.movement_delay_ms = -40;
            CoreOptions.highlight_pusher_moves = true;
            CoreOptions.highlight_box_moves = false;
            CoreOptions.product_update_check_auto = false;
            CoreOptions.product_update_check_interval_days = 5;
            // Each starting value is checked on its pane below before it is changed.
            VisualOptions.orientation_hardware_button = HardwareKeys.ApplicationKey3;

            Assert.True(run(d => {
                Assert.Equal(new[] { "accessories", "animation", "background", "folders", "highlight", "orientation", "skin", "updates" },
                    find<TabControl>(d).TabPages.Cast<TabPage>().Select(t => t.Name));

                TabPage p = select(d, "accessories");
                Assert.True(find<CheckBox>(p, "score_overlay_switch").Checked);
                find<CheckBox>(p, "title_overlay_switch").Checked = true;

                VelocityControl movement = find<VelocityControl>(select(d, "animation"), "velocity_movement");
                // The stored delay of -40 shows unchanged in the velocity control; the change to
                // 60 is saved on OK.
                Assert.Equal(-40, movement.delay);
                movement.delay = 60;

                p = select(d, "highlight");
                Assert.True(find<CheckBox>(p, "pusher_moves_switch").Checked);
                find<CheckBox>(p, "box_moves_switch").Checked = true;

                p = select(d, "updates");
                Assert.False(find<CheckBox>(p, "auto_switch").Checked);
                // An interval of 5 days shows as the weekly choice; picking monthly stores 30
                // days.
                Assert.True(find<RadioButton>(p, "weekly_radio").Checked);
                find<CheckBox>(p, "auto_switch").Checked = true;
                find<RadioButton>(p, "monthly_radio").Checked = true;

                p = select(d, "orientation");
                // ApplicationKey3 shows as index 2, and choosing index 5 stores ApplicationKey6.
                Assert.Equal(2, find<ComboBox>(p, "combo").SelectedIndex);
                find<ComboBox>(p, "combo").SelectedIndex = 5;

                p = select(d, "folders");
                find<TextBox>(p, "puzzles_field").Text = puzzles;
                return true;
            }));

            Assert.True(CoreOptions.show_title_overlay);
            Assert.Equal(60, CoreOptions.movement_delay_ms);
            Assert.True(CoreOptions.highlight_box_moves);
            Assert.True(CoreOptions.product_update_check_auto);
            Assert.Equal(30, CoreOptions.product_update_check_interval_days);
            Assert.Equal(HardwareKeys.ApplicationKey6, VisualOptions.orientation_hardware_button);
            // A missing folder is made when the pane is validated.
            Assert.Equal(puzzles, CoreOptions.path_puzzles);
            Assert.True(Directory.Exists(puzzles));

            // The dialog opens again on the last pane shown; cancel keeps the settings.
            Assert.False(run(d => {
                // The callback only runs once the dialog is shown, so this checks the pane it
                // opened on.
                Assert.Equal("folders", find<TabControl>(d).SelectedTab.Name);
                find<TextBox>(d, "puzzles_field").Text = folder;
                return false;
            }));
            Assert.Equal(puzzles, CoreOptions.path_puzzles);
        }

        [Fact]
        public void folders_pane_refuses_a_file_and_keeps_the_dialog_open()
        {
            string file = Path.Combine(folder, "file.txt");
            File.WriteAllText(file, "");
            string before = CoreOptions.path_skins;
            string message;

            Assert.False(run(d => {
                TabPage p = select(d, "folders");
                find<TextBox>(p, "skins_field").Text = file;
                // validate returns the message text for a path that is a file; act still answers
                // OK, which fails the same check.
                Assert.Equal("This is a file, not a folder: " + file, ((Pane)find<FoldersPane>(p)).validate(null));
                return true;
            }, out message));

            // OK showed the message and left the dialog open.
            Assert.NotNull(message);
            // The rejected path is not saved: the dialog was cancelled after the message.
            Assert.Equal(before, CoreOptions.path_skins);
        }

        [Fact]
        public void animation_pane_runs_its_previews()
        {
            // The shortest movement delay keeps the preview's walk within the pump below.
            CoreOptions.movement_delay_ms = AnimationPane.MOVEMENT_MIN_MS;

            run(d => {
                PuzzleView view = find<PuzzleView>(find<VelocityControl>(select(d, "animation"), "velocity_movement"), "preview");
                Assert.True(view.puzzle.is_pusher(new Coord(0, 0)));
                // The start pause lasts a second, then the pusher walks the box to the goal.
                pump(1500);
                Assert.False(view.puzzle.is_pusher(new Coord(0, 0)));
                select(d, "folders");
                // Leaving the animation pane clears the preview's puzzle.
                Assert.Null(view.puzzle);
                // A pane disposed while it shows its previews stops them too.
                select(d, "animation");
                find<AnimationPane>(d).Dispose();
                Assert.Null(view.puzzle);
                return false;
            });
        }

        [Fact]
        public void highlight_pane_shows_the_highlights_on_the_shared_preview()
        {
            CoreOptions.highlight_pusher_moves = false;
            CoreOptions.highlight_box_moves = false;
            CoreOptions.highlight_movable_boxes = false;

            run(d => {
                TabPage p = select(d, "highlight");
                PuzzlePreview preview = find<PuzzlePreview>(p);
                Puzzle puzzle = preview.view.puzzle;
                // With all three highlights off, the preview marks no cell reachable.
                Assert.Equal(0, count_reachable(puzzle));
                // A click goes through CheckState (under Mono, setting Checked raises no CheckStateChanged).
                find<CheckBox>(p, "pusher_moves_switch").CheckState = CheckState.Checked;
                Assert.True(count_reachable(puzzle) > 0);
                find<CheckBox>(p, "pusher_moves_switch").CheckState = CheckState.Unchecked;
                Assert.Equal(0, count_reachable(puzzle));
                find<CheckBox>(p, "box_moves_switch").CheckState = CheckState.Checked;
                Assert.True(count_reachable(puzzle) > 0);

                // The same preview moves on to the next pane that shows it.
                Assert.Same(preview, find<PuzzlePreview>(select(d, "accessories")));
                return false;
            });
        }
    }
}
