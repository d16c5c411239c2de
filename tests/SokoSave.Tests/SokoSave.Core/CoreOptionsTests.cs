/*
 * Checks that CoreOptions values and stored puzzle paths are read back from storage after
 * reload_preferences, and that a path under the program folder is stored collapsed, starting with
 * "%program%", and comes back expanded.
 */
using System;
using System.IO;
using SokoSave.Core;
using ZenroNex.Core;
using Xunit;

namespace SokoSave.Tests.Core
{
    public class CoreOptionsTests : UserDataFolder
    {
        [Fact]
        public void settings_and_stored_paths_survive_a_new_preferences_instance()
        {
            string archive = Path.Combine(CoreOptions.path_puzzles_factory, "set.txt");
            CoreOptions.movement_delay_ms = -40;
            CoreOptions.navigation_mode = NavigationMode.CURSOR;
            // Entry 3 of a collection file; read back, its full name is the archive path plus a
            // separator and "3".
            CoreOptions.path_set("game.active_puzzle_path", new PuzzleLoader.PuzzlePath(new FilePath(archive), 3));

            // The stored text holds the collapsed folder (Upgrade rewrites it there).
            Assert.Contains(CoreOptions.path_expander.collapse(archive).Replace("\\", "\\\\"),
                Preferences.user.get_string("game.active_puzzle_path"));
            Assert.StartsWith("%program%", CoreOptions.path_expander.collapse(archive));

            // From here on the values come from a new preferences instance, not from memory.
            reload_preferences();

            Assert.Equal(-40, CoreOptions.movement_delay_ms);
            Assert.Equal(NavigationMode.CURSOR, CoreOptions.navigation_mode);
            VirtualPath p = CoreOptions.path_get("game.active_puzzle_path", null);
            Assert.Equal(archive + Path.DirectorySeparatorChar + "3", p.full_name);
            Assert.Null(CoreOptions.path_get("absent", null));
            // An entry in a zip archive; its full name joins the entry with '/' on any platform.
            CoreOptions.path_set("visual.skin", new ZenroNex.Browser.ZipDirItemBase.EntryPath(new FilePath(archive + ".zip"), "skins/a.png"));
            reload_preferences();
            Assert.Equal(archive + ".zip/skins/a.png", CoreOptions.path_get("visual.skin", null).full_name);
            // The default is the JSON form of a stored path and is expanded like a stored one; the
            // Replace lets the comparison hold on any platform.
            Assert.Equal(archive, CoreOptions.path_get("absent", "{\"type\": \"file\", \"path\": \"%program%/Puzzles/set.txt\"}").full_name.Replace('/', Path.DirectorySeparatorChar));
        }

        [Fact]
        public void folder_setting_stored_collapsed_reads_back_expanded()
        {
            string skins = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MySkins");
            CoreOptions.path_skins = CoreOptions.path_expander.collapse(skins);
            reload_preferences();

            Assert.Equal(skins, CoreOptions.path_skins);
            // path_puzzles is not set here; it follows as basename_puzzles under path_sokouser.
            Assert.Equal(Path.Combine(CoreOptions.path_sokouser, CoreOptions.basename_puzzles), CoreOptions.path_puzzles);
        }
    }
}
