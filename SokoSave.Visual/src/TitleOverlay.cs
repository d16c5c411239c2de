using System;
using System.Drawing;
using System.Windows.Forms;

using SokoSave.Core;
using ZenroNex.Visual;

namespace SokoSave.Visual
{
/// <summary>
/// Shows the name of the puzzle.
/// </summary>
public class TitleOverlay: TextOverlay {
	public TitleOverlay(Font font, Color color, HorizontalAlignment align, PuzzleSource source):
		base(font, color, align, source.name) { }
}}
