using System;
using System.Windows.Forms;

namespace SokoSave.Visual
{
/// <summary>
/// The on-screen playback controls, docked at the bottom of their parent.
/// </summary>
public class PlaybackToolbar: Panel {
	private PlaybackControls _playback_controls;

	public PlaybackControls playback_controls { get { return _playback_controls; } }

	public PlaybackToolbar() {
		SuspendLayout();
		_playback_controls = new PlaybackControls();
		_playback_controls.Dock = DockStyle.Fill;
		Controls.Add(_playback_controls);
		Height = _playback_controls.preferred_height;
		Dock = DockStyle.Bottom;
		ResumeLayout();
	}
}}
