using System;
using System.Drawing;
using System.IO;

using Microsoft.WindowsCE.Forms;
using SokoSave.Core;
using ZenroNex.Core;
using ZenroNex.Visual;

namespace SokoSave.Visual
{
/// <summary>
/// Visual settings, kept in Preferences.user. Paths are stored the way CoreOptions.path_set
/// stores them.
/// </summary>
public static class VisualOptions {
	public static readonly string SKIN = "visual.skin";
	public static readonly string PUZZLE_BACKGROUND_IMAGE = "visual.puzzle_background_image";
	public static readonly string PUZZLE_BACKGROUND_COLOR = "visual.puzzle_background_color";
	public static readonly string OVERLAY_FONT_FAMILY = "visual.overlay_font.family";
	public static readonly string OVERLAY_FONT_SIZE = "visual.overlay_font.size";
	public static readonly string OVERLAY_FONT_STYLE = "visual.overlay_font.style";
	public static readonly string MIN_CELL_SIZE = "visual.min_cell_size";
	public static readonly string ORIENTATION_HARDWARE_BUTTON = "visual.orientation_hardware_button";

	public static readonly string OVERLAY_FONT_FAMILY_DEFAULT = "Tahoma";
	public static readonly int OVERLAY_FONT_SIZE_DEFAULT = 9;
	public static readonly FontStyle OVERLAY_FONT_STYLE_DEFAULT = FontStyle.Bold;

	/// <summary>
	/// The factory skin named when none is chosen; none is shipped, so the built-in skin is drawn.
	/// </summary>
	public static readonly string SKIN_DEFAULT = "Default.png";
	public static readonly string PUZZLE_BACKGROUND_COLOR_DEFAULT = "Black";
	public static readonly int MIN_CELL_SIZE_DEFAULT = 8;

	// Read once, so that an unchanged path reads as the same object before and after the options
	// dialog.
	private static VirtualPath _skin = null;
	private static VirtualPath _puzzle_background_image = null;
	private static bool _puzzle_background_image_read = false;

	public static VirtualPath skin {
		get {
			// Read once; a stored path then stays cached until set.
			if(_skin == null) {
				_skin = CoreOptions.path_get(SKIN, null);
			}
			if(_skin == null) {
				// When nothing usable is stored, the factory default is cached. Setting null
				// removes the key, so the next read returns here again.
				_skin = new FilePath(Path.Combine(CoreOptions.path_skins_factory, SKIN_DEFAULT));
			}
			return _skin;
		}
		set {
			CoreOptions.path_set(SKIN, value);
			_skin = value;
		}
	}

	/// <summary>
	/// Null: the background colour alone.
	/// </summary>
	public static VirtualPath puzzle_background_image {
		get {
			// A separate flag is needed because null is a valid cached value meaning no image. The
			// flag keeps the preference from being re-read on every call.
			if(!_puzzle_background_image_read) {
				_puzzle_background_image = CoreOptions.path_get(PUZZLE_BACKGROUND_IMAGE, null);
				_puzzle_background_image_read = true;
			}
			return _puzzle_background_image;
		}
		set {
			CoreOptions.path_set(PUZZLE_BACKGROUND_IMAGE, value);
			_puzzle_background_image = value;
			_puzzle_background_image_read = true;
		}
	}

	public static NamedColor puzzle_background_color {
		get {
			NamedColor c = NamedColor.find(Preferences.user.get_string(
				PUZZLE_BACKGROUND_COLOR, PUZZLE_BACKGROUND_COLOR_DEFAULT));
			// A name that find does not know gives a colour with a null name. Such a name falls
			// back to the default colour.
			return (c.name == null ? NamedColor.find(PUZZLE_BACKGROUND_COLOR_DEFAULT) : c);
		}
		set { Preferences.user.set_string(PUZZLE_BACKGROUND_COLOR, value.name); }
	}

	public static Font overlay_font {
		get {
			// Each call creates a new Font.
			return new Font(
				Preferences.user.get_string(OVERLAY_FONT_FAMILY, OVERLAY_FONT_FAMILY_DEFAULT),
				get_int(OVERLAY_FONT_SIZE, OVERLAY_FONT_SIZE_DEFAULT),
				(FontStyle) get_int(OVERLAY_FONT_STYLE, (int) OVERLAY_FONT_STYLE_DEFAULT));
		}
	}

	public static int min_cell_size {
		get { return get_int(MIN_CELL_SIZE, MIN_CELL_SIZE_DEFAULT); }
	}

	/// <summary>
	/// HardwareKeys.None: no button toggles the orientation.
	/// </summary>
	public static HardwareKeys orientation_hardware_button {
		get { return (HardwareKeys) get_int(ORIENTATION_HARDWARE_BUTTON, (int) HardwareKeys.None); }
		// Stored as the button's integer value, read back by get_int.
		set { Preferences.user.set_string(ORIENTATION_HARDWARE_BUTTON, ((int) value).ToString()); }
	}

	private static int get_int(string key, int fallback) {
		int i;
		// Absent or unparsable text gives the fallback here; this never throws.
		return (Int32.TryParse(Preferences.user.get_string(key, null), out i) ? i : fallback);
	}
}}
