using System.IO;
using ZenroNex.Core;
using ZenroNex.Browser;
using SokoSave.Core;

namespace SokoSave.PuzzleBrowser {
/// <summary>
/// Turns files into collection or single-puzzle items, with the dispositions the game cache holds.
/// </summary>
public class PuzzlePathClassifier: PathClassifier {
    // Construct.
    public PuzzlePathClassifier() {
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
        // Dispositions are read for each file, so items built again after a purge or refresh
        // take what the game cache holds then.
        GameCache c = context.lookup(
            ContextTag.GAME_CACHE, (GameCache)null);
        System.Collections.Generic.Dictionary<string, PuzzleDisposition>
            dispositions = c.get_dispositions(dir);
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
