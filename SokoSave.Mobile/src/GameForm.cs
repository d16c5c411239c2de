/*
 * Runs the main window of a puzzle game in which a pusher moves boxes, holding at most one open
 * Game at a time along with its DirtyMap and the id and text of its stored snapshot. open_puzzle
 * and close_puzzle build and tear down that game, its overlays and its menu states, and
 * close_puzzle writes the progress into game_cache. Taps, keys (sent by navigation mode), menu
 * items and the playback toolbar all call into the game; each call returns a dirty flag that goes
 * to refresh_puzzle, and then refresh_game_controls runs. Multi-step moves and playback run
 * through the Animator with begin/step/end clients, and the idle timer is stopped around each
 * change and started again afterwards. OnLoad reopens the puzzle whose path was stored on the last
 * close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.WindowsCE.Forms;
using ZenroNex.Browser;
using ZenroNex.Core;
using ZenroNex.Visual;
using SokoSave.Core;
using SokoSave.PuzzleBrowser;
using SokoSave.Visual;

namespace SokoSave.Mobile
{
	public class GameForm : MobileForm
	{
		#region Static members

		/// <summary>
		/// Preference key for the open puzzle's path: persist_active_game writes it on close and
		/// restore_active_game reads it on load.
		/// </summary>
		internal static readonly string ACTIVE_PUZZLE_PATH = "game.active_puzzle_path";

		/// <summary>
		/// Name under which BackgroundProductUpdate is given the time of the last update check.
		/// </summary>
		private static readonly string PRODUCT_UPDATE_CHECK_DATETIME = "product.update.last_check";
		/// <summary>
		/// User preference flag that is set the first time help is offered, so new_user_offer_help
		/// queues the offer only while it is unset.
		/// </summary>
		private static readonly string OFFERED_HELP = "product.offered_help";

		#endregion

		#region Nested classes

		/// <summary>
		/// Animator client that walks the game history one step per frame. The sign of steps picks
		/// the direction (positive redoes, negative undoes), and each frame moves it one closer to
		/// zero; the animation ends when it reaches zero. If end runs before that, finish jumps
		/// over the remaining count, so the history still lands on the target.
		/// </summary>
		private abstract class SteppingClient : Animator.Client
		{
			#region Instance variables

			protected GameForm form;
			/// <summary>
			/// Signed number of history steps still to play.
			/// </summary>
			protected int steps;

			#endregion

			#region Constructors

			public SteppingClient(GameForm form, int steps)
			{
				this.form = form;
				this.steps = steps;
			}

			#endregion

			#region Instance methods

			/// <summary>
			/// Idle ticks also change and repaint the puzzle, so they are held off for the whole
			/// animation.
			/// </summary>
			public virtual void begin()
			{
				form.stop_idle_timer();
			}

			public virtual bool step()
			{
				// Redo when moving forward, undo when moving back; either call returns whether
				// cells need repainting.
				form.refresh_puzzle(steps > 0 ? form.game.redo() : form.game.undo());
				// Example: -3 becomes -2, and +2 becomes +1.
				steps += steps > 0 ? -1 : 1;
				// True keeps the animator stepping; false ends it after this frame.
				return(steps != 0);
			}

			public virtual void end()
			{
				form.start_idle_timer();
			}

			protected bool finish()
			{
				// Jumps to the current position plus the unplayed remainder, e.g. position 7 with
				// steps -2 goes to 5; with steps 0 the target is the current position.
				return(form.game.history_jump(form.game.history_pos() + steps));
			}

			#endregion
		}

		/// <summary>
		/// Animates a signed batch of undo or redo steps between begin_moving_pusher and
		/// end_moving_pusher, the same bracket that playback_jump uses.
		/// </summary>
		private class PlaybackClient : SteppingClient
		{
			#region Constructors

			public PlaybackClient(GameForm form, int steps)
			: base(form, steps)
			{ }

			#endregion

			#region Instance methods

			public override void begin()
			{
				base.begin();
				form.refresh_puzzle(form.game.begin_moving_pusher(true));
			}

			public override void end()
			{
				// The non-short-circuit | makes both finish and end_moving_pusher run; with || a
				// dirty finish would skip ending the pusher move.
				form.refresh_puzzle(finish() | form.game.end_moving_pusher());
				// Toolbar and menu states depend on history_pos, so they are refreshed only once
				// the position has settled.
				form.refresh_game_controls();
				base.end();
			}

			#endregion
		}

		/// <summary>
		/// Replays the game from the start. It begins with steps 0; the first step records the
		/// current position and jumps to position 0, then redoes forward one step per frame back to
		/// that position. Example: at position 5, frame one jumps to 0 with steps 5, and five redo
		/// frames follow.
		/// </summary>
		private class ReplayClient : SteppingClient
		{
			#region Constructors

			public ReplayClient(GameForm form)
			: base(form, 0)
			{ }

			#endregion

			#region Instance methods

			public override void begin()
			{
				base.begin();
				form.refresh_puzzle(form.game.begin_replay());
			}

			public override bool step()
			{
				// Zero marks the first call only: replay() starts this client only when
				// game.can_undo(), and base.step stops the animation as soon as steps returns to
				// zero.
				if(steps == 0)
				{
					steps = form.game.history_pos();
					form.refresh_puzzle(form.game.history_jump(0));
					return(true);
				}

				return(base.step());
			}

			public override void end()
			{
				// The | again runs both calls; finish completes any unplayed redo steps before the
				// replay mode ends.
				form.refresh_puzzle(finish() | form.game.end_replay());
				base.end();
			}

			#endregion
		}

		/// <summary>
		/// Gives a direction sequence a one-item lookahead: next holds the direction to play, or
		/// Direction.illegal once the sequence is used up. The constructor reads the first item, so
		/// an empty path yields illegal at once.
		/// </summary>
		private class MovementContext : IDisposable
		{
			#region Instance variables

			public IEnumerator<Direction> steps;
			public Direction next;

			#endregion

			#region Constructors

			public MovementContext(IEnumerable<Direction> path)
			{
				steps = path.GetEnumerator();
				step();
			}

			#endregion

			#region Instance methods

			public void step()
			{
				next = (steps.MoveNext() ? steps.Current : Direction.illegal);
			}

			#endregion

			#region IDisposable members

			/// <summary>
			/// After the first call steps is null, so a second call only repeats SuppressFinalize.
			/// </summary>
			public void Dispose()
			{
				if(steps != null)
				{
					steps.Dispose();
				}

				steps = null;

				GC.SuppressFinalize(this);
			}

			#endregion
		}

		#endregion

		#region Constants

		/// <summary>
		/// Cursor deactivation delay after a tap or an Enter click (1 s); arrow moves use the
		/// longer 3 s delay below.
		/// </summary>
		private const int CURSOR_DEACTIVATE_CLICK_MS = 1000;
		private const int CURSOR_DEACTIVATE_MOVE_MS = 3000;

		#endregion
		#region Instance variables

		private PuzzleControl puzzle_control;

		/// <summary>
		/// Built for each opened puzzle and handed to the view on every dirty refresh.
		/// </summary>
		private DirtyMap dirty_map;
		/// <summary>
		/// Null while no puzzle is open; most handlers test this before touching the game.
		/// </summary>
		private Game game;

		private GameCache game_cache;

		/// <summary>
		/// Id of the stored snapshot for the open puzzle, or -1 when none is known.
		/// </summary>
		private int snapshot_id;
		/// <summary>
		/// History text last saved or restored, compared in persist_snapshot to skip writing an
		/// unchanged game.
		/// </summary>
		private string snapshot_history;

		private PuzzleItemCache puzzle_item_cache;

		private NavigationMode navigation_mode;
		private Animator animator;

		private int idle_delay_ms;
		private int movement_delay_ms;
		/// <summary>
		/// Two entries, start delay then per-step delay, passed together to animator.run for
		/// replay.
		/// </summary>
		private int[] replay_delays_ms;

		/// <summary>
		/// How many more times the fullscreen tooltip may flash; on_fullscreen_changed decrements
		/// it on each flash.
		/// </summary>
		private int show_menu_overlay_tooltip;

		private PlaybackToolbar playback_toolbar;
		private ScoreOverlay score_overlay;
		private NavigationOverlay navigation_overlay;
		private Overlay composite_overlay;
		private SolvedOverlay solved_overlay;
		/// <summary>
		/// Whether solved_overlay is currently added to the view; the overlay object is kept for
		/// reuse after removal.
		/// </summary>
		private bool solved_overlay_visible;

		/// <summary>
		/// Built from the factory methods create_idle_timer and create_cursor_timer passed to
		/// CacheVar in the constructor.
		/// </summary>
		private CacheVar<Timer> idle_timer;
		private CacheVar<Timer> cursor_timer;

		private MenuItem game_sib_next_item;
		private MenuItem game_sib_next_unsolved_item;
		private MenuItem game_sib_prev_item;
		private MenuItem game_sib_prev_unsolved_item;
		private MenuItem game_undo_smart_item;
		private MenuItem game_undo_item;
		private MenuItem game_undo_all_item;
		private MenuItem game_redo_all_item;
		private MenuItem game_redo_item;
		private MenuItem game_redo_smart_item;
		private MenuItem game_replay_item;

		private MenuItem nav_move_item;
		private MenuItem nav_playback_item;
		private MenuItem nav_cursor_item;
		private MenuItem nav_puzzles_item;

		private MenuItem fullscreen_item;

		private MenuItem orient_portrait;
		private MenuItem orient_landscape;

		private ResourceManagerJSON res;

		#endregion

		#region Constructors

		public GameForm()
		{
			res = new ResourceManagerJSON(typeof(GameForm));
			score_overlay = null;
			navigation_overlay = null;
			composite_overlay = null;
			playback_toolbar = null;
			solved_overlay = null;
			solved_overlay_visible = false;
			show_menu_overlay_tooltip = SokoSave.Core.CoreOptions.show_menu_overlay_tooltip;

			idle_timer   = new CacheVar<Timer>(create_idle_timer);
			cursor_timer = new CacheVar<Timer>(create_cursor_timer);

			dirty_map = null;
			game = null;

			// The cache must exist before create_item_cache, which is given it, and clear_snapshot
			// sets snapshot_id to -1 so that the first save creates a new record.
			game_cache = new GameCache();
			clear_snapshot();

			puzzle_item_cache = SokoSave.PuzzleBrowser.Dialog.create_item_cache(game_cache);

			SuspendLayout();

			// Initialize components and form.
			Text = "SokoSave";

			puzzle_control = new PuzzleControl();
			puzzle_control.view.min_cell_size = VisualOptions.min_cell_size;
			puzzle_control.Dock = DockStyle.Fill;
			// Taps and keys on the view are the game's input; losing focus calls a handler that
			// takes focus back while the form is active.
			puzzle_control.view.MouseDown += new MouseEventHandler(puzzle_mouse_down);
			puzzle_control.view.KeyDown += new KeyEventHandler(puzzle_key_down);
			puzzle_control.view.LostFocus += new EventHandler(puzzle_view_lost_focus);
			background.Controls.Add(puzzle_control);

			animator = new Animator(this);

			ResumeLayout();
		}

		#endregion
		#region Instance methods: form

		/// <summary>
		/// The steps run in order: options, animation delays and accessories come before any puzzle
		/// exists, then the navigation mode is set and the stored puzzle is reopened; the idle
		/// timer starts last, once a game may be open.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// None as the key to unbind makes this a bind of the configured orientation key only;
			// OnClosed reverses it.
			setup_orient_toggle(HardwareKeys.None, VisualOptions.orientation_hardware_button);

			setup_animation();
			setup_accessory_states();

			try
			{
				setup_puzzle_background();
			}
			catch(Exception x)
			{
				// No dialog can be answered while the form loads: the error is logged and the
				// background keeps its colour.
				Logger.report(x);
			}

			// Game is still null here, so navigation_mode_hook does nothing; open_puzzle enables
			// the cursor itself when the mode is CURSOR.
			set_navigation_mode(SokoSave.Core.CoreOptions.navigation_mode);

			refresh_sibling_controls();
			refresh_game_controls();
			restore_active_game();

			fullscreen = SokoSave.Core.CoreOptions.fullscreen;

			product_update_check();
			new_user_offer_help();

			start_idle_timer();
		}

		/// <summary>
		/// Stops the animation and idle ticks before the base close so nothing steps a puzzle that
		/// is being shut down.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			animator.stop();
			stop_idle_timer();

			base.OnClosing(e);
		}

		protected override void OnClosed(EventArgs e)
		{
			// Must run before game_cache is disposed, because close_puzzle saves the snapshot into
			// game_cache.
			persist_active_game();

			game_cache.Dispose();
			game_cache = null;

			SokoSave.Core.CoreOptions.navigation_mode = navigation_mode;
			SokoSave.Core.CoreOptions.fullscreen = fullscreen;

			setup_orient_toggle(SokoSave.Visual.VisualOptions.orientation_hardware_button, HardwareKeys.None);
			base.OnClosed(e);
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			// start_idle_timer enables the timer only if a game is open and wants idle ticks.
			start_idle_timer();
		}

		protected override void OnDeactivate(EventArgs e)
		{
			animator.stop();
			stop_idle_timer();

			base.OnDeactivate(e);
		}

		private void product_update_check()
		{
			// Runs only when automatic update checks are turned on in the options.
			if(SokoSave.Core.CoreOptions.product_update_check_auto)
			{
				BackgroundProductUpdate updater = new BackgroundProductUpdate(
					this,
					SokoSave.Core.CoreOptions.product_update_check_interval_days,
					PRODUCT_UPDATE_CHECK_DATETIME
				);

				updater.run();
			}
		}

		private delegate void OfferHelp();

		private void new_user_offer_help()
		{
			if(!Preferences.user.get_bool(OFFERED_HELP, false))
			{
				// The flag is stored before the prompt is shown, so the offer is made once even if
				// it is dismissed. BeginInvoke posts offer_help to the message queue, so the
				// message box appears after OnLoad has returned.
				Preferences.user.set_bool(OFFERED_HELP, true);
				BeginInvoke(new OfferHelp(offer_help));
			}
		}

		private void offer_help()
		{
			string message = String.Format(res["offerhelp.message"], Product.local_detail[ProductDetail.NAME]);
			DialogResult decision = MessageBox.Show(message, res["offerhelp.caption"], MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

			if(decision == DialogResult.Yes)
			{
				show_instructions();
			}
		}

		private void restore_active_game()
		{
			// Falls back to the resource default when no path is stored; a null path, or one the
			// item cache cannot find, leaves the form without a puzzle.
			VirtualPath path = Core.CoreOptions.path_get(ACTIVE_PUZZLE_PATH, SokoSave.Mobile.Properties.Resources.active_puzzle_path_default);

			if(path != null)
			{
				SokoSave.Core.PuzzleSource source = puzzle_item_cache.find_puzzle(path);

				if(source != null)
				{
					invoke_protect(delegate { open_puzzle(source); });
				}
			}
		}

		private void persist_active_game()
		{
			// With no game open the stored path keeps its earlier value. close_puzzle then saves
			// the snapshot and disposition.
			if(game != null)
			{
				Core.CoreOptions.path_set(ACTIVE_PUZZLE_PATH, game.puzzle.source.path);
				invoke_protect(delegate { close_puzzle(); });
			}
		}
		#endregion
		#region Instance methods: helpers

		/// <summary>
		/// HardwareKeys.None stands for no key: a None unbind skips unbinding and a None bind skips
		/// binding. Equal keys change nothing.
		/// </summary>
		private void setup_orient_toggle(Microsoft.WindowsCE.Forms.HardwareKeys unbind, Microsoft.WindowsCE.Forms.HardwareKeys bind)
		{
			// unbind previous hardware / bind new hardware to orientation toggle

			if(unbind != bind)
			{
				// unbind returns an object that is disposed here at once.
				if(unbind != HardwareKeys.None)
				{
					app_buttons_global.unbind(unbind).Dispose();
				}

				if(bind != HardwareKeys.None)
				{
					app_buttons_global.bind(bind, new OrientationToggleForm(bind), true, true);
				}
			}
		}

		/// <summary>
		/// Re-read on load and after the options dialog, so new delays apply to later animations.
		/// </summary>
		private void setup_animation()
		{
			idle_delay_ms     = CoreOptions.idle_delay_ms;
			movement_delay_ms = CoreOptions.movement_delay_ms;
			replay_delays_ms  = new int[]{ CoreOptions.replay_start_delay_ms, CoreOptions.replay_delay_ms };
		}

		/// <summary>
		/// Each setup call both adds and removes its accessory to match the current options, so it
		/// can be called again after options change.
		/// </summary>
		private void setup_accessory_states()
		{
			setup_playback_toolbar();
			setup_score_overlay();
			setup_navigation_overlay();
			setup_composite_overlay();
		}

		private void setup_puzzle_background()
		{
			puzzle_control.view.set_background(VisualOptions.puzzle_background_image, VisualOptions.puzzle_background_color.color);
		}

		protected override void on_orientation_changed(ZenroNex.Visual.Device.Orientation o)
		{
			// Any running animation is stopped before the base class handles the new orientation.
			if(animator != null)
			{
				animator.stop();
			}

			base.on_orientation_changed(o);
		}
		#endregion
		#region Menu instance methods

		/// <summary>
		/// Returning true marks the menu as orientation sensitive; create_menu_items receives the
		/// orientation and lays out the playback items by it.
		/// </summary>
		protected override bool menu_orientation_sensitive()
		{
			return(true);
		}

		/// <summary>
		/// Each build reassigns the MenuItem fields, so the refresh methods always update the
		/// newest menu's items.
		/// </summary>
		protected override IEnumerable<MenuItem> create_menu_items(ZenroNex.Visual.Device.Orientation o)
		{
			List<MenuItem> result = new List<MenuItem>();

			result.Add(create_game_menu(o));
			result.Add(new_separator());

			result.Add(fullscreen_item = new_menu_item(res["menu.fullscreen"], fullscreen_click));
			fullscreen_item.Checked = fullscreen;

			result.Add(new_menu_item(res["menu.options"], options_click));
			result.Add(create_navigation_menu());
			result.Add(create_orientation_menu());

			result.Add(new_menu_item(res["menu.instructions"], instructions_click));
			result.Add(new_menu_item(res["menu.about"], about_click));
			result.Add(new_menu_item(res["menu.exit"], exit_click));

			return(result);
		}

		private MenuItem create_game_menu(Device.Orientation o)
		{
			MenuItem result = new_menu_item(res["menu.game.text"]);
			Menu.MenuItemCollection items = result.MenuItems;

			items.Add(new_menu_item(res["menu.game.items.choose"], choose_click));
			items.Add(new_separator());

			items.Add(game_sib_next_unsolved_item = new_menu_item(res["menu.game.items.nextunsolved"], next_unsolved_puzzle_click));
			items.Add(game_sib_next_item          = new_menu_item(res["menu.game.items.next"], next_puzzle_click));
			items.Add(game_sib_prev_item          = new_menu_item(res["menu.game.items.previous"], prev_puzzle_click));
			items.Add(game_sib_prev_unsolved_item = new_menu_item(res["menu.game.items.previousunsolved"], prev_unsolved_puzzle_click));
			items.Add(new_separator());

			// In portrait the playback items go straight into the game menu, otherwise into a
			// submenu.
			if(o == Device.Orientation.PORTRAIT)
			{
				create_playback_items(items);
			}
			else
			{
				MenuItem playback_menu = new_menu_item(res["menu.game.items.playback"]);
				create_playback_items(playback_menu.MenuItems);
				items.Add(playback_menu);
			}

			items.Add(new_separator());
			items.Add(game_replay_item = new_menu_item(res["menu.game.items.replay"], replay_click));

			// Fresh items are enabled by default; these calls set them from the current game and
			// its siblings at once.
			refresh_game_items();
			this.refresh_sibling_items();

			return(result);
		}

		private void create_playback_items(Menu.MenuItemCollection c)
		{
			// Six playback items in menu order, each stored in a field so refresh_game_items can
			// enable or disable it.
			c.Add(game_undo_all_item   = new_menu_item(res["menu.game.items.undoall"], undo_all_click));
			c.Add(game_undo_smart_item = new_menu_item(res["menu.game.items.undo"], undo_smart_click));
			c.Add(game_undo_item       = new_menu_item(res["menu.game.items.undostep"], undo_click));
			c.Add(game_redo_item       = new_menu_item(res["menu.game.items.redostep"], redo_click));
			c.Add(game_redo_smart_item = new_menu_item(res["menu.game.items.redo"], redo_smart_click));
			c.Add(game_redo_all_item   = new_menu_item(res["menu.game.items.redoall"], redo_all_click));
		}

		private MenuItem create_navigation_menu()
		{
			MenuItem result = new_menu_item(res["menu.navigation.text"]);
			Menu.MenuItemCollection items = result.MenuItems;

			items.Add(nav_move_item    = new_menu_item(res["menu.navigation.items.movement"], nav_move_click));
			items.Add(nav_playback_item = new_menu_item(res["menu.navigation.items.playback"], nav_playback_click));
			items.Add(nav_cursor_item   = new_menu_item(res["menu.navigation.items.cursor"], nav_cursor_click));
			items.Add(nav_puzzles_item  = new_menu_item(res["menu.navigation.items.puzzles"], nav_puzzles_click));

			// Sets the check marks from the current mode so the rebuilt menu matches it.
			refresh_navigation_items(navigation_mode);
			return(result);
		}

		private MenuItem create_orientation_menu()
		{
			// The check marks reflect the device orientation when the menu is built.
			bool portrait_initial = (Device.orientation == Device.Orientation.PORTRAIT);

			MenuItem result = new_menu_item(res["menu.orientation.text"]);
			Menu.MenuItemCollection items = result.MenuItems;

			items.Add(orient_portrait = new_menu_item(res["menu.orientation.items.portrait"], orient_portrait_click));
			orient_portrait.Checked = portrait_initial;

			items.Add(orient_landscape = new_menu_item(res["menu.orientation.items.landscape"], orient_landscape_click));
			orient_landscape.Checked = !portrait_initial;

			return(result);
		}
		#endregion
		#region Accessory instance methods

		/// <summary>
		/// The toolbar is created once while the option is on and removed when it is turned off;
		/// repeat calls in the same state do nothing.
		/// </summary>
		private void setup_playback_toolbar()
		{
			if(CoreOptions.show_playback_toolbar)
			{
				if(playback_toolbar == null)
				{
					playback_toolbar = new PlaybackToolbar();
					playback_toolbar.playback_controls.action += new PlaybackHandler(playback_action);
					refresh_playback_toolbar();
					background.Controls.Add(playback_toolbar);
				}
			}
			else if(playback_toolbar != null)
			{
				background.Controls.Remove(playback_toolbar);
				// Removing a new delegate instance works because delegates compare equal by target
				// and method.
				playback_toolbar.playback_controls.action -= new PlaybackHandler(playback_action);
				playback_toolbar = null;
			}
		}

		/// <summary>
		/// The old overlay is always taken off first. A new one is added only with a game open and
		/// the option on, because it is built over that game's scorers; open_puzzle and
		/// close_puzzle call this for that reason.
		/// </summary>
		private void setup_score_overlay()
		{
			if(puzzle_control != null)
			{
				if(score_overlay != null)
				{
					puzzle_control.view.overlay -= score_overlay;
				}

				if(game == null || !CoreOptions.show_score_overlay)
				{
					score_overlay = null;
					return;
				}

				score_overlay = new ScoreOverlay(
					VisualOptions.overlay_font,
					Color.White,
					HorizontalAlignment.Right,
					game.scorers
				);

				puzzle_control.view.add_overlay(score_overlay, AnchorStyles.Top | AnchorStyles.Right);
			}
		}

		private void setup_navigation_overlay()
		{
			if(puzzle_control != null)
			{
				if(navigation_overlay != null)
				{
					puzzle_control.view.overlay -= navigation_overlay;
				}

				if(game == null || !CoreOptions.show_navigation_overlay)
				{
					navigation_overlay = null;
					return;
				}

				// Created with the current mode; later changes are pushed to it by
				// set_navigation_mode.
				navigation_overlay = new NavigationOverlay(navigation_mode);
				puzzle_control.view.add_overlay(navigation_overlay, AnchorStyles.Bottom | AnchorStyles.Right);
			}
		}

		/// <summary>
		/// Groups the menu and title overlays in one horizontal overlay. collect may return null,
		/// which is checked, and in that case nothing is added.
		/// </summary>
		private void setup_composite_overlay()
		{
			if(puzzle_control != null)
			{
				if(composite_overlay != null)
				{
					puzzle_control.view.overlay -= composite_overlay;
				}

				composite_overlay = CompositeOverlay.collect(
					Orientation.Horizontal,
					false,

					new Overlay[]
					{
						setup_menu_overlay(),
						setup_title_overlay()
					}
				);

				if(composite_overlay != null)
				{
					puzzle_control.view.add_overlay(composite_overlay, composite_anchor, composite_priority);
				}
			}
		}

		private static AnchorStyles composite_anchor
		{
			get
			{
				return(AnchorStyles.Bottom | AnchorStyles.Left);
			}
		}

		private static int composite_priority
		{
			get
			{
				return(900);
			}
		}

		/// <summary>
		/// The menu overlay exists only in fullscreen with the option on; setup_composite_overlay
		/// is called again whenever fullscreen changes.
		/// </summary>
		private MenuOverlay setup_menu_overlay()
		{
			if(!fullscreen || !CoreOptions.show_menu_overlay)
			{
				return(null);
			}

			return(new MenuOverlay());
		}

		/// <summary>
		/// Needs an open game, because the title comes from game.puzzle.source.
		/// </summary>
		private TitleOverlay setup_title_overlay()
		{
			if(game != null && CoreOptions.show_title_overlay)
			{
				return(new TitleOverlay(
					VisualOptions.overlay_font,
					Color.White,
					HorizontalAlignment.Left,
					game.puzzle.source
				));
			}
			else
			{
				return(null);
			}
		}

		/// <summary>
		/// Adds the overlay when it is enabled and not shown, creating it on first use; removes it
		/// when it is disabled and shown. Example: enable true while shown with an existing overlay
		/// changes nothing.
		/// </summary>
		private void setup_solved_overlay(bool enable)
		{
			if(puzzle_control != null)
			{
				if((enable && solved_overlay == null) || (enable != solved_overlay_visible))
				{
					if(enable)
					{
						if(solved_overlay == null)
						{
							solved_overlay = new SolvedOverlay();
						}

						puzzle_control.view.add_overlay(solved_overlay, AnchorStyles.Top | AnchorStyles.Left);
						solved_overlay_visible = true;
					}
					else
					{
						if(solved_overlay != null)
						{
							puzzle_control.view.overlay -= solved_overlay;
							solved_overlay_visible = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// While the form is active, focus returns to the view so arrow and Enter keys keep
		/// reaching puzzle_key_down.
		/// </summary>
		private void puzzle_view_lost_focus(object sender, EventArgs e)
		{
			if(is_active)
			{
				puzzle_control.view.Focus();
			}
		}

		#endregion
		#region Constituent instance methods: core logic

		private void exit_click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// The disposition of the current game is written to the item cache before the browser
		/// opens, so the browser shows its current state. The dialog is disposed even if choose
		/// throws, and the puzzle is switched only when a source was picked.
		/// </summary>
		private void choose_click(object sender, EventArgs e)
		{
			animator.stop();
			stop_idle_timer();

			if(game != null)
			{
				refresh_cached_disposition();
			}

			SokoSave.PuzzleBrowser.Dialog dialog = new SokoSave.PuzzleBrowser.Dialog(puzzle_item_cache);
			SokoSave.Core.PuzzleSource source;

			try
			{
				// Passes the current puzzle's path, or null when none is open.
				source = dialog.choose(game == null ? null : game.puzzle.source.path);
			}
			finally
			{
				if(dialog != null)
				{
					dialog.Dispose();
				}
			}

			if(source != null)
			{
				invoke_protect(delegate
				{
					invoke_slow(delegate
					{
						close_puzzle();
						open_puzzle(source);
					});
				});
			}

			// game now refers to the newly opened puzzle if the switch worked; cache entries
			// unrelated to it are purged, or all of them when no puzzle is open.
			if(game == null)
			{
				puzzle_item_cache.purge();
			}
			else
			{
				puzzle_item_cache.purge_unrelated(game.puzzle.source.path);
			}

			start_idle_timer();
		}

		private void next_puzzle_click(object sender, EventArgs e)
		{
			sibling_navigate(true, false);
		}

		private void next_unsolved_puzzle_click(object sender, EventArgs e)
		{
			sibling_navigate(true, true);
		}

		private void prev_puzzle_click(object sender, EventArgs e)
		{
			sibling_navigate(false, false);
		}

		private void prev_unsolved_puzzle_click(object sender, EventArgs e)
		{
			sibling_navigate(false, true);
		}

		/// <summary>
		/// Needs an open game, since it reads game.puzzle without a check. The menu items are
		/// disabled when there is no game (NOT_FOUND), and key_down_puzzles checks for one. Returns
		/// true when a sibling was found and opened.
		/// </summary>
		private bool sibling_navigate(bool forward, bool unsolved)
		{
			bool result = false;

			invoke_protect(delegate
			{
				animator.stop();
				stop_idle_timer();

				// Save the path before closing the puzzle, because closing the puzzle
				// resets the game object.

				VirtualPath path = game.puzzle.source.path;

				// The unsolved flag asks the cache for the next or previous sibling that is not
				// solved.
				PuzzleItem sibling = forward ?
					puzzle_item_cache.sibling_next(path, unsolved) :
					puzzle_item_cache.sibling_previous(path, unsolved)
				;

				if(sibling != null)
				{
					invoke_slow(delegate
					{
						close_puzzle();
						open_puzzle(sibling.get_source());
					});

					result = true;
				}

				start_idle_timer();
			});

			return(result);
		}

		/// <summary>
		/// Builds the Puzzle and Game, restores any saved progress, then the assist mode, dirty
		/// map, view, skin frame counts, overlays and menu states, all of which need the new game.
		/// If any step throws, the form goes back to the no-puzzle state and the exception is
		/// rethrown.
		/// </summary>
		private void open_puzzle(SokoSave.Core.PuzzleSource src)
		{
			try
			{
				Puzzle p = new Puzzle(src);
				game = new Game(p);

				// A saved snapshot is only looked for when the cache marks the puzzle as not NONE.
				if(puzzle_item_cache.get_puzzle_disposition(src.path) != PuzzleDisposition.NONE)
				{
					restore_snapshot();
				}

				// Set after the snapshot is restored, so it applies to the restored position.
				game.set_assist_mode(compute_assist_mode());
				dirty_map = new DirtyMap(p);
				puzzle_control.view.puzzle = p;
				skin_changed(); // update game with skin prefs
				setup_score_overlay();
				setup_navigation_overlay();
				setup_composite_overlay();
				refresh_game_controls();
				refresh_sibling_controls();

				if(navigation_mode == NavigationMode.CURSOR)
				{
					// Needed here because set_navigation_mode skipped the cursor hook while no
					// game was open.
					enable_cursor();
				}
			}
			catch(Exception)
			{
				game = null;
				clear_snapshot();

				dirty_map = null;
				puzzle_control.view.puzzle = null;

				throw;
			}
		}

		/// <summary>
		/// The order matters: the cursor is disabled and the disposition and snapshot are saved
		/// while game is still set. game is then cleared before the overlay setups run, so they
		/// remove their overlays.
		/// </summary>
		private void close_puzzle()
		{
			if(game != null)
			{
				if(navigation_mode == NavigationMode.CURSOR)
				{
					disable_cursor();
				}

				refresh_cached_disposition();
				persist_snapshot();
				clear_snapshot();

				game = null;
				puzzle_control.view.puzzle = null;

				dirty_map = null;

				setup_score_overlay();
				setup_navigation_overlay();
				setup_composite_overlay();
				refresh_game_controls();
				refresh_sibling_controls();
			}
		}

		/// <summary>
		/// Takes the first stored snapshot for the puzzle's full name. If the game rejects it with
		/// SokoException, the record is deleted and the ids cleared, so the bad save is not tried
		/// again.
		/// </summary>
		private void restore_snapshot()
		{
			GameSnapshot snap = find_autosaved_snapshot(game_cache.get_snapshots(game.puzzle.source.path.full_name));

			if(snap != null)
			{
				try
				{
					game.restore_snapshot(snap.history);
					// Remembering id and history lets persist_snapshot update this record, or skip
					// it when nothing changed.
					snapshot_id = snap.id;
					snapshot_history = snap.history;
				}
				catch(SokoException e)
				{
					Logger.report(e);
					game_cache.delete_snapshot(snap.id);
					clear_snapshot();
				}
			}
		}

		/// <summary>
		/// Returns the first element, or null for a null or empty list.
		/// </summary>
		private static GameSnapshot find_autosaved_snapshot(List<GameSnapshot> snaps)
		{
			if(snaps != null && snaps.Count > 0)
			{
				return(snaps[0]);
			}

			return(null);
		}

		/// <summary>
		/// A null save only clears the local id and history. Otherwise a record is written when
		/// none is known or the history differs. Example: the first close stores a new record and
		/// keeps its id; closing again with the same history writes nothing.
		/// </summary>
		private void persist_snapshot()
		{
			bool solved;
			string save = game.create_snapshot(out solved);

			if(save == null)
			{
				// Erase save.

				clear_snapshot();
				return;
			}

			if(snapshot_id == -1 || !String.Equals(save, snapshot_history))
			{
				// Create (or update).

				GameSnapshot snap = new GameSnapshot();
				snap.id = snapshot_id;
				snap.name = null;
				snap.history = save;

				if(solved)
				{
					snap.attributes.add(GameSnapshot.ATTR_SOLUTION);
				}

				// A known id updates that record; otherwise save_snapshot creates one under the
				// puzzle's full name and returns the new id.
				if(snapshot_id != -1)
				{
					game_cache.save_snapshot(snap);
				}
				else
				{
					snapshot_id = game_cache.save_snapshot(snap, game.puzzle.source.path.full_name);
				}

				snapshot_history = save;
			}
		}

		private void clear_snapshot()
		{
			snapshot_id = -1;
			snapshot_history = null;
		}

		/// <summary>
		/// Needs an open game; the caches' solved states come from game.get_disposition().
		/// </summary>
		private void refresh_cached_disposition()
		{
			puzzle_item_cache.set_puzzle_disposition(game.puzzle.source.path, game.get_disposition());
		}

		/// <summary>
		/// Combines the three highlight options as flags; with all three off the result is OFF.
		/// </summary>
		private static Game.AssistMode compute_assist_mode()
		{
			Game.AssistMode result = Game.AssistMode.OFF;

			if(Core.CoreOptions.highlight_pusher_moves)
			{
				result |= Game.AssistMode.PUSHER_MOVES;
			}

			if(Core.CoreOptions.highlight_box_moves)
			{
				result |= Game.AssistMode.BOX_MOVES;
			}

			if(Core.CoreOptions.highlight_movable_boxes)
			{
				result |= Game.AssistMode.MOVABLE_BOXES;
			}

			return(result);
		}
		#endregion
		#region Cross-cutting instance methods: idle timer management

		/// <summary>
		/// The interval is read from idle_delay_ms when the timer is created, and the timer starts
		/// disabled.
		/// </summary>
		private Timer create_idle_timer()
		{
			Timer result = new Timer();

			result.Enabled = false;
			result.Interval = idle_delay_ms;
			result.Tick += new EventHandler(idle_tick);

			return(result);
		}
		#endregion
		#region Cross-cutting instance methods: idle timer event handling

		private void start_idle_timer()
		{
			// Without a game, or when it wants no idle ticks, the timer is left as it is.
			if(game != null && game.want_idle())
			{
				idle_timer.value.Enabled = true;
			}
		}

		private void stop_idle_timer()
		{
			if(idle_timer.valid && idle_timer.value.Enabled)
			{
				idle_timer.value.Enabled = false;
			}
		}
		#endregion
		#region Cross-cutting instance methods: idle timer event handling

		/// <summary>
		/// Each tick lets the game advance its idle state and repaints when that reports a change.
		/// </summary>
		private void idle_tick(object sender, EventArgs e)
		{
			if(game != null)
			{
				refresh_puzzle(game.idle());
			}
		}
		#endregion
		#region Cross-cutting instance methods: cursor timer management

		/// <summary>
		/// No interval is set here; deactivate_cursor_after sets it before every start.
		/// </summary>
		private Timer create_cursor_timer()
		{
			Timer result = new Timer();

			result.Enabled = false;
			result.Tick += new EventHandler(cursor_timer_tick);

			return(result);
		}
		#endregion
		#region Cross-cutting instance methods: navigation mode handling

		private void enable_cursor()
		{
			refresh_puzzle(game.enable_cursor());
		}

		/// <summary>
		/// disable_cursor and deactivate_cursor both cancel any pending deactivation before
		/// changing the cursor.
		/// </summary>
		private void disable_cursor()
		{
			cursor_timer.value.Enabled = false;
			refresh_puzzle(game.disable_cursor());
		}

		private void deactivate_cursor()
		{
			cursor_timer.value.Enabled = false;
			refresh_puzzle(game.deactivate_cursor());
		}

		/// <summary>
		/// Turning the timer off before setting the interval restarts the countdown, so each new
		/// tap or move pushes deactivation a full interval further out.
		/// </summary>
		private void deactivate_cursor_after(int interval_ms)
		{
			Timer timer = cursor_timer.value;

			timer.Enabled = false;
			timer.Interval = interval_ms;
			timer.Enabled = true;
		}
		#endregion
		#region Cross-cutting instance methods: cursor deactivation event handling

		private void cursor_timer_tick(object sender, EventArgs e)
		{
			// deactivate_cursor turns the timer off, so each start fires once.
			deactivate_cursor();
		}
		#endregion
		#region Partial instance methods: navigation mode handling

		/// <summary>
		/// Runs the leave hook for the old mode, then the enter hook for the new one. Setting the
		/// current mode again re-runs both, e.g. in CURSOR the cursor is disabled and then enabled.
		/// </summary>
		private void set_navigation_mode(NavigationMode m)
		{
			navigation_mode_hook(navigation_mode, false);

			navigation_mode = m;
			refresh_navigation_items(m);

			if(navigation_overlay != null)
			{
				navigation_overlay.navigation_mode = m;
			}

			navigation_mode_hook(navigation_mode, true);
		}

		/// <summary>
		/// Exactly one of the four items ends up checked for a known mode.
		/// </summary>
		private void refresh_navigation_items(NavigationMode m)
		{
			nav_move_item.Checked    = (m == NavigationMode.MOVEMENT);
			nav_playback_item.Checked = (m == NavigationMode.PLAYBACK);
			nav_cursor_item.Checked   = (m == NavigationMode.CURSOR);
			nav_puzzles_item.Checked  = (m == NavigationMode.PUZZLES);
		}

		/// <summary>
		/// Only CURSOR has enter and leave work; the hook does nothing without a game.
		/// </summary>
		private void navigation_mode_hook(NavigationMode m, bool entering)
		{
			if(game != null)
			{
				switch(m)
				{
					case NavigationMode.MOVEMENT: break;
					case NavigationMode.PLAYBACK: break;
					case NavigationMode.CURSOR:
					{
						if(entering)
						{
							enable_cursor();
						}
						else
						{
							disable_cursor();
						}
	
						break;
					}

					case NavigationMode.PUZZLES: break;
				}
			}
		}

		/// <summary>
		/// Cycles MOVEMENT, PLAYBACK, CURSOR, PUZZLES and back; any other value goes to MOVEMENT.
		/// </summary>
		private void set_next_navigation_mode()
		{
			NavigationMode next;

			switch(navigation_mode)
			{
				case NavigationMode.MOVEMENT: next = NavigationMode.PLAYBACK; break;
				case NavigationMode.PLAYBACK: next = NavigationMode.CURSOR; break;
				case NavigationMode.CURSOR: next = NavigationMode.PUZZLES; break;
				case NavigationMode.PUZZLES: next = NavigationMode.MOVEMENT; break;

				default: next = NavigationMode.MOVEMENT; break;
			}

			set_navigation_mode(next);
		}

		private void nav_move_click(object sender, EventArgs e)
		{
			set_navigation_mode(NavigationMode.MOVEMENT);
		}

		private void nav_playback_click(object sender, EventArgs e)
		{
			set_navigation_mode(NavigationMode.PLAYBACK);
		}

		private void nav_cursor_click(object sender, EventArgs e)
		{
			set_navigation_mode(NavigationMode.CURSOR);
		}

		private void nav_puzzles_click(object sender, EventArgs e)
		{
			set_navigation_mode(NavigationMode.PUZZLES);
		}
		#endregion
		#region Cross-cutting instance methods: orientation mode handling

		private void orient_portrait_click(object sender, EventArgs e)
		{
			Device.orientation = Device.Orientation.PORTRAIT;
		}

		private void orient_landscape_click(object sender, EventArgs e)
		{
			Device.orientation = Device.Orientation.LANDSCAPE;
		}

		#endregion

		#region Common instance methods

		/// <summary>
		/// Needs history to undo, so ReplayClient always has a position to replay back to.
		/// </summary>
		private void replay()
		{
			if(game != null && game.can_undo())
			{
				animator.run(replay_delays_ms, new ReplayClient(this));
			}
		}

		private void undo_all()
		{
			playback_jump(0);
		}

		private void redo_all()
		{
			playback_jump(game.history_max());
		}

		private void undo()
		{
			playback_batch(-1);
		}

		private void redo()
		{
			playback_batch(+1);
		}

		/// <summary>
		/// The game decides the batch length; it is negated so that playback_batch undoes.
		/// </summary>
		private void undo_smart()
		{
			playback_batch(-game.undo_batch_size());
		}

		private void redo_smart()
		{
			playback_batch(+game.redo_batch_size());
		}

		/// <summary>
		/// Animates only when a movement delay is set and the batch is more than one step;
		/// otherwise it jumps straight there. Example: with a delay, -4 runs PlaybackClient(-4),
		/// and -1 jumps to position minus one. Nothing happens when the history cannot move that
		/// way.
		/// </summary>
		private void playback_batch(int steps)
		{
			if(game != null)
			{
				if(steps != 0)
				{
					if((steps < 0 && game.can_undo()) || (steps > 0 && game.can_redo()))
					{
						if(movement_delay_ms > 0 && steps != -1 && steps != +1)
						{
							animator.run(movement_delay_ms, new PlaybackClient(this, steps));
						}
						else
						{
							playback_jump(game.history_pos() + steps);
						}
					}
				}
			}
		}

		/// <summary>
		/// A jump to the current position is ignored; | runs all three game calls before a single
		/// repaint.
		/// </summary>
		private void playback_jump(int new_pos)
		{
			if(game != null && new_pos != game.history_pos())
			{
				stop_idle_timer();

				refresh_puzzle(
					game.begin_moving_pusher(true)
					| game.history_jump(new_pos)
					| game.end_moving_pusher()
				);

				refresh_game_controls();
				start_idle_timer();
			}
		}

		/// <summary>
		/// Paths that ListUtil.is_atomic accepts, or any path when the delay is zero, are played at
		/// once.
		/// </summary>
		private void move_pusher(IEnumerable<Direction> path, bool clear_selected)
		{
			if(movement_delay_ms > 0 && !ListUtil.is_atomic(path))
			{
				move_pusher_animated(path, clear_selected);
			}
			else
			{
				move_pusher_immediate(path, clear_selected);
			}
		}

		private void move_pusher_immediate(IEnumerable<Direction> path, bool clear_selected)
		{
			stop_idle_timer();

			bool dirty = game.begin_moving_pusher(clear_selected);

			foreach(Direction dir in path)
			{
				dirty |= game.move_pusher(dir);

				// Moves stop at the first solved state, and the rest of the path is dropped.
				if(game.is_solved())
				{
					break;
				}
			}

			dirty |= game.end_moving_pusher();

			refresh_puzzle(dirty);
			refresh_game_controls();
			start_idle_timer();
		}

		/// <summary>
		/// The MovementContext is passed to the three delegates as their state. Each frame plays
		/// next and advances, and the animation ends when the path runs out or the puzzle is
		/// solved. The end delegate plays whatever is left at once, so an interrupted animation
		/// still reaches the path's end.
		/// </summary>
		private void move_pusher_animated(IEnumerable<Direction> path, bool clear_selected)
		{
			animator.run(
				movement_delay_ms,
				new MovementContext(path),

				delegate(object o)
				{
					stop_idle_timer();
					refresh_puzzle(game.begin_moving_pusher(clear_selected));
				},

				delegate(object o)
				{
					MovementContext m = (MovementContext)o;
					refresh_puzzle(game.move_pusher(m.next));
					m.step();
					return(m.next != Direction.illegal && !game.is_solved());
				},

				delegate(object o)
				{
					MovementContext m = (MovementContext)o;
					bool dirty = false;

					while(m.next != Direction.illegal && !game.is_solved())
					{
						dirty |= game.move_pusher(m.next);
						m.step();
					}

					dirty |= game.end_moving_pusher();

					refresh_puzzle(dirty);
					refresh_game_controls();
					start_idle_timer();
				}
			);
		}

		/// <summary>
		/// A non-destination cell goes to click_non_destination. A destination cell moves the
		/// pusher along the returned path, unless the tap interrupted an animation, in which case
		/// it only stopped it.
		/// </summary>
		private void puzzle_cell_click(Coord c, bool animation_interrupted)
		{
			invoke_slow(delegate
			{
				if(!game.is_destination(c))
				{
					stop_idle_timer();
					refresh_puzzle(game.click_non_destination(c));
					start_idle_timer();
				}
				else
				{
					if(!animation_interrupted)
					{
						move_pusher(game.click_destination(c), true);
					}
				}
			});
		}

		private void puzzle_mouse_down(object sender, MouseEventArgs e)
		{
			// Taps are ignored once solved; a point outside the grid gives a null Coord, which
			// skips the cursor jump.
			if(game != null && !game.is_solved())
			{
				Coord c = puzzle_control.view.cell_at_point(new Point(e.X, e.Y));

				if(!c.is_null() && navigation_mode == NavigationMode.CURSOR)
				{
					refresh_puzzle(game.cursor_jump(c));
					deactivate_cursor_after(CURSOR_DEACTIVATE_CLICK_MS);
				}

				// animator.stop's result is passed as animation_interrupted.
				puzzle_cell_click(c, animator.stop());
			}
		}

		/// <summary>
		/// Keys go to the current mode's handler first. An Enter that the handler leaves unhandled
		/// cycles the navigation mode, so in cursor mode Enter cycles only while the cursor is
		/// inactive.
		/// </summary>
		private void puzzle_key_down(object sender, KeyEventArgs e)
		{
			switch(navigation_mode)
			{
				case NavigationMode.MOVEMENT: key_down_movement(e); break;
				case NavigationMode.PLAYBACK: key_down_playback(e); break;
				case NavigationMode.CURSOR: key_down_cursor(e); break;
				case NavigationMode.PUZZLES: key_down_puzzles(e); break;
			}

			if(!e.Handled && (Keys)e.KeyValue == Keys.Enter)
			{
				set_next_navigation_mode();
				e.Handled = true;
			}
		}

		private void key_down_movement(KeyEventArgs e)
		{
			if(game != null && !game.is_solved())
			{
				Direction dir = to_direction((Keys)e.KeyValue);

				if(!dir.is_illegal())
				{
					e.Handled = true;

					// While an animation runs, an arrow key only stops it; single_step_selected
					// may return null, in which case nothing moves.
					if(!animator.stop())
					{
						IEnumerable<Direction> path = game.single_step_selected(dir);

						if(path != null)
						{
							move_pusher(path, false);
						}
					}
				}
			}
		}

		/// <summary>
		/// Up and Down redo or undo one step, Right and Left use the smart batch size. Only these
		/// four keys are marked handled, and only with a game open.
		/// </summary>
		private void key_down_playback(KeyEventArgs e)
		{
			bool playback_control = false;

			if(game != null)
			{
				playback_control = true;

				switch((Keys)e.KeyValue)
				{
					case Keys.Up: animator.stop(); redo(); break;
					case Keys.Right: animator.stop(); redo_smart(); break;
					case Keys.Down: animator.stop(); undo(); break;
					case Keys.Left: animator.stop(); undo_smart(); break;

					default: playback_control = false; break;
				}
			}

			e.Handled = playback_control;
		}

		private void key_down_cursor(KeyEventArgs e)
		{
			if(game != null && !game.is_solved())
			{
				// Enter clicks the cell under an active cursor; arrows move the cursor and
				// schedule deactivation after the longer delay.
				if((Keys)e.KeyValue == Keys.Enter)
				{
					if(game.is_cursor_active())
					{
						puzzle_cell_click(game.cursor, animator.stop());
						deactivate_cursor_after(CURSOR_DEACTIVATE_CLICK_MS);
						e.Handled = true;
					}
				}
				else
				{
					Direction dir = to_direction((Keys)e.KeyValue);

					if(!dir.is_illegal())
					{
						refresh_puzzle(game.cursor_move(dir));
						deactivate_cursor_after(CURSOR_DEACTIVATE_MOVE_MS);
						e.Handled = true;
					}
				}
			}
		}

		/// <summary>
		/// Up and Down go to any sibling, Right and Left to an unsolved one. The key is marked
		/// handled only when a puzzle switch happened, so Enter still falls through to mode
		/// cycling.
		/// </summary>
		private void key_down_puzzles(KeyEventArgs e)
		{
			bool nav = false;

			if(game != null)
			{
				switch((Keys)e.KeyValue)
				{
					case Keys.Up: nav = sibling_navigate(true, false); break;
					case Keys.Right: nav = sibling_navigate(true, true); break;
					case Keys.Down: nav = sibling_navigate(false, false); break;
					case Keys.Left: nav = sibling_navigate(false, true); break;
					default: animator.stop(); nav = false; break;
				}
			}

			e.Handled = nav;
		}

		private static Direction to_direction(Keys k)
		{
			switch(k)
			{
				case Keys.Up: return(Direction.up);
				case Keys.Right: return(Direction.right);
				case Keys.Down: return(Direction.down);
				case Keys.Left: return(Direction.left);
				default: return(Direction.illegal);
			}
		}

		/// <summary>
		/// The menu handlers stop any running animation before they act on the history.
		/// </summary>
		private void undo_all_click(object sender, EventArgs e)
		{
			animator.stop();
			undo_all();
		}

		private void redo_all_click(object sender, EventArgs e)
		{
			animator.stop();
			redo_all();
		}

		private void undo_smart_click(object sender, EventArgs e)
		{
			animator.stop();
			undo_smart();
		}

		private void redo_smart_click(object sender, EventArgs e)
		{
			animator.stop();
			redo_smart();
		}

		private void undo_click(object sender, EventArgs e)
		{
			animator.stop();
			undo();
		}

		private void redo_click(object sender, EventArgs e)
		{
			animator.stop();
			redo();
		}

		private void replay_click(object sender, EventArgs e)
		{
			animator.stop();
			replay();
		}

		/// <summary>
		/// JUMP is acted on whatever e.active says and moves to e.value; the other actions run only
		/// when e.active is set.
		/// </summary>
		private void playback_action(object sender, PlaybackActionArgs e)
		{
			if(e.action == PlaybackAction.JUMP)
			{
				animator.stop();
				playback_jump(e.value);
			}
			else if(e.active)
			{
				animator.stop();

				switch(e.action)
				{
					case PlaybackAction.UNDO_ALL: undo_all(); break;
					case PlaybackAction.UNDO_SMART: undo_smart(); break;
					case PlaybackAction.UNDO: undo(); break;
					case PlaybackAction.REDO: redo(); break;
					case PlaybackAction.REDO_SMART: redo_smart(); break;
					case PlaybackAction.REDO_ALL: redo_all(); break;
					case PlaybackAction.REPLAY: replay(); break;
				}
			}
		}

		/// <summary>
		/// Repaints through dirty_map only when the game reported a change.
		/// </summary>
		private void refresh_puzzle(bool dirty)
		{
			if(dirty)
			{
				puzzle_control.view.refresh(dirty_map, true);
			}
		}

		private void refresh_game_controls()
		{
			refresh_playback_toolbar();
			refresh_game_items();

			if(score_overlay != null)
			{
				score_overlay.refresh();
			}

			// The solved overlay is switched only when the solved state differs from what is
			// shown.
			bool show_solved = (game != null && game.is_solved());

			if(show_solved != solved_overlay_visible)
			{
				setup_solved_overlay(show_solved);
			}
		}

		private void refresh_playback_toolbar()
		{
			if(playback_toolbar != null)
			{
				// Shows zero position and length when no game is open.
				int pos = (game == null ? 0 : game.history_pos());
				int max = (game == null ? 0 : game.history_max());

				playback_toolbar.playback_controls.set_metrics(pos, max);
			}
		}

		private void refresh_game_items()
		{
			// Replay shares can_undo with the undo items, since it starts from the beginning of
			// the history.
			bool undo_enable = (game != null && game.can_undo());
			bool redo_enable = (game != null && game.can_redo());

			game_undo_all_item.Enabled = undo_enable;
			game_redo_all_item.Enabled = redo_enable;

			game_undo_smart_item.Enabled = undo_enable;
			game_redo_smart_item.Enabled = redo_enable;

			game_undo_item.Enabled = undo_enable;
			game_redo_item.Enabled = redo_enable;

			game_replay_item.Enabled = undo_enable;
		}

		private void refresh_sibling_controls()
		{
			this.refresh_sibling_items();
		}

		/// <summary>
		/// With no game both states stay NOT_FOUND, which disables all four sibling items.
		/// </summary>
		private void refresh_sibling_items()
		{
			PuzzleItemCache.SiblingState state_prev = PuzzleItemCache.SiblingState.NOT_FOUND;
			PuzzleItemCache.SiblingState state_next = PuzzleItemCache.SiblingState.NOT_FOUND;

			if(game != null)
			{
				VirtualPath path = game.puzzle.source.path;

				// Check for sibling puzzles.

				state_prev = puzzle_item_cache.check_siblings(path, false);
				state_next = puzzle_item_cache.check_siblings(path, true);
			}

			refresh_sibling_items(
				state_prev,
				game_sib_prev_item,
				game_sib_prev_unsolved_item
			);

			refresh_sibling_items(
				state_next,
				game_sib_next_item,
				game_sib_next_unsolved_item
			);
		}

		/// <summary>
		/// The any-sibling item is enabled for any found state; the unsolved item only for
		/// FOUND_UNSOLVED.
		/// </summary>
		private static void refresh_sibling_items(
			PuzzleItemCache.SiblingState state,
			MenuItem    item_any,
			MenuItem    item_unsolved )
		{
			item_any.Enabled = (state != PuzzleItemCache.SiblingState.NOT_FOUND);

			item_unsolved.Enabled = (state == PuzzleItemCache.SiblingState.FOUND_UNSOLVED);
		}

		private void show_instructions()
		{
			HelpManager.show(this);
		}

		private void instructions_click(object sender, EventArgs e)
		{
			animator.stop();
			show_instructions();
		}

		private void about_click(object sender, EventArgs e)
		{
			animator.stop();
			AboutDialog.show();
		}

		private void fullscreen_click(object sender, EventArgs e)
		{
			toggle_fullscreen();
		}

		/// <summary>
		/// The composite is rebuilt because the menu overlay depends on fullscreen. When entering
		/// fullscreen with the menu overlay on and flashes left, the tooltip flashes three times
		/// and then lingers seven frames, with the delays 900 and 350.
		/// </summary>
		protected override void on_fullscreen_changed(bool x)
		{
			animator.stop();

			base.on_fullscreen_changed(x);
			setup_composite_overlay();

			if(x && CoreOptions.show_menu_overlay && show_menu_overlay_tooltip > 0)
			{
				show_menu_overlay_tooltip--;
				animator.run(new int[]{ 900, 350 }, new FullscreenClient(this, 3, 7));
			}
		}

		protected override void on_context_menu_changing(MobileForm.ContextMenuChangingArgs e)
		{
			base.on_context_menu_changing(e);
			// The context menu that is offered is attached to the puzzle view instead.
			puzzle_control.view.ContextMenu = e.consume();
		}

		/// <summary>
		/// The current navigation mode is stored before the dialog opens, and the old orientation
		/// key and skin are kept for comparison. Each setting is applied only if the dialog returns
		/// true; the idle timer restarts in either case.
		/// </summary>
		private void options_click(object sender, EventArgs e)
		{
			animator.stop();
			stop_idle_timer();

			// Back up preferences before they change.

			CoreOptions.navigation_mode = navigation_mode;

			HardwareKeys prev_orientation_hardware_button = VisualOptions.orientation_hardware_button;
			VirtualPath prev_skin = VisualOptions.skin;

			// Show options dialog.

			if(SokoSave.Options.Dialog.show())
			{
				// Commit preferences.

				setup_orient_toggle(prev_orientation_hardware_button, VisualOptions.orientation_hardware_button);

				setup_animation();
				setup_accessory_states();
				invoke_protect(delegate { setup_puzzle_background(); });

				// The skin is reloaded only when its path changed; one that fails to load leaves
				// the skin in use.
				if(prev_skin != VisualOptions.skin)
				{
					invoke_protect(delegate { register_skin(VisualOptions.skin); });
				}

				if(game != null)
				{
					refresh_puzzle(game.set_assist_mode(compute_assist_mode()));
				}
			}

			start_idle_timer();
		}

		/// <summary>
		/// The new skin is made the shared skin and the view's skin; skin_changed then copies its
		/// frame counts into the game.
		/// </summary>
		private void register_skin(VirtualPath p)
		{
			Skin s = SkinFactory.vend(p);
			SkinFactory.shared_skin = s;
			puzzle_control.view.skin = s;
			skin_changed();
		}

		/// <summary>
		/// Copies the skin's selection frame counts into the game; does nothing without a game.
		/// </summary>
		private void skin_changed()
		{
			if(game != null)
			{
				Skin s = puzzle_control.view.skin;
				game.box_selection_frames = s.box_frame_count;
				game.pusher_selection_frames = s.pusher_frame_count;
			}
		}

		#endregion

		#region Nested classes

		/// <summary>
		/// Flashes a tooltip above the composite overlay. frames is twice the flash count, and the
		/// highlight is on for odd counts. Example with 3 and 7: calls one to six toggle the
		/// highlight (on at 5, 3 and 1), calls seven to thirteen linger, and call fourteen returns
		/// false.
		/// </summary>
		private class FullscreenClient : Animator.Client
		{
			#region Instance variables

			private GameForm form;
			private int frames;
			private int linger;
			private Overlay composite;
			private TooltipOverlay tooltip;

			#endregion
			#region Constructors

			public FullscreenClient(GameForm form, int flashes, int linger)
			{
				this.form = form;
				this.frames = flashes * 2;
				this.linger = linger;

				Font font = VisualOptions.overlay_font;

				// A bold copy of the overlay font is made when it is not already bold.
				if((font.Style & (FontStyle.Bold)) != (FontStyle.Bold))
				{
					font = new Font(font.Name, font.Size, font.Style | FontStyle.Bold);
				}

				tooltip = new TooltipOverlay(font, TooltipOverlay.Foot.BOTTOM_LEFT, form.res["fullscreen.watermark"]);

				// The tooltip is stacked vertically above the form's current composite overlay.
				composite = new CompositeOverlay(
					Orientation.Vertical,
					true,

					new Overlay[]
					{
						tooltip,
						form.composite_overlay
					}
				);
			}

			#endregion
			#region Instance methods

			/// <summary>
			/// Swaps the form's composite for the stacked version at the same anchor and priority.
			/// </summary>
			public void begin()
			{
				PuzzleView v = form.puzzle_control.view;
				v.overlay -= form.composite_overlay;
				v.add_overlay(composite, composite_anchor, composite_priority);
			}

			public bool step()
			{
				tooltip.highlighted = (frames % 2 == 1);

				if(frames > 0)
				{
					frames--;
					return(true);
				}
				else
				{
					return(linger-- > 0);
				}
			}

			/// <summary>
			/// Puts back whatever form.composite_overlay holds when the animation ends.
			/// </summary>
			public void end()
			{
				PuzzleView v = form.puzzle_control.view;
				v.overlay -= composite;
				v.add_overlay(form.composite_overlay, composite_anchor, composite_priority);
			}

			#endregion
		}

		#endregion
	}
}
