using System;
using System.IO;
using System.Windows.Forms;
using Xunit;
using ZenroNex.Browser;
using ZenroNex.Core;

namespace SokoSave.Tests.Browser
{
    public class DirBrowserDialogTests
    {
        [Fact]
        public void choose_opens_on_the_preselected_folder_and_returns_it()
        {
            TestHome.use();
            string dir = Path.Combine(Path.GetTempPath(), "dirbrowser-" + Guid.NewGuid().ToString("N"), "inner");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "file.txt"), "");
            try
            {
                using (DirBrowserDialog d = new DirBrowserDialog())
                {
                    d.Shown += delegate { d.DialogResult = DialogResult.OK; };
                    Assert.Equal(dir, d.choose(new FilePath(dir)).FullName.TrimEnd('/'));
                }
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(dir), true);
            }
        }
    }
}
