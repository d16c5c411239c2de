/*
 * Shows a read-only text pane listing a puzzle's name, location, author, contact, website and
 * description, followed by its remaining metadata lines. The text box is created on the first
 * request for the pane and inspect writes into it, so get_pane_control must have run before
 * inspect. Any item that is not a puzzle item clears the text.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ZenroNex.Core;
using ZenroNex.Browser;
using ZenroNex.Visual;
using SokoSave.Core;
using SokoSave.Visual;
using SokoSave.PuzzleBrowser.Properties;

namespace SokoSave.PuzzleBrowser {
public class DetailsInspector: Inspector {
    // Statics.
    private static readonly string NL = "\r\n";
    // Data.
    private TextBox text;
    // Res access.
    private CacheVar<ResourceManagerJSON> res =
        new CacheVar<ResourceManagerJSON>(
            delegate () {
                return new ResourceManagerJSON(typeof(DetailsInspector));
            });
    // Control access.
    public Control get_pane_control() {
        if (text == null) {
            text = new TextBox();
            text.WordWrap = true;
            text.ReadOnly = true;
            text.Multiline = true;
            text.BorderStyle = BorderStyle.FixedSingle;
            text.ScrollBars = ScrollBars.Vertical;
        }
        return text;
    }
    // Text access.
    public string get_tag() {
        return "details";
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
        string s = "";
        PuzzleItem pi = item as PuzzleItem;
        if (pi != null) {
            PuzzleSource ps = pi.get_source();
            StringBuilder sb = new StringBuilder();
            emit_detail(sb, res.value["detail.name"],
                ps.name);
            emit_detail(sb, res.value["detail.location"],
                CoreOptions.path_expander.collapse(ps.path.full_name));
            emit_detail(sb, res.value["detail.author"],
                ps.author);
            emit_detail(sb, res.value["detail.contact"],
                ps.contact);
            emit_detail(sb, res.value["detail.website"],
                ps.website);
            emit_detail(sb, res.value["detail.description"],
                ps.description);
            // Passing true starts the metadata on a new paragraph, so a blank line separates it
            // from the labelled details above.
            if (ps.meta_data_sans_properties != null)
                emit_lines(sb, true, ps.meta_data_sans_properties);
            s = sb.ToString();
        }
        text.Text = s;
    }
    // Formatting.
    private static void emit_detail(
        StringBuilder s, string key, string value) {
        // A detail with a null or empty value is left out entirely rather than shown with an empty
        // label.
        if (!System.String.IsNullOrEmpty(value)) {
            emit_lines(s, false, key + ": " + value);
        }
    }
    /// <summary>
    /// Each line is trimmed. A line that is empty after trimming is not written; it only sets the
    /// paragraph flag, so the next non-empty line gets one blank line before it, and runs of blank
    /// lines collapse into one. Example: existing text "X", then lines "a", "", "", "b" give
    /// "X\r\na\r\n\r\nb".
    /// </summary>
    private static void emit_lines(
        StringBuilder s, bool new_paragraph, params string[] lines) {
        foreach (string line in lines) {
            string x = line.Trim();
            if (System.String.IsNullOrEmpty(x)) {
                new_paragraph = true;
            } else {
                if (new_paragraph) {
                    emit_newline(s);
                    new_paragraph = false;
                }
                emit_line(s, x);
            }
        }
    }
    private static void emit_line(StringBuilder s, string x) {
        emit_newline(s);
        s.Append(x);
    }
    /// <summary>
    /// No separator is written into an empty builder, so the text never starts with a line break.
    /// </summary>
    private static void emit_newline(StringBuilder s) {
        if (s.Length > 0)
            s.Append(NL);
    }
}
}
