/*
 * Typed game settings held in Preferences.user under the key strings below. Booleans go through
 * get_bool and set_bool, integers are stored as invariant-culture text through get_int and
 * set_int, and the navigation mode is stored by its enum name. Folder settings hold raw text with
 * placeholders: the puzzle, background and skin defaults are built from the unexpanded user folder
 * and expanded on read, while the factory folders sit under the program folder. Stored
 * VirtualPaths are written as JSON with file paths collapsed into placeholders, and expanded again
 * when restored.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using ZenroNex.Core;
using ZenroNex.JSON;

namespace SokoSave.Core
{
    /// <summary>
    /// Game settings, kept in Preferences.user. Folder settings hold text as typed, which may
    /// contain path_expander placeholders; the folder getters other than path_sokouser expand it.
    /// </summary>
    public static class CoreOptions
    {
        /// <summary>
        /// These strings are the names under which values persist, so changing one makes stored
        /// values unreachable and the getter falls back to its default.
        /// </summary>
        public static readonly string PATH_SOKOUSER = "core.path.sokouser";
        public static readonly string PATH_PUZZLES = "core.path.puzzles";
        public static readonly string PATH_BACKGROUNDS = "core.path.backgrounds";
        public static readonly string PATH_SKINS = "core.path.skins";
        public static readonly string FULLSCREEN = "game.fullscreen";
        public static readonly string NAVIGATION_MODE = "game.navigation_mode";
        public static readonly string IDLE_DELAY_MS = "animation.idle_delay_ms";
        public static readonly string MOVEMENT_DELAY_MS = "animation.movement_delay_ms";
        public static readonly string REPLAY_START_DELAY_MS = "animation.replay_start_delay_ms";
        public static readonly string REPLAY_DELAY_MS = "animation.replay_delay_ms";
        public static readonly string SHOW_MENU_OVERLAY_TOOLTIP = "accessories.menu_overlay_tooltip";
        public static readonly string SHOW_PLAYBACK_TOOLBAR = "accessories.playback_toolbar";
        public static readonly string SHOW_SCORE_OVERLAY = "accessories.score_overlay";
        public static readonly string SHOW_NAVIGATION_OVERLAY = "accessories.navigation_overlay";
        public static readonly string SHOW_TITLE_OVERLAY = "accessories.title_overlay";
        public static readonly string SHOW_MENU_OVERLAY = "accessories.menu_overlay";
        public static readonly string HIGHLIGHT_PUSHER_MOVES = "highlight.pusher_moves";
        public static readonly string HIGHLIGHT_BOX_MOVES = "highlight.box_moves";
        public static readonly string HIGHLIGHT_MOVABLE_BOXES = "highlight.movable_boxes";
        public static readonly string HIGHLIGHT_STATIC_DEADLOCKS = "highlight.static_deadlocks";
        public static readonly string PRODUCT_UPDATE_CHECK_AUTO = "product.update.check_auto";
        public static readonly string PRODUCT_UPDATE_CHECK_INTERVAL_DAYS = "product.update.check_interval_days";

        /// <summary>
        /// Resource lookup for this type, used only by the localized folder basenames.
        /// </summary>
        private static readonly ResourceManagerJSON res = new ResourceManagerJSON(typeof(CoreOptions));

        // {{{ game

        public static bool fullscreen
        {
            get { return Preferences.user.get_bool(FULLSCREEN, false); }
            set { Preferences.user.set_bool(FULLSCREEN, value); }
        }

        public static NavigationMode navigation_mode
        {
            // The stored text is parsed back into the enum, case-sensitively. Text that is neither
            // a member name nor a number throws instead of falling back to MOVEMENT.
            get { return (NavigationMode)Enum.Parse(typeof(NavigationMode), Preferences.user.get_string(NAVIGATION_MODE, NavigationMode.MOVEMENT.ToString())); }
            set { Preferences.user.set_string(NAVIGATION_MODE, value.ToString()); }
        }

        // }}}
        // {{{ animation

        public static int idle_delay_ms { get { return get_int(IDLE_DELAY_MS, 250); } }

        /// <summary>
        /// Negative: movement is not animated; the magnitude is kept for the options.
        /// </summary>
        public static int movement_delay_ms
        {
            // get_int does no clamping, so a negative value such as -40 reads back as -40 and the
            // caller decides what the sign means.
            get { return get_int(MOVEMENT_DELAY_MS, 40); }
            set { set_int(MOVEMENT_DELAY_MS, value); }
        }

        /// <summary>
        /// This has no setter; the value changes only when the stored preference does.
        /// </summary>
        public static int replay_start_delay_ms { get { return get_int(REPLAY_START_DELAY_MS, 500); } }

        public static int replay_delay_ms
        {
            get { return get_int(REPLAY_DELAY_MS, 100); }
            set { set_int(REPLAY_DELAY_MS, value); }
        }

        // }}}
        // {{{ accessories

        /// <summary>
        /// How many times per run entering fullscreen shows where the menu overlay is.
        /// </summary>
        public static int show_menu_overlay_tooltip { get { return get_int(SHOW_MENU_OVERLAY_TOOLTIP, 1); } }

        public static bool show_playback_toolbar
        {
            // Each of the overlay and toolbar switches defaults to shown when its key is absent.
            get { return Preferences.user.get_bool(SHOW_PLAYBACK_TOOLBAR, true); }
            set { Preferences.user.set_bool(SHOW_PLAYBACK_TOOLBAR, value); }
        }

        public static bool show_score_overlay
        {
            get { return Preferences.user.get_bool(SHOW_SCORE_OVERLAY, true); }
            set { Preferences.user.set_bool(SHOW_SCORE_OVERLAY, value); }
        }

        public static bool show_navigation_overlay
        {
            get { return Preferences.user.get_bool(SHOW_NAVIGATION_OVERLAY, true); }
            set { Preferences.user.set_bool(SHOW_NAVIGATION_OVERLAY, value); }
        }

        public static bool show_title_overlay
        {
            get { return Preferences.user.get_bool(SHOW_TITLE_OVERLAY, true); }
            set { Preferences.user.set_bool(SHOW_TITLE_OVERLAY, value); }
        }

        public static bool show_menu_overlay
        {
            get { return Preferences.user.get_bool(SHOW_MENU_OVERLAY, true); }
            set { Preferences.user.set_bool(SHOW_MENU_OVERLAY, value); }
        }

        // }}}
        // {{{ highlights

        public static bool highlight_pusher_moves
        {
            get { return Preferences.user.get_bool(HIGHLIGHT_PUSHER_MOVES, true); }
            set { Preferences.user.set_bool(HIGHLIGHT_PUSHER_MOVES, value); }
        }

        public static bool highlight_box_moves
        {
            get { return Preferences.user.get_bool(HIGHLIGHT_BOX_MOVES, true); }
            set { Preferences.user.set_bool(HIGHLIGHT_BOX_MOVES, value); }
        }

        public static bool highlight_movable_boxes
        {
            get { return Preferences.user.get_bool(HIGHLIGHT_MOVABLE_BOXES, true); }
            set { Preferences.user.set_bool(HIGHLIGHT_MOVABLE_BOXES, value); }
        }

        /// <summary>
        /// This is read-only here, unlike the other highlights, and defaults to on.
        /// </summary>
        public static bool highlight_static_deadlocks { get { return Preferences.user.get_bool(HIGHLIGHT_STATIC_DEADLOCKS, true); } }

        // }}}
        // {{{ product updates

        public static bool product_update_check_auto
        {
            get { return Preferences.user.get_bool(PRODUCT_UPDATE_CHECK_AUTO, true); }
            set { Preferences.user.set_bool(PRODUCT_UPDATE_CHECK_AUTO, value); }
        }

        public static int product_update_check_interval_days
        {
            // The default is 7 days. The value is stored as text like the other integers.
            get { return get_int(PRODUCT_UPDATE_CHECK_INTERVAL_DAYS, 7); }
            set { set_int(PRODUCT_UPDATE_CHECK_INTERVAL_DAYS, value); }
        }

        // }}}
        // {{{ folders

        /// <summary>
        /// The user data folder (saved games), stored and returned as typed.
        /// </summary>
        public static string path_sokouser
        {
            // This is returned unexpanded, so callers expand it themselves, as GameCache does with
            // path_expander.expand.
            get { return Preferences.user.get_string(PATH_SOKOUSER, path_sokouser_default); }
            set { Preferences.user.set_string(PATH_SOKOUSER, value); }
        }

        public static string path_puzzles
        {
            // The default joins the raw path_sokouser with the basename, for example
            // "%documents%", "SokoSave" and the basename, so a single expand pass resolves the
            // placeholder. A stored value is expanded the same way, while the setter keeps
            // whatever text was typed.
            get { return path_expander.expand(Preferences.user.get_string(PATH_PUZZLES, Path.Combine(path_sokouser, basename_puzzles))); }
            set { Preferences.user.set_string(PATH_PUZZLES, value); }
        }

        public static string path_backgrounds
        {
            get { return path_expander.expand(Preferences.user.get_string(PATH_BACKGROUNDS, Path.Combine(path_sokouser, basename_backgrounds))); }
            set { Preferences.user.set_string(PATH_BACKGROUNDS, value); }
        }

        public static string path_skins
        {
            get { return path_expander.expand(Preferences.user.get_string(PATH_SKINS, Path.Combine(path_sokouser, basename_skins))); }
            set { Preferences.user.set_string(PATH_SKINS, value); }
        }

        /// <summary>
        /// The factory folders ship next to the program.
        /// </summary>
        public static string path_puzzles_factory { get { return Path.Combine(PathUtil.system_folder, "Puzzles"); } }
        /// <summary>
        /// Factory folders use fixed, unlocalized names and never pass through the expander.
        /// </summary>
        public static string path_backgrounds_factory { get { return Path.Combine(PathUtil.system_folder, "Backgrounds"); } }
        public static string path_skins_factory { get { return Path.Combine(PathUtil.system_folder, "Skins"); } }

        /// <summary>
        /// Localized names of the user folders.
        /// </summary>
        public static string basename_puzzles { get { return res["basename.puzzles"]; } }
        /// <summary>
        /// Each basename is read from the resources on every access.
        /// </summary>
        public static string basename_backgrounds { get { return res["basename.backgrounds"]; } }
        public static string basename_skins { get { return res["basename.skins"]; } }

        /// <summary>
        /// The default is kept in placeholder form so it resolves against the current documents
        /// folder whenever it is expanded.
        /// </summary>
        private static string path_sokouser_default { get { return Path.Combine("%documents%", "SokoSave"); } }

        /// <summary>
        /// This is built on first use by path_expander and reused afterwards.
        /// </summary>
        private static PathExpander _path_expander;

        /// <summary>
        /// Macros: %program% the program folder, %documents% the user's documents (home) folder.
        /// </summary>
        public static PathExpander path_expander
        {
            get
            {
                // Lazy creation: the macros are registered once, on the first access.
                if (_path_expander == null)
                {
                    PathExpander x = new PathExpander();
                    // Each macro is given as a delegate, so the expander holds a function to call
                    // rather than a fixed string.
                    x.add("program", delegate { return PathUtil.system_folder; });
                    // On Windows, SpecialFolder.Personal is the Documents folder; on Unix-like
                    // systems it is the home folder.
                    x.add("documents", delegate { return Environment.GetFolderPath(Environment.SpecialFolder.Personal); });
                    // The field is assigned only after both macros are added, so later reads see
                    // the complete expander.
                    _path_expander = x;
                }
                return _path_expander;
            }
        }

        // }}}
        // {{{ stored paths

        /// <summary>
        /// A path stored under key as its serialized JSON object, folders collapsed; fallback is
        /// the same text for an absent key. Null when neither is there.
        /// </summary>
        public static VirtualPath path_get(string key, string fallback)
        {
            // The fallback is JSON text in the same form, not a plain path. A null fallback with
            // an absent key yields null.
            string s = Preferences.user.get_string(key, fallback);
            // A stored JSON value that is not an object makes the cast throw InvalidCastException.
            return s == null ? null : restore_path((JSON_Object)new JSON_Parser(s, key).parse());
        }

        public static void path_set(string key, VirtualPath value)
        {
            // The path is serialized to a dictionary, file paths inside it are collapsed, and the
            // result is turned into JSON text. A null value passes null to set_string.
            Preferences.user.set_string(key, value == null ? null : JSON_Factory.create(collapse_paths(value.serialize(new Serializer()))).ToString());
        }

        private static Dictionary<string, object> collapse_paths(Dictionary<string, object> d)
        {
            // A new dictionary is filled, so the serialized input is left unchanged.
            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> e in d)
            {
                // Only a string under PATH_KEY is collapsed. Nested dictionaries are walked
                // recursively, so the archive path inside a puzzle or zip-entry path is collapsed
                // at any depth. Every other value, including arrays, is copied as is.
                if (e.Key == FilePath.PATH_KEY && e.Value is string)
                    result[e.Key] = path_expander.collapse((string)e.Value);
                else if (e.Value is Dictionary<string, object>)
                    result[e.Key] = collapse_paths((Dictionary<string, object>)e.Value);
                else
                    result[e.Key] = e.Value;
            }
            // The result has the same keys as the input, with only the path strings rewritten.
            return result;
        }

        /// <summary>
        /// The path types of FilePath, PuzzleLoader.PuzzlePath and zip members; others give null.
        /// </summary>
        private static VirtualPath restore_path(JSON_Object o)
        {
            // An object without the type key makes the lookup throw KeyNotFoundException.
            Dictionary<string, JSON_Value> d = o.get_values();
            string type = ((JSON_String)d[FilePath.TYPE_KEY]).get_string();

            // Expanding here reverses the collapse done in path_set, turning placeholders back
            // into real folders.
            if (type == FilePath.TYPE)
                return new FilePath(path_expander.expand(((JSON_String)d[FilePath.PATH_KEY]).get_string()));
            // The archive object is restored recursively first. If its type is unknown, null is
            // passed to the constructor as the archive.
            if (type == PuzzleLoader.PuzzlePath.TYPE)
                return new PuzzleLoader.PuzzlePath(restore_path((JSON_Object)d["archive"]), ((JSON_Number)d["number"]).get_int());
            if (type == ZenroNex.Browser.ZipDirItemBase.EntryPath.TYPE)
                return new ZenroNex.Browser.ZipDirItemBase.EntryPath(restore_path((JSON_Object)d["archive"]), ((JSON_String)d["entry"]).get_string());
            // An unrecognized type gives null rather than throwing.
            return null;
        }

        // }}}
        // {{{ support

        private static int get_int(string key, int fallback)
        {
            // Absent keys parse the default text, for example 250 becomes "250" and then 250.
            // Non-numeric stored text throws FormatException, and text outside the Int32 range
            // throws OverflowException.
            return Int32.Parse(Preferences.user.get_string(key, fallback.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
        }

        private static void set_int(string key, int value)
        {
            // Invariant culture is used on both sides, so what is written here is exactly what
            // get_int parses, whatever the user's culture.
            Preferences.user.set_string(key, value.ToString(CultureInfo.InvariantCulture));
        }

        // }}}
    }
}
