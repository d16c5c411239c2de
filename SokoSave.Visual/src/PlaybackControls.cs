using System;
using System.Drawing;
using System.Windows.Forms;

using SokoSave.Core;
using ZenroNex.Visual;

namespace SokoSave.Visual
{
/// <summary>
/// A row of undo, redo and replay buttons over a track of the history position.
/// </summary>
public class PlaybackControls: UserControl {
	private const int ROW_HEIGHT = 22;

	private static readonly PlaybackAction[] ACTIONS = {
		PlaybackAction.UNDO_ALL, PlaybackAction.UNDO_SMART, PlaybackAction.UNDO,
		PlaybackAction.REDO, PlaybackAction.REDO_SMART, PlaybackAction.REDO_ALL,
		PlaybackAction.REPLAY };
	private static readonly string[] GLYPHS = { "|<", "<<", "<", ">", ">>", ">|", "~>" };

	public event PlaybackHandler action;

	private Button[] buttons;
	private Slider track;

	public PlaybackControls() {
		SuspendLayout();
		buttons = new Button[ACTIONS.Length];
		for(int i = 0; i < ACTIONS.Length; ++i) {
			buttons[i] = new Button();
			buttons[i].Text = GLYPHS[i];
			buttons[i].Tag = ACTIONS[i];
			buttons[i].Click += new EventHandler(button_click);
			Controls.Add(buttons[i]);
		}
		track = new Slider();
		track.minimum = 0;
		track.maximum = 0;
		track.value_changed += new EventHandler(track_moved);
		Controls.Add(track);
		Height = preferred_height;
		ResumeLayout();
	}

	public int preferred_height { get { return 2*Device.Dpi.scale_lores_metric(ROW_HEIGHT); } }

	/// <summary>
	/// Shows position pos of max on the track, raising no action, and enables the buttons
	/// as the Game menu enables its items: undo and replay before pos, redo after it.
	/// </summary>
	public void set_metrics(int pos, int max) {
		if(pos > track.maximum) {
			track.maximum = max;
			track.value = pos;
		} else {
			track.value = pos;
			track.maximum = max;
		}
		for(int i = 0; i < buttons.Length; ++i) {
			PlaybackAction a = ACTIONS[i];
			bool is_redo = (a == PlaybackAction.REDO || a == PlaybackAction.REDO_SMART || a == PlaybackAction.REDO_ALL);
			buttons[i].Enabled = (is_redo ? pos < max : pos > 0);
		}
	}

	private void button_click(object sender, EventArgs e) {
		raise(new PlaybackActionArgs((PlaybackAction) ((Button) sender).Tag, track.value, true));
	}

	private void track_moved(object sender, EventArgs e) {
		raise(new PlaybackActionArgs(PlaybackAction.JUMP, track.value, true));
	}

	private void raise(PlaybackActionArgs e) {
		PlaybackHandler h = action;
		if(h != null) { h(this, e); }
	}

	protected override void OnResize(EventArgs e) {
		base.OnResize(e);
		int h = ClientSize.Height/2;
		int w = ClientSize.Width;
		for(int i = 0; i < buttons.Length; ++i) {
			int x0 = w*i/buttons.Length;
			buttons[i].Bounds = new Rectangle(x0, 0, w*(i + 1)/buttons.Length - x0, h);
		}
		track.Bounds = new Rectangle(0, h, w, ClientSize.Height - h);
	}
}}
