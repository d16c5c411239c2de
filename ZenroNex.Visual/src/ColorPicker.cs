/*
 * A modal dialog with OK and Cancel that fills its background with a ColorPalette. The static
 * prompt builds the picker, preselects a color, shows the dialog and then disposes the picker.
 */
using System.Collections.Generic;

using System.Windows.Forms;

namespace ZenroNex.Visual {
  public class ColorPicker : MobileForm {
    private ColorPalette palette;
    /// <summary>
    /// Opens with nothing preselected.
    /// </summary>
    public static NamedColor? prompt() {
      return prompt(null);
    }
    
    public static NamedColor? prompt(NamedColor? preselect) {
      using (ColorPicker picker = new ColorPicker()) {
        return picker.show_dialog(preselect);
      }
    }
    
    private ColorPicker() {
      Text = "Choose Color";
      create_palette();
    }
    
    /// <returns>OK, Cancel</returns>
    protected override IEnumerable<MenuItem> create_menu_items(Device.Orientation o) {
      return new List<MenuItem>() {
        new_ok_item(),
        new_cancel_item()
      };
    }
    
    private void create_palette() {
      palette = new ColorPalette();
      palette.Dock = DockStyle.Fill;
      background.Controls.Add(palette);
    }
    
    private NamedColor? show_dialog(NamedColor? preselect) {
      NamedColor? result = null;
      // The preselection is applied before showing. The palette's selection is read only when
      // show_dialog reports OK; otherwise the result is null.
      palette.selected = preselect;
      if (show_dialog()) {
        result = palette.selected;
      }
      
      return result;
    }
    
    protected override void OnKeyPress(KeyPressEventArgs e) {
      base.OnKeyPress(e);
    }
  }
}
