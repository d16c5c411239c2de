/*
 * Shows a fixed sample puzzle from embedded resources with the user's background and display
 * overlays, as a preview inside option panes. A watermark is anchored top left. The score,
 * navigation, title and menu overlays start from CoreOptions and can be toggled through the
 * *_visible properties, each of which reads true while its overlay object exists. Score and
 * navigation are attached to the view one by one, while title and menu are merged into a single
 * composite at bottom left that is rebuilt whenever either changes. Scores come from made-up
 * ScorerPreview values rather than real play.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SokoSave.Core;
using SokoSave.Options.Properties;
using SokoSave.Visual;
using ZenroNex.Core;
using ZenroNex.Visual;

namespace SokoSave.Options {
  public class PuzzlePreview : PuzzleControl {
    private const float WATERMARK_FONT_SIZE = 10.0f;

    private ResourceManagerJSON res;
    private TextOverlay watermark_overlay;
    private ScoreOverlay score_overlay;
    private NavigationOverlay navigation_overlay;
    private TitleOverlay title_overlay;
    private MenuOverlay menu_overlay;
    private Overlay composite_overlay;

    /// <summary>
    /// Setting true adds the overlay only if it is absent, and setting false removes it only if
    /// present, so repeated sets do nothing.
    /// </summary>
    public bool score_overlay_visible {
      set { setup_score_overlay(value); }
      get { return score_overlay != null; }
    }

    public bool navigation_overlay_visible {
      set { setup_navigation_overlay(value); }
      get { return navigation_overlay != null; }
    }

    public bool title_overlay_visible {
      set { setup_title_overlay(value); }
      get { return title_overlay != null; }
    }

    public bool menu_overlay_visible {
      set { setup_menu_overlay(value); }
      get { return menu_overlay != null; }
    }

    public PuzzlePreview() {
      res = new ResourceManagerJSON(typeof(PuzzlePreview));
      score_overlay = null;
      navigation_overlay = null;
      title_overlay = null;
      menu_overlay = null;
      composite_overlay = null;

      Dock = DockStyle.Fill;
      // Left null if the embedded archive yields no puzzle.
      view.puzzle = load_preview_puzzle();
      // A stored picture that fails to load is logged, and the preview keeps the colour.
      try {
        view.set_background(
          VisualOptions.puzzle_background_image,
          VisualOptions.puzzle_background_color.color);
      } catch(Exception e) {
        Logger.report(e);
      }

      watermark_overlay = create_watermark_overlay(res["watermark"]);
      view.add_overlay(
        watermark_overlay, AnchorStyles.Top | AnchorStyles.Left);
      
      setup_score_overlay(CoreOptions.show_score_overlay);
      setup_navigation_overlay(CoreOptions.show_navigation_overlay);
      setup_title_overlay(CoreOptions.show_title_overlay);
      setup_menu_overlay(CoreOptions.show_menu_overlay);
    }

    public void assert_unparented() {}
  
    private static Puzzle load_preview_puzzle() {
      Puzzle p = null;
      PuzzleSource[] sources =
        PuzzleLoader.load_puzzle_archive(
          new Input(Resources.preview_puzzle_xsb),
          new FilePath("preview_puzzle"));
      // Only the first puzzle of the archive is used; an empty archive leaves p null.
      if (sources.Length > 0) {
        p = new Puzzle(sources[0]);
      }
      return p;
    }

    private static TextOverlay create_watermark_overlay(String text) {
      Font font =
        new Font(
          FontFamily.GenericSansSerif,
          WATERMARK_FONT_SIZE,
          FontStyle.Bold);
      return new MaskedTextOverlay(
        font, Color.White, HorizontalAlignment.Left, text,
        MaskInfo.outline_masks());
    }

    private void setup_score_overlay(bool enable) {
      if (enable && score_overlay == null) {
        score_overlay = create_score_overlay(view.puzzle);
        view.add_overlay(
          score_overlay, AnchorStyles.Top | AnchorStyles.Right);
      }
      else if (!enable && score_overlay != null) {
        // Detaching the overlay and clearing the field makes the visible getter read false again.
        view.overlay -= score_overlay;
        score_overlay = null;
      }
    }

    /// <summary>
    /// Builds a throwaway Game only to enumerate the puzzle's scorers, keeping their names but
    /// giving each a random score. Each draw falls between 1 and the previous score, so values
    /// never rise down the list: the first is in 1..1000, and if it is 412, the next is in 1..412.
    /// </summary>
    private static ScoreOverlay create_score_overlay(Puzzle p) {
      Random rng = new Random();
      int score = 1000;
      List<Scorer> scorers = new List<Scorer>();
      Game g = new Game(p);
      foreach (Scorer item in g.scorers) {
        scorers.Add(new ScorerPreview(score = rng.Next(score) + 1,
                                      item.get_name(), item.get_short_name()));
      }
      return new ScoreOverlay(VisualOptions.overlay_font, Color.White, 
                              HorizontalAlignment.Right, scorers);
    }

    private void setup_navigation_overlay(bool enable) {
      if (enable && navigation_overlay == null) {
        navigation_overlay = create_navigation_overlay();
        view.add_overlay(
          navigation_overlay,
          AnchorStyles.Bottom | AnchorStyles.Right);
      }
      else if (!enable && navigation_overlay != null) {
        view.overlay -= navigation_overlay;
        navigation_overlay = null;
      }
    }

    private static NavigationOverlay create_navigation_overlay() {
      return new NavigationOverlay(CoreOptions.navigation_mode);
    }

    private void setup_title_overlay(bool enable) {
      if (enable && title_overlay == null) {
        // Title and menu share one composite overlay, so adding or removing either rebuilds it.
        title_overlay = create_title_overlay(res);
        refresh_composite_overlay();
      }
      else if (!enable && title_overlay != null) {
        title_overlay = null;
        refresh_composite_overlay();
      }
    }

    private static TitleOverlay create_title_overlay(ResourceManagerJSON res) {
      // An empty header plus a single name line from the localized sample title gives the overlay
      // a title to show without a real puzzle.
      PuzzleSource.Header head =
        new PuzzleSource.Header(new string[] {});
      PuzzleSource s = new PuzzleSource(
        null, head, new string[] {"name: " + res["sampletitle"]});
      return new TitleOverlay(
        VisualOptions.overlay_font, Color.White,
        HorizontalAlignment.Left, s);
    }

    private void setup_menu_overlay(bool enable) {
      if (enable && menu_overlay == null) {
        menu_overlay = create_menu_overlay();
        refresh_composite_overlay();
      }
      else if (!enable && menu_overlay != null) {
        menu_overlay = null;
        refresh_composite_overlay();
      }
    }

    private static MenuOverlay create_menu_overlay() {
      return new MenuOverlay();
    }

    private void refresh_composite_overlay() {
      // The old composite is removed first, so at most one is attached at a time.
      if (composite_overlay != null) {
        view.overlay -= composite_overlay;
      }
      composite_overlay =
        CompositeOverlay.collect(
          Orientation.Horizontal, false, menu_overlay, title_overlay);
      // Both parts may be null; if collect returns null, no composite is attached.
      if (composite_overlay != null) {
        view.add_overlay(
          composite_overlay, AnchorStyles.Bottom | AnchorStyles.Left);
      }
    }

    // Artificial Scorer implementation used by create_score_overlay.
    private class ScorerPreview : Scorer {
      private int score;
      private string name, short_name;

      public ScorerPreview(
          int score, String name, String short_name) {
        this.score = score;
        this.name = name;
        this.short_name = short_name;
      }

      public int get_score() { return score; }
      public String get_name() { return name; }
      public String get_short_name() { return short_name; }
      public String get_description() { return String.Empty; }
      /// <summary>
      /// Scores are fixed, so moves and reverts leave them unchanged.
      /// </summary>
      public void apply(Coord pusher, Direction d, bool is_push) {}
      public void revert(Coord pusher, Direction d, bool is_push) {}
    }
  }
}
