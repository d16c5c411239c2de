using System;

namespace SokoSave.Visual
{
/// <summary>
/// A tile set for drawing puzzles at any tile size.
/// </summary>
public interface Skin {
	SkinTiles get_tiles(int size);
	int tile_size { get; }
	int pusher_frame_count { get; }
	int box_frame_count { get; }
}}
