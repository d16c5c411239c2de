using System;
using System.Drawing;
using System.Windows.Forms;

using SokoSave.Core;
using ZenroNex.Core;
using ZenroNex.Visual;

namespace SokoSave.Visual
{
/// <summary>
/// Names the navigation mode the keys are in.
/// </summary>
public class NavigationOverlay: TextOverlay {
	public NavigationOverlay(NavigationMode mode):
		base(VisualOptions.overlay_font, Color.White, HorizontalAlignment.Right, describe(mode)) { }

	/// <summary>
	/// Setting the mode replaces the shown text; the mode itself is not kept.
	/// </summary>
	public NavigationMode navigation_mode { set { text = describe(value); } }

	private static string describe(NavigationMode mode) {
		// The resource key is "mode." plus the lower-case enum name; for example, MOVEMENT gives
		// "mode.movement".
		return new ResourceManagerJSON(typeof(NavigationOverlay))["mode." + mode.ToString().ToLower()];
	}
}}
