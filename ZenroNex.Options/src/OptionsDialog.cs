/*
 * Builds a tabbed options dialog from panes gathered through an Adaptor and sorts them by tag, so
 * tab index always equals the index into the panes array. Panes are loaded lazily the first time
 * their tab becomes active, and only loaded panes are validated and saved when the dialog closes
 * with OK. Every pane call receives one shared Context, created in the constructor and disposed
 * after the dialog closes. The selected pane's tag is stored in user preferences and restored on
 * load. Switching tabs drives deactivate, activate and menu refresh through tab_changed.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using ZenroNex.Core;
using ZenroNex.Visual;

namespace ZenroNex.Options {
    public class OptionsDialog: MobileForm {
        private Adaptor adaptor;
        private TabControl tab_control;
        private PaneInfo[] panes;
        private int active_pane;
        private Context context;

        /// <summary>
        /// Context key whose value is the preference prefix for panes, e.g. "options.generic.panes"
        /// when no preference tag is given.
        /// </summary>
        public static readonly string PREF_ROOT_CONTEXT_KEY = "options_dialog_pref_root";
        private static readonly string PREF_ROOT = "options.";
        private static readonly string PREF_PANES_SUBDIR = "panes";
        private static readonly string PREF_SELECTED_PANE = "selected_pane";

        /// <summary>
        /// Constructs the dialog, shows it, disposes it and returns the result of show_dialog.
        /// </summary>
        public static bool show(Adaptor a) {
            using (OptionsDialog d = new OptionsDialog(a)) {
                return d.show_dialog();
            }
        }

        /// <summary>
        /// Each type must have a public parameterless constructor; a type that is not a Pane is
        /// added as null because of the as cast.
        /// </summary>
        private static Pane[] instantiate_panes(IEnumerable<Type> types) {
            List<Pane> list = new List<Pane>();
            Type[] no_types = new Type[0];
            if (types != null) {
                foreach (Type t in types) {
                    list.Add(t.GetConstructor(no_types).Invoke(null) as Pane);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Keeps only concrete types that implement Pane, so interfaces and abstract bases in the
        /// assembly are skipped.
        /// </summary>
        private static Type[] discover_pane_types(Assembly a) {
            List<Type> list = new List<Type>();
            Type pane_type = typeof(Pane);
            foreach (Type t in a.GetTypes()) {
                if (!t.IsInterface && !t.IsAbstract && pane_type.IsAssignableFrom(t)) {
                    list.Add(t);
                }
            }
            return list.ToArray();
        }
        
        /// <summary>
        /// Merges scanned assembly types, explicit types and ready instances, then sorts by tag, so
        /// tab order follows tags and not the order of the sources.
        /// </summary>
        private static Pane[] discover_panes(Adaptor adaptor) {
            List<Type> types = new List<Type>();
            
            if (adaptor.assemblies != null) {
                foreach (Assembly a in adaptor.assemblies) {
                    ListUtil.add_range(types, discover_pane_types(a));
                }
            }
            
            if (adaptor.pane_types != null) {
                ListUtil.add_range(types, adaptor.pane_types);
            }
            
            List<Pane> list = new List<Pane>(instantiate_panes(types));
            
            if (adaptor.panes != null) {
                ListUtil.add_range(list, adaptor.panes);
            }
            
            list.Sort(delegate(Pane x, Pane y) {
                return x.get_tag().CompareTo(y.get_tag());
            });
            
            return list.ToArray();
        }

        /// <summary>
        /// Pane info must exist before the tabs are created, because create_pane_tabs walks the
        /// panes array. Layout stays suspended while controls are added.
        /// </summary>
        public OptionsDialog(Adaptor a) {
            invoke_slow(delegate() {
                SuspendLayout();

                this.adaptor = a;
                Text = form_title();

                setup_pane_info(discover_panes(adaptor));
                create_tab_control();
                create_pane_tabs();
                
                // -1 means no pane is active, so the first tab_changed has nothing to deactivate
                // and the menu shows no pane as checked.
                active_pane = -1;

                create_context();
        
                ResumeLayout();
            });
        }
        
        /// <summary>
        /// With no preference tag and the name "selected_pane", this gives
        /// "options.generic.selected_pane".
        /// </summary>
        protected string pref_key(string name) {
            return PREF_ROOT + preference_tag() + '.' + name;
        }

        /// <summary>
        /// Falls back to the "form.title" resource when the adaptor gives no title.
        /// </summary>
        private string form_title() {
            if (adaptor.form_title != null) {
                return adaptor.form_title;
            } else {
                return new ResourceManagerJSON(typeof(OptionsDialog))["form.title"];
            }
        }

        private string preference_tag() {
            if (adaptor.preference_tag == null) {
                return "generic";
            }
            else {
                return adaptor.preference_tag;
            }
        }

        /// <summary>
        /// The pane preference root is added before the seed entries, so panes can always find it
        /// under PREF_ROOT_CONTEXT_KEY.
        /// </summary>
        private void create_context() {
            context = new Context();
            context.Add(PREF_ROOT_CONTEXT_KEY, this.pref_key(PREF_PANES_SUBDIR));

            if (adaptor.context_seed != null) {
                foreach (KeyValuePair<string,object> kvp in adaptor.context_seed) {
                    context.Add(kvp.Key, kvp.Value);
                }
            }
        }

        /// <summary>
        /// Disposes every IDisposable value in the context, including objects supplied through
        /// context_seed, so the dialog ends their lifetime.
        /// </summary>
        private void destroy_context() {
            foreach (Object o in context.Values) {
                IDisposable disposable = o as IDisposable;
                if (disposable != null) {
                    disposable.Dispose();
                }
            }
            context = null;
        }

        /// <summary>
        /// With no saved tag this selects pane 0; a saved tag that matches no pane gives -1, which
        /// select_pane also turns into 0.
        /// </summary>
        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            string tag = Preferences.user.get_string(pref_key(PREF_SELECTED_PANE));
            select_pane(tag == null ? 0 : find_pane_index(tag));
        }

        /// <summary>
        /// loaded records whether load has run, which limits validation and saving to panes the
        /// user has opened; activate_item is filled in each time the menu is built.
        /// </summary>
        class PaneInfo {
            public Pane pane;
            public MenuItem activate_item;
            public bool loaded;
        }

        private void setup_pane_info(Pane[] list) {
            panes = new PaneInfo[list.Length];
            for (int i = 0; i < list.Length; i++) {
                PaneInfo pi = new PaneInfo();
                pi.pane = list[i];
                pi.activate_item = null;
                pi.loaded = false;
                panes[i] = pi;
            }
        }

        private void create_tab_control() {
            tab_control = new TabControl();
            tab_control.Dock = DockStyle.Fill;
            tab_control.SelectedIndexChanged += new EventHandler(tab_changed);
            background.Controls.Add(tab_control);
        }

        /// <summary>
        /// Tabs are added in panes order, so a tab index can be used directly as a pane index. The
        /// tab name is the pane tag.
        /// </summary>
        private void create_pane_tabs() {
            foreach (PaneInfo pi in panes) {
                Control c = pi.pane.get_pane_control();
                c.Dock = DockStyle.Fill;
                TabPage tp = new TabPage();
                tp.Name = pi.pane.get_tag();
                tp.Text = pane_title(pi.pane);
                tp.Controls.Add(c);
                tab_control.TabPages.Add(tp);
            }
        }
        
        /// <summary>
        /// Tab text drops every "&amp;", so "&amp;General" is shown as "General".
        /// </summary>
        private string pane_title(Pane p) {
            // Remove the accelerator characters from the title even though we
            // aren't using them.
            return p.get_text().Replace(@"&", "");
        }

        /// <summary>
        /// Builds OK, Cancel and a separator, then the active pane's own items with a separator,
        /// then one item per pane with the active one checked. Each rebuild replaces activate_item
        /// on every pane.
        /// </summary>
        protected override IEnumerable<MenuItem> create_menu_items(Visual.Device.Orientation o) {
            List<MenuItem> list = new List<MenuItem>();
            list.Add(new_ok_item());
            list.Add(new_cancel_item());
            list.Add(new_separator());
            
            if (active_pane >= 0 && panes[active_pane].pane.has_menu_items()) {
                list.AddRange(panes[active_pane].pane.get_menu_items());
                list.Add(new_separator());
            }
            
            for (int i = 0; i < panes.Length; i++) {
                PaneInfo pi = panes[i];
                MenuItem item = new_menu_item(pi.pane.get_text(), tab_selector(i));
                if (i == active_pane) {
                    item.Checked = true;
                }
                pi.activate_item = item;
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// The index is passed as a parameter so each delegate captures its own copy; a closure
        /// over the loop variable i would share one variable and see panes.Length.
        /// </summary>
        private EventHandler tab_selector(int tab) {
            return delegate(object sender, EventArgs e) {
                select_pane(tab);
            };
        }

        /// <summary>
        /// Linear search by tag; returns -1 when no pane matches.
        /// </summary>
        private int find_pane_index(string tag) {
            for (int i = 0; i < panes.Length; i++) {
                if (tag == panes[i].pane.get_tag()) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Only an OK result validates and saves. A failed validation cancels the close and leaves
        /// the dialog open. Any other result closes without saving.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e) {
            if (DialogResult == DialogResult.OK) {
                if (validate_panes()) {
                    save_panes();
                }
                else {
                    e.Cancel = true;
                }
            }
            if (!e.Cancel) {
                base.OnClosing(e);
            }
        }

        /// <summary>
        /// The active pane is deactivated while the context still exists, and the context is
        /// disposed only after that.
        /// </summary>
        protected override void OnClosed(EventArgs e) {
            deactivate_pane(active_pane);
            active_pane = -1;
            destroy_context();
            base.OnClosed(e);
        }

        /// <summary>
        /// Does nothing when the selection is unchanged. Otherwise it deactivates the old pane,
        /// activates the new one and stores its tag. The menu is rebuilt only if the old or the new
        /// pane adds menu items.
        /// </summary>
        private void tab_changed(object sender, EventArgs e) {
            if (active_pane != tab_control.SelectedIndex) {
                int old_pane = active_pane;
                deactivate_pane(active_pane);
                active_pane = tab_control.SelectedIndex;
                activate_pane(active_pane);
                
                Preferences.user.set_string(pref_key(PREF_SELECTED_PANE), panes[active_pane].pane.get_tag());
                
                if ((old_pane >= 0 && panes[old_pane].pane.has_menu_items()) || panes[active_pane].pane.has_menu_items()) {
                    refresh_menu();
                }
            }
        }

        /// <summary>
        /// Checks loaded panes in tab order and stops at the first non-null message. It then
        /// switches to that pane, shows the message as a warning and returns false.
        /// </summary>
        private bool validate_panes() {
            for (int i = 0; i < panes.Length; i++) {
                if (panes[i].loaded) {
                    string s = panes[i].pane.validate(context);
                    if (s != null) {
                        select_pane(i);
                        MessageBox.Show(s, new ResourceManagerJSON(typeof(OptionsDialog))["error.caption"],
                            MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Panes that were never loaded were never shown, so there is nothing of theirs to save.
        /// </summary>
        private void save_panes() {
            foreach (PaneInfo pi in panes) {
                if (pi.loaded) {
                    pi.pane.save(context);
                }
            }
        }

        /// <summary>
        /// Calls load at most once per pane for the dialog's lifetime.
        /// </summary>
        private void load_pane(int pane) {
            PaneInfo pi = panes[pane];
            if (!pi.loaded) {
                pi.pane.load(context);
                pi.loaded = true;
            }
        }

        /// <summary>
        /// A negative index means no pane, as with the initial -1.
        /// </summary>
        private void activate_pane(int pane) {
            if (pane >= 0) {
                PaneInfo pi = panes[pane];
                
                load_pane(pane);
                pi.pane.activate(context);
                pi.activate_item.Checked = true;
            }
        }

        private void deactivate_pane(int pane) {
            if (pane >= 0) {
                panes[pane].pane.deactivate(context);
                panes[pane].activate_item.Checked = false;
            }
        }

        /// <summary>
        /// A negative index falls back to the first tab. If the selection changes, the change event
        /// has already handled it, and the direct call below then finds active_pane equal and does
        /// nothing.
        /// </summary>
        private void select_pane(int pane) {
            tab_control.SelectedIndex = pane >= 0 ? pane : 0;
            // The tab may already be the selected one, which raises no change event.
            tab_changed(tab_control, EventArgs.Empty);
        }
        
        /// <summary>
        /// Uses the active pane's help section and falls back to the adaptor's when there is no
        /// active pane or it returns null.
        /// </summary>
        protected override string help_section() {
            String section = null;
            if (active_pane >= 0) {
                section = panes[active_pane].pane.get_help_section();
            }
            if (section == null) {
                return adaptor.help_section;
            }
            return section;
        }
    }
}
