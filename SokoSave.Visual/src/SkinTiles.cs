using System;
using System.Drawing;

using SokoSave.Core;

namespace SokoSave.Visual
{
/// <summary>
/// A skin scaled to one tile size.
/// </summary>
public interface SkinTiles {
	void render(CellMask mask, Graphics g, Point p);
	int tile_size { get; }
}}
