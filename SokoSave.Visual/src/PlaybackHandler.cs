using System;

using SokoSave.Core;

namespace SokoSave.Visual
{
public delegate void PlaybackHandler(object sender, PlaybackActionArgs e);

/// <summary>
/// A playback request: value is the history position the position track was moved to.
/// </summary>
public class PlaybackActionArgs: EventArgs {
	public PlaybackAction action { get { return _action; } }
	public int value { get { return _value; } }
	public bool active { get { return _active; } }

	private PlaybackAction _action;
	private int _value;
	private bool _active;

	public PlaybackActionArgs(PlaybackAction action, int value, bool active) {
		_action = action;
		_value = value;
		_active = active;
	}
}}
