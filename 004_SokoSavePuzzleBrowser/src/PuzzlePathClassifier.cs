using System.IO;
using ZenroNex.Core;
using ZenroNex.Browser;
using SokoSave.Core;

namespace SokoSave.PuzzleBrowser {
/// <summary>
/// Turns files into collection or single-puzzle items, keeping one directory's dispositions cached.
/// </summary>
public class PuzzlePathClassifier: PathClassifier {
    // Data.
    private string dispositions_cache_path;
    private System.Collections.Generic.Dictionary<string, PuzzleDisposition>
        dispositions;
    // Construct.
    public PuzzlePathClassifier() {
        dispositions_cache_path = null;
        dispositions = null;
    }
    // Classification.
    public Item classify(RewindStream s, VirtualPath path, Context c) {
        Item item = null;
        PuzzleClassifier.Type type =
            PuzzleClassifier.classify(new Input(s));
        // The stream must be rewound after sniffing so the puzzle loader reads from the start.
        s.rewind();
        try {
            switch (type) {
            case PuzzleClassifier.Type.COLLECTION:
                item = new CollectionItem(path, c);
                break;
            case PuzzleClassifier.Type.SINGLE:
                item = new PuzzleItem(
                    path, s, lookup_disposition(path, c));
                break;
            default:
                item = null;
                break;
            }
        } catch (PuzzleException e) {
            Logger.report(e);
            item = null;
        }
        return item;
    }
    private PuzzleDisposition lookup_disposition(
        VirtualPath path, Context context) {
        string name = path.full_name;
        string dir = Path.GetDirectoryName(name);
        // Dispositions are reloaded only when the directory changes, so listing one folder costs a
        // single cache query.
        if (!System.String.Equals(dir, dispositions_cache_path)) {
            GameCache c = context.lookup(
                ContextTag.GAME_CACHE, (GameCache)null);
            dispositions = c.get_dispositions(dir);
            dispositions_cache_path = dir;
        }
        PuzzleDisposition disposition;
        // Puzzles missing from the cache count as untouched.
        if (dispositions == null ||
            !dispositions.TryGetValue(name, out disposition)) {
            disposition = PuzzleDisposition.NONE;
        }
        return disposition;
    }
}
}
