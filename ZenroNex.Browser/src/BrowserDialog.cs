/*
 * Shows a modal chooser with a BrowserView of items beside an optional inspector pane in a split
 * view, and returns the selected item when the user confirms. An Adaptor configures it: title,
 * preference tag, item cache, selection validator, icon precacher, inspectors and whether the
 * show-all toggle appears. The constructor builds the browser view and the hidden inspector panes.
 * On first load the dialog restores the saved inspector and show-all settings, attaches the item
 * cache and applies the preselected path. Selection changes, menu items, toolbar toggles and keys
 * all lead into activate_inspector, refresh_inspector and refresh_controls, which keep the pane,
 * menu checks, toolbar states and OK/Open enablement in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ZenroNex.Core;
using ZenroNex.Visual;

namespace ZenroNex.Browser {

public class BrowserDialog : MobileForm {

   public Item choose()
      {
      return choose(null);
      }

   /// <summary>
   /// The preselected path is only stored here; OnLoad applies it. If show_dialog returns false,
   /// the result is null, otherwise it is whatever the browser view has selected when the dialog
   /// closes.
   /// </summary>
   public Item choose(VirtualPath preselect)
      {
      this.preselect = preselect;
      return show_dialog() ? browser_view.selected_item : null;
      }

   /// <summary>
   /// Supplies an Adaptor that sets only the default item cache, so form_title and preference_tag
   /// fall back to their defaults whenever those Adaptor fields are null.
   /// </summary>
   public BrowserDialog()
      : this(new Adaptor { item_cache = BrowserView.get_default_item_cache() })
      {
      }

   public BrowserDialog(Adaptor adaptor)
      {
      // Must come first: form_title and preference_tag, called just below, both read the adaptor.
      this.adaptor = adaptor;
      SuspendLayout();

      Text = form_title();

      // Menus and toolbar are built later by the create_* overrides, and the refresh helpers skip
      // them while these fields are still null.
      active_inspector = null;
      main_show_all_item = null;
      inspector_menu_items = null;
      toolbar_buttons = null;

      populated = false;

      split_view = new OrientedSplitView();
      split_view.Dock = DockStyle.Fill;
      // Gives each kind of dialog its own split-view preference root; for example, the tag
      // "directory" gives "browser.directory".
      split_view.pref_root = PREF_ROOT + preference_tag();
      // Starts with only the browser showing; activate_inspector turns the split on when an
      // inspector becomes active.
      split_view.is_split = false;
      background.Controls.Add(split_view);
      install_browser_view();
      install_inspectors();

      ResumeLayout();
      }

   /// <summary>
   /// Builds keys as root, tag, dot, name; for example, pref_key("show_all") with the tag "generic"
   /// gives "browser.generic.show_all".
   /// </summary>
   protected string pref_key(string name)
      {
      return PREF_ROOT + preference_tag() + '.' + name;
      }

   protected override void OnLoad(EventArgs e)
      {
      base.OnLoad(e);
      invoke_slow(delegate
         {

         // populate_root sets populated, so only the first load restores preferences and attaches
         // the cache; later loads only re-apply a preselection.
         if (!populated)
            {
            // When the adaptor names no default, the fallback "none" makes find_inspector return
            // null unless some inspector uses that tag, so no pane opens.
            string inspector_tag = adaptor.default_inspector_tag != null ? adaptor.default_inspector_tag : PREF_INSPECTOR_NONE;
            activate_inspector(find_inspector(Preferences.user.get_string(pref_key(PREF_INSPECTOR), inspector_tag)));
            // Filtering is set on the cache before populate_root hands the cache to the view.
            set_show_all(Preferences.user.get_bool(pref_key(PREF_SHOW_ALL), false));

            populate_root();
            // The path can be selected only after the view has its item cache.
            if (preselect != null)
               browser_view.select_path(preselect);
            refresh_inspector(browser_view.selected_item);

            refresh_controls();
            }
         else
            {
            if (preselect != null)
               {
               browser_view.select_path(preselect);
               refresh_inspector(browser_view.selected_item);
               refresh_controls();
               }
            }
         });
      }

   protected override void OnActivated(EventArgs e)
      {
      base.OnActivated(e);
      // Keeps keyboard focus on the browser so that Return and Escape reach browser_key_press.
      browser_view.Focus();
      }

   private string form_title()
      {
      return adaptor.form_title != null ? adaptor.form_title : res.value["form.title"];
      }

   private string preference_tag()
      {
      return adaptor.preference_tag != null ? adaptor.preference_tag : "generic";
      }

   /// <summary>
   /// Gives the adaptor's precacher the view's image list, so it can add icons before they are
   /// needed; without a precacher this does nothing.
   /// </summary>
   private void precache_item_icons(object sender, BrowserView.ImageArgs e)
      {
      if (adaptor.item_icons_precacher != null)
         adaptor.item_icons_precacher(e.image_list);
      }

   /// <summary>
   /// A null item is never valid. An adaptor validator replaces the default rule completely.
   /// Otherwise any item that is not an EnumerableItem is accepted, so containers can be browsed
   /// into but not chosen.
   /// </summary>
   private bool valid_selection(Item x)
      {
      if (x == null)
         return false;
      if (adaptor.selection_validator != null)
         return adaptor.selection_validator(x);
      return !(x is EnumerableItem);
      }

   /// <summary>
   /// Builds the menu in this order: OK, Cancel, then the inspector toggles and show-all when
   /// present, then refresh. The OK item is kept so refresh_controls can update it.
   /// </summary>
   protected override IEnumerable<MenuItem> create_menu_items(Device.Orientation o)
      {
      List<MenuItem> L = new List<MenuItem>();
      L.Add(main_ok_item = new_ok_item());
      refresh_ok_item(main_ok_item);
      L.Add(new_cancel_item());
      L.Add(new_separator());

      inspector_menu_items = create_inspector_menu_items();
      if (!ListUtil.is_empty(inspector_menu_items))
         {
         L.AddRange(inspector_menu_items);
         L.Add(new_separator());
         refresh_inspector_menu_items();
         }

      if (adaptor.allow_show_all)
         {
         main_show_all_item = new_menu_item(res.value["item.showallfiles"], show_all_click);
         L.Add(main_show_all_item);
         refresh_show_all_item();
         }

      L.Add(browser_view.new_refresh_item());
      return L;
      }

   /// <summary>
   /// Returns null when there are no inspectors. Otherwise it makes one item per inspector at the
   /// same index, and inspector_selector and refresh_inspector_menu_items depend on that index
   /// match.
   /// </summary>
   private MenuItem[] create_inspector_menu_items()
      {
      MenuItem[] L = null;
      if (adaptor.inspectors != null)
         {
         L = new MenuItem[adaptor.inspectors.Length];
         for (int i = 0; i < adaptor.inspectors.Length; i++)
            L[i] = new_menu_item(inspector_menu_text(adaptor.inspectors[i]), inspector_selector(i));
         }
      return L;
      }

   protected override IEnumerable<ToolBarButton> create_toolbar_buttons(Device.Orientation o, out ImageList images)
      {
      toolbar_buttons = null;
      images = null;
      // Builds no toolbar at all when there are no inspectors; in that case both the buttons and
      // the images stay null.
      if (adaptor.inspectors != null && adaptor.inspectors.Length > 0)
         {
         toolbar_buttons = new ToolBarButton[adaptor.inspectors.Length];
         images = new ImageList();
         for (int i = 0; i < adaptor.inspectors.Length; i++)
            {
            Inspector x = adaptor.inspectors[i];
            Image image = x.get_toolbar_icon();
            // The first icon sets the ImageSize of the whole list.
            if (images.Images.Count == 0)
               images.ImageSize = image.Size;
            images.Images.Add(image);

            ToolBarButton b = new ToolBarButton();
            b.ImageIndex = images.Images.Count - 1;
            b.Pushed = false;
            b.Style = ToolBarButtonStyle.ToggleButton;
            // The Tag maps the button back to its inspector for toolbar_click and
            // refresh_toolbar_buttons.
            b.Tag = x;
            b.ToolTipText = inspector_tooltip_text(x);
            toolbar_buttons[i] = b;
            }

         refresh_toolbar_buttons();
         }
      return toolbar_buttons;
      }

   /// <summary>
   /// Captures the index. Clicking an item that is already checked deactivates its inspector by
   /// passing null; clicking an unchecked item activates that inspector.
   /// </summary>
   private EventHandler inspector_selector(int i)
      {
      return delegate
         {
         Inspector x = inspector_menu_items[i].Checked ? null : adaptor.inspectors[i];
         activate_inspector(x);
         };
      }

   /// <summary>
   /// Every pane is added hidden, with its inspector as Tag, so activate_inspector can show only
   /// the matching one. The panel becomes the secondary view even when there are no inspectors.
   /// </summary>
   private void install_inspectors()
      {
      inspector_panel = create_inspector_panel();
      split_view.secondary_view = inspector_panel;
      if (adaptor.inspectors != null)
         {
         foreach (Inspector x in adaptor.inspectors)
            {
            Control c = x.get_pane_control();
            c.Dock = DockStyle.Fill;
            c.Tag = x;
            c.Visible = false;
            inspector_panel.Controls.Add(c);
            }
         }
      }

   private Panel create_inspector_panel()
      {
      Panel c = new Panel();
      c.Dock = DockStyle.Fill;
      return c;
      }

   private string inspector_menu_text(Inspector x)
      {
      return string.Format(res.value["item.showinspector"], x.get_text());
      }

   private string inspector_tooltip_text(Inspector x)
      {
      // Removes the ampersand mnemonic markers, so "&Details" becomes "Details".
      return x.get_text().Replace("&", "");
      }

   private void install_browser_view()
      {
      browser_view = create_browser_view();
      split_view.primary_view = browser_view;
      }

   private BrowserView create_browser_view()
      {
      BrowserView c = new BrowserView();
      c.Dock = DockStyle.Fill;
      c.image_precache += precache_item_icons;
      c.item_selected += item_selected;
      c.KeyPress += browser_key_press;
      c.LostFocus += browser_lost_focus;
      c.ContextMenu = create_context_menu();
      return c;
      }

   private ContextMenu create_context_menu()
      {
      ContextMenu c = new ContextMenu();
      c.MenuItems.Add(context_open_item = new_menu_item(res.value["item.open"], done_click));
      c.MenuItems.Add(new_cancel_item());
      return c;
      }

   /// <summary>
   /// While the dialog is active, focus is pulled back to the browser view whenever the view loses
   /// it.
   /// </summary>
   private void browser_lost_focus(object sender, EventArgs e)
      {
      if (is_active)
         browser_view.Focus();
      }

   /// <summary>
   /// Showing everything means turning the cache's filter off, so the flag is inverted.
   /// </summary>
   private void set_show_all(bool show_all)
      {
      adaptor.item_cache.set_filtered(!show_all);
      refresh_show_all_item();
      }

   private void refresh_show_all_item()
      {
      if (main_show_all_item != null)
         main_show_all_item.Checked = !adaptor.item_cache.is_filtered();
      }

   protected void populate_root()
      {
      browser_view.item_cache = adaptor.item_cache;
      populated = true;
      }

   private void item_selected(object sender, BrowserView.ItemArgs e)
      {
      item_selected(e.item);
      }

   private void item_selected(Item x)
      {
      refresh_inspector(x);
      refresh_controls();
      }

   private void show_all_click(object sender, EventArgs e)
      {
      // A cache that is filtered now means the user is switching to show all; the new state is
      // saved, applied and given to the view again.
      bool show_all = adaptor.item_cache.is_filtered();
      Preferences.user.set_bool(pref_key(PREF_SHOW_ALL), show_all);
      set_show_all(show_all);
      populate_root();
      // Passing null clears the inspector and refreshes the controls, as if nothing were selected.
      item_selected(null);
      }

   private void browser_key_press(object sender, KeyPressEventArgs e)
      {
      // The character is read as a key code: '\r' (13) is Keys.Return and 27 is Keys.Escape.
      // Return closes the dialog only on a valid selection, and otherwise is left unhandled.
      switch ((Keys)e.KeyChar)
         {
         case Keys.Return:
            {
            if (valid_selection(browser_view.selected_item))
               {
               dismiss(DialogResult.OK);
               e.Handled = true;
               }
            break;
            }

         case Keys.Escape:
            {
            dismiss(DialogResult.Cancel);
            break;
            }
         }
      }

   // In the toolbar, inspectors are modelled as toggle buttons, i.e., as buttons
   // that are either pushed or not pushed (as opposed to non-toggle buttons that
   // have no pushed-state). In particular, the pushed-state mirrors
   // the inspector's active-state.
   //
   // Note that this method will be registered and called only when there
   // are inspectors, since toggle buttons will be installed only when there
   // are inspectors. Even so, we defend against an unexpected callback.
   protected override void toolbar_click(object sender, ToolBarButtonClickEventArgs e)
      {
      Inspector x = e.Button.Pushed ? e.Button.Tag as Inspector : null;
      activate_inspector(x);
      }

   /// <summary>
   /// Compares tags with ordinal, case-sensitive string equality and returns the first match. It
   /// returns null if nothing matches or there are no inspectors.
   /// </summary>
   private Inspector find_inspector(string tag)
      {
      if (adaptor.inspectors != null)
         {
         foreach (Inspector x in adaptor.inspectors)
            {
            if (tag == x.get_tag())
               return x;
            }
         }
      return null;
      }

   /// <summary>
   /// Does nothing if the inspector is already active. Otherwise the old inspector is cleared
   /// through inspect(null) before the new one is recorded. The refreshes run after the assignment
   /// so the toolbar and menu reflect the new inspector, and it is given the current selection. The
   /// choice is then saved as the inspector's tag or "none".
   /// </summary>
   private void activate_inspector(Inspector x)
      {
      if (!ReferenceEquals(x, active_inspector))
         {
         deactivate_inspector();
         active_inspector = x;
         SuspendLayout();
         split_view.is_split = (x != null);
         foreach (Control c in inspector_panel.Controls)
            c.Visible = (x == c.Tag);
         ResumeLayout();
         refresh_toolbar_buttons();
         refresh_inspector_menu_items();
         refresh_inspector(browser_view.selected_item);
         Preferences.user.set_string(pref_key(PREF_INSPECTOR), x != null ? x.get_tag() : PREF_INSPECTOR_NONE);
         }
      }

   private void deactivate_inspector()
      {
      if (active_inspector != null)
         {
         active_inspector.inspect(null);
         active_inspector = null;
         }
      }

   private void refresh_toolbar_buttons()
      {
      if (toolbar_buttons != null)
         {
         foreach (ToolBarButton b in toolbar_buttons)
            b.Pushed = (active_inspector == b.Tag);
         }
      }

   /// <summary>
   /// Relies on the menu items having been built one per inspector, in the order of
   /// adaptor.inspectors.
   /// </summary>
   private void refresh_inspector_menu_items()
      {
      if (inspector_menu_items != null)
         {
         for (int i = 0; i < adaptor.inspectors.Length; i++)
            inspector_menu_items[i].Checked = (active_inspector == adaptor.inspectors[i]);
         }
      }

   private void refresh_controls()
      {
      refresh_ok_item(main_ok_item);
      // The context menu's Open item is created in the constructor, so it can be enabled here on
      // every selection change.
      context_open_item.Enabled = valid_state();
      }

   private void refresh_inspector(Item x)
      {
      if (active_inspector != null)
         active_inspector.inspect(x);
      }

   /// <summary>
   /// Validity depends only on the current selection.
   /// </summary>
   protected override bool valid_state()
      {
      return valid_selection(browser_view.selected_item);
      }

   private static readonly string PREF_ROOT           = "browser."; // and preference_tag()
   private static readonly string PREF_INSPECTOR      = "inspector";
   private static readonly string PREF_INSPECTOR_NONE = "none";
   private static readonly string PREF_SHOW_ALL       = "show_all";

   private Adaptor              adaptor;
   private Inspector            active_inspector;
   private OrientedSplitView    split_view;
   private BrowserView          browser_view;
   private Panel                inspector_panel;
   private MenuItem             main_ok_item;
   private MenuItem             main_show_all_item;
   private MenuItem             context_open_item;
   private MenuItem[]           inspector_menu_items;
   private ToolBarButton[]      toolbar_buttons;
   /// <summary>
   /// Set by populate_root; OnLoad uses it to tell the first load from later ones.
   /// </summary>
   private bool                 populated;
   /// <summary>
   /// Set by choose and consumed by OnLoad.
   /// </summary>
   private VirtualPath          preselect;

   private static CacheVar<ResourceManagerJSON> res = new CacheVar<ResourceManagerJSON>(delegate { return new ResourceManagerJSON(typeof(BrowserDialog)); });
   }
}
