using System;
using System.Collections.Generic;

using ZenroNex.Core;

namespace SokoSave.Core
{
	public class Game
	{
		private History history;
		private int ungoaled_boxes;
		private PusherMove[,] pusher_map;
		private BoxCost[,,] box_map;
		private Boolean[,] cursor_map;
		private Boolean cursor_active;
		private Int32 moving_pusher;  // Depth counter.
		private Boolean optimize;
		private AssistMode assist_mode;
		private List<Coord> reachable;  // ephemeral place to put computed values for caller

		// Saved/restored across end_replay/begin_replay interval.
		private AssistMode replay_save_assist_mode;
		private Coord replay_save_selected_box;

		#region External state

		// These properties expose the underlying state.  Only certain limited
		// changes to the state are supported by the API.  Any derived state
		// associated with whatever state you just modified will automatically
		// be recalculated.  Any other sort of modification might lead
		// to undefined results.

		private Puzzle _puzzle;

		/// <summary>
		/// The <c>Puzzle</c> being played.
		/// </summary>
		public Puzzle puzzle { get { return _puzzle; } }

		private Coord _selected_pusher;

		/// <summary>
		/// This <c>Coord</c> pair is the position of the selected
		/// pusher, if there is one.  Otherwise it is a null <c>Coord</c>.
		/// </summary>
		/// <remarks>
		/// This property is read-only.  To select a pusher, see
		/// <c>select_pusher</c>.
		/// </remarks>
		public Coord selected_pusher { get { return _selected_pusher; } }

		private Coord _selected_box;

		/// <summary>
		/// This <c>Coord</c> pair is the position of the selected
		/// box, if there is one.  Otherwise it is a null <c>Coord</c>.
		/// </summary>
		/// <remarks>
		/// This property is read-only.  To select a box, see
		/// <c>select_box</c>.
		/// </remarks>
		public Coord selected_box { get { return _selected_box; } }

		private Int32 _pusher_selection_frames;

		/// <summary>
		/// When non-zero, animate the selected pusher.
		/// </summary>
		public Int32 pusher_selection_frames
		{
			get { return _pusher_selection_frames; }
			set
			{
				// Animation is stopped under the old frame count and restarted under the new one,
				// so a change to or from 0 switches it correctly.
				animate_selected_pusher(false);
				_pusher_selection_frames = value;
				animate_selected_pusher(true);
			}
		}

		private Int32 _box_selection_frames;

		/// <summary>
		/// When non-zero, animate the selected box.
		/// </summary>
		public Int32 box_selection_frames
		{
			get { return _box_selection_frames; }
			set
			{
				animate_selected_box(false);
				_box_selection_frames = value;
				animate_selected_box(true);
			}
		}

		private Coord _cursor;

		/// <summary>
		/// The pointer used in lieu of a mouse.  When not in use its value is
		/// <c>null_coord</c>.
		/// </summary>
		/// <remarks>
		/// This property is read-only.  To move it, see <c>cursor_jump</c>.
		/// </remarks>
		public Coord cursor { get { return _cursor; } }

		/// <summary>
		/// <para>The current set of scorers.</para>
		/// </summary>
		/// <remarks>
		/// <para>It is safe to iterate a copy of this collection
		/// during undo/redo.</para>
		/// </remarks>
		public IEnumerable<Scorer> scorers { get { return history.scorers; } }

		#endregion

		public Game(
				Puzzle puzzle)
		{
			_puzzle = puzzle;
			_selected_pusher = locate_movable_pusher(_puzzle);
			_selected_box = Coord.null_coord();
			_pusher_selection_frames = 0;
			_box_selection_frames = 0;
			_cursor = Coord.null_coord();

			history = new History(create_scorers(_puzzle));
			ungoaled_boxes = count_ungoaled_boxes(_puzzle);
			pusher_map = null;
			box_map = null;
			cursor_map = null;

			moving_pusher = 0;
			optimize = false;
			assist_mode = AssistMode.OFF;
			reachable = new List<Coord>();

			// In multiban the starting pusher is marked as selected on the grid right away.
			if (puzzle.is_multiban())
				select_pusher(selected_pusher);

			// Mark useless cells as dead.
			compute_static_deadlocks(_puzzle);

			refresh_pusher_map();
			refresh_box_map();
			refresh_reachable();
			refresh_cursor_map();
		}

		private static Coord locate_movable_pusher(
				Puzzle p)
		{
			int found = 0;
			for (int y = 0, p_height = p.height; y < p_height; y++)
			{
				for (int x = 0, p_width = p.width; x < p_width; x++)
				{
					Coord c = new Coord(x, y);
					if (p.is_pusher(c))
					{
						found++;
						if (p.pusher_movable(c))
							return c;
					}
				}
			}

			ResourceManagerJSON resourceManager = new ResourceManagerJSON(typeof(Game));

			if (found == 0)
				throw new SokoException(resourceManager["error.nopusher"]);
			else
				throw new SokoException(resourceManager["error.nomovablepusher"]);
		}

		private static Int32 count_ungoaled_boxes(
				Puzzle p)
		{
			int result = 0;
			for (int y = 0, p_height = p.height; y < p_height; y++)
				for (int x = 0, p_width = p.width; x < p_width; x++)
				{
					Coord c = new Coord(x, y);
					if (p.is_box(c) && !p.is_goal(c))
						result++;
				}
			return result;
		}

		/// <summary>
		/// Marks static deadlock cells as dead directly to the puzzle grid.
		/// Normalizes dead ends before deadlock analysis.
		/// </summary>
		private static void compute_static_deadlocks(
				Puzzle puzzle)
		{
			// Clone the original grid.  The reachable cells from the
			// goals will be saved on this grid.
			CellMask[,] grid = normalize_board(puzzle);

			// Discover over which cells goals may be pulled.
			// That will be the only cells over which goals may be found.
			compute_pull_from_goal_deadlocks(grid, puzzle.valid_directions);

			// Take the intersection of this reachable extent
			// with the original grid. We need only keep those cells
			// in the intersection as live. All other cells will be
			// marked as dead. The rationale for doing so will go as follows:
			// 1.  There will never be a goal in the dead cells as shown above.
			// 2.  There is no way to transition to a dead cell except by
			//     a push, but a push into an inaccessible live cell is by
			//     definition a push into a deadlock.  Therefore dead cells
			//     are useless and pusher path analysis need not include them.
			// 3.  Unless the cell is already an original wall, box, or pusher,
			//     all we lose by marking a cell dead is the ability to
			//     mark the cell as empty in the presence of a pusher or box.
			//     But boxes and pushers are not in fact tracked by the
			//     puzzle grid so there will be no semantic loss by marking
			//     empties dead either.

			// Merge grid changes back to puzzle since those are meant to persist.
			CellMask[,] puz_grid = puzzle.grid;
			Int32 width = puzzle.width;
			Int32 height = puzzle.height;
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					// Any cell changed by normalization or flood marking is flagged DEAD on the
					// real grid. The other bits of the cell are kept.
					if (grid[y, x] != puz_grid[y, x])
						puz_grid[y, x] |= CellMask.DEAD;
				}
		}

		private static CellMask[,] normalize_board(
				Puzzle puzzle)
		{
			// Translate clone actual walls, dead cells, and dead ends as actual walls.
			// This particular notion of a normalized board hinges on the property
			// that no non-dead extant path can lead into a normalized dead end in
			// either a push or move.
			CellMask[,] grid = (CellMask[,]) puzzle.grid.Clone();

			// This step is broken in multiban.  On close examination of things
			// from multiple perspectives it is not possible to reduce dead ends
			// without having a knock-on effect on pushers.  The amount of code
			// to rectify this would far offset any possible gains and it is not
			// clear it is worthwhile because there is no strong evidence that
			// multiban puzzles are risky or need optimization in this way.
			if (!puzzle.is_multiban())
				normalize_dead_ends(grid, puzzle.valid_directions);

			return grid;
		}

