/*
 * Lets the user pick a puzzle background, either an image file or a named color, from a browser
 * shown beside a shared puzzle preview. load copies the stored settings into the pane's fields and
 * builds the browser's item cache. activate takes the preview from the context, sets the
 * preference root and selects the stored background if nothing is selected yet. Each browser
 * selection updates the fields and redraws the preview; save writes the fields back, and
 * deactivate releases the preview.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using ZenroNex.Core;
using ZenroNex.Options;
using ZenroNex.Visual;

using ZenroNex.Browser;

using SokoSave.Core;
using SokoSave.Visual;


namespace SokoSave.Options
{
  public class BackgroundPane : OrientedSplitView, ZenroNex.Options.Pane
  {
    /// <summary>
    /// Used by get_extensions for the item cache filter; .zip sits beside the image types, and zip
    /// paths go through the classifier from get_classifiers.
    /// </summary>
    public static readonly string[] DEFAULT_EXTENSIONS = {
      ".bmp", ".gif", ".jpeg", ".jpg", ".png", ".zip"
    };

    private System.ComponentModel.IContainer components;

    protected override void Dispose(bool disposing) {
      if(disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      SuspendLayout();
      ResumeLayout(false);
    }

    #region Implementation...

    private static readonly string       PREF_ROOT_PANE        = "background";
    private static readonly string       HELP_SECTION          = "customization";

    private static readonly Color        BROWSER_BACK_COLOR    = SystemColors.Window;

    private static readonly string       FALLBACK_COLOR        = "White";
    /// <summary>
    /// Looked up once by name; it is the starting color and the color paired with any chosen image
    /// file.
    /// </summary>
    private static readonly NamedColor   fallback_color        = NamedColor.find(FALLBACK_COLOR);

    private BrowserView                  browser_view;

    private VirtualPath                  selected_image;
    private NamedColor                   selected_color;

    private string                       localized_text;

    public BackgroundPane()
    {
      // No image and the fallback color until load replaces them with the stored options.
      this.selected_image = null;
      this.selected_color = fallback_color;
      this.localized_text = new ResourceManagerJSON(typeof(BackgroundPane))["item"];

      InitializeComponent();

      SuspendLayout();

      browser_view = new BrowserView();
      browser_view.Dock = DockStyle.Fill;
      browser_view.item_selected += browser_item_selected;

      // The browser fills the primary side; the secondary side stays empty until activate supplies
      // the preview.
      primary_view    = browser_view;
      secondary_view  = null;
      is_split        = true;

      ResumeLayout();
    }

    private static ItemCache create_item_cache()
    {
      return new ItemCache(get_roots, get_classifiers(), get_filter());
    }

    /// <summary>
    /// Builds two top-level roots: an images folder grouping factory backgrounds (label formatted
    /// with the program name), the user's background folder and the browser's default roots, and a
    /// colors folder drawn on the window color.
    /// </summary>
    private static IEnumerable<Item> get_roots(Context c)
    {
      ResourceManagerJSON resources = new ResourceManagerJSON(typeof(BackgroundPane));

      List<Item> file_system_items = new List<Item>();

      file_system_items.Add(new NamedDirItem(
        String.Format(resources["folder.factory"], "SokoSave"),
        CoreOptions.path_backgrounds_factory,
        c
      ));

      file_system_items.Add(new NamedDirItem(
        resources["folder.user"],
        CoreOptions.path_backgrounds,
        c
      ));

      file_system_items.AddRange(BrowserView.get_default_roots(c));

      List<Item> all_roots = new List<Item>();

      all_roots.Add(new VirtualDirItem(
        resources["folder.images"],
        file_system_items
      ));

      all_roots.Add(new ColorDirItem(
        resources["folder.colors"],
        BROWSER_BACK_COLOR
      ));

      return all_roots;
    }

    private static IEnumerable<PathClassifier> get_classifiers()
    {
      return new PathClassifier[] {
        new ZipPathClassifier()
      };
    }

    private static Filter get_filter()
    {
      return new ExtensionFilter(get_extensions());
    }

    private static string[] get_extensions()
    {
      return DEFAULT_EXTENSIONS;
    }

    /// <summary>
    /// The fields are stored before the preview is touched, so a failed redraw still leaves the
    /// choice in place for save; the exception is logged and shown as a warning instead of
    /// propagating.
    /// </summary>
    private void set_background(VirtualPath image_path, NamedColor color)
    {
      this.selected_image = image_path;
      this.selected_color = color;

      try {
        (secondary_view as PuzzlePreview).view.set_background(image_path, color.color);
      } catch(Exception e) {
        Logger.report(e);

        ResourceManagerJSON resources = new ResourceManagerJSON(typeof(BackgroundPane));

        MessageBox.Show(
          resources["error.message"] + ": " + e.Message,
          resources["error.caption"],
          MessageBoxButtons.OK,
          MessageBoxIcon.Warning,
          MessageBoxDefaultButton.Button1
        );
      }
    }

    /// <summary>
    /// Items that are neither colors nor files leave the background unchanged.
    /// </summary>
    private void browser_item_selected(object sender, BrowserView.ItemArgs e)
    {
      if(e.item is ColorItem) {
        color_selected((ColorItem) e.item);
      } else if(e.item is FileItem) {
        file_selected((FileItem) e.item);
      }
    }

    private void color_selected(ColorItem item)
    {
      // A color choice clears the image, so only the color is saved.
      set_background(null, item.named_color);
    }

    private void file_selected(FileItem item)
    {
      // An image choice resets the color to the fallback.
      set_background(item.path, fallback_color);
    }

    private void select_background()
    {
      // Without an image, the color is wrapped in a color path so the browser can find and
      // highlight it among the color items.
      VirtualPath initial_path = this.selected_image != null
        ? this.selected_image
        : new ColorItem.ColorPath(selected_color)
      ;

      browser_view.select_path(initial_path);
    }

    #endregion

    #region ZenroNex.Options.Pane Members...

    public Control get_pane_control()
    {
      return this;
    }

    public string get_tag()
    {
      return "background";
    }

    public string get_text()
    {
      return localized_text;
    }

    public string get_help_section()
    {
      return HELP_SECTION;
    }

    public bool has_menu_items()
    {
      return true;
    }

    public MenuItem[] get_menu_items()
    {
      return new MenuItem[] {
        browser_view.new_refresh_item()
      };
    }

    public string validate(Context c)
    {
      return null;
    }

    public void load(Context c)
    {
      this.selected_image = VisualOptions.puzzle_background_image;
      this.selected_color = VisualOptions.puzzle_background_color;

      // Rebuilt on every load, so the roots are gathered afresh each time.
      browser_view.item_cache = create_item_cache();
    }

    public void save(Context c)
    {
      VisualOptions.puzzle_background_image = selected_image;
      VisualOptions.puzzle_background_color = selected_color;
    }

    public void activate(Context c)
    {
      // Without a prefix in the context pref_root is cleared; a prefix such as "options" gives
      // "options.background".
      string prefix = c.lookup<string>(OptionsDialog.PREF_ROOT_CONTEXT_KEY, null);

      this.pref_root = prefix == null
        ? null
        : prefix + '.' + PREF_ROOT_PANE
      ;

      PuzzlePreview preview = c.lookup<PuzzlePreview>(ContextTag.PUZZLE_PREVIEW);
      // The preview is shared between panes, so it must have no parent before becoming this pane's
      // secondary view.
      preview.assert_unparented();

      this.secondary_view = preview;

      // Only when nothing is selected, so returning to the pane keeps the user's current browser
      // position.
      if(browser_view.selected_item == null) {
        select_background();
      }

      browser_view.Focus();
    }

    public void deactivate(Context c)
    {
      // Detaching frees the shared preview for the next pane's activate.
      this.secondary_view = null;
    }

    #endregion
  }
}
