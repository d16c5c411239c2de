/*
 * Provides a delay chooser: a slider, an "animate" check box and a one-row puzzle preview that
 * shows the chosen speed by pushing a box across the row. The slider holds the negated delay, so a
 * higher slider value means a shorter delay; delay reads as a negative number when animation is
 * off. While active, a timer drives a state cycle: START_PAUSE (one 1000 ms tick), then RUNNING
 * (one tick per cell at the chosen delay, or a single 1 ms jump when animation is off), then
 * STOP_PAUSE (one 750 ms tick that resets the pieces). Resizing the preview or toggling the check
 * box restarts the cycle with a rebuilt puzzle.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SokoSave.Core;
using SokoSave.Visual;
using ZenroNex.Core;
using ZenroNex.Visual;

namespace SokoSave.Options
{
	public partial class VelocityControl : UserControl
	{
		private System.ComponentModel.IContainer components;
        private PuzzleView preview;
        private Label title_label;
        private CheckBox animate_switch;
		private Slider slider;

        #region Construction
		public VelocityControl() {
			string[] speed_keys;
			int i;

			// The animation starts stopped with no timer; active is derived from state, not
			// stored.
			this.state = State.OFF;
            this.timer = null;
            this.steps = 0;
			this.dirty_map = null;
			this.allow_instantaneous = true;
			// The overlay is made before InitializeComponent but can only be attached once the
			// preview exists.
			this.feedback_overlay = create_feedback_overlay();

			ResourceManagerJSON manager = new ResourceManagerJSON(typeof(VelocityControl));
			instant = manager["speed.instantaneous"];
			speed_keys = new string[] {
				"speed.veryslow", "speed.slow", "speed.medium",
				"speed.fast", "speed.veryfast"};
			// levels is ordered from slowest to fastest, matching the slider's direction in
			// refresh_feedback.
			levels = new string[speed_keys.Length];
			for(i = 0; i < speed_keys.Length; i++) {
				levels[i] = manager[speed_keys[i]];
			}

            InitializeComponent();

            preview.add_overlay(this.feedback_overlay, AnchorStyles.None);
            preview.Resize +=
                new EventHandler(this.preview_resized);

			// These defaults stand until minimum_delay and maximum_delay are assigned; the setters
			// overwrite them.
			slider.minimum = -50000;
			slider.maximum = 50000;
			slider.value_changed +=
				new EventHandler(this.slider_moved);

            return;
        }
		#endregion

        #region Tools

        static private TextOverlay create_feedback_overlay() {
            Font font = new Font(VisualOptions.OVERLAY_FONT_FAMILY_DEFAULT,
                VisualOptions.OVERLAY_FONT_SIZE_DEFAULT,
                VisualOptions.OVERLAY_FONT_STYLE_DEFAULT);
            return new MaskedTextOverlay(
                font, Color.White, HorizontalAlignment.Center, 
                String.Empty, MaskInfo.outline_masks());
        }

        private void refresh_feedback() {
            if(!animate_switch.Checked) {
			    feedback_overlay.text = instant;
        		return;
		    } else {
			    // The slider range is split into levels.Length equal bands. With -50000..50000 the
			    // range is 100001; a value of 0 gives 50000*5/100001 = 2 ("medium"), and the
			    // maximum gives 500000/100001 = 4. The +1 keeps the index below 5.
			    int range = this.slider.maximum - this.slider.minimum + 1;
			    int value = this.slider.value - this.slider.minimum;
			    int level = Math.Abs(value * this.levels.Length / range);
			    this.feedback_overlay.text = this.levels[level];
		    }
        }
        #endregion

        #region Attributes

        /// <summary>
        /// Setting active goes through activate(bool), which does nothing if the state already
        /// matches.
        /// </summary>
        public bool active {
            get {
                return(this.state != State.OFF);
            }
            set {
                this.activate(value);
            }
        }

        public string title {
            get {
                return(this.title_label.Text);
            }
            set {
                this.title_label.Text = value;
                return;
            }
        }

        /// <summary>
        /// Turning this off forces animation on and hides the check box.
        /// </summary>
        public bool can_disable_animation {
            get {
                return(this.allow_instantaneous);
            }
            set {
                this.set_allow_instantaneous(value);
            }
        }

        public int minimum_delay {
            get {
                // The slider is negated, so the smallest delay is the slider's maximum. For
                // example, minimum_delay = 10 sets slider.maximum to -10.
                return(-this.slider.maximum);
            }
            set {
                this.slider.maximum = -value;
                return;
            }
       }

        public int maximum_delay {
            get {
                return(-this.slider.minimum);
            }
            set {
                this.slider.minimum = -value;
                return;
            }
        }

        /// <summary>
        /// The delay is positive while animating. When animation is off it keeps the slider's
        /// magnitude but is negative, for example -300.
        /// </summary>
        public int delay {
            get {
                return(this.compute_delay());
            }
            set {
                this.assign_delay(value);
            }
        }

        public Skin skin {
            get {
                return(this.preview.skin);
            }
            set {
                this.preview.skin = value;
                return;
            }
        }

        public int preferred_height {
            get {
                return(this.compute_preferred_height());
            }
        }
        #endregion

        #region Maintenance
        private int compute_preferred_height() {
            int height;
            // The check box sits below the preview, so the height stops at the preview when the
            // box is hidden.
            if(this.can_disable_animation) {
                height = this.animate_switch.Bottom;
            } else {
                height = this.preview.Bottom;
            }
            return(height);
        }

        private void set_allow_instantaneous(bool allow) {
            if(!allow) {
                // Forcing Checked raises CheckStateChanged, which re-enables the slider and
                // refreshes the overlay before the box is hidden.
                this.animate_switch.Checked = true;
            }
            this.animate_switch.Visible = allow;
            this.allow_instantaneous = allow;
        }

        private int compute_delay() {
            // The slider stores the negated delay. A slider value of -200 gives 200, or -200 if
            // the check box is clear.
            int value = -this.slider.value;
            int sign;
            if(!this.animate_switch.Checked) {
			    sign = -1;
		    } else {
			    sign = +1;
		    }
		    return(sign * value);
        }

        /// <summary>
        /// A negative delay turns animation off and keeps its magnitude on the slider.
        /// animate_changed is called directly so the slider's enabled state and the overlay update
        /// even when Checked does not change.
        /// </summary>
        private void assign_delay(int delay) {
			this.animate_switch.Checked = (delay >= 0);
			this.animate_changed(null, null);
            // For assign_delay(-300), the check box is cleared and the slider is set to -300, so
            // compute_delay returns -300 again.
            this.slider.value = -Math.Abs(delay);
			this.slider_moved(null, null);
			return;
        }
        #endregion

		#region Event Handling
		private void slider_moved(object sender, EventArgs e) {
			this.refresh_feedback();
            // Only RUNNING uses the slider's delay, so the pauses keep their fixed intervals when
            // the slider moves.
            if(this.state == State.RUNNING) {
                this.timer.Interval =
                    this.compute_interval();
            }
		}

		private void animate_changed(object sender, EventArgs e) {
			this.slider.Enabled = this.animate_switch.Checked;
			this.refresh_feedback();
            // The running step count and interval both depend on the check box, so an active
            // animation is restarted from the start pause.
            this.reset_state();
            return;
		}

        private void preview_resized(object sender, EventArgs e) {
            // The row length comes from the preview size, so a resize needs a rebuilt puzzle.
            this.reset_state();
        }
        #endregion

        #region Animation
        private void reset_state() {
            // An inactive control stays off; only a running cycle is restarted with a fresh puzzle
            // and timer.
            if(this.active) {
                this.deactivate();
                this.activate();
            }
            return;
        }

        private void activate(bool enable) {
            if(enable == this.active) {
                return;
            } else if(enable) {
                this.activate();
            } else {
                this.deactivate();
            }
            return;
        }

        /// <summary>
        /// The puzzle is rebuilt first because the DirtyMap is built over it. state_start_pause
        /// must run before compute_interval, which reads state.
        /// </summary>
        private void activate() {
            this.rebuild_preview();
            this.dirty_map = new DirtyMap(this.preview.puzzle);
            this.state_start_pause();
            this.timer = new System.Windows.Forms.Timer();
            this.timer.Interval = this.compute_interval();
            this.timer.Tick += 
                new EventHandler(this.timer_tick);
            this.timer.Enabled = true;
            return;
        }
    
        private void deactivate() {
            // The state is set to OFF first, so a tick that is already queued does nothing.
            this.state_off();
            this.timer.Enabled = false;
            this.timer.Tick -=
                new EventHandler(this.timer_tick);
            this.timer.Dispose();
            this.timer = null;
            this.dirty_map = null;
            this.preview.puzzle = null;
            return;
        }

        /// <summary>
        /// Each tick does the work for the current state, then counts steps down. At zero it enters
        /// the next state and takes that state's interval.
        /// </summary>
        private void timer_tick(object sender, EventArgs e) {
            if(this.state != State.OFF) {
                switch(this.state) {
                    case State.RUNNING:
                        this.run_animation();
                        break;
                    case State.STOP_PAUSE:
                        this.reset_animation();
                        break;
                }
                if(--this.steps == 0) {
                    switch(this.state) {
                        case State.START_PAUSE:
                            this.state_running();
                            break;
                        case State.RUNNING:
                            this.state_stop_pause();
                            break;
                        case State.STOP_PAUSE:
                            this.state_start_pause();
                            break;
                    }
                    this.timer.Interval = this.compute_interval();
                }
            }
            return;
        }
    
        private void run_animation() {
            if(this.animate_switch.Checked) {
                this.step_animation();
            } else {
                this.jump_animation();
            }
            return;
        }

        private void step_animation() {
            Puzzle puzzle = this.preview.puzzle;
            // steps counts down from N = compute_steps(). The first tick pushes the pusher from 0
            // and the box from 1 to 2; the last tick (steps 1) moves the box from N to N+1, the
            // goal cell.
            Coord wp = new Coord(compute_steps() - steps, 0);
            Coord bp = wp.move(Direction.right);
            Coord bt = bp.move(Direction.right);
            puzzle.move_box(bp, bt);
            puzzle.move_pusher(wp, bp);
            this.preview.refresh(this.dirty_map, true);
            return;
        }

        private void jump_animation() {
            Puzzle puzzle = this.preview.puzzle;
            Coord wp = new Coord(0, 0);
            Coord bp = wp.move(Direction.right);
            // This moves the pieces in one tick: the pusher goes from 0 to N and the box from 1 to
            // N+1, the same end as N single steps.
            Coord wt = new Coord(compute_steps(), 0);
            Coord bt = wt.move(Direction.right);
            puzzle.move_box(bp, bt);
            puzzle.move_pusher(wp, wt);
            this.preview.refresh(this.dirty_map, true);
            return;
        }
 
        private void reset_animation() {
            Puzzle puzzle = this.preview.puzzle;
            // This puts the pusher back at 0 and the box back at 1 from their end cells N and N+1.
            Coord w1 = new Coord(compute_steps(), 0);
            Coord b1 = w1.move(Direction.right);
            Coord w0 = new Coord(0, 0);
            Coord b0 = w0.move(Direction.right);
            puzzle.move_pusher(w1, w0);
            puzzle.move_box(b1, b0);
            this.preview.refresh(this.dirty_map, true);
            return;
        }

        private void state_start_pause() {
            this.state = State.START_PAUSE;
            // Each pause lasts exactly one tick of its fixed interval.
            this.steps = 1;
        }

        private void state_stop_pause() {
            this.state = State.STOP_PAUSE;
            this.steps = 1;
        }

        private void state_running() {
            this.state = State.RUNNING;
            this.steps = (this.animate_switch.Checked
                ? this.compute_steps()
                : 1);
        }

        private void state_off() {
            this.state = State.OFF;
            this.steps = 0;
        }

        private int compute_interval() {
            // OFF gives 0; it is never assigned to the timer, because activate sets START_PAUSE
            // first.
            int interval = 0;
            switch(this.state) {
                case State.START_PAUSE:
                    interval = START_PAUSE_MS;
                    break;
                case State.STOP_PAUSE:
                    interval = STOP_PAUSE_MS;
                    break;
                case State.RUNNING:
                    // While animating, the interval is the delay in milliseconds, so each cell
                    // takes one delay.
                    interval = (this.animate_switch.Checked
                        ? -this.slider.value : JUMP_MS);
                    break;
            }
            return(interval);
        }

        private int compute_steps() {
            Size v = this.preview.ClientRectangle.Size;
            // A 400x40 preview gives 400/40 - 2 = 8 steps.
            return(v.Width / v.Height - 2);
        }

        private void rebuild_preview() {
            // For 8 steps the row is "@$" plus seven '_' plus ".", ten characters: pusher at 0,
            // box at 1, goal at 9. That is N+2 cells, matching the width/height ratio.
            char[] floor = new char[this.compute_steps() - 1];
            for(int i = 0; i < floor.Length; i++) {
                floor[i] = '_';
            }
            string row = "@$" + new string(floor) + ".";
            PuzzleSource.Header header = new PuzzleSource.Header(new string[0]);
            Puzzle puzzle = new Puzzle(new PuzzleSource(
                null, header, new string[] { row }));
            // Both the pusher and the box are set to face right, the direction of every push.
            puzzle.set_orientation(new Coord(0, 0), Direction.right);
            puzzle.set_orientation(new Coord(1, 0), Direction.right);
            this.preview.puzzle = puzzle;
            return;
        }
        #endregion

        #region Clean-up
		protected override void Dispose(bool disposing)
		{
			if(disposing) {
				// Setting active to false stops, unhooks and disposes a running timer before the
				// designer components go.
				this.active = false;
			}
			if(disposing && (this.components != null)) {
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

        #region Attributes
        /// <summary>
        /// The cycle order is START_PAUSE, RUNNING, STOP_PAUSE and back to START_PAUSE; OFF is left
        /// only through activate.
        /// </summary>
        private enum State {
            OFF, START_PAUSE, RUNNING, STOP_PAUSE
        }

        private const int START_PAUSE_MS = 1000;
        private const int STOP_PAUSE_MS = 750;
        /// <summary>
        /// The 1 ms interval makes the non-animated jump follow the start pause almost at once.
        /// </summary>
        private const int JUMP_MS = 1;
        private State state;
        private Timer timer;
        /// <summary>
        /// This holds the number of ticks left in the current state; timer_tick decrements it after
        /// each tick's work.
        /// </summary>
        private int steps;
        private DirtyMap dirty_map;
        private bool allow_instantaneous;
        private TextOverlay feedback_overlay;
        private string instant;
        private string[] levels;
        #endregion
	}
}
