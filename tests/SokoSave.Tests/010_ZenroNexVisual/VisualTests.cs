using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Xunit;
using ZenroNex.Visual;

namespace SokoSave.Tests.Visual
{
    // Layout data for these two comes from LayoutSample.json and BadLayout.json beside this file.
    public class LayoutSample { }
    public class BadLayout { }

    public class VisualTests
    {
        class SampleForm : MobileForm
        {
            public List<Device.Orientation> turns = new List<Device.Orientation>();

            public SampleForm()
            {
                orientation_changed += (s, e) => turns.Add(e.orientation);
            }

            protected override IEnumerable<MenuItem> create_menu_items(Device.Orientation o)
            {
                return new MenuItem[] { new_menu_item("New"), new_menu_item("Open"), new_separator(), new_cancel_item() };
            }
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
                Application.DoEvents();
                // With softkeys the first item stays on the bar and the rest go under "Menu",
                // without the separator in front.
                Menu.MenuItemCollection bar = form.Menu.MenuItems;
                Assert.Equal(new[] { "New", "Menu" }, new[] { bar[0].Text, bar[1].Text });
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
                    Device.orientation = Device.Orientation.LANDSCAPE;
                    Application.DoEvents();
                    Assert.Equal(new Size(portrait.Height, portrait.Width), form.Size);
                    Assert.Equal(Device.Orientation.LANDSCAPE, Assert.Single(form.turns));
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

        [Theory]
        [InlineData(96, 96, 10, 10, 15)]
        [InlineData(130, 96, 10, 10, 15)]
        [InlineData(192, 192, 10, 20, 31)]
        [InlineData(288, 192, 10, 20, 31)]
        public void dpi_is_coerced_and_metrics_scaled(int dpi, int coerced, int lores, int scaled_lores, int hires_or_halved)
        {
            Assert.Equal(coerced, Device.Dpi.coerce_dpi(dpi));
            Assert.Equal(scaled_lores, Device.Dpi.scale_lores_metric(coerced, lores));
            Assert.Equal(hires_or_halved, Device.Dpi.scale_hires_metric(coerced, 31));
        }

        [Fact]
        public void menu_overlay_loads_the_bitmap_for_the_screen_dpi()
        {
            var overlay = new MenuOverlay();
            int side = Device.Dpi.current_dpi == Device.Dpi.HIRES_DPI ? 32 : 16;
            using (var b = new Bitmap(1, 1))
            using (var g = Graphics.FromImage(b))
                Assert.Equal(new Size(side, side), overlay.get_size(g));
        }

        [Fact]
        public void shell_icons_come_back()
        {
            using (Icon folder = Shell.get_folder_icon_generic(Shell.FolderState.OPENED, Shell.IconSize.SMALL))
            using (Icon file = Shell.get_file_icon_by_extension("a.txt", Shell.IconSize.LARGE)) {
                Assert.Equal(new Size(16, 16), folder.Size);
                Assert.Equal(new Size(32, 32), file.Size);
            }
        }
    }
}