		private static void normalize_dead_ends(
				CellMask[,] grid,
				Direction[] dirs)
		{
			int width = grid.get_width();
			int height = grid.get_height();

			// Seed cell stack with all map coordinates.
			Stack<Coord> stack = new Stack<Coord>();
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					stack.Push(new Coord(x, y));

			while (stack.Count != 0)
			{
				Coord c = stack.Pop();

				// If the emerging dead end is in fact a dead end, seal it off.
				if (is_dead_end(c, grid, dirs))
				{
					// A sealed dead end becomes a wall, which may turn its neighbours into dead
					// ends, so they are pushed back onto the stack to be checked again.
					grid[c.y, c.x] = CellMask.WALL;

					// Consider subsequent stuff.
					foreach (Direction d in dirs)
					{
						Coord others = c.move(d, width, height);
						if (!others.is_null())
							stack.Push(others);
					}
				}
			}
		}

		private static Boolean is_dead_end(
				Coord c,
				CellMask[,] grid,
				Direction[] dirs)
		{
			// Determine whether or not the coordinates is a dead end:
			// It is an accessible empty cell such that there is no
			// other path out of the cell other than backwards or
			// through dead squares.
			CellMask mask = grid[c.y, c.x];
			if (Puzzle.is_accessible(mask) && !Puzzle.is_goal(mask) && !Puzzle.is_box(mask)) // Exclude goals and boxes.
			{
				Int32 width = grid.get_width();
				Int32 height = grid.get_height();

				// If total encounters N = 1, return true.
				Int32 N = dirs.Length - 1;  // Subtract source.

				foreach (Direction d in dirs)
				{
					Coord others = c.move(d, width, height);
					if (others.is_null() || !Puzzle.is_accessible(grid[others.y, others.x]))
					{
						if (--N == 0)
							return true;
					}
				}
			}

			return false;
		}

		private static void compute_pull_from_goal_deadlocks(
				CellMask[,] grid,
				Direction[] dirs)
		{
			// Set up a flood fill using a Boolean map to track whether we
			// have been to an element, and compute the pull condition as
			// each square exits.
			FloodFill2D<CellMask, Boolean> deadlock_ff = new FloodFill2D<CellMask, Boolean>(
					grid,
					dirs,
					pull_from_goal_deadlock_visit);

			// Find all goals on the current grid, flood fill each one from it,
			// and mark reachable visited squares.
			int width = grid.get_width();
			int height = grid.get_height();
			for (int y = 0; y < height; ++y)
				for (int x = 0; x < width; ++x)
				{
					if (Puzzle.is_goal(grid[y, x]))
						deadlock_ff.flood(x, y);
				}

			// Walk over the grid and mark every accessible cell the fill
			// did not reach as dead.
			Boolean[,] deadlock_map = deadlock_ff.get_map();
			for (int y = 0; y < height; ++y)
			{
				for (int x = 0; x < width; ++x)
				{
					if (!deadlock_map[y, x] && Puzzle.is_accessible(grid[y, x]))
						grid[y, x] |= CellMask.DEAD;  // unreachable, not yet called out dead
				}
			}
		}

		private static Boolean pull_from_goal_deadlock_visit(
				Coord c,
				Boolean[,] map,
				CellMask[,] grid,
				Int32 dist,
				Direction dir)
		{
			Boolean result = false;

			int x = c.x, y = c.y;
			CellMask mask = grid[y, x];
			if (!map[y, x] && Puzzle.is_valid(mask))
			{
				if (Puzzle.is_goal(mask))
					result = true;
				else
				{
					Coord beyond = c.move(dir, grid.get_width(), grid.get_height());
					// The fill pulls backwards, so the cell reached in dir is entered from a
					// neighbour, and the puller needs one more accessible cell beyond it in the
					// same direction.
					result = Puzzle.is_accessible(mask) && !beyond.is_null()
						&& Puzzle.is_accessible(grid[beyond.y, beyond.x]);
				}
				map[y, x] = result;
			}

			return result;
		}

		/// <summary>
		/// <para>Create an instance of each scorer to be used.</para>
		/// </summary>
		private static IEnumerable<Scorer> create_scorers(
				Puzzle p)
		{
			List<Scorer> result = new List<Scorer>();
			result.Add(new ScorerMove());
			result.Add(new ScorerPush());
			result.Add(new ScorerPusherLine());
			result.Add(new ScorerBoxLine());
			result.Add(new ScorerTransition());
			result.Add(new ScorerFocus());

			if (p.is_multiban())
				result.Add(new ScorerPusher());

			return result.ToArray();
		}

		public void restore_snapshot(
				String snap)
		{
			Int32 pos;
			History new_history = History.deserialize(
				_puzzle.source,
				snap,
				create_scorers(_puzzle),
				out pos);

			// Rewind the current history to the initial state before
			// swapping it out.  When construction fails above with an
			// exception, the instance is left intact.
			history_jump(0);
			history = new_history;

			// Walk history to the new marked cursor position.
			history_jump(pos);

			// Game has to follow along with infrastructure changes.
			refresh_pusher_map();
			refresh_box_map();
			refresh_reachable();
			refresh_cursor_map_and_state();
		}

		public String create_snapshot(
				out Boolean is_solution)
		{
			// Short circuit for new puzzle.
			String result = null;
			is_solution = false;
			if (history.history_max() > 0)
			{
				result = history.serialize(puzzle.source);
				is_solution = history_is_solution();
			}

			return result;
		}

		private Boolean history_is_solution()
		{
			// Remember UI position.
			Boolean was_selected = puzzle.is_selected(selected_pusher);
			Coord orig_selected_box = selected_box;
			Int32 orig_pos = history_pos();

			// Jump ahead and see if we defined a history to a solved state.
			history_jump(history_max());
			Boolean result = is_solved();

			// Return to marked position.
			history_jump(orig_pos);

			// Restore UI position.
			if (was_selected)
				select_pusher(selected_pusher);

			if (!orig_selected_box.is_null())
				select_box(orig_selected_box);
			else
				unselect_box();

			return result;
		}

		public PuzzleDisposition get_disposition()
		{
			if (history_max() == 0)
				return PuzzleDisposition.NONE;

			if (history_is_solution())
				return PuzzleDisposition.SOLVED;

			return PuzzleDisposition.TOUCHED;
		}

		public AssistMode get_assist_mode()
		{
			return assist_mode;
		}

		public Boolean set_assist_mode(
				AssistMode x)
		{
			if (x != assist_mode)
			{
				assist_mode = x;
				return refresh_reachable();
			}

			return false;
		}

		/// <summary>
		/// Returns <c>true</c> if the puzzle is solved.
		/// </summary>
		/// <remarks>
		/// The puzzle is solved if every goal gets one box and every box is
		/// onto a goal.  Extra boxes or goals automatically prevent the player
		/// from solving the puzzle because there is no way to ever achieve
		/// this state.
		/// </remarks>
		public Boolean is_solved()
		{
			// Residence of boxes and goals is tight enough that ungoaled boxes
			// and ungoaled goals are equal by necessity.
			// The push_seen check is needed to pacify the additional invariant
			// that no undone push must exist in the history for solution.
			return (ungoaled_boxes == 0 && history.push_seen());
		}

		/// <summary>
		/// Returns true if the <c>idle</c> method would do any work for us.
		/// </summary>
		public Boolean want_idle()
		{
			return !is_solved() && (animating(selected_box, box_selection_frames)
					|| animating(selected_pusher, pusher_selection_frames));
		}

		/// <summary>
		/// <para>Place an animation frame on the currently selected pusher
		/// and box, if either has animation enabled.</para>
		///
		/// <para>Returns <c>true</c> if an animation step was executed.</para>
		/// </summary>
		public Boolean idle()
		{
			// Non-short-circuit | so that both the box and the pusher get their frame.
			return (animate_step(selected_box, box_selection_frames)
				| animate_step(selected_pusher, pusher_selection_frames));
		}

