/*
 * Configures the generic browser dialog for choosing puzzles. It builds the adaptor with a preview
 * inspector and a details inspector, and a puzzle item cache rooted at the factory and user puzzle
 * folders plus the browser's default roots. A selection rule accepts only puzzle items. The cache
 * is activated when the form loads and deactivated after it closes, and choose returns the chosen
 * item's puzzle source or null.
 */
using System.Collections.Generic;
using ZenroNex.Core;
using ZenroNex.Browser;
using SokoSave.Core;

namespace SokoSave.PuzzleBrowser {
public class Dialog: BrowserDialog {
    // Help file.
    private static readonly string HELP_SECTION = "puzzles";
    // Defaults
    public static readonly string[] DEFAULT_EXTENSIONS = new string[] {
        ".xsb",
        ".hsb",
        ".tsb",
        ".sok",
        ".sokomaze",
        ".sokohex",
        ".sokotri",
        ".sokosave",
        ".skm",
        ".txt",
        ".zip"
    };
    // Extensions.
    public static string[] get_extensions() {
        return DEFAULT_EXTENSIONS;
    }
    // Data.
    private PuzzleItemCache item_cache;
    // Construct.
    public Dialog(): this (create_item_cache(new GameCache())) {}
    /// <summary>
    /// The item cache is activated on load and deactivated on close, so it must not be null by
    /// then; the parameterless constructor makes one over the saved games.
    /// </summary>
    public Dialog(PuzzleItemCache item_cache):
        base(create_adaptor(item_cache)) {
        this.item_cache = item_cache;
    }
    // Helper: Delegate adaptor behaviors to static members.
    private static Adaptor create_adaptor(PuzzleItemCache item_cache) {
        ResourceManagerJSON res =
            new ResourceManagerJSON(typeof(Dialog));
        // Filled by get_inspectors with the preview's tag, which becomes the default inspector.
        string tag_fallback;
        return new Adaptor {
            form_title
                = res["form.title"],
            preference_tag
                = "puzzle",
            allow_show_all
                = true,
            inspectors
                = get_inspectors(out tag_fallback),
            default_inspector_tag
                = tag_fallback,
            item_cache = item_cache,
            selection_validator
                = new Adaptor.SelectionValidator(valid_selection),
        };
    }
    // Lifecycle additions.
    protected override void OnLoad(System.EventArgs e) {
        // The cache is activated before the base load runs and deactivated only after the base
        // close, so it stays active across both.
        item_cache.activate();
        base.OnLoad(e);
    }
    protected override void OnClosed(System.EventArgs e) {
        base.OnClosed(e);
        item_cache.deactivate();
    }
    // Help.
    protected override string help_section() {
        return HELP_SECTION;
    }
    // Support.
    private static Inspector[] get_inspectors(out string fallback_tag) {
        Inspector preview = new PreviewInspector();
        Inspector details = new DetailsInspector();
        fallback_tag = preview.get_tag();
        return new Inspector[] { preview, details };
    }
    public static PuzzleItemCache create_item_cache(GameCache game_cache) {
        return new PuzzleItemCache(
            game_cache, new ItemCache.RootsRetriever(make_roots),
            get_default_classifiers(), get_default_filter());
    }
    public static PathClassifier[] get_default_classifiers() {
        return new PathClassifier[] {
            new ZipPathClassifier(), new PuzzlePathClassifier(),
        };
    }
    public static Filter get_default_filter() {
        return new ExtensionFilter(get_extensions());
    }
    private static IEnumerable<Item> make_roots(Context c) {
        ResourceManagerJSON res = new ResourceManagerJSON(typeof(Dialog));
        List<Item> roots = new List<Item>();
        // The factory folder's label has the product name formatted into its resource string. The
        // user folder comes second, and the browser's default roots follow.
        roots.Add(new NamedDirItem(
            System.String.Format(res["folder.factory"], "SokoSave"),
            CoreOptions.path_puzzles_factory, c));
        roots.Add(new NamedDirItem(
            res["folder.user"],
            CoreOptions.path_puzzles, c));
        roots.AddRange(BrowserView.get_default_roots(c));
        return roots;
    }
    // Behaviors.
    private static bool valid_selection(Item x) {
        return x != null && x is PuzzleItem;
    }
    public PuzzleSource choose() {
        return choose(null);
    }
    public PuzzleSource choose(VirtualPath preselect) {
        PuzzleSource source = null;
        // Anything base.choose returns that is not a puzzle item, including null, yields a null
        // source.
        PuzzleItem item = base.choose(preselect) as PuzzleItem;
        if (item != null)
            source = item.get_source();
        return source;
    }
}
}
