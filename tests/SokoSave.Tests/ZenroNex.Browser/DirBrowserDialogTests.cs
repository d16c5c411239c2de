/*
 * Tests the folder browser dialogs and view under a temporary user data folder. Each modal dialog
 * is closed from its own Shown event, so choose returns at once with the result set there.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using SokoSave.Tests.Core;
using ZenroNex.Browser;
using ZenroNex.Core;

namespace SokoSave.Tests.Browser
{
    public class DirBrowserDialogTests
    {
        [Fact]
        public void choose_opens_on_the_preselected_folder_and_returns_it_after_ok()
        {
            using (UserDataFolder home = new UserDataFolder())
            {
                string dir = Path.Combine(home.folder, "pick", "inner");
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, "file.txt"), "");
                using (DirBrowserDialog d = new DirBrowserDialog())
                {
                    // Setting DialogResult while the dialog is modal closes it, which keeps the
                    // test from waiting for input.
                    d.Shown += delegate { d.DialogResult = DialogResult.OK; };
                    // The trailing '/' is trimmed because the returned folder may carry a
                    // separator that dir does not.
                    Assert.Equal(dir, d.choose(new FilePath(dir)).FullName.TrimEnd('/'));
                }
            }
        }

        [Fact]
        public void browser_dialog_made_without_an_adaptor_opens_and_cancels()
        {
            using (new UserDataFolder())
            using (BrowserDialog d = new BrowserDialog())
            {
                d.Shown += delegate { d.DialogResult = DialogResult.Cancel; };
                // A cancelled dialog returns null rather than a folder.
                Assert.Null(d.choose());
            }
        }

        [Fact]
        public void view_given_a_cache_before_its_parent_shows_that_cache()
        {
            BrowserView v = new BrowserView();
            // The cache is assigned before the view has a parent. Adding the view to a form is
            // then expected to fill its nodes from that cache, here a single "Mine" root.
            v.item_cache = new ItemCache(c => new Item[] { new NamedDirItem("Mine", Path.GetTempPath(), c) });
            using (Form f = new Form())
            {
                f.Controls.Add(v);
                Assert.Equal("Mine", v.Nodes.Cast<TreeNode>().Single().Text);
            }
        }
    }
}