		private Boolean animating(
				Coord p,
				Int32 max_frames)
		{
			return max_frames != 0 && !p.is_null() && puzzle.is_selected(p);
		}

		private Boolean animate_step(
				Coord p,
				Int32 max_frames)
		{
			if (animating(p, max_frames))
			{
				puzzle.animation_step(p, max_frames);
				return true;
			}

			return false;
		}

		private Boolean animate_selected(
				Coord p,
				Boolean enable,
				Int32 frames)
		{
			if (frames != 0 && !p.is_null() && puzzle.is_selected(p))
			{
				if (enable)
					puzzle.animation_start(p);
				else
					puzzle.animation_stop(p);

				return true;
			}

			return false;
		}

		/// <summary>
		/// <para>Start up selected pusher animation, if it should be running.</para>
		///
		/// <para>There are no assumptions made as to whether or not the
		/// animation is running prior to the call, or indeed whether or not
		/// anything is animating at all.</para>
		///
		/// <para><c>true</c> returned on animation run request.</para>
		/// </summary>
		private Boolean animate_selected_pusher(
				Boolean enable)
		{
			return animate_selected(selected_pusher, enable, pusher_selection_frames);
		}

		/// <summary>
		/// <para>Start up selected box animation, if it should be running.</para>
		///
		/// <para>There are no assumptions made as to whether or not the
		/// animation is running prior to the call, or indeed whether or not
		/// anything is animating at all.</para>
		///
		/// <para><c>true</c> returned on animation run request.</para>
		/// </summary>
		private Boolean animate_selected_box(
				Boolean enable)
		{
			return animate_selected(selected_box, enable, box_selection_frames);
		}

		/// <summary>
		/// <para>Mark the <c>Coord</c> position <paramref name="c"/> as the
		/// only selected pusher.  If there
		/// is some other selected pusher it is deselected.</para>
		///
		/// <para>This method provides animation for the newly selected pusher,
		/// if animation is enabled for this instance.</para>
		///
		/// <para>Tracking information internal to this instance of <c>Game</c> will
		/// be marked to reflect the new selection.</para>
		///
		/// <para>This method does not require any underlying change to the
		/// <c>Puzzle</c> instance aside from that made by selection and
		/// deselection.</para>
		///
		/// <para>Returns <c>true</c> if the selection is changed by this call.</para>
		/// </summary>
		private Boolean select_pusher(
				Coord c)
		{
			Boolean result = false;

			// Always mark the position as selected...
			if (c != selected_pusher || !puzzle.is_selected(c))
			{
				// ...but only take action on changed values:

				// Does this first in case of a swap.
				unselect_pusher();

				// Update the grid for the new selected position.
				puzzle.grid[c.y, c.x] |= CellMask.SELECTED;

				// Save the new position.
				_selected_pusher = c;

				// Start up the corresponding animation from here.
				animate_selected_pusher(true);

				result = true;
			}

			return result;
		}

		/// <summary>
		/// <para>Select no pusher.</para>
		///
		/// <para>If there is no current pusher selection, do nothing.</para>
		///
		/// <para>No assumptions are made as to whether or not the pusher animation
		/// is running at all.</para>
		///
		/// <para>True is returned if an actual change was made.</para>
		/// </summary>
		private Boolean unselect_pusher()
		{
			// Intentionally use <c>puzzle.is_selected</c>, since it doesn't
			// throw an exception against invalid input.
			if (puzzle.is_selected(selected_pusher))
			{
				animate_selected_pusher(false);
				puzzle.grid[selected_pusher.y, selected_pusher.x] &= ~CellMask.SELECTED;
				return true;
			}

			return false;
		}

		/// <summary>
		/// <para>Mark the <c>Coord</c> position <paramref name="c"/> as the
		/// only selected box.  If there
		/// is some other selected box it is deselected.</para>
		///
		/// <para>This method provides animation for the newly selected box,
		/// if animation is enabled for this instance.</para>
		///
		/// <para>Tracking information internal to this instance of <c>Game</c> will
		/// be marked to reflect the new selection.</para>
		///
		/// <para>This method does not require any underlying change to the
		/// <c>Puzzle</c> instance aside from that made by selection and
		/// deselection.</para>
		///
		/// <para>Returns <c>true</c> if the selection is changed by this call.</para>
		/// </summary>
		private Boolean select_box(
				Coord c)
		{
			Boolean result = false;

			// Always mark the position as selected...
			if (c != selected_box)
			{
				// ...but only take action on changed values:

				// Does this first in case of a swap.
				unselect_box();

				// Update the grid for the new selected position.
				puzzle.grid[c.y, c.x] |= CellMask.SELECTED;

				// Save the new position.
				_selected_box = c;

				// Start up the corresponding animation from here.
				animate_selected_box(true);

				result = true;
			}

			return result;
		}

		/// <summary>
		/// <para>Select no box.  If there is already no box selected do nothing.</para>
		///
		/// <para>No assumptions are made as to whether or not the box animation
		/// is running at all.</para>
		///
		/// <para>True is returned if an actual change was made.</para>
		/// </summary>
		private Boolean unselect_box()
		{
			if (!selected_box.is_null())
			{
				// Intentionally use <c>puzzle.is_selected</c>, since it doesn't
				// throw an exception against invalid input.
				if (puzzle.is_selected(selected_box))
				{
					animate_selected_box(false);
					puzzle.grid[selected_box.y, selected_box.x] &= ~CellMask.SELECTED;
				}

				_selected_box = Coord.null_coord();

				return true;
			}

			return false;
		}

		/// <summary>
		/// Mark all reachable cells in the underlying <c>Puzzle</c>.
		/// </summary>
		/// <returns><c>true</c> if at least one cell is reachable.</returns>
		private Boolean mark_reachable()
		{
			foreach (Coord c in reachable)
				puzzle.grid[c.y, c.x] |= CellMask.REACHABLE;

			return reachable.Count != 0;
		}

		/// <summary>
		/// Clear any reachable cells from the underlying <c>Puzzle</c>.
		/// </summary>
		/// <returns><c>true</c> if at least one reachable cell was cleared.</returns>
		private Boolean clear_reachable()
		{
			foreach (Coord c in reachable)
				puzzle.grid[c.y, c.x] &= ~CellMask.REACHABLE;

			Boolean result = reachable.Count != 0;

			reachable.Clear();

			return result;
		}

		/// <summary>
		/// Prepare for playing a replay by turning off the assists and
		/// deselecting any box.
		/// </summary>
		/// <remarks>
		/// Extraordinary results may occur
		/// if undo or redo are used while any of the following is true:
		/// a pusher is being moved, a box is selected, or the LURD labels-on-potentials
		/// assist mode is enabled.
		/// </remarks>
		public Boolean begin_replay()
		{
			Boolean result = false;

			// Save state of things that are possibly invalidated by replay.
			replay_save_assist_mode = assist_mode;
			result |= set_assist_mode(AssistMode.OFF);

			replay_save_selected_box = selected_box;
			result |= unselect_box();

			return result;
		}

		/// <summary>
		/// Restore general state following a call to <c>begin_replay</c>.
		/// </summary>
		public Boolean end_replay()
		{
			Boolean result = false;

			// Restore the saved state once the replay is complete.
			if (!replay_save_selected_box.is_null())
				result |= select_box(replay_save_selected_box);
			result |= set_assist_mode(replay_save_assist_mode);

			// If the puzzle is now solved, deactivate the cursor.
			if (is_solved())
				result |= deactivate_cursor();

			return result;
		}

