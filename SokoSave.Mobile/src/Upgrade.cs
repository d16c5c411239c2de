/*
 * Runs one-time migrations of files and stored settings when the app starts. Each migration is
 * guarded by need_upgrade from the ProductUpgrade base, which is keyed by PRODUCT_UPGRADE_KEY.
 * seamless_skins deletes two factory skin images and points the current skin at its renamed image.
 * localize_folder_names renames the puzzle, background and skin folders to localized names,
 * rewrites preference values that embed the old paths, and renames matching paths in the game
 * cache.
 */
using SokoSave.Core;
using SokoSave.Visual;
using ZenroNex.Core;
using System;
using System.IO;

namespace SokoSave.Mobile
{
//------------------------------------------------------------------------------
public class Upgrade : ProductUpgrade
{
    static readonly string PRODUCT_UPGRADE_KEY = "product.upgrade.version";

    //--------------------------------------------------------------------------
    public Upgrade() : base(PRODUCT_UPGRADE_KEY)
    {}

    //--------------------------------------------------------------------------
    protected override void upgrade()
    {
        // The steps run in this order, and each one runs only when need_upgrade returns true for
        // its own marker.
        if (need_upgrade("319"))
            seamless_skins();
        if (need_upgrade("444"))
            localize_folder_names();
    }

    //--------------------------------------------------------------------------
    private static void seamless_skins()
    {
        // PocketPC no longer has factory skins named "Smooth ...". Use
        // "Seamless ..." versions instead.

        string factory = CoreOptions.path_skins_factory;
        string smooth_floor = Path.Combine(factory, "SokoSave Smooth Floor - Sam Rivers.png");
        string smooth_wall = Path.Combine(factory, "SokoSave Smooth Wall - Sam Rivers.png");

        // File.Delete does nothing for a missing file, so deleting files that are already gone
        // does not throw as long as the folder exists.
        File.Delete(smooth_floor);
        File.Delete(smooth_wall);

        string current_skin = VisualOptions.skin.full_name;
        if (PathUtil.equals(current_skin, smooth_floor) ||
            PathUtil.equals(current_skin, smooth_wall))
        {
            // For example, a skin path ending "Smooth Wall ….png" becomes one ending "Seamless
            // Wall ….png".
            VisualOptions.skin = new FilePath(current_skin.Replace("Smooth", "Seamless"));
        }
    }

    private static void localize_folder_names()
    {
        CoreOptions.path_puzzles = localize_folder_name(CoreOptions.path_puzzles,
            "Puzzles", CoreOptions.basename_puzzles, GameForm.ACTIVE_PUZZLE_PATH);

        CoreOptions.path_backgrounds = localize_folder_name(CoreOptions.path_backgrounds,
            "Backgrounds", CoreOptions.basename_backgrounds, VisualOptions.PUZZLE_BACKGROUND_IMAGE);

        CoreOptions.path_skins = localize_folder_name(CoreOptions.path_skins,
            "Skins", CoreOptions.basename_skins, VisualOptions.SKIN);

        // Runs after path_puzzles has been updated, so cache entries under the invariant "Puzzles"
        // sibling are renamed to the localized folder, but only if that folder exists.
        string localized_path = CoreOptions.path_puzzles;
        if (Directory.Exists(localized_path))
        {
            string invariant_path = Path.Combine(Path.GetDirectoryName(localized_path), "Puzzles");
            GameCache cache = new GameCache();
            cache.rename_path(invariant_path, localized_path);
        }
    }

    private static string localize_folder_name(string path, string invariant, string localized, string client_key)
    {
        // The comparison ignores case under the current culture; when the names match, the path is
        // returned unchanged and nothing is moved.
        if (!invariant.Equals(localized, StringComparison.CurrentCultureIgnoreCase))
        {
            string parent = Path.GetDirectoryName(path);
            string invariant_path = Path.Combine(parent, invariant);
            string localized_path = Path.Combine(parent, localized);

            bool persist = true;
            // Moves only when the old folder exists and the new one does not, so an existing
            // localized folder is never overwritten. If neither folder exists, the localized path
            // is still adopted.
            if (Directory.Exists(invariant_path)  &&  !Directory.Exists(localized_path))
            {
                try
                {
                    Directory.Move(invariant_path, localized_path);
                }
                catch (IOException ex)
                {
                    Logger.report(ex);
                    // On a failed move, the old path is returned and preferences are left alone.
                    persist = false;
                }
            }

            if (persist)
            {
                string stored = Preferences.user.get_string(client_key);
                if (stored != null)
                    Preferences.user.set_string(client_key, stored.Replace(to_serialized(invariant_path), to_serialized(localized_path)));
                return localized_path;
            }
        }
        return path;
    }

    private static string to_serialized(string path)
    {
        return CoreOptions.path_expander.collapse(path).Replace("\\", "\\\\");
    }
}
}
