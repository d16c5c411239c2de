/*
 * Renders the selected puzzle in a puzzle control carrying a bold watermark text overlay anchored
 * top left. The control is built on the first request for the pane, so inspect depends on
 * get_pane_control having run first. A puzzle that fails to load is logged and leaves the view
 * empty.
 */
using System.Drawing;
using System.Windows.Forms;
using ZenroNex.Core;
using ZenroNex.Browser;
using ZenroNex.Visual;
using SokoSave.Core;
using SokoSave.Visual;
using SokoSave.PuzzleBrowser.Properties;

namespace SokoSave.PuzzleBrowser {
public class PreviewInspector: Inspector {
    private const float WATERMARK_FONT_SIZE = 10;
    // Data.
    private SokoSave.Visual.PuzzleControl puzzle_control;
    // Res access.
    private CacheVar<ResourceManagerJSON> res =
        new CacheVar<ResourceManagerJSON>(
            delegate () {
                return new ResourceManagerJSON(typeof(PreviewInspector));
            });
    // Control access.
    public Control get_pane_control() {
        if (puzzle_control == null) {
            puzzle_control = new SokoSave.Visual.PuzzleControl();
            // The view starts with no puzzle and no background image, so it stays blank until
            // inspect sets a puzzle.
            puzzle_control.view.puzzle = null;
            puzzle_control.view.background_image = null;
            Font font = new Font(
                FontFamily.GenericSansSerif,
                WATERMARK_FONT_SIZE, FontStyle.Bold);
            Overlay overlay = new MaskedTextOverlay(
                font, puzzle_control.view.ForeColor, 
                HorizontalAlignment.Left, res.value["watermark"],
                MaskInfo.outline_masks(puzzle_control.view.BackColor));
            puzzle_control.view.add_overlay(
                overlay, AnchorStyles.Top | AnchorStyles.Left);
        }
        return puzzle_control;
    }
    // Text access.
    public string get_tag() {
        return "preview";
    }
    public string get_text() {
        return res.value["item"];
    }
    // Image access.
    public Image get_toolbar_icon() {
        return ImageUtilDPIAware.load_image(get_tag(), SokoSave.PuzzleBrowser.Properties.Resources.ResourceManager);
    }
    // Behaviors.
    public void inspect(Item item) {
        try {
            PuzzleItem pi = item as PuzzleItem;
            puzzle_control.view.puzzle =
                pi == null ? null : new Puzzle(pi);
        } catch (PuzzleException e) {
            Logger.report(e);
            puzzle_control.view.puzzle = null;
        }
    }
}
}