		/// <summary>
		/// Increments the move depth counter.  When leaving zero level it
		/// enables optimization of trailing moves.
		/// </summary>
		/// <remarks>
		/// <para>Optionally clear any selected pusher or box.</para>
		/// </remarks>
		/// <returns><c>true</c> if any change occurred as a result of
		/// calling this method.</returns>
		/// <see cref="end_moving_pusher"/>
		public Boolean begin_moving_pusher(
				Boolean clear_selected)
		{
			Boolean result = false;
			// Only the outermost begin does any work. Nested calls only increase the depth and
			// must each be matched by end_moving_pusher.
			if ((moving_pusher += 1) == 1)
			{
				optimize = true;

				if (clear_selected)
				{
					if (!selected_box.is_null())
						result |= unselect_box();
					if (!puzzle.is_multiban())
						result |= unselect_pusher();

					result |= refresh_reachable();
					result |= refresh_cursor_map_and_state();
				}
			}

			return result;
		}

		/// <summary>
		/// Decrements the move depth counter.  On returning to zero level it
		/// refreshes all derived state.
		/// </summary>
		/// <returns><c>true</c> if any change occurred as a result of
		/// calling this method.</returns>
		/// <see cref="begin_moving_pusher"/>
		public Boolean end_moving_pusher()
		{
			Boolean result = false;
			if ((moving_pusher -= 1) == 0)
			{
				// Update all the invariants.
				refresh_pusher_map();

				// Deselect the selected box if it doesn't move anymore.
				if (!selected_box.is_null() && !box_movable(selected_box))
					result |= unselect_box();

				if (is_solved())
				{
					if (!puzzle.is_multiban())
						result |= unselect_pusher();
					result |= unselect_box();
					result |= deactivate_cursor();
				}

				refresh_box_map();

				result |= refresh_reachable();
				result |= refresh_cursor_map_and_state();
			}

			return result;
		}

		private void optimize_trailing_moves(
				Coord target,
				Direction hint_dir)
		{
			// The trailing plain moves are undone, a shorter route is searched for, and then
			// either the original moves are redone or the new route is recorded in their place.
			Int32 undo_count = history.trailing_moves_count();

			if (undo_count != 0)
			{
				Direction orig_undo_dir = Direction.illegal;
				Coord c = Coord.null_coord();
				for (Int32 i = 0; i < undo_count; ++i)
				{
					Boolean ignored;
					orig_undo_dir = history.undo(out c, out ignored);
				}
				// The last undo gives the first of the trailing moves, so stepping back from its
				// cell against that direction reaches where the walk began.
				c = c.move(orig_undo_dir.opposite());

				// We need to make way for the pusher in the maze drawing,
				// and then flood it, to find a new path.
				if (c != target)
				{
					// The pusher is moved temporarily to the walk's start so that its flood is not
					// blocked by its own cell. It is moved back right after the path search.
					puzzle.move_pusher(target, c);

					List<Direction> better_path = hint_dir.is_illegal()
						? compute_pusher_path(c, target)
						: compute_pusher_path(c, target, hint_dir);

					puzzle.move_pusher(c, target);
					// A path never comes out longer than the original walk, so an equal count
					// means nothing was gained.
					if (undo_count == better_path.Count) // No shorter path; redo the original moves.
					{
						for (Int32 i = 0; i < undo_count; ++i)
						{
							Boolean ignored;
							history.redo(out c, out ignored);
						}
						return;
					}

					// Record the better path instead.
					foreach (Direction next_dir in better_path)
					{
						history.push(c, next_dir, false);
						c = c.move(next_dir);
						orig_undo_dir = next_dir;
					}

					// Leave the pusher facing the last direction of the new path.
					puzzle.set_orientation(c, orig_undo_dir);
				}
			}
		}

		private void maybe_optimize_trailing_moves(
				Coord pusher,
				Direction hint_dir)
		{
			if (optimize)
			{
				Coord previous_pusher = history.previous_pusher;

				// Always optimize through easiet; do the last move
				// on an alternate path as a special case.
				if (pusher != previous_pusher)
				{
					optimize_trailing_moves(previous_pusher, Direction.illegal);
					optimize = false;
				}
				else if (!hint_dir.is_illegal())
				{
					optimize_trailing_moves(pusher, hint_dir);
					optimize = false;
				}
			}
		}

		private Boolean move_pusher(
				Coord pusher,
				Direction d)
		{
			int width = puzzle.width, height = puzzle.height;
			Coord ahead = pusher.move(d, width, height);
			if (!ahead.is_null())
			{
				Boolean is_push = false;
				if (puzzle.is_box(ahead))
				{
					Coord beyond = ahead.move(d, width, height);
					// A box can be pushed only when the cell beyond it is inside the board and
					// empty.
					if (!beyond.is_null() && puzzle.is_empty(beyond))
						is_push = true;
				}
				if (is_push || puzzle.is_empty(ahead))
				{
					// The walk is shortened before this move is recorded, so that the move itself
					// is not part of the trailing moves that get rewritten.
					maybe_optimize_trailing_moves(pusher, (is_push ? d : Direction.illegal));
					history.push(pusher, d, is_push);
					redo_move(d, is_push);
				}
				// Returns true even when a wall or box blocks the move and nothing changes. Only a
				// step off the board returns false.
				return true;
			}
			return false;
		}

		/// <summary>
		/// Move the selected pusher one position in direction <c>d</c>.
		/// </summary>
		/// <param name="d">This <c>Direction</c> is the direction the pusher
		/// shall move.</param>
		/// <returns><c>true</c> unless the move would leave the board.</returns>
		public Boolean move_pusher(
				Direction d)
		{
			return move_pusher(selected_pusher, d);
		}

		/// <summary>
		/// Move the specified pusher one position in direction <c>d</c>.
		/// </summary>
		/// <param name="src">This <c>Coord</c> is the source position of the pusher.</param>
		/// <param name="dst">This <c>Coord</c> is the dest. position of the pusher.</param>
		/// <param name="d">This <c>Direction</c> is the orientation of the pusher.</param>
		private void raw_move_pusher(
				Coord src,
				Coord dst,
				Direction d)
		{
			puzzle.move_pusher(src, dst);
			puzzle.set_orientation(dst, d);

			// This assures that the pusher marking updates.
			_selected_pusher = dst;
		}

		private void raw_move_box(
				Coord src,
				Coord dst,
				Direction d)
		{
			// Move the box, making directions attendant to the new position.
			puzzle.move_box(src, dst);
			puzzle.set_orientation(dst, d);

			// Keep the box selection with the moved box.
			if (selected_box == src)
				_selected_box = dst;

			// Update ungoaled box count.
			if (puzzle.is_goal(src))
				++ungoaled_boxes;
			if (puzzle.is_goal(dst))
				--ungoaled_boxes;
		}

		/// <summary>
		/// Redo a prepared move (essentially just inverse to undo).
		/// </summary>
		private Boolean redo_move(
				Direction d,
				Boolean is_push)
		{
			Coord src_pusher = selected_pusher;
			Coord dst_pusher = src_pusher.move(d);
			if (is_push)
			{
				Coord src_box = dst_pusher;
				Coord dst_box = dst_pusher.move(d);

				// Shift the box markings if necessary.
				if (!selected_box.is_null() && src_box != selected_box)
				{
					unselect_box();
					select_box(src_box);
				}

				raw_move_box(src_box, dst_box, d);
			}
			// The box moves first, so the pusher's destination is already clear.
			raw_move_pusher(src_pusher, dst_pusher, d);

			return true;
		}

		/// <summary>
		/// Undo a prepared move.
		/// </summary>
		private Boolean undo_move(
				Direction d,
				Boolean is_push)
		{
			Coord src_pusher = selected_pusher;
			Coord dst_pusher = src_pusher.move(d.opposite());
			// The pusher goes back first, so the box's old cell is free when the box follows into
			// it.
			raw_move_pusher(src_pusher, dst_pusher, d);
			if (is_push)
			{
				Coord src_box = src_pusher.move(d);
				Coord dst_box = src_pusher;

				// Shift the box markings if necessary.
				if (!selected_box.is_null() && src_box != selected_box)
				{
					unselect_box();
					select_box(src_box);
				}

				raw_move_box(src_box, dst_box, d);
			}

			return true;
		}

