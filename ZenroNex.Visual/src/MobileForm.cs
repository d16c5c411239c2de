/*
 * Provides a base form whose menu and toolbar come from virtual hooks and are rebuilt on load,
 * fullscreen toggles and, if a subclass opts in, orientation changes. A rebuild requested while
 * the form is inactive and already has a menu is flagged and run on the next activation. While
 * active it can watch the soft input panel and shrink the background panel to the visible desktop
 * area. Hardware button bindings, shared across forms and per form, are switched on and off with
 * activation. Dialog helpers and exception reporting go through localized JSON resources.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using ZenroNex.Core;

namespace ZenroNex.Visual
{
    public class MobileForm : Form
    {
        /// <summary>
        /// Set once the first OnLoad has built the menu and toolbar; until then orientation changes
        /// are recorded but not announced.
        /// </summary>
        private bool loaded;
        private ToolBar toolbar;
        private SoftInputPanel sip;
        /// <summary>
        /// These flags are raised when a refresh is postponed and cleared when OnActivated performs
        /// it.
        /// </summary>
        private bool defer_menu_refresh;
        private bool defer_toolbar_refresh;
        private IContainer components;

        public bool sip_active
        {
            get { return is_sip_active(); }
        }

        private bool _track_sip;
        public bool track_sip
        {
            get { return _track_sip; }
            set { set_sip_tracking(value); }
        }

        /// <summary>
        /// When true, each activation switches the input panel off.
        /// </summary>
        private bool _sip_auto_disable;
        public bool sip_auto_disable
        {
            get { return _sip_auto_disable; }
            set { _sip_auto_disable = value; }
        }

        /// <summary>
        /// Sampled once in the constructor; with softkeys no toolbar is built, the menubar keeps
        /// one top-level item, and OK items read Done and stay enabled.
        /// </summary>
        private bool _use_softkeys;
        public bool use_softkeys
        {
            get { return _use_softkeys; }
        }

        private bool _is_active;
        public bool is_active
        {
            get { return _is_active; }
        }

        public delegate void FullscreenHandler(object sender, FullscreenArgs e);
        public event FullscreenHandler fullscreen_changed;

        private bool _fullscreen;
        public bool fullscreen
        {
            get { return _fullscreen; }
            set { if (value != _fullscreen) toggle_fullscreen(); }
        }

        /// <summary>
        /// Fills the client area and is anchored on all four sides; sip_changed narrows it to the
        /// part of the screen the input panel leaves visible.
        /// </summary>
        private Panel _background;
        public Panel background
        {
            get { return _background; }
        }

        public delegate void ContextMenuChangingHandler(object sender, ContextMenuChangingArgs e);
        public event ContextMenuChangingHandler context_menu_changing;

        public delegate void OrientationHandler(object sender, OrientationArgs e);
        public event OrientationHandler orientation_changed;

        private Device.Orientation _orientation;
        public Device.Orientation orientation
        {
            get { return _orientation; }
        }

        public interface ApplicationButtons
        {
            void bind(HardwareKeys trigger, Control target, bool foreground_only, bool activate);
            Control unbind(HardwareKeys trigger);
        };

        /// <summary>
        /// Static, so every MobileForm's activation and deactivation forwards foreground and
        /// background changes to the same list.
        /// </summary>
        private static ApplicationButtonList _app_buttons_global = new ApplicationButtonList();

        public static ApplicationButtons app_buttons_global
        {
            get { return _app_buttons_global; }
        }

        private ApplicationButtonList _app_buttons_local;
        public ApplicationButtons app_buttons_local
        {
            get { return _app_buttons_local; }
        }

        public MobileForm()
        {
            loaded = false;
            toolbar = null;
            sip = null;
            defer_menu_refresh = false;
            defer_toolbar_refresh = false;

            _track_sip = true;
            _sip_auto_disable = true;
            _use_softkeys = Device.use_softkeys();
            _is_active = false;
            _fullscreen = false;
            // Seeded here so OnResize reports a change only when the device orientation really
            // differs from construction time.
            _orientation = Device.orientation;
            _app_buttons_local = new ApplicationButtonList();

            SuspendLayout();
            InitializeComponent();
            // Runs after InitializeComponent so the panel takes the client rectangle after
            // resources have been applied.
            install_background();
            ResumeLayout();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MobileForm));
            SuspendLayout();
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            resources.ApplyResources(this, "$this");
            Name = "MobileForm";
            ResumeLayout(false);
        }

        private void install_background()
        {
            _background = new Panel();
            _background.Anchor =
                AnchorStyles.Top | AnchorStyles.Bottom |
                AnchorStyles.Left | AnchorStyles.Right;
            _background.Bounds = ClientRectangle;
            Controls.Add(_background);
        }

        protected override void OnLoad(EventArgs e)
        {
            // Menu is still null at first load, so should_defer_refresh is false and both bars are
            // built immediately.
            if (!loaded) {
                refresh_menu();
                refresh_toolbar();
                loaded = true;
            }
            base.OnLoad(e);
        }

        protected override void OnActivated(EventArgs e)
        {
            // Marked active first so set_sip_tracking and the deferred rebuilds below see the form
            // as active; sip_changed is called directly to size the background right away.
            _is_active = true;
            if (track_sip) {
                watch_sip();
                sip_changed(null, null);
            }
            if (sip_auto_disable) {
                if (sip != null)
                    sip.Enabled = false;
                else
                    using (var panel = new SoftInputPanel())
                        panel.Enabled = false;
            }
            _app_buttons_global.on_foreground();
            _app_buttons_local.on_foreground();
            refresh_menu_deferred();
            refresh_toolbar_deferred();
            base.OnActivated(e);
        }

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            // Dropping the panel here stops its events from resizing the background while the form
            // is in the background.
            if (track_sip)
                ignore_sip();
            _is_active = false;
            _app_buttons_global.on_background();
            _app_buttons_local.on_background();
        }

        protected override void OnHelpRequested(HelpEventArgs e)
        {
            base.OnHelpRequested(e);
            // The help section comes from the overridable help_section, which is null unless a
            // subclass supplies one.
            if (!e.Handled)
                e.Handled = HelpManager.show(this, help_section());
        }

        protected virtual string help_section()
        {
            return null;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            check_orientation();
        }

        /// <summary>
        /// The stored orientation is always updated, but subscribers hear of the change only after
        /// loading.
        /// </summary>
        private void check_orientation()
        {
            var o = Device.orientation;
            if (o != _orientation) {
                _orientation = o;
                if (loaded)
                    on_orientation_changed(o);
            }
        }

        protected virtual void on_orientation_changed(Device.Orientation o)
        {
            if (menu_orientation_sensitive())
                refresh_menu();
            if (toolbar_orientation_sensitive())
                refresh_toolbar();
            if (orientation_changed != null)
                orientation_changed(this, new OrientationArgs(o));
        }

        /// <summary>
        /// The new setting takes effect at once only while active; otherwise OnActivated applies
        /// it.
        /// </summary>
        private void set_sip_tracking(bool x)
        {
            _track_sip = x;
            if (is_active) {
                if (track_sip)
                    watch_sip();
                else
                    ignore_sip();
            }
        }

        private void watch_sip()
        {
            // Idempotent; one handler serves both configuration and enabled changes.
            if (sip == null) {
                sip = new SoftInputPanel();
                sip.config_changed += sip_changed;
                sip.EnabledChanged += sip_changed;
            }
        }

        private void ignore_sip()
        {
            if (sip != null) {
                // Handlers are detached before disposal so the discarded panel keeps no reference
                // to this form.
                sip.EnabledChanged -= sip_changed;
                sip.config_changed -= sip_changed;
                sip.Dispose();
                sip = null;
            }
        }

        /// <summary>
        /// The sender and arguments are ignored and sip must be non-null; an enabled panel yields
        /// its visible desktop converted to client coordinates, otherwise the whole client area,
        /// and the bounds are assigned only when they change.
        /// </summary>
        protected virtual void sip_changed(object sender, EventArgs e)
        {
            Rectangle b = !sip.Enabled ? ClientRectangle :
                RectangleToClient(sip.VisibleDesktop);
            if (b != background.Bounds)
                background.Bounds = b;
        }

        private bool is_sip_active()
        {
            if (sip != null)
                return sip.Enabled;
            using (var panel = new SoftInputPanel())
                return panel.Enabled;
        }

        public void toggle_fullscreen()
        {
            // The flag is flipped before rebuilding because rebuild_menu and rebuild_toolbar read
            // fullscreen: fullscreen puts the items in a context menu and removes the toolbar.
            _fullscreen = !_fullscreen;
            refresh_menu();
            refresh_toolbar();
            WindowState = _fullscreen ? FormWindowState.Maximized :
                FormWindowState.Normal;
            on_fullscreen_changed(_fullscreen);
        }

        protected virtual void on_fullscreen_changed(bool x)
        {
            if (fullscreen_changed != null)
                fullscreen_changed(this, new FullscreenArgs(x));
        }

        private bool should_defer_refresh()
        {
            // A refresh is postponed only when a menu already exists and the form is inactive.
            return Menu != null && !is_active;
        }

        public void refresh_toolbar()
        {
            // With softkeys this does nothing, so no toolbar is created or removed.
            if (!use_softkeys) {
                if (should_defer_refresh()) {
                    defer_toolbar_refresh = true;
                    return;
                }
                rebuild_toolbar();
            }
        }

        private void refresh_toolbar_deferred()
        {
            if (defer_toolbar_refresh) {
                defer_toolbar_refresh = false;
                rebuild_toolbar();
            }
        }

        private void rebuild_toolbar()
        {
            // Fullscreen or an empty button list removes the toolbar; otherwise it is created once
            // and its images and buttons are replaced wholesale.
            if (fullscreen) {
                destroy_toolbar();
                return;
            }

            ImageList images;
            var buttons = ListUtil.to_list<ToolBarButton>(create_toolbar_buttons(orientation, out images));
            if (ListUtil.is_empty<ToolBarButton>(buttons)) {
                destroy_toolbar();
                return;
            }

            create_toolbar();
            toolbar.SuspendLayout();
            toolbar.ImageList = images;
            toolbar.Buttons.Clear();
            foreach (var button in buttons)
                toolbar.Buttons.Add(button);
            toolbar.ResumeLayout();
        }

        private void create_toolbar()
        {
            if (toolbar == null) {
                toolbar = new ToolBar();
                toolbar.ButtonClick += toolbar_click;
                Controls.Add(toolbar);
            }
        }

        private void destroy_toolbar()
        {
            if (toolbar != null) {
                Controls.Remove(toolbar);
                toolbar.Dispose();
                toolbar = null;
            }
        }

        protected virtual bool toolbar_orientation_sensitive()
        {
            return false;
        }

        protected virtual IEnumerable<ToolBarButton> create_toolbar_buttons(Device.Orientation o, out ImageList images)
        {
            // The default supplies no buttons; subclasses override this to provide them.
            images = null;
            return null;
        }

        protected virtual void toolbar_click(object sender, ToolBarButtonClickEventArgs e)
        {
        }

        public void refresh_menu()
        {
            if (should_defer_refresh()) {
                defer_menu_refresh = true;
                return;
            }
            rebuild_menu();
        }

        private void refresh_menu_deferred()
        {
            if (defer_menu_refresh) {
                defer_menu_refresh = false;
                rebuild_menu();
            }
        }

        private void rebuild_menu()
        {
            // Exactly one of these ends up non-null: the context menu in fullscreen, the menubar
            // otherwise.
            MainMenu menubar = null;
            ContextMenu context_menu = null;
            var menu_items = create_menu_items(orientation);
            if (fullscreen)
                context_menu = rebuild_context_menu(menu_items);
            else
                menubar = rebuild_menubar(menu_items);
            var e = new ContextMenuChangingArgs(context_menu);
            // Handlers may take the context menu through consume; the form gets whatever remains,
            // so a consumed menu leaves ContextMenu null.
            on_context_menu_changing(e);
            ContextMenu = e.consume();
            Menu = menubar;
        }

        private MainMenu rebuild_menubar(IEnumerable<MenuItem> _items)
        {
            MainMenu menubar = new MainMenu();
            var items = new List<MenuItem>(_items);
            // Top-level items run up to the first separator, capped at one with softkeys. A final
            // lone item is also placed top-level, and the rest go under a submenu titled from
            // item.menu. With softkeys, [A, B] gives A and B, while [A, B, C] gives A and a
            // submenu holding B and C. Without softkeys, [A, -, B, C] gives A and a submenu
            // holding B and C.
            int n = use_softkeys ? Math.Min(1, items.Count) : items.Count;

            int i = 0;
            while (i < n && !is_separator(items[i]))
                menubar.MenuItems.Add(items[i++]);
            // Short-circuiting skips the index when i already equals the count, so empty lists and
            // lists fully placed above are not indexed past the end.
            if (i == items.Count - 1 && !is_separator(items[i]))
                menubar.MenuItems.Add(items[i++]);
            // Separators that directly follow the top-level items are dropped, not put in the
            // submenu.
            while (i < items.Count && is_separator(items[i]))
                ++i;

            if (i < items.Count) {
                MenuItem more = new MenuItem();
                more.Text = res.value["item.menu"];
                while (i < items.Count)
                    more.MenuItems.Add(items[i++]);
                menubar.MenuItems.Add(more);
            }

            return menubar;
        }

        private static ContextMenu rebuild_context_menu(IEnumerable<MenuItem> items)
        {
            var menu = new ContextMenu();
            foreach (var item in items)
                menu.MenuItems.Add(item);
            return menu;
        }

        protected virtual void on_context_menu_changing(ContextMenuChangingArgs e)
        {
            if (context_menu_changing != null)
                context_menu_changing(this, e);
        }

        protected virtual bool menu_orientation_sensitive()
        {
            return false;
        }

        protected virtual IEnumerable<MenuItem> create_menu_items(Device.Orientation o)
        {
            // The default menu holds a single Done item that closes the form with DialogResult.OK.
            return new MenuItem[] { new_done_item() };
        }

        protected static MenuItem new_menu_item(string title)
        {
            return new_menu_item(title, null);
        }

        protected static MenuItem new_menu_item(string title, EventHandler handler)
        {
            MenuItem item = new MenuItem();
            item.Text = title;
            if (handler != null)
                item.Click += handler;
            return item;
        }

        protected MenuItem new_done_item()
        {
            return new_menu_item(res.value["item.done"], done_click);
        }

        protected MenuItem new_ok_item()
        {
            return new_menu_item(use_softkeys ? res.value["item.done"] :
                res.value["item.ok"], done_click);
        }

        protected MenuItem new_cancel_item()
        {
            return new_menu_item(res.value["item.cancel"], cancel_click);
        }

        protected static MenuItem new_separator()
        {
            // A separator is simply an item titled "-", so any item with that exact text is
            // treated as one by is_separator.
            return new_menu_item("-");
        }

        private static bool is_separator(MenuItem x)
        {
            return x.Text == "-";
        }

        protected void done_click(object sender, EventArgs e)
        {
            dismiss(DialogResult.OK);
        }

        protected void cancel_click(object sender, EventArgs e)
        {
            dismiss(DialogResult.Cancel);
        }

        protected void dismiss(DialogResult x)
        {
            // Assigning DialogResult closes a form shown with ShowDialog.
            DialogResult = x;
        }

        protected virtual bool valid_state()
        {
            return true;
        }

        protected void refresh_ok_item(MenuItem item)
        {
            // With softkeys the OK item stays enabled and validity is checked after the dialog
            // closes, in show_dialog.
            item.Enabled = use_softkeys || valid_state();
        }

        public bool show_dialog()
        {
            // MinimizeBox is forced on for the dialog and restored afterwards, and DialogResult is
            // preset to OK; the call succeeds only if the dialog returned OK and valid_state still
            // holds.
            bool mb = MinimizeBox;
            MinimizeBox = true;
            DialogResult = DialogResult.OK;
            bool hit = (ShowDialog() == DialogResult.OK) && valid_state();
            MinimizeBox = mb;
            return hit;
        }

        public delegate void Lambda();

        public static void invoke_slow(Lambda x)
        {
            // The previous cursor is restored in finally, so it comes back even when x throws; the
            // exception still propagates.
            Cursor cursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try {
                x();
            } finally {
                Cursor.Current = cursor;
            }
        }

        public static void invoke_protect(Lambda x)
        {
            // Every exception from x is caught here, logged, and shown in a message box, so the
            // caller never sees it.
            try {
                x();
            } catch (Exception e) {
                report(e);
            }
        }

        public static void report(Exception e)
        {
            Logger.report(e);
            // The localized message is used as a format string with the exception message as its
            // first argument.
            string msg = string.Format(res.value["exception.message"], e.Message);
            MessageBox.Show(msg, res.value["exception.caption"]);
        }

        /// <summary>
        /// bind allows several entries for one key; unbind removes only the first match and returns
        /// its target, or null if none matches.
        /// </summary>
        private class ApplicationButtonList : List<ApplicationButton>, ApplicationButtons
        {
            public ApplicationButtonList()
            {
            }

            public void bind(HardwareKeys trigger, Control target, bool foreground_only, bool activate)
            {
                ApplicationButton ab = new ApplicationButton(trigger, target, foreground_only);
                Add(ab);
                if (activate)
                    ab.activate();
            }

            public Control unbind(HardwareKeys trigger)
            {
                Control unbound = null;
                int i = FindIndex(delegate(ApplicationButton x) {
                    return trigger == x.trigger; });
                if (i >= 0) {
                    ApplicationButton ab = this[i];
                    ab.deactivate();
                    unbound = ab.target;
                    RemoveAt(i);
                }
                return unbound;
            }

            public void activate()
            {
                ForEach(delegate(ApplicationButton x) { x.activate(); });
            }

            public void deactivate()
            {
                ForEach(delegate(ApplicationButton x) { x.deactivate(); });
            }

            public void on_foreground()
            {
                ForEach(delegate(ApplicationButton x) { x.on_foreground(); });
            }

            public void on_background()
            {
                ForEach(delegate(ApplicationButton x) { x.on_background(); });
            }
        };

        /// <summary>
        /// Owns at most one HardwareButton, created on activate and disposed on deactivate. A
        /// foreground-only binding follows the form's activation; any other stays active from
        /// activation until it is unbound.
        /// </summary>
        private class ApplicationButton
        {
            private HardwareKeys _trigger;
            public HardwareKeys trigger
            {
                get { return _trigger; }
            }

            private Control _target;
            public Control target
            {
                get { return _target; }
            }

            private HardwareButton button;
            private bool foreground_only;

            public ApplicationButton(HardwareKeys trigger, Control target, bool foreground_only)
            {
                _trigger = trigger;
                _target = target;
                this.foreground_only = foreground_only;
                button = null;
            }

            public void activate()
            {
                if (button == null) {
                    button = new HardwareButton();
                    button.HardwareKey = _trigger;
                    button.AssociatedControl = _target;
                }
            }

            public void deactivate()
            {
                if (button != null) {
                    button.AssociatedControl = null;
                    button.Dispose();
                    button = null;
                }
            }

            public void on_foreground()
            {
                if (foreground_only)
                    activate();
            }

            public void on_background()
            {
                if (foreground_only)
                    deactivate();
            }
        };

        public class FullscreenArgs
        {
            private bool _fullscreen;
            public bool fullscreen
            {
                get { return _fullscreen; }
            }

            public FullscreenArgs(bool x)
            {
                _fullscreen = x;
            }
        };

        public class ContextMenuChangingArgs
        {
            private ContextMenu menu;

            public ContextMenuChangingArgs(ContextMenu m)
            {
                menu = m;
            }

            /// <summary>
            /// Hands the menu over once; every later call returns null.
            /// </summary>
            public ContextMenu consume()
            {
                ContextMenu m = menu;
                menu = null;
                return m;
            }
        };

        public class OrientationArgs
        {
            private Device.Orientation _orientation;
            public Device.Orientation orientation
            {
                get { return _orientation; }
            }

            public OrientationArgs(Device.Orientation x)
            {
                _orientation = x;
            }
        };

        /// <summary>
        /// Resource lookups for this class, shared by all forms and used for menu captions and
        /// error messages.
        /// </summary>
        private static CacheVar<ResourceManagerJSON> res =
            new CacheVar<ResourceManagerJSON>(
            delegate() { return new ResourceManagerJSON(typeof(MobileForm)); });
    };
}
