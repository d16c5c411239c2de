using System;
using System.Drawing;
using System.Windows.Forms;

using ZenroNex.Core;
using ZenroNex.Visual;

namespace SokoSave.Visual
{
/// <summary>
/// Tells that the puzzle is solved, in the overlay font at twice its size.
/// </summary>
public class SolvedOverlay: TextOverlay {
	public SolvedOverlay():
		base(large_font(VisualOptions.overlay_font), Color.Gold, HorizontalAlignment.Left,
			new ResourceManagerJSON(typeof(SolvedOverlay))["solved"]) { }

	private static Font large_font(Font f) {
		return new Font(f.Name, f.Size*2, f.Style | FontStyle.Bold);
	}
}}
