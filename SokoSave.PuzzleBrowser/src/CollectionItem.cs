/*
 * Lazily loads a puzzle archive into puzzle items tagged with the disposition the game cache
 * records for each puzzle. The first enumeration triggers the load, purge drops the list so the
 * next enumeration reloads it, and is_cached reports whether a list is currently held.
 */
using System.Collections;
using System.Collections.Generic;
using ZenroNex.Core;
using ZenroNex.Browser;
using ZenroNex.Visual;
using SokoSave.Core;

namespace SokoSave.PuzzleBrowser {
public class CollectionItem: EnumerableItem {
    // Data.
    private VirtualPath path;
    private Context context;
    private List<Item> items;
    // Construct.
    public CollectionItem(VirtualPath p, Context c) {
        path = p;
        context = c;
        items = null;
    }
    // Item list interface.
    private List<Item> get_items() {
        // A null list means "not loaded yet". The list is created before loading, so an archive
        // that yields no sources still leaves an empty list cached until purge.
        if (items == null) {
            items = new List<Item>();
            PuzzleSource[] sources = 
                PuzzleLoader.load_puzzle_archive(new Input(path), path);
            if (sources != null) {
                GameCache cache = context.lookup<GameCache>(
                    ContextTag.GAME_CACHE, null);
                // Dispositions are fetched once for the whole collection by its own full name,
                // then looked up per puzzle by the puzzle's full name; a puzzle missing from the
                // map, or a null map, gets NONE.
                Dictionary<string, PuzzleDisposition> dispositions =
                    cache.get_dispositions(path.full_name);
                foreach (PuzzleSource source in sources) {
                    PuzzleDisposition d;
                    if (dispositions == null ||
                        !dispositions.TryGetValue(source.path.full_name, out d)) {
                        d = PuzzleDisposition.NONE;
                    }
                    items.Add(new PuzzleItem(source, d));
                }
            }
        }
        return items;
    }
    // Browser item interface.
    public VirtualPath get_path() {
        return path;
    }
    public string get_display_name() {
        return path.name;
    }
    public int get_icon(TaggedImageList list) {
        return TaggedImageList.lookup_folder(list, false, false);
    }
    // Cache interface.
    public bool is_cached() {
        return items != null;
    }
    public void purge() {
        items = null;
    }
    // Item list interface.
    public IEnumerator<Item> GetEnumerator() {
        return get_items().GetEnumerator();
    }
    IEnumerator IEnumerable.GetEnumerator() {
        return get_items().GetEnumerator();
    }
}
}
