using System;
using System.IO;
using ZenroNex.Core;
using SokoSave.Core;

namespace SokoSave.Tests.Core
{
    /// <summary>
    /// Points the preferences (XDG_CONFIG_HOME) and the user data folder at a temp folder.
    /// </summary>
    public class UserDataFolder : IDisposable
    {
        public readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public UserDataFolder()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(folder, "config"));
            reload_preferences();
            CoreOptions.path_sokouser = Path.Combine(folder, "user");
        }

        /// <summary>
        /// Setting the id drops the loaded preferences; the next use reads them from disk.
        /// </summary>
        public static void reload_preferences()
        {
            Preferences.application_id = "SokoSave.Tests";
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            reload_preferences();
            Directory.Delete(folder, true);
        }
    }
}
