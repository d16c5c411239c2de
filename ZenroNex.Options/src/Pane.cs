/*
 * Sets what the dialog needs from each pane: control, tag, title, help, optional menu items and
 * context-based load, validate, save and activation.
 */
using System;
using System.Windows.Forms;
using ZenroNex.Core;

namespace ZenroNex.Options {
    public interface Pane {
         Control get_pane_control();
         String get_tag();
         String get_text();
         String get_help_section();
         Boolean has_menu_items();
         MenuItem[] get_menu_items();
         void load(Context c);
         void save(Context c);
         String validate(Context c);
         void activate(Context c);
         void deactivate(Context c);
    }
}
