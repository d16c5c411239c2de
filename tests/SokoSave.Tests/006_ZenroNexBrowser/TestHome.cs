using System;
using System.IO;

namespace SokoSave.Tests.Browser
{
    /// <summary>
    /// Points the user's home folders at a temp folder, so preferences written by dialogs stay out
    /// of real user data.
    /// </summary>
    static class TestHome
    {
        public static void use()
        {
            string home = Path.Combine(Path.GetTempPath(), "sokosave-tests-home");
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, ".local", "share"));
        }
    }
}
