/*
 * Shows the three highlight switches (pusher moves, box moves, movable boxes) beside a live puzzle
 * preview that demonstrates their effect. The constructor makes the switch panel the primary side
 * of a split view. activate borrows the PuzzlePreview from the context as the secondary side and
 * hooks its mouse clicks. On the first activation it also builds a Game on the preview puzzle and
 * picks a sample pusher and box. Toggling a switch or clicking the preview updates the game's
 * selection or assist mode, and the preview repaints only when the game reports a change. load and
 * save move the switch states to and from CoreOptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SokoSave.Core;
using SokoSave.Visual;
using ZenroNex.Core;
using ZenroNex.Options;
using ZenroNex.Visual;

namespace SokoSave.Options {
  public class HighlightPane : UserControl, Pane {
    /// <summary>
    /// Appended to the dialog's preference root to key the split view, so a root of "dlg" gives
    /// "dlg.highlight".
    /// </summary>
    private static readonly String PREF_ROOT_PANE = "highlight";
    private static readonly String HELP_SECTION = "highlighting";

    private IContainer components = null;
    private Panel control_panel;
    private CheckBox movable_boxes_switch;
    private CheckBox box_moves_switch;
    private CheckBox pusher_moves_switch;
    private OrientedSplitView split_view;

    /// <summary>
    /// Created on each activation from the preview's puzzle and passed to every repaint; null while
    /// the pane is inactive.
    /// </summary>
    private DirtyMap dirty_map;
    /// <summary>
    /// Built on the first activation only and kept afterwards, so the chosen sample cells carry
    /// over to later activations.
    /// </summary>
    private Game game;
    private IEnumerable<Coord> movable_boxes;
    /// <summary>
    /// The pusher and movable-boxes switches re-select illustrative_pusher, and the box-moves
    /// switch re-selects illustrative_box; clicked_cell is clicked again on each activate.
    /// </summary>
    private Coord illustrative_pusher, illustrative_box, clicked_cell;
    private String localized_text;

    public HighlightPane() {
      dirty_map = null;
      game = null;
      movable_boxes = null;
      illustrative_pusher =
      illustrative_box = 
      clicked_cell = Coord.null_coord();
      localized_text =
        new ResourceManagerJSON(typeof(HighlightPane))["item"];

      SuspendLayout();

      InitializeComponent();
      // The designer-built panel is moved into the split view as its primary side; the secondary
      // side stays empty until activate supplies the preview.
      Controls.Remove(control_panel);
      control_panel.Dock = DockStyle.Fill;
      split_view = new OrientedSplitView();
      split_view.primary_view = control_panel;
      split_view.secondary_view = null;
      split_view.is_split = true;
      split_view.Dock = DockStyle.Fill;
      Controls.Add(split_view);

      ResumeLayout();
    }

    protected override void Dispose(bool disposing) {
      if (disposing) {
        if (components != null) {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      ComponentResourceManager resources =
        new ComponentResourceManager(typeof(HighlightPane));
      control_panel = new Panel();
      movable_boxes_switch = new CheckBox();
      box_moves_switch = new CheckBox();
      pusher_moves_switch = new CheckBox();
      control_panel.SuspendLayout();
      SuspendLayout();

      resources.ApplyResources(control_panel, "control_panel");
      control_panel.Controls.Add(movable_boxes_switch);
      control_panel.Controls.Add(box_moves_switch);
      control_panel.Controls.Add(pusher_moves_switch);
      control_panel.Name = "control_panel";

      resources.ApplyResources(movable_boxes_switch, "movable_boxes_switch");
      movable_boxes_switch.Name = "movable_boxes_switch";
      movable_boxes_switch.CheckStateChanged += movable_boxes_checked;

      resources.ApplyResources(box_moves_switch, "box_moves_switch");
      box_moves_switch.Name = "box_moves_switch";
      box_moves_switch.CheckStateChanged += box_moves_checked;

      resources.ApplyResources(pusher_moves_switch, "pusher_moves_switch");
      pusher_moves_switch.Name = "pusher_moves_switch";
      pusher_moves_switch.CheckStateChanged += pusher_moves_checked;

      AutoScaleDimensions = new SizeF(96f, 96f);
      AutoScaleMode = AutoScaleMode.Dpi;
      resources.ApplyResources(this, "$this");
      BackColor = SystemColors.Window;
      Controls.Add(control_panel);
      Name = "HighlightPane";

      control_panel.ResumeLayout(false);
      ResumeLayout(false);
    }

    public Control get_pane_control() {
      return this;
    }

    public String get_tag() {
      return "highlight";
    }

    public String get_text() {
      return localized_text;
    }

    public String get_help_section() {
      return HELP_SECTION;
    }

    public bool has_menu_items() {
      return false;
    }

    public MenuItem[] get_menu_items() {
      return null;
    }

    public String validate(Context c) {
      return null;
    }

    public void load(Context c) {
      pusher_moves_switch.Checked = CoreOptions.highlight_pusher_moves;
      box_moves_switch.Checked = CoreOptions.highlight_box_moves;
      movable_boxes_switch.Checked = CoreOptions.highlight_movable_boxes;
    }

    public void save(Context c) {
      CoreOptions.highlight_pusher_moves = pusher_moves_switch.Checked;
      CoreOptions.highlight_box_moves = box_moves_switch.Checked;
      CoreOptions.highlight_movable_boxes = movable_boxes_switch.Checked;
    }

    public void activate(Context c) {
      String root = c.lookup(OptionsDialog.PREF_ROOT_CONTEXT_KEY, (String)null);
      // With no root in the context, the split view gets no preference key.
      split_view.pref_root = root == null ? null : root + '.' + PREF_ROOT_PANE;

      PuzzlePreview preview = c.lookup<PuzzlePreview>(ContextTag.PUZZLE_PREVIEW);
      preview.assert_unparented();
      split_view.secondary_view = preview;
      // Subscribed here and removed in deactivate, so each activate must be paired with one
      // deactivate or clicks would be handled twice.
      preview.view.MouseDown += puzzle_mouse_down;
      if (game == null) {
        init_game_state(preview);
      }
      dirty_map = new DirtyMap(preview.view.puzzle);
      // Re-clicks the remembered cell so its highlight shows again; the preview repaints only if
      // that click changed the game.
      refresh_preview(click_cell(clicked_cell));
    }

    public void deactivate(Context c) {
      // This runs while the preview is still the secondary view, which refresh_preview's cast
      // relies on.
      refresh_preview(click_cell(Coord.null_coord()));
      dirty_map = null;
      PuzzlePreview preview = split_view.secondary_view as PuzzlePreview;
      preview.view.MouseDown -= puzzle_mouse_down;
      split_view.secondary_view = null;
    }

    /// <summary>
    /// Pairs a movable box with the number of cells that BOX_MOVES highlights for it.
    /// </summary>
    private struct Reachable {
      public Coord box;
      public int count;
      public Reachable(Coord b, int n) {
        box = b;
         count = n;
      }
    }

    private void init_game_state(PuzzlePreview preview) {
      game = new Game(preview.view.puzzle);
      game.set_assist_mode(compute_assist_mode());
      illustrative_pusher = find_illustrative_pusher(game);
      illustrative_box = find_illustrative_box(
        game, illustrative_pusher, out movable_boxes);
      // The sample box also becomes the first clicked cell, so the first activation shows its
      // highlight.
      clicked_cell = illustrative_box;
    }
    
    private static Coord find_illustrative_pusher(Game g) {
      return g.selected_pusher;
    }

    /// <summary>
    /// Ranks each movable box by how many cells it can reach and returns the median entry. For
    /// example, counts 2, 9 and 5 sort to 2, 5, 9, and rs.Count / 2 = 1 picks the box with 5. With
    /// four boxes, index 2 picks the upper of the two middle entries.
    /// </summary>
    private static Coord find_illustrative_box(
        Game g, Coord pusher,
        out IEnumerable<Coord> movable_boxes) {
      movable_boxes =
        find_reachable(g, pusher, Game.AssistMode.MOVABLE_BOXES);
      List<Reachable> rs = new List<Reachable>();
      foreach (Coord b in movable_boxes) {
        int count = find_reachable(g, b, Game.AssistMode.BOX_MOVES).Count;
        rs.Add(new Reachable(b, count));
      }
      rs.Sort(
        delegate(Reachable x, Reachable y) {
          return x.count.CompareTo(y.count);
        });
      return rs[rs.Count / 2].box;
    }

    /// <summary>
    /// Temporarily switches the assist mode and selects start to read the highlighted cells, then
    /// clicks start again if it was not selected before and restores the mode; the clicks assume a
    /// second click on start toggles its selection off.
    /// </summary>
    private static List<Coord> find_reachable(
        Game g, Coord start, Game.AssistMode mode) {
      List<Coord> result = new List<Coord>();
      Puzzle puzzle = g.puzzle;
      Game.AssistMode old_mode = g.get_assist_mode();
      g.set_assist_mode(mode);
      bool was_selected = puzzle.is_selected(start);
      if (!was_selected) {
        g.click_non_destination(start);
      }
      int w = puzzle.width;
      int h = puzzle.height;
      // The scan covers every cell row by row, so results are ordered by y, then x.
      for (int y = 0; y < h; y++) {
        for (int x = 0; x < w; x++) {
          Coord c = new Coord(x, y);
          if (puzzle.is_reachable(c)) {
            result.Add(c);
          }
        }
      }
      if (!was_selected) {
        g.click_non_destination(start);
      }
      g.set_assist_mode(old_mode);
      return result;
    }

    /// <summary>
    /// After the game handles the click, a cell that now holds a box or a pusher becomes the sample
    /// for the matching switches. Returns whether the game reported a change.
    /// </summary>
    private bool click_cell(Coord c) {
      bool dirty = game.click_non_destination(c);

      if (!c.is_null()) {
        Puzzle puzzle = game.puzzle;
        if (puzzle.is_box(c)) {
          illustrative_box = c;
        }
        else if (puzzle.is_pusher(c)) {
          illustrative_pusher = c;
        }
      }

      return dirty;
    }

    /// <summary>
    /// All three unchecked gives OFF; with pusher and box checked, the result is PUSHER_MOVES |
    /// BOX_MOVES.
    /// </summary>
    private Game.AssistMode compute_assist_mode() {
      Game.AssistMode result =  Game.AssistMode.OFF;
      if (pusher_moves_switch.Checked) {
        result |= Game.AssistMode.PUSHER_MOVES;
      }
      if (box_moves_switch.Checked) {
        result |= Game.AssistMode.BOX_MOVES;
      }
      if (movable_boxes_switch.Checked) {
        result |= Game.AssistMode.MOVABLE_BOXES;
      }
      return result;
    }

    private void refresh_highlight(Coord source) {
      // Before the first activation there is no game, so a switch change only updates its
      // checkbox.
      if (game != null) {
        bool dirty = false;
        // Clicking an already selected cell could toggle it off, so only an unselected source is
        // clicked and remembered.
        if (!game.puzzle.is_selected(source)) {
          clicked_cell = source;
          dirty |= click_cell(source);
        }
        dirty |= game.set_assist_mode(compute_assist_mode());
        refresh_preview(dirty);
      }
    }

    private void pusher_moves_checked(object sender, EventArgs e) {
      refresh_highlight(illustrative_pusher);
    }

    private void box_moves_checked(object sender, EventArgs e) {
      refresh_highlight(illustrative_box);
    }

    /// <summary>
    /// Movable boxes are computed from a pusher, so this switch re-selects the sample pusher.
    /// </summary>
    private void movable_boxes_checked(object sender, EventArgs e) {
      refresh_highlight(illustrative_pusher);
    }

    private void puzzle_mouse_down(object sender, MouseEventArgs e) {
      PuzzlePreview preview = split_view.secondary_view as PuzzlePreview;
      if (preview != null) {
        // Remembered so the next activation re-selects this cell.
        clicked_cell = preview.view.cell_at_point(e.Location);
        refresh_preview(click_cell(clicked_cell));
      }
    }

    private void refresh_preview(bool dirty) {
      if (dirty) {
        PuzzlePreview preview = (PuzzlePreview)split_view.secondary_view;
        preview.view.refresh(dirty_map, true);
      }
    }
  }
}