		private Boolean history_assist(
				Boolean is_redo)
		{
			Coord src;
			Boolean is_push;
			Direction move_dir = is_redo
				? history.redo(out src, out is_push)
				: history.undo(out src, out is_push);

			// Follow the history to the pusher it moves, if that is another one.
			if (src != selected_pusher)
			{
				unselect_pusher();

				select_pusher(src);
			}

			return is_redo
				? redo_move(move_dir, is_push)
				: undo_move(move_dir, is_push);
		}

		/// <summary>
		/// Redo the last undone move.
		/// </summary>
		/// <returns><c>true</c> on success.  <c>false</c> on failure.</returns>
		public Boolean redo()
		{
			return history_assist(true);
		}

		/// <summary>
		/// Undo the last move.
		/// </summary>
		/// <returns><c>true</c> on success.  <c>false</c> on failure.</returns>
		public Boolean undo()
		{
			return history_assist(false);
		}

		public Boolean history_jump(
				Int32 new_pos)
		{
			// The direction is chosen once, then the moves are stepped one at a time until the
			// position matches.
			if (new_pos != history_pos())
			{
				Boolean redo = new_pos > history_pos();
				while (new_pos != history_pos())
					history_assist(redo);

				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the furthest possible redo point.
		/// </summary>
		public Int32 history_max()
		{
			return history.history_max();
		}

		public Int32 history_pos()
		{
			return history.history_pos();
		}

		public Boolean can_undo()
		{
			return history.can_undo();
		}

		public Boolean can_redo()
		{
			return history.can_redo();
		}

		/// <summary>
		/// <para>Returns the total number of moves that can be undone
		/// in whole batches.</para>
		/// </summary>
		public Int32 undo_batch_size()
		{
			return history.undo_batch_size();
		}

		/// <summary>
		/// <para>Returns the total number of moves that can be redone
		/// in whole batches.</para>
		/// </summary>
		public Int32 redo_batch_size()
		{
			return history.redo_batch_size();
		}

		/// <summary>
		/// Returns <c>true</c> if the passed cell is a legal destination
		/// based on the current selection.
		/// </summary>
		public Boolean is_destination(
				Coord c)
		{
			if (c.is_null())
				return false;

			if (!selected_box.is_null())
				return c != selected_box && box_reachable_cell(c);
			else
				return c != selected_pusher && pusher_reachable_cell(c);
		}

		/// <summary>
		/// Returns the pusher steps needed to move the selected box, or
		/// else the selected pusher, one cell in direction <c>d</c>.
		/// Returns <c>null</c> if no such step is possible.
		/// </summary>
		public IEnumerable<Direction> single_step_selected(
				Direction d)
		{
			// We're in box mode.
			if (!selected_box.is_null())
				return single_step_box(d);

			// We're in pusher mode.
			return single_step_pusher(d);
		}

		/// <summary>
		/// Helper to produce the single-step corpus, pusher mode.
		/// </summary>
		private IEnumerable<Direction> single_step_pusher(
				Direction d)
		{
			return puzzle.can_move_pusher(selected_pusher, d)
				? new[] {d}
				: null;
		}

		/// <summary>
		/// Helper to produce the single-step corpus, box mode.
		/// </summary>
		private IEnumerable<Direction> single_step_box(
				Direction d)
		{
			Coord may_be_immediate = selected_box.move(d, puzzle.width, puzzle.height);
			if (!may_be_immediate.is_null())
			{
				// The box map slot for the neighbouring cell, entered in direction d, must be
				// reachable with exactly one push.
				BoxCost immediate = box_map[may_be_immediate.y, may_be_immediate.x, (Byte)d.dir - 1];
				if (!immediate.best_dir.is_illegal() && immediate.dist == 1)
					return pusher_path_from_box_path(selected_pusher, selected_box, new[] {d});
			}

			return null;
		}

		/// <summary>
		/// Called when the user has just clicked on a cell that is a legal
		/// destination for the currently selected box or pusher.  Returns
		/// the shortest path to the destination.
		/// </summary>
		/// <remarks>
		/// This method does not change the selection status of any object.
		/// </remarks>
		public IEnumerable<Direction> click_destination(Coord c)
		{
			return selected_box.is_null()
				? compute_pusher_path(selected_pusher, c, pusher_map)
				: pusher_path_from_box_path(
					selected_pusher,
					selected_box,
					compute_box_path(selected_box, c, box_map));
		}

		/// <summary>
		/// Called when the user has just clicked on a cell that is not a legal
		/// destination for the currently selected box or pusher.  Returns <c>true</c>
		/// if any selection or marking changed.
		/// </summary>
		public Boolean click_non_destination(Coord c)
		{
			Boolean result = false;

			// Allow clearing by clicking around in space by calling a null position
			// or not clicking on a hot spot.
			if (c.is_null())
			{
				result |= click_other();
			}
			else if (puzzle.is_pusher(c) && puzzle.pusher_movable(c))
			{
				result |= click_pusher(c);
			}
			else if (puzzle.is_box(c) && box_movable(c))
			{
				result |= click_box(c);
			}
			else  // We might happen to click on a dead-end pusher.
			{
				result |= click_other();
			}

			// This has to be done pretty late in the game because
			// these things are dependent on the pusher marking,
			// which isn't updated until we can be sure the selection
			// is happening.
			result |= refresh_reachable();  // automatically clears prior

			return result;
		}

		private Boolean click_pusher(Coord c)
		{
			// Deselect any box.
			Boolean selection_changed = unselect_box();
			Boolean result = selection_changed;
			refresh_box_map();

			if (c != selected_pusher)
			{
				// Select the new pusher
				// which compels a pusher map refresh.
				result |= unselect_pusher();
				result |= select_pusher(c);
				refresh_pusher_map();

				// Must mark this as a pusher selection shift.
				selection_changed = true;
			}
			else if (puzzle.is_selected(c) && !puzzle.is_multiban())
			{
				// Clicking the already-selected pusher deselects it, except in multiban, where a
				// pusher always stays selected.
				result |= unselect_pusher();
			}
			else
			{
				// Reselect the same pusher.
				result |= select_pusher(c);
			}

			// If a box was deselected or the pusher shifted then we need
			// to refresh the cursor map and state.
			if (selection_changed)
				result |= refresh_cursor_map_and_state();

			return result;
		}

		private Boolean click_box(Coord c)
		{
			Boolean result = false;

			// Okay, so here's a wrinkle.  No matter what scenario
			// we are in (unselecting, shifting selection or
			// selecting when there's nothing selected, etc.)
			// we're always going to deselect the pusher
			// unless this is multiban.
			Coord orig_selected_box = selected_box;
			if (!puzzle.is_multiban())
				result |= unselect_pusher();
			result |= unselect_box();  // There's a bit of duplication in this, but it's no trouble.

			// Clicking the selected box leaves it deselected after the unselect above.
			if (c != orig_selected_box)  // Clicking the selected box only deselects it.
			{
				result |= select_box(c);
			}

			// Always recompute the box map because revert etc. could
			// cause a selection state change between calls.
			refresh_box_map();

			// The cursor map will need updating in any case because the
			// reachability rules will change regardless of pusher vs. box
			// selection state switching.  Plus there might be a change
			// from null to non-null box anyway.
			result |= refresh_cursor_map_and_state();

			return result;
		}

		private Boolean click_other()
		{
			Boolean result = false;

			// This too has some duplication at the expense of abstraction.

			// Unselect the pusher unless this is multiban.
			if (!puzzle.is_multiban())
				result |= unselect_pusher();

			// We unselect any existing box and refresh the box map.
			result |= unselect_box();
			refresh_box_map();

			// The cursor map will need updating in any case because the
			// reachability rules will change regardless of pusher vs. box
			// selection state switching.
			result |= refresh_cursor_map_and_state();

			return result;
		}

		private void refresh_pusher_map()
		{
			FloodFill2D<CellMask, PusherMove> pusher_ff = new FloodFill2D<CellMask, PusherMove>(
					puzzle.grid,
					puzzle.valid_directions,
					pusher_visit);

			pusher_map = pusher_ff.flood(selected_pusher);
		}

		private static Boolean pusher_visit(
				Coord c,
				PusherMove[,] map,
				CellMask[,] grid,
				Int32 dist,
				Direction dir)
		{
			int x = c.x, y = c.y;
			// At dist 0 the seed cell is always recorded even though it holds the pusher. Other
			// cells are taken only once, when first reached, and only if empty.
			if (dist == 0 || (map[y, x].dir.is_illegal() && Puzzle.is_empty(grid[y, x])))
			{
				map[y, x] = new PusherMove(dist, dir);
				return true;
			}
			return false;
		}

		private Boolean refresh_reachable()
		{
			// Housekeeping from immediately prior iteration.
			Boolean result = clear_reachable();

			if (!is_solved())
			{
				if (!selected_box.is_null())
				{
					if ((assist_mode & AssistMode.BOX_MOVES) != 0)
						box_reachable_cells(reachable);
				}
				else if (puzzle.is_selected(selected_pusher))
				{
					if ((assist_mode & AssistMode.PUSHER_MOVES) != 0)
						pusher_reachable_cells(reachable);

					if ((assist_mode & AssistMode.MOVABLE_BOXES) != 0)
						movable_boxes(reachable);
				}
			}

			// Register some changes in the Puzzle.
			result |= mark_reachable();

			return result;
		}

		private void pusher_reachable_cells(
				List<Coord> list)
		{
			int pusher_x = selected_pusher.x,
				pusher_y = selected_pusher.y;

			for (int y = 0; y < puzzle.height; y++)
				for (int x = 0; x < puzzle.width; x++)
					if (x != pusher_x || y != pusher_y)  // Exclude pusher square.
					{
						if (pusher_reachable_cell(x, y))
							list.Add(new Coord(x, y));
					}
		}

		private Boolean pusher_reachable_cell(
				Int32 x,
				Int32 y)
		{
			return !pusher_map[y, x].dir.is_illegal();
		}

		private Boolean pusher_reachable_cell(
				Coord c)
		{
			return pusher_reachable_cell(c.x, c.y);
		}

		private void movable_boxes(
				List<Coord> list)
		{
			int width = puzzle.width;
			for (int y = 0, height = puzzle.height; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					Coord c = new Coord(x, y);
					if (puzzle.is_box(c) && box_movable(c))
						list.Add(c);
				}
		}

		private void box_reachable_cells(
				List<Coord> list)
		{
			int x0 = selected_box.x;
			int y0 = selected_box.y;

			for (int y = 0; y < puzzle.height; y++)
				for (int x = 0; x < puzzle.width; x++)
					if (x != x0 || y != y0)
						if (box_reachable_cell(x, y))
							list.Add(new Coord(x, y));
		}

		private Boolean box_reachable_cell(
				Int32 x,
				Int32 y)
		{
			foreach (Direction d in puzzle.valid_directions)
				if (!box_map[y, x, (Byte)d.dir - 1].best_dir.is_illegal())
					return true;

			return false;
		}

		private Boolean box_reachable_cell(
				Coord c)
		{
			return box_reachable_cell(c.x, c.y);
		}

		private Boolean box_movable(
				Coord c)
		{
			int width = puzzle.width;
			int height = puzzle.height;
			foreach (Direction d in puzzle.valid_directions)
			{
				Coord b1 = c.move(d, width, height);
				// A box is movable when the cell ahead of it is a live empty cell and the cell
				// behind it is the pusher or is reachable by the pusher.
				if (!b1.is_null() && !puzzle.is_dead(b1) && (puzzle.is_empty(b1) || b1 == selected_pusher))
				{
					Coord b2 = c.move(d.opposite(), width, height);
					if (!b2.is_null() && (b2 == selected_pusher || !pusher_map[b2.y, b2.x].dir.is_illegal()))
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Compute the path between src and dest on the given map.
		/// Does NOT consider box positions, assumes no boxes.
		/// </summary>
		/// <returns>The path</returns>
		private List<Direction> compute_pusher_path(
				Coord src,
				Coord dest,
				PusherMove[,] map)
		{
			List<Direction> result = new List<Direction>();

			int width = puzzle.width;
			int height = puzzle.height;
			Coord c = dest;
			Direction d = map[c.y, c.x].dir;
			while (!d.is_illegal())
			{
				result.Add(d);
				Direction d1 = d.opposite();
				c = c.move(d1);
				PusherMove current = map[c.y, c.x];
				d = current.dir;
				// When the cell further back along the same line is also one step closer, the path
				// keeps going straight. Among equal-length paths this gives fewer turns.
				if (!d.is_illegal())
					if (c.can_move(d1, width, height))
					{
						Coord further = c.move(d1);
						PusherMove further_move = map[further.y, further.x];
						if (!further_move.dir.is_illegal() && further_move.dist == current.dist - 1)
							d = d1.opposite();
					}
			}
			result.Reverse();

			return result;
		}

		private PusherMove[,] compute_pusher_path_map(
				Coord src,
				Coord dest)
		{
			FloodFill2D<CellMask, PusherMove> pusher_ff = new FloodFill2D<CellMask, PusherMove>(
					puzzle.grid,
					puzzle.valid_directions,
					pusher_visit);

			return pusher_ff.flood(src, dest);
		}

		// Compute the path map and then the path between src and dest.
		// Does NOT consider box positions, assumes no boxes.
		private List<Direction> compute_pusher_path(
				Coord src,
				Coord dest)
		{
			return compute_pusher_path(src, dest, compute_pusher_path_map(src, dest));
		}

		/// <summary>
		/// Compute a pusher path from src to dest that prefers to continue
		/// in <c>hint_dir</c> beyond dest.  The cell beyond dest is marked
		/// as entered in <c>hint_dir</c>, the path to that cell is computed,
		/// and its final move is removed again, so the result ends at dest.
		/// </summary>
		private List<Direction> compute_pusher_path(
				Coord src,
				Coord dest,
				Direction hint_dir)
		{
			PusherMove[,] map = compute_pusher_path_map(src, dest);
			Coord beyond = dest.move(hint_dir);
			// The cell one step past dest in hint_dir is given dest's distance and hint_dir as
			// entry, so the backtrack from it reaches dest and then follows the ordinary map. The
			// last direction of the result is always hint_dir and is dropped below.
			map[beyond.y, beyond.x] = new PusherMove(map[dest.y, dest.x].dist, hint_dir);

			List<Direction> result = compute_pusher_path(src, beyond, map);
			// The path ends with the hint_dir step into the cell beyond dest, so removing the last
			// element leaves a path that ends at dest.
			result.RemoveAt(result.Count - 1);  // Remove the move beyond dest.

			return result;
		}

		/// <summary>
		/// State computed for every position in the box map.
		/// </summary>
		private struct BoxCost
		{
			public Int32 dist;
			public Int32 pusher_cost;
			public Direction best_dir;  // If illegal, not reachable.  Otherwise consider (dist, pusher_cost).

			public BoxCost(
					Int32 d,
					Int32 c,
					Direction b)
			{
				dist = d;
				pusher_cost = c;
				best_dir = b;
			}
		}

		private void refresh_box_map()
		{
			// There is no map without a box cell selected, or a movable box.
			if (selected_box.is_null() || !box_movable(selected_box))
			{
				box_map = null;
				return;
			}

			// Account for pusher and box properly.
			CellMask[,] grid = puzzle.grid;
			// The pusher and box bits are cleared so that the flood can travel through their
			// cells. Both bits are set again after the flood, so the two blocks must stay paired.
			grid[selected_pusher.y, selected_pusher.x] &= ~CellMask.PUSHER;
			grid[selected_box.y, selected_box.x] &= ~CellMask.BOX;

			// The seed costs at the selected box are set up by
			// seed_box_costs; every other cell is evaluated by try_box_visit.
			FloodFill<CellMask, BoxCost[, ,]> box_ff = new FloodFill<CellMask, BoxCost[, ,]>(
					grid,
					(int w, int h) => { return new BoxCost[h, w, 8]; },
					puzzle.valid_directions,
					box_visit);

			box_map = box_ff.flood(selected_box);

			// Correct for pusher and box in initial state.
			grid[selected_pusher.y, selected_pusher.x] |= CellMask.PUSHER;
			grid[selected_box.y, selected_box.x] |= CellMask.BOX;
		}

		/// <summary>
		/// Save active box map state with a little short circuiting.
		/// </summary>
		private Boolean box_visit(
				Coord c,
				BoxCost[,,] map,
				CellMask[,] grid,
				Int32 dist,
				Direction dir)
		{
			if (dist != 0)
				return try_box_visit(c, map, grid, dist, dir);
			else
				return seed_box_costs(c, map);
		}

		private Boolean try_box_visit(
				Coord c,
				BoxCost[,,] map,
				CellMask[,] grid,
				Int32 dist,
				Direction dir)
		{
			Boolean result = false;

			// Mustn't be in an already-evaluated position or an unreachable position.
			if (Puzzle.is_empty(grid[c.y, c.x])
				&& !Puzzle.is_dead(grid[c.y, c.x])
				&& map[c.y, c.x, (Byte)dir.dir - 1].pusher_cost == 0)
			{
				int width = puzzle.width;
				int height = puzzle.height;

				// Mustn't walk when you can't find the pusher for an entry.  Take a canon path.
				Direction back_dir = dir.opposite();
				Coord can_move_from = c.move(back_dir, width, height);
				Coord should_be_empty = can_move_from.move(back_dir, width, height);

				if (!can_move_from.is_null() && Puzzle.is_empty(grid[can_move_from.y, can_move_from.x]))
				{
					if (!should_be_empty.is_null() && Puzzle.is_empty(grid[should_be_empty.y, should_be_empty.x]))
					{
						// Mark the box's previous position as box-occupied
						// for pusher path purposes.
						grid[can_move_from.y, can_move_from.x] |= CellMask.BOX;

						// First we find the minimum cost for this frame.
						Int32 push_cost = Int32.MaxValue;
						Direction min_dir = Direction.illegal;
						foreach (Direction box_dir in puzzle.valid_directions)
						{
							Int32 neighbor_dir = (Byte)box_dir.dir - 1;

							// Only entries one step closer count.
							if (dist == map[can_move_from.y, can_move_from.x, neighbor_dir].dist + 1)
							{
								Int32 cost = map[can_move_from.y, can_move_from.x, neighbor_dir].pusher_cost;
								// A pusher_cost of 0 marks an unvisited slot, and Int32.MaxValue
								// is excluded so that adding c_extra cannot overflow.
								if (cost > 0 && cost != Int32.MaxValue)
								{
									Coord beside_box = can_move_from.move(box_dir.opposite(), width, height);
									Int32 c_extra = pusher_path_cost(beside_box, should_be_empty);
									if (c_extra >= 0)
									{
										if (cost + c_extra < push_cost)
										{
											push_cost = cost + c_extra;
											min_dir = box_dir;
										}
									}
								}
							}
						}

						// Unmark it so that we don't find the same cost going back.
						grid[can_move_from.y, can_move_from.x] &= ~CellMask.BOX;

						// Now set the frame as a visit.
						if (!min_dir.is_illegal())
						{
							// The push itself adds one pusher move. For example, a previous cost
							// of 4 plus 2 steps to walk around gives 6, which is stored as 7.
							map[c.y, c.x, (Byte)dir.dir - 1] = new BoxCost(dist, push_cost + 1, min_dir);
							result = true;
						}
					}
				}
			}

			return result;
		}

		private Boolean seed_box_costs(
				Coord box,
				BoxCost[,,] map)
		{
			Boolean any = false;

			int x = box.x, y = box.y, width = puzzle.width, height = puzzle.height;
			foreach (Direction d in puzzle.valid_directions)
			{
				Int32 dd = (Byte)d.dir - 1;
				Coord c = box.move(d.opposite(), width, height);
				if (!c.is_null() && (c == selected_pusher || !pusher_map[c.y, c.x].dir.is_illegal()))
				{
					// The seed cost counts the pusher's walk to the push side plus the push, so a
					// pusher distance of 3 gives 4. Any nonzero value also marks the slot as
					// visited for try_box_visit.
					map[y, x, dd].pusher_cost = pusher_map[c.y, c.x].dist + 1;
					any = true;
				}

				// The starting square has no distance and no entry direction.
				map[y, x, dd].dist = 0;
				map[y, x, dd].best_dir = Direction.illegal;
			}
			return any;
		}

		/// <summary>
		/// Compute the pusher walking cost between two cells.
		/// This requires a pass of FF to find the paths accurately.
		/// </summary>
		/// <returns>
		/// <para>The number of pusher moves from src to dest, <c>0</c> if
		/// both are the same cell, or <c>-1</c> if dest can't be reached.</para>
		/// </returns>
		private Int32 pusher_path_cost(
				Coord src,
				Coord dest)
		{
			if (src != dest)
			{
				FloodFill2D<CellMask, Int32> side_dist = new FloodFill2D<CellMask, Int32>(
						puzzle.grid,
						puzzle.valid_directions,
						pusher_path_cost_visit);

				Int32[,] result = side_dist.flood(src, dest);

				if (result == null)
					return -1;

				// The visit stores dist + 1 so that 0 can mean unvisited. The 1 is taken off again
				// here.
				return result[dest.y, dest.x] - 1;
			}

			return 0;
		}

		private Boolean pusher_path_cost_visit(
				Coord c,
				Int32[,] map,
				CellMask[,] grid,
				Int32 dist,
				Direction dir)
		{
			if (map[c.y, c.x] == 0 && Puzzle.is_empty(grid[c.y, c.x]))
			{
				map[c.y, c.x] = dist + 1;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Compute the path between src and dest on the given box map.
		/// </summary>
		/// <returns>
		/// The path direction array.
		/// </returns>
		private List<Direction> compute_box_path(
				Coord src,
				Coord dest,
				BoxCost[,,] map)
		{
			List<Direction> result = new List<Direction>();

			Coord c = dest;
			Direction d = best_entry_direction(dest, map);
			// The path length is the stored push count of the chosen entry. When no entry is
			// legal, d is illegal, so the index would be -1.
			Int32 count = map[c.y, c.x, (Byte)d.dir - 1].dist;
			while (count-- > 0)
			{
				result.Add(d);
				Direction d1 = d.opposite();
				// The stored best_dir is read for the cell c before the step back, so each cell
				// gives the entry direction of its predecessor.
				d = map[c.y, c.x, (Byte)d.dir - 1].best_dir;
				c = c.move(d1);
			}
			result.Reverse();
			return result;
		}

		/// <summary>
		/// Find the best direction to enter the destination
		/// box goal.
		/// </summary>
		private Direction best_entry_direction(
				Coord c,
				BoxCost[,,] map)
		{
			int x = c.x, y = c.y,
				dist = int.MaxValue,
				cost = int.MaxValue;

			Direction result = Direction.illegal;
			foreach (Direction candidate in puzzle.valid_directions)
			{
				BoxCost candidate_entry = map[y, x, (Byte)candidate.dir - 1];
				if (!candidate_entry.best_dir.is_illegal() &&
						(candidate_entry.dist < dist ||
						 (candidate_entry.dist == dist && candidate_entry.pusher_cost < cost)))
				{
					dist = candidate_entry.dist;
					cost = candidate_entry.pusher_cost;
					result = candidate;
				}
			}

			return result;
		}

		/// <summary>
		/// Get the pusher path corresponding to the specified box path.
		/// </summary>
		private List<Direction> pusher_path_from_box_path(
				Coord pusher,
				Coord box,
				IEnumerable<Direction> box_path)
		{
			List<Direction> list = new List<Direction>();

			CellMask[,] grid = puzzle.grid;
			Coord p0 = pusher;
			Coord b0 = box;

			foreach (Direction d in box_path)
			{
				Coord c = b0.move(d.opposite());
				// The pusher walks to the cell behind the box only when it is not already there,
				// and it prefers to arrive facing d.
				if (p0 != c)
					list.AddRange(compute_pusher_path(p0, c, d));
				list.Add(d);

				// Mark for the next pusher map computed.  This check still works because all pushes
				// occur without overlap of the box and the pusher.
				// These would normally be the successive moves from calling move_pusher in a loop,
				// but that method enforces the special move rules.  This is a kind of faster version
				// of that, used for non-player-driven internal processing.
				grid[p0.y, p0.x] &= ~CellMask.PUSHER;
				grid[b0.y, b0.x] &= ~CellMask.BOX;

				p0 = b0;
				b0 = b0.move(d);

				grid[p0.y, p0.x] |= CellMask.PUSHER;
				grid[b0.y, b0.x] |= CellMask.BOX;
			}

			// Remove final provisional markings.
			grid[p0.y, p0.x] &= ~CellMask.PUSHER;
			grid[b0.y, b0.x] &= ~CellMask.BOX;

			// Mark actual final position.
			grid[pusher.y, pusher.x] |= CellMask.PUSHER;
			grid[box.y, box.x] |= CellMask.BOX;

			return list;
		}

		/// <summary>
		/// Return <c>true</c> if the cursor is enabled.
		/// </summary>
		public Boolean is_cursor_enabled()
		{
			return !cursor.is_null();
		}

		public Boolean is_cursor_active()
		{
			return cursor_active;
		}

		public Boolean is_cursor_legal()
		{
			return is_cursor_enabled()
				&& cursor_map[cursor.y, cursor.x];
		}

		/// <summary>
		/// <para>Enable the cursor in the inactive mode.  Returns <c>true</c>
		/// if the cursor marking had to be changed at all.</para>
		///
		/// <para>Follow-on work after using this method should include a
		/// call to <c>activate_cursor</c> to actually display the
		/// cursor in the requested mode.</para>
		/// </summary>
		public Boolean enable_cursor()
		{
			if (!is_cursor_enabled())
			{
				// Start with movable things.
				_cursor = (!selected_box.is_null()
					? selected_box
					: selected_pusher);
				cursor_active = false;
				return refresh_cursor_map_and_state();
			}

			return false;
		}

		/// <summary>
		/// <para>Disable the cursor.  Returns <c>true</c>
		/// if the mode had to be changed at all.</para>
		/// </summary>
		public Boolean disable_cursor()
		{
			if (is_cursor_enabled())
			{
				puzzle.grid[cursor.y, cursor.x] &= ~CellMask.CURSOR_MASK;
				_cursor = Coord.null_coord();
				cursor_active = false;

				refresh_cursor_map();
				return true;
			}

			return false;
		}

		public Boolean activate_cursor()
		{
			return set_cursor_activation(true);
		}

		public Boolean deactivate_cursor()
		{
			return set_cursor_activation(false);
		}

		private Boolean set_cursor_activation(
				Boolean activate)
		{
			if (is_cursor_enabled() && activate != cursor_active)
			{
				cursor_active = activate;
				return refresh_cursor_state();
			}

			return false;
		}

		public Boolean cursor_move(
				Direction d)
		{
			// move_wrap keeps the cursor inside the board, wrapping at its edges.
			return cursor_jump(_cursor.move_wrap(d, 0, puzzle.width,
				0, puzzle.height));
		}

		/// <summary>
		/// Move the cursor directly to the specified position.
		/// </summary>
		/// <returns><c>true</c> if any move occurred.</returns>
		public Boolean cursor_jump(
				Coord c)
		{
			if (c != _cursor || !cursor_active)
			{
				cursor_active = true;

				// Move the cursor marking to the new position.
				puzzle.grid[_cursor.y, _cursor.x] &= ~CellMask.CURSOR_MASK;
				puzzle.grid[c.y, c.x] |= cursor_mask(c);
				_cursor = c;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Refresh the cursor map and then the cursor marking.
		/// </summary>
		/// <returns><c>true</c> if any affected change occurred.</returns>
		private Boolean refresh_cursor_map_and_state()
		{
			refresh_cursor_map();
			// The cursor mark is refreshed only while the cursor is enabled, because cursor_mask
			// reads cursor_map, which is null when the cursor is disabled.
			return !cursor.is_null() && refresh_cursor_state();
		}

		/// <summary>
		/// Refresh the mode and activation state.
		/// </summary>
		/// <returns><c>true</c> if any affected change occurred.</returns>
		private Boolean refresh_cursor_state()
		{
			CellMask m = cursor_mask(cursor);

			// Only the cursor bits depend on the mode.
			if (m != (puzzle.grid[cursor.y, cursor.x] & CellMask.CURSOR_MASK))
			{
				puzzle.grid[cursor.y, cursor.x] &= ~CellMask.CURSOR_MASK;
				puzzle.grid[cursor.y, cursor.x] |= m;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Recompute the cursor map of legal positions, or drop it when
		/// the cursor is disabled.
		/// </summary>
		private void refresh_cursor_map()
		{
			// No map while the cursor is disabled.
			if (_cursor.is_null())
			{
				cursor_map = null;
				return;
			}

			// In case this is the first instance.
			int width = puzzle.width, height = puzzle.height;
			if (cursor_map == null)
				cursor_map =  new Boolean[height, width];

			// Compute legality of every position.
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					cursor_map[y, x] = legal_cursor_pos(x, y);
		}

		/// <summary>
		/// Mark legality in terms of valid destinations under the cursor
		/// regardless of what the cursor actually is doing.
		/// </summary>
		private Boolean legal_cursor_pos(
				Int32 x,
				Int32 y)
		{
			// Constructing a `Coord` pair each time will not incur an exception
			// because we're walking the board exclusively.
			Coord c = new Coord(x, y);
			if ((puzzle.is_pusher(c) && puzzle.pusher_movable(c))
					|| (puzzle.is_box(c) && box_movable(c)))
				return true;

			// Turns out this is a little more specified than
			// the same method used for mouse legality detection
			// because we need to mark off when a selection modality
			// is disconnected from a possible node.
			Coord box = selected_box;
			// With a box selected, only box destinations are legal; otherwise only pusher
			// destinations are.
			return (!box.is_null() && box_reachable_cell(c))
					|| (box.is_null() && pusher_reachable_cell(c));
		}

		private CellMask cursor_mask(
				Coord c)
		{
			if (cursor_active)
			{
				if (!cursor_map[c.y, c.x])
					return CellMask.CURSOR_ILLEGAL;

				return CellMask.CURSOR_LEGAL;
			}

			return CellMask.CURSOR_INACTIVE;
		}
		/// <summary>
		/// Sets the active modes an assist can operate in.
		/// </summary>
		[Flags]
		public enum AssistMode : int
		{
			OFF = 0,
			PUSHER_MOVES = 1 << 0,
			BOX_MOVES = 1 << 1,
			MOVABLE_BOXES = 1 << 2,
		}

		/// <summary>
		/// State computed for the Pusher map tile.
		/// </summary>
		private struct PusherMove
		{
			public Int32 dist;  // Distance from selected pusher position.
			public Direction dir;  // Optimal incoming direction from map tile.

			public PusherMove(
					Int32 d,
					Direction b)
			{
				dist = d;
				dir = b;
			}
		}
	}
}
