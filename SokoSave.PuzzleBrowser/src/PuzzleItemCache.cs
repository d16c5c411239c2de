/*
 * Extends the browser item cache for puzzles. It places the game cache into the shared context, so
 * items built with that context can read dispositions, and it answers lookups of puzzles, their
 * dispositions and their solved or unsolved neighbours. Activation is counted: only the outermost
 * activation compares the current user puzzle folder with the one last seen, and purges all cached
 * items if it changed. Each lookup wraps its base call in an activation, so that check also runs
 * outside the dialog.
 */
using System.Collections.Generic;
using ZenroNex.Core;
using ZenroNex.Browser;
using SokoSave.Core;

namespace SokoSave.PuzzleBrowser {
public class PuzzleItemCache: ItemCache {
    // State.
    public enum SiblingState {
        NOT_FOUND, FOUND, FOUND_UNSOLVED,
    };
    // Activation.
    private int activation_depth;
    // Data.
    private string puzzle_path_user;
    // Construct.
    public PuzzleItemCache(
        GameCache game_cache, RootsRetriever roots_retriever,
        IEnumerable<PathClassifier> classifiers, Filter filter):
        base(roots_retriever, classifiers, filter) {
        activation_depth = 0;
        puzzle_path_user = CoreOptions.path_puzzles;
        // Stored under the tag that the classifier and collection items look up.
        context.Add(ContextTag.GAME_CACHE, game_cache);
    }
    // Activation.
    public void activate() {
        // Post-increment means only the call that moves the depth from 0 to 1 validates. For
        // example, a dialog load sets the depth to 1, and a find inside it goes to 2 and back to 1
        // without re-checking.
        if (activation_depth++ == 0)
            validate_cached_state();
    }
    public void deactivate() {
        --activation_depth;
    }
    private void validate_cached_state() {
        string s = CoreOptions.path_puzzles;
        if (!System.String.Equals(
            s, puzzle_path_user, System.StringComparison.InvariantCultureIgnoreCase)) {
            purge();
            puzzle_path_user = s;
        }
    }
    // Item lookup.
    public PuzzleSource find_puzzle(VirtualPath p) {
        PuzzleItem item = find(p) as PuzzleItem;
        return item == null ? null : item.get_source();
    }
    public new Item find(VirtualPath p) {
        activate();
        try {
            return base.find(p);
        } finally {
            deactivate();
        }
    }
    public new System.Collections.Generic.IEnumerator<Item>
        siblings_forward(VirtualPath p) {
        activate();
        try {
            return base.siblings_forward(p);
        } finally {
            deactivate();
        }
    }
    public new System.Collections.Generic.IEnumerator<Item>
        siblings_backward(VirtualPath p) {
        activate();
        try {
            return base.siblings_backward(p);
        } finally {
            deactivate();
        }
    }
    public PuzzleItem sibling_previous(VirtualPath p, bool unsolved) {
        return sibling_find(p, false, unsolved);
    }
    public PuzzleItem sibling_next(VirtualPath p, bool unsolved) {
        return sibling_find(p, true, unsolved);
    }
    /// <summary>
    /// Returns the first puzzle item in the chosen direction, or, when unsolved is set, the first
    /// one not SOLVED. Non-puzzle items are skipped. Null means nothing matched or no enumerator
    /// was returned.
    /// </summary>
    private PuzzleItem sibling_find(VirtualPath p, bool forward, bool unsolved) {
        using (var e = forward ? 
            siblings_forward(p) : siblings_backward(p)) {
            if (e != null)
                while (e.MoveNext()) {
                    PuzzleItem item = e.Current as PuzzleItem;
                    if (item != null)
                        if (!unsolved ||
                            item.get_disposition() !=
                            PuzzleDisposition.SOLVED)
                            return item;
                }
        }
        return null;
    }
    /// <summary>
    /// Stops at the first unsolved puzzle with FOUND_UNSOLVED. It returns FOUND if only solved
    /// puzzles lie that way and NOT_FOUND if there are none. Example: siblings SOLVED then TOUCHED
    /// give FOUND, then FOUND_UNSOLVED at the second.
    /// </summary>
    public SiblingState check_siblings(VirtualPath path, bool forward) {
        SiblingState s = SiblingState.NOT_FOUND;
        using (var e = forward ? 
            siblings_forward(path) : siblings_backward(path)) {
            if (e != null)
                while (e.MoveNext()) {
                    PuzzleItem item = e.Current as PuzzleItem;
                    if (item != null) {
                        s = SiblingState.FOUND;
                        if (item.get_disposition()
                            != PuzzleDisposition.SOLVED) {
                            s = SiblingState.FOUND_UNSOLVED;
                            break;
                        }
                    }
                }
        }
        return s;
    }
    // Disposition access.
    public PuzzleDisposition get_puzzle_disposition(VirtualPath p) {
        PuzzleItem item = find(p) as PuzzleItem;
        // A path that does not resolve to a puzzle item reads as NONE.
        return item == null ?
            PuzzleDisposition.NONE :
            item.get_disposition();
    }
    public void set_puzzle_disposition(VirtualPath p, PuzzleDisposition d) {
        PuzzleItem item = find(p) as PuzzleItem;
        // Paths that do not resolve to a puzzle item are ignored; only the item held in memory
        // changes, not the game cache.
        if (item != null)
            item.set_disposition(d);
    }
}
}
