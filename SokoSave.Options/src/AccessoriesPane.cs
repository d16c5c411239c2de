/*
 * Provides an options pane with five check boxes: one shows or hides a playback toolbar, and four
 * toggle overlays on a puzzle preview. The constructor places the designer's check-box panel
 * beside a preview panel in a split view. load and save copy the five flags between CoreOptions
 * and the check boxes. activate borrows a PuzzlePreview from the context, applies the current
 * check states to it and shows it. deactivate removes it again, and the check handlers touch the
 * preview only while one is held.
 */
using System;
using System.Windows.Forms;
using SokoSave.Core;
using SokoSave.Visual;
using ZenroNex.Core;
using ZenroNex.Options;
using ZenroNex.Visual;


namespace SokoSave.Options
{
    public partial class AccessoriesPane : UserControl, Pane
    {
        #region Constructors

        public AccessoriesPane() {
            puzzle_preview = null;
            // The pane's display text comes from the "item" key of this type's JSON resources and
            // is returned by get_text.
            localized_text = new ResourceManagerJSON(typeof(AccessoriesPane))["item"];
            InitializeComponent();
            SuspendLayout();
            playback_toolbar = new PlaybackToolbar();
            preview_panel = new Panel();
            preview_panel.Dock = DockStyle.Fill;
            preview_panel.Controls.Add(playback_toolbar);
            // The designer placed control_panel directly on the pane, so it is taken off and
            // re-parented as the split view's primary view; a control cannot sit in both places.
            Controls.Remove(control_panel);
            control_panel.Dock = DockStyle.Fill;
            split_view = new OrientedSplitView();
            split_view.primary_view = control_panel;
            split_view.secondary_view = preview_panel;
            split_view.is_split = true;
            split_view.Dock = DockStyle.Fill;
            Controls.Add(split_view);
            ResumeLayout();
            return;
        }

        #endregion

        #region pane interface
        public Control get_pane_control() {
            return this;
        }

        public string get_tag() {
            return "accessories";
        }

        public string get_text() {
            return localized_text;
        }

        public string get_help_section() {
            return null;
        }

        public bool has_menu_items() {
            return(false);
        }

        public MenuItem[] get_menu_items() {
            return(null);
        }

        public string validate(Context c) {
            return null;
        }

        public void load(Context c) {
            // Setting Checked raises CheckStateChanged, so the handlers run here too. Before
            // activate they find no preview and skip it, except the playback handler, which always
            // updates the toolbar.
            playback_toolbar_switch.Checked     = CoreOptions.show_playback_toolbar;
            score_overlay_switch.Checked        = CoreOptions.show_score_overlay;
            navigation_overlay_switch.Checked   = CoreOptions.show_navigation_overlay;
            title_overlay_switch.Checked        = CoreOptions.show_title_overlay;
            menu_overlay_switch.Checked         = CoreOptions.show_menu_overlay;
            return;
        }

        public void save(Context c) {
            // The check boxes only change CoreOptions when save is called; leaving the pane
            // without save keeps the stored flags.
            CoreOptions.show_playback_toolbar   = playback_toolbar_switch.Checked;
            CoreOptions.show_score_overlay      = score_overlay_switch.Checked;
            CoreOptions.show_navigation_overlay = navigation_overlay_switch.Checked;
            CoreOptions.show_title_overlay      = title_overlay_switch.Checked;
            CoreOptions.show_menu_overlay       = menu_overlay_switch.Checked;
            return;
        }

        public void activate(Context c) {
            // With a context root of, for example, "options", the split view gets
            // "options.accessories"; without the key it gets null.
            string pref_root = c.lookup<string>(
                OptionsDialog.PREF_ROOT_CONTEXT_KEY, null);
            split_view.pref_root = (pref_root == null
                ? null
                : pref_root + '.' + PREF_ROOT_PANE);
            // The preview belongs to the context, not to this pane. It is parented into
            // preview_panel only between activate and deactivate.
            puzzle_preview = c.lookup<PuzzlePreview>(ContextTag.PUZZLE_PREVIEW);
            puzzle_preview.assert_unparented();
            // Overlay flags are copied from the check boxes here, because changes made while no
            // preview was held were skipped by the handlers.
            puzzle_preview.score_overlay_visible = score_overlay_switch.Checked;
            puzzle_preview.navigation_overlay_visible = 
                navigation_overlay_switch.Checked;
            puzzle_preview.title_overlay_visible = title_overlay_switch.Checked;
            puzzle_preview.menu_overlay_visible = menu_overlay_switch.Checked;
            preview_panel.Controls.Add(puzzle_preview);
            // The preview is added after the playback toolbar, so BringToFront is needed to put it
            // above the toolbar in z-order.
            puzzle_preview.BringToFront();
            playback_toolbar.Visible = playback_toolbar_switch.Checked;
            return;
        }

        public void deactivate(Context c) {
            preview_panel.Controls.Remove(puzzle_preview);
            // Clearing the field makes the overlay handlers no-ops until the next activate.
            puzzle_preview = null;
            return;
        }
        #endregion

        #region Event Handling
        private void playback_toolbar_checked(object sender, EventArgs e) {
            // The toolbar is created in the constructor and lives as long as the pane, so unlike
            // the overlay handlers this one needs no null check.
            playback_toolbar.Visible = playback_toolbar_switch.Checked;
        }

        private void score_overlay_checked(object sender, EventArgs e) {
            // puzzle_preview is null before the first activate and after deactivate, for example
            // while load sets the check boxes.
            if(puzzle_preview != null) {
                puzzle_preview.score_overlay_visible = 
                    score_overlay_switch.Checked;
            } else {
                return;
            }
        }

        private void navigation_overlay_checked(object sender, EventArgs e) {
            if(puzzle_preview != null) {
                puzzle_preview.navigation_overlay_visible = 
                    navigation_overlay_switch.Checked;
            } else {
                return;
            }
        }

        private void title_overlay_switch_checked(object sender, EventArgs e) {
            if(puzzle_preview != null) {
                puzzle_preview.title_overlay_visible = 
                    title_overlay_switch.Checked;
            } else {
                return;
            }
        }

        private void menu_overlay_switch_checked(object sender, EventArgs e) {
            if(puzzle_preview != null) {
                puzzle_preview.menu_overlay_visible = 
                    menu_overlay_switch.Checked;
            } else {
                return;
            }
        }
        #endregion

        #region Instance Variables
        /// <summary>
        /// Suffix joined to the context's preference root with a '.' to form the split view's
        /// pref_root.
        /// </summary>
        static private readonly string PREF_ROOT_PANE = "accessories";
        private OrientedSplitView split_view;
        private Panel preview_panel;
        private PlaybackToolbar playback_toolbar;
        private string localized_text;
        private PuzzlePreview puzzle_preview;
        #endregion
    }
}
