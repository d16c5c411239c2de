/*
 * Lets the user choose a skin: a file browser lists skin images and zip archives under factory,
 * user and default roots, and a puzzle preview taken from the dialog's context shows the chosen
 * skin. load reads the stored skin and builds the browser's item cache. activate attaches the
 * preview and reselects the stored skin, and save writes the selection back. deactivate puts the
 * preview's current skin into the context under SKIN and detaches the preview.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using ZenroNex.Core;
using ZenroNex.Browser;
using ZenroNex.Visual;
using ZenroNex.Options;

using SokoSave.Core;
using SokoSave.Visual;

namespace SokoSave.Options {
	public class SkinPane : OrientedSplitView, Pane {
		
		/// <summary>
		/// Files the browser filter accepts; ".zip" goes with the ZipPathClassifier from
		/// get_classifiers.
		/// </summary>
		public static readonly string[] DEFAULT_EXTENSIONS = {".bmp", ".gif", ".jpeg", ".jpg", ".png", ".zip"};
	
		private static readonly string PREF_ROOT_PANE = "skin";
		private static readonly string HELP_SECTION = "customization";
		private static readonly Color BROWSER_BACK_COLOR = SystemColors.Window;
	
		private IContainer components = null;
		private BrowserView browser_view = null;
		private VirtualPath selected_skin = null;
		/// <summary>
		/// Localized title, read once at construction and returned by get_text.
		/// </summary>
		private string localized_text = new ResourceManagerJSON(typeof(SkinPane))["item"];
		
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.SuspendLayout();
			
			this.ResumeLayout(false);
		}
		
		public SkinPane() {
			InitializeComponent();
			
			SuspendLayout();
				
			browser_view = new BrowserView();
			browser_view.Dock = DockStyle.Fill;
			browser_view.item_selected += browser_item_selected;
			
			// Only the browser shows at first; the preview is supplied later by activate.
			primary_view = browser_view;
			secondary_view = null;
			is_split = true;
			
			ResumeLayout();
		}
		
		static private ItemCache create_item_cache() {
			
			// get_roots is passed as a method, so the cache calls it with a Context when it needs
			// the roots.
			return new ItemCache(get_roots, get_classifiers(), get_filter());
		}
		
		static private IEnumerable<Item> get_roots(Context c) {
			ResourceManagerJSON resources = new ResourceManagerJSON(typeof(SkinPane));
			
			List<Item> roots = new List<Item>();
			// Roots are listed in this order: factory skins, user skins, then the browser's
			// default roots.
			roots.Add(new NamedDirItem(String.Format(resources["folder.factory"], "SokoSave"), CoreOptions.path_skins_factory, c));
			roots.Add(new NamedDirItem(resources["folder.user"], CoreOptions.path_skins, c));
			
			roots.AddRange(BrowserView.get_default_roots(c));
			
			return roots;
		}
		
		static private IEnumerable<PathClassifier> get_classifiers() {
			return new PathClassifier[] {
				new ZipPathClassifier()
			};
		}
		
		static private Filter get_filter() {
			
			return new ExtensionFilter(get_extensions());
		}

		static private string[] get_extensions() {
			
			return DEFAULT_EXTENSIONS;
		}
		
		void browser_item_selected(object sender, BrowserView.ItemArgs e) {
			
			// Items that are not a FileItem make the cast yield null and are ignored.
			FileItem item = e.item as FileItem;
			
			if (item != null) {
				// Must be a PuzzlePreview.
				//
				PuzzlePreview preview = secondary_view as PuzzlePreview;

				VirtualPath path = item.path;
				
				// The path is kept before the load is tried, so it stays selected even when the
				// preview falls back to the built-in skin.
				selected_skin = path;
				
				try {
					preview.view.skin = SkinFactory.vend(path);
				}
				catch (Exception error) {
					
					// If the skin fails to load, the error is logged, the built-in skin is shown
					// instead, and a message box gives the localized message with the error text.
					Logger.report(error);
					
					preview.view.skin = new SkinBuiltin();
					
					ResourceManagerJSON resources = new ResourceManagerJSON(typeof(SkinPane));
					
					MessageBox.Show(
						resources["error.message"] + ": " + error.Message,
						resources["error.caption"],
						MessageBoxButtons.OK,
						MessageBoxIcon.Exclamation,
						MessageBoxDefaultButton.Button1
					);
				}
			}
		}
		
		private void select_skin() {
			
			browser_view.select_path(selected_skin);
		}
		
		// Public members.
		
		#region Pane Members

		public Control get_pane_control() {
			
			return this;
		}
		
		public string get_tag() {
			
			return "skin";
		}
		
		public string get_text() {
			
			return localized_text;
		}

		public string get_help_section() {
			
			return HELP_SECTION;
		}

		#endregion

		#region Menu Members

		public bool has_menu_items() {
			
			return true;
		}

		public MenuItem[] get_menu_items() {
			
			return new MenuItem[] {
				browser_view.new_refresh_item()
			};
		}

		#endregion
		
		#region Pane & Menu Members

		public string validate(Context c) {
			// Nothing abnormal.
			//
			return null;
		}

		public void load(Context c) {
			
			selected_skin = VisualOptions.skin;
			
			browser_view.item_cache = create_item_cache();
		}

		public void save(Context c) {
			
			VisualOptions.skin = selected_skin;
		}

		public void activate(Context c) {
			
			string pref_root = c.lookup<string>(OptionsDialog.PREF_ROOT_CONTEXT_KEY, null);
			
			// For example, a context root "options" becomes "options.skin"; with no root,
			// pref_root stays null.
			pref_root = pref_root == null ? null : pref_root + '.' + PREF_ROOT_PANE;
			
			this.pref_root = pref_root;

			// Assure nested.
			//
			PuzzlePreview preview = c.lookup<PuzzlePreview>(ContextTag.PUZZLE_PREVIEW);
			
			// The preview must have no parent before it becomes this pane's secondary view.
			preview.assert_unparented();
			
			// puzzle will not be visible until this time
			//
			secondary_view = preview;
			
			// The stored skin is reselected only when the browser has no selection, so a choice
			// made earlier survives switching panes.
			if (browser_view.selected_item == null) {
				select_skin();
			}

			browser_view.Focus();
		}
		
		public void deactivate(Context c) {
			
			// The cast relies on activate having set the preview, so deactivate must follow
			// activate.
			c[ContextTag.SKIN] = ((PuzzlePreview) secondary_view).view.skin;
			
			// Remove nested.
			//
			secondary_view = null;
		}

		#endregion

	}
}
