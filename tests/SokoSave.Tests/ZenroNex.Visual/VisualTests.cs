/*
 * Tests for the ZenroNex.Visual WinForms helpers: JSON-driven layouts, mobile forms with softkey
 * menus and device rotation, the soft input panel, the animator, the update-check panel, link
 * colours, DPI scaling, shell icons and the oriented split view. Forms are shown and their
 * messages pumped with Application.DoEvents or pump, so handlers, timers and callbacks run on the
 * test thread before each assertion. Several tests change static state (Device.orientation,
 * Product._local_detail, XDG_CONFIG_HOME, Preferences.application_id) and put it back in finally
 * blocks, so one failing assertion does not change what later tests see.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZenroNex.Core;
using ZenroNex.JSON;
using ZenroNex.Visual;

namespace SokoSave.Tests.Visual
{
    // Layout data for these two comes from LayoutSample.json and BadLayout.json beside this file.
    public class LayoutSample { }
    /// <summary>
    /// Only the type identity matters: the resource manager is built from typeof(BadLayout), and
    /// the failure message is expected to contain this name.
    /// </summary>
    public class BadLayout { }

    public class VisualTests
    {
        /// <summary>
        /// Mobile form that records every orientation change it is told about and offers the same
        /// four menu items in either orientation.
        /// </summary>
        class SampleForm : MobileForm
        {
            /// <summary>
            /// Each orientation_changed event appends the new orientation in order, so a test can
            /// demand exactly one change.
            /// </summary>
            public List<Device.Orientation> turns = new List<Device.Orientation>();

            public SampleForm()
            {
                // Subscribed in the constructor, so changes raised while the form is first shown
                // are recorded too.
                orientation_changed += (s, e) => turns.Add(e.orientation);
            }

            protected override IEnumerable<MenuItem> create_menu_items(Device.Orientation o)
            {
                return new MenuItem[] { new_menu_item("New"), new_menu_item("Open"), new_separator(), new_cancel_item() };
            }

            // Mono marks no window active without a window manager.
            public void activate()
            {
                // Calls the protected activation hook directly, so the form's activation handling
                // runs whether or not the window actually has focus.
                OnActivated(EventArgs.Empty);
            }
        }

        class SampleLink : TransparentLinkLabel
        {
            public void move(MouseButtons b)
            {
                // The event carries button b, zero clicks, position (1, 1) and zero wheel delta;
                // that point lies inside the 40x20 size the link test sets.
                OnMouseMove(new MouseEventArgs(b, 0, 1, 1, 0));
            }
        }

        /// <summary>
        /// Keeps dispatching messages until ms milliseconds of wall-clock time have passed, so
        /// timer-driven steps and cross-thread callbacks get delivered; with ms of zero or less no
        /// messages are dispatched.
        /// </summary>
        static void pump(int ms)
        {
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; )
                Application.DoEvents();
        }

        [Fact]
        public void apply_resources_sets_properties_from_the_json_layout()
        {
            var res = new ComponentResourceManagerJSON(typeof(LayoutSample));
            using (var panel = new Panel())
            using (var label = new Label()) {
                res.ApplyResources(label, "name_label");
                res.ApplyResources(panel, "$this");
                Assert.Equal("Name:", label.Text);
                // Location (4, 8) with a 60x20 size.
                Assert.Equal(new Rectangle(4, 8, 60, 20), label.Bounds);
                Assert.Equal(3, label.TabIndex);
                Assert.Equal(DockStyle.Bottom, label.Dock);
                Assert.Equal("Sample", panel.Text);
                Assert.Equal(new Size(200, 100), panel.Size);
            }
        }

        [Fact]
        public void a_bad_pair_fails_naming_its_source()
        {
            var res = new ComponentResourceManagerJSON(typeof(BadLayout));
            using (var label = new Label()) {
                // GetBaseException goes down to the innermost exception, so the check reads the
                // parser's own message even if it arrives wrapped; if nothing is thrown,
                // Record.Exception returns null and the test fails here.
                Exception e = Record.Exception(() => res.ApplyResources(label, "name_label")).GetBaseException();
                Assert.Contains("Expected pair of numbers", e.Message);
                Assert.Contains("BadLayout", e.Message);
            }
        }

        [Fact]
        public void mobile_form_opens_with_its_menu()
        {
            using (var form = new SampleForm()) {
                form.Show();
                // Lets the form handle the messages sent while it is shown before its menu is
                // inspected.
                Application.DoEvents();
                // With softkeys the first item stays on the bar and the rest go under "Menu",
                // without the separator in front.
                Menu.MenuItemCollection bar = form.Menu.MenuItems;
                Assert.Equal(new[] { "New", "Menu" }, new[] { bar[0].Text, bar[1].Text });
                // "-" is the text WinForms gives a separator item.
                Assert.Equal(new[] { "Open", "-", "Cancel" }, new[] { bar[1].MenuItems[0].Text, bar[1].MenuItems[1].Text, bar[1].MenuItems[2].Text });
                form.Close();
            }
        }

        [Fact]
        public void turning_the_device_turns_the_form()
        {
            using (var form = new SampleForm()) {
                form.Show();
                Application.DoEvents();
                Size portrait = form.Size;
                try {
                    // Device.orientation is static, so the finally block puts it back to portrait
                    // for every other test.
                    Device.orientation = Device.Orientation.LANDSCAPE;
                    Application.DoEvents();
                    // Width and height swap: a 240x320 portrait form is expected at 320x240.
                    Assert.Equal(new Size(portrait.Height, portrait.Width), form.Size);
                    // Assert.Single fails unless exactly one change was recorded, so showing the
                    // form must not have raised one.
                    Assert.Equal(Device.Orientation.LANDSCAPE, Assert.Single(form.turns));
                    // From landscape, a toggle is expected to bring the device, and the form's own
                    // orientation property, back to portrait.
                    Device.toggle_orientation();
                    Application.DoEvents();
                    Assert.Equal(portrait, form.Size);
                    Assert.Equal(Device.Orientation.PORTRAIT, form.orientation);
                } finally {
                    Device.orientation = Device.Orientation.PORTRAIT;
                    form.Close();
                }
            }
        }

        [Fact]
        public void background_keeps_the_area_the_open_input_panel_leaves()
        {
            // A manual, non-zero location makes client and screen coordinates differ, so the
            // RectangleToClient conversion in the assertion is actually tested.
            using (var form = new SampleForm { StartPosition = FormStartPosition.Manual, Location = new Point(30, 40) })
            using (var panel = new SoftInputPanel()) {
                form.sip_auto_disable = false;
                form.Show();
                Application.DoEvents();
                try {
                    panel.Enabled = true;
                    form.activate();
                    form.activate();
                    // VisibleDesktop is converted into the form's client coordinates before it is
                    // compared with the background's bounds.
                    Assert.Equal(form.RectangleToClient(panel.VisibleDesktop), form.background.Bounds);
                } finally {
                    // Closing the panel again keeps it from covering forms in later tests.
                    panel.Enabled = false;
                    form.Close();
                }
            }
        }

        [Fact]
        public void animator_steps_only_the_run_in_progress()
        {
            using (var form = new Form()) {
                form.Show();
                var animator = new Animator(form);
                var ended = new List<object>();
                int steps = 0;
                // begin stops the run: no step follows.
                animator.run(10, null, delegate { animator.stop(); }, delegate { steps++; return true; }, null);
                // With a 10 ms interval, 100 ms of pumping gives the animator about ten chances to
                // step.
                pump(100);
                Assert.False(animator.running);
                Assert.Equal(0, steps);
                // A second run ends the first.
                animator.run(10, "first", null, delegate { return true; }, delegate(object o) { ended.Add(o); });
                pump(100);
                animator.run(10, "second", null, delegate { return false; }, delegate(object o) { ended.Add(o); });
                pump(100);
                // Starting "second" ends "first" with its tag; "second" then ends itself when its
                // step returns false.
                Assert.Equal(new object[] { "first", "second" }, ended);
                // Disposing the owner stops the steps.
                animator.run(10, null, null, delegate { steps++; return true; }, null);
                pump(100);
                form.Dispose();
                // Captured after the owner is disposed, so any later step would raise the count.
                int last = steps;
                pump(100);
                Assert.Equal(last, steps);
            }
        }

        [Fact]
        public void aborted_update_check_reports_only_aborted()
        {
            // The listener takes the connection and never answers, so the check runs until aborted.
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            // The product detail is replaced through reflection so the check reads version 400 and
            // the local manifest; it is reset to null in the finally block.
            FieldInfo local_detail = typeof(Product).GetField("_local_detail", BindingFlags.NonPublic | BindingFlags.Static);
            local_detail.SetValue(null, new ProductDetail((JSON_Object)new JSON_Parser("{\"version\": \"400\", \"manifest\": \"http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/manifest.json\"}").parse()));
            var results = new List<ProductUpdatePanel.Result>();
            try {
                using (var form = new Form()) {
                    var panel = new ProductUpdatePanel();
                    form.Controls.Add(panel);
                    form.Show();
                    panel.product_checked += (p, e) => results.Add(e.result);
                    panel.check();
                    // One second lets the request connect and start waiting before it is aborted.
                    pump(1000);
                    panel.abort();
                    pump(200);
                    // Exactly one result is expected, so no failure or timeout may be reported
                    // after the abort.
                    Assert.Equal(new[] { ProductUpdatePanel.Result.ABORTED }, results.ToArray());
                }
            } finally {
                server.Stop();
                local_detail.SetValue(null, null);
            }
        }

        [Fact]
        public void link_label_shows_active_color_only_while_pressed()
        {
            using (var link = new SampleLink { Size = new Size(40, 20) }) {
                link.move(MouseButtons.None);
                Assert.Equal(link.inactive_color, link.ForeColor);
                // Only a move with the left button held is expected to switch to the active
                // colour.
                link.move(MouseButtons.Left);
                Assert.Equal(link.active_color, link.ForeColor);
            }
        }

        [Theory]
        [InlineData(96, 96, 10, 15)]
        [InlineData(130, 96, 10, 15)]
        [InlineData(192, 192, 20, 31)]
        [InlineData(288, 192, 20, 31)]
        public void dpi_is_coerced_and_metrics_scaled(int dpi, int coerced, int lores_10, int hires_31)
        {
            Assert.Equal(coerced, Device.Dpi.coerce_dpi(dpi));
            Assert.Equal(lores_10, Device.Dpi.scale_lores_metric(coerced, 10));
            Assert.Equal(hires_31, Device.Dpi.scale_hires_metric(coerced, 31));
        }

        [Fact]
        public void menu_overlay_loads_the_bitmap_for_the_screen_dpi()
        {
            var overlay = new MenuOverlay();
            // Expected bitmap side: 32 on high-resolution screens, 16 otherwise.
            int side = Device.Dpi.current_dpi == Device.Dpi.HIRES_DPI ? 32 : 16;
            // The 1x1 bitmap only provides a Graphics object to pass to get_size.
            using (var b = new Bitmap(1, 1))
            using (var g = Graphics.FromImage(b))
                Assert.Equal(new Size(side, side), overlay.get_size(g));
        }

        [Fact]
        public void shell_icons_come_back()
        {
            using (Icon folder = Shell.get_folder_icon_generic(Shell.FolderState.OPENED, Shell.IconSize.SMALL))
            using (Icon file = Shell.get_file_icon_by_extension("a.txt", Shell.IconSize.LARGE)) {
                // SMALL is expected at 16x16 pixels and LARGE at 32x32.
                Assert.Equal(new Size(16, 16), folder.Size);
                Assert.Equal(new Size(32, 32), file.Size);
            }
        }
    
        [Fact]
        public void split_view_stacks_or_sides_its_views_and_keeps_the_split()
        {
            // The config directory is pointed at a new random temporary folder so saved
            // preferences land there; the old value is restored and the folder deleted afterwards.
            string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            Preferences.application_id = "SokoSave.Tests";
            // The same label is handed from the first view to the second to check reparenting.
            var shared = new Label();
            using (var form = new Form { ClientSize = new Size(200, 200) }) {
                var first = new OrientedSplitView { Dock = DockStyle.Fill, is_split = true, pref_root = "tests.split" };
                first.primary_view = new Label();
                first.secondary_view = shared;
                form.Controls.Add(first);
                form.Show();
                Application.DoEvents();
                // Portrait: stacked, split in the middle, until the user drags the splitter.
                Assert.True(shared.Parent.Top > 0);
                ((SplitContainer)first.Controls[0]).SplitterDistance = 50;
                // The stored 25 matches a distance of 50 taken as a percentage of the 200-pixel
                // client height.
                Assert.Equal("25", Preferences.user.get_string("tests.split.split"));

                var second = new OrientedSplitView { Dock = DockStyle.Fill, is_split = true };
                form.Controls.Add(second);
                // pref_root is set after the view is added, and the stored split is expected to
                // bring back a distance of 50.
                second.pref_root = "tests.split";
                second.secondary_view = shared;
                // Parent chain is panel, SplitContainer, view: assigning the label to the second
                // view moves it out of the first.
                Assert.Same(second, shared.Parent.Parent.Parent);
                Assert.Equal(50, ((SplitContainer)second.Controls[0]).SplitterDistance);
                try {
                    Device.orientation = Device.Orientation.LANDSCAPE;
                    Application.DoEvents();
                    // In landscape the views sit side by side: the secondary panel is at the top
                    // edge and to the right.
                    Assert.Equal(0, shared.Parent.Top);
                    Assert.True(shared.Parent.Left > 0);
                } finally {
                    Device.orientation = Device.Orientation.PORTRAIT;
                    Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
                    Preferences.application_id = "SokoSave.Tests";
                    if (Directory.Exists(folder))
                        Directory.Delete(folder, true);
                }
                form.Close();
            }
        }
    }
}
