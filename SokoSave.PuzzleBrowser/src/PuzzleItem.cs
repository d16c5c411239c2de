/*
 * Represents one puzzle in the browser by holding its source and a disposition that selects its
 * icon. It is built either from an already loaded source or by loading a stream that must contain
 * exactly one puzzle; an empty archive or a multi-puzzle archive throws a localized exception. The
 * disposition can be changed later. For the icon, the image list gets a tag plus a delegate that
 * loads the matching resource image.
 */
using System.IO;
using ZenroNex.Browser;
using ZenroNex.Core;
using SokoSave.Core;

namespace SokoSave.PuzzleBrowser {
public class PuzzleItem: Item {
    // Data.
    private PuzzleSource source;
    private PuzzleDisposition disposition;
    // Exceptions.
    public class PuzzleMissingException: PuzzleException {
        public PuzzleMissingException(VirtualPath path):
            base(path, localize("error.empty")) {
        }
    }
    public class PuzzleCollectionException: PuzzleException {
        public PuzzleCollectionException(VirtualPath path):
            base(path, localize("error.multiple")) {
        }
    }
    // Images.
    private static readonly string IMAGE_DISPOSITION_NONE_TAG =
        "@puzzle_disposition_none";
    private static readonly string IMAGE_DISPOSITION_TOUCHED_TAG =
        "@puzzle_disposition_touched";
    private static readonly string IMAGE_DISPOSITION_SOLVED_TAG =
        "@puzzle_disposition_solved";
    // Construction.
    public PuzzleItem(PuzzleSource x, PuzzleDisposition d) {
        source = x;
        disposition = d;
    }
    public PuzzleItem(VirtualPath x, Stream s, PuzzleDisposition d) {
        // The using block disposes the input on every path, including the throws below.
        using (Input input = new Input(s)) {
            PuzzleSource[] sources = PuzzleLoader.load_puzzle_archive(input, x);
            // A null result is treated the same as an empty archive.
            if (sources == null || sources.Length == 0) {
                throw new PuzzleMissingException(x);
            } else if (sources.Length > 1) {
                throw new PuzzleCollectionException(x);
            } else {
                source = sources[0];
                disposition = d;
            }
        }
    }
    // Source access.
    public PuzzleSource get_source() {
        return source;
    }
    // Disposition access.
    public PuzzleDisposition get_disposition() {
        return disposition;
    }
    public void set_disposition(PuzzleDisposition x) {
        disposition = x;
    }
    // Conversion support.
    public static implicit operator PuzzleSource(PuzzleItem x) {
        // Converting a null item gives a null source instead of throwing.
        return x == null ? null : x.get_source();
    }
    // Browser item interface.
    public VirtualPath get_path() {
        return source.path;
    }
    public string get_display_name() {
        return source.name;
    }
    public int get_icon(TaggedImageList images) {
        // Tag and image name come from the same disposition; for example, TOUCHED maps to tag
        // "@puzzle_disposition_touched" and resource "puzzletouched".
        return images.lookup(
            disposition_image_tag(disposition),
            delegate () {
                return ZenroNex.Visual.ImageUtilDPIAware.load_image(
                    disposition_image_name(disposition),
                    SokoSave.PuzzleBrowser.Properties.Resources.ResourceManager);
            });
    }
    private static string disposition_image_tag(PuzzleDisposition x) {
        switch (x) {
        case PuzzleDisposition.TOUCHED:
            return IMAGE_DISPOSITION_TOUCHED_TAG;
        case PuzzleDisposition.SOLVED:
            return IMAGE_DISPOSITION_SOLVED_TAG;
        // Any other disposition, including NONE, uses the plain puzzle tag.
        default:
            return IMAGE_DISPOSITION_NONE_TAG;
        }
    }
    private static string disposition_image_name(PuzzleDisposition x) {
        switch (x) {
        case PuzzleDisposition.TOUCHED:
            return "puzzletouched";
        case PuzzleDisposition.SOLVED:
            return "puzzlesolved";
        default:
            return "puzzle";
        }
    }
    // Support.
    private static string localize(string error) {
        // Builds a new resource manager for each message and looks the text up by the error key.
        return
            new ResourceManagerJSON(typeof(PuzzleItem))[error];
    }
}
}
