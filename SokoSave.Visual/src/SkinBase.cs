using System;

namespace SokoSave.Visual
{
/// <summary>
/// A shared skin is in use by the program at large, so disposing it (e.g. by the options dialog
/// that previewed it) leaves its resources alone.
/// </summary>
public abstract class SkinBase : Skin, IDisposable {
	internal bool shared { get { return _shared; } set { _shared = value; } }

	private bool _shared;

	protected SkinBase(bool shared) { _shared = shared; }

	public abstract SkinTiles get_tiles(int size);
	public abstract int tile_size { get; }
	public abstract int pusher_frame_count { get; }
	public abstract int box_frame_count { get; }

	protected abstract void dispose_resources();

	public void Dispose() {
		if(!_shared) { dispose_resources(); }
		GC.SuppressFinalize(this);
	}
}}
