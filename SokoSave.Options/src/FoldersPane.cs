/*
 * Options pane for editing four folder paths held in CoreOptions: the user folder, puzzles,
 * backgrounds and skins. load copies the stored paths into the text boxes, and shows the last
 * three in collapsed form through CoreOptions.path_expander. validate checks the fields in order,
 * expanding each path and creating any missing folder; it returns the first error and moves focus
 * to that field. save writes the trimmed text back unexpanded. The browse buttons and the
 * lost-focus handlers keep the three collapsible fields in collapsed form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.IO;
using System.Windows.Forms;

using ZenroNex.Browser;
using ZenroNex.Core;
using ZenroNex.Options;
using ZenroNex.Visual;

using SokoSave.Core;
using SokoSave.Visual;

namespace SokoSave.Options
{
	public class FoldersPane : UserControl, Pane
	{
		public FoldersPane()
		{
			// The "item" resource text is kept as the pane's display name for get_text.
			this.localized_text = new ResourceManagerJSON(typeof(FoldersPane))["item"];
			this.InitializeComponent();
		}

		public Control get_pane_control()
		{
			return this;
		}

		public string get_tag()
		{
			return "folders";
		}

		public string get_text()
		{
			return this.localized_text;
		}

		public string get_help_section()
		{
			return FoldersPane.HELP_SECTION;
		}

		public bool has_menu_items()
		{
			return false;
		}

		public MenuItem[] get_menu_items()
		{
			return null;
		}

		public void activate(Context c)
		{
		}

		public void deactivate(Context c)
		{
		}

		public void load(Context c)
		{
			// The user folder is shown exactly as stored, without collapsing, unlike the other
			// three.
			this.soko_user_field.Text = CoreOptions.path_sokouser;
			this.puzzles_field.Text = collapse(CoreOptions.path_puzzles);
			this.backgrounds_field.Text = collapse(CoreOptions.path_backgrounds);
			this.skins_field.Text = collapse(CoreOptions.path_skins);
		}

		public void save(Context c)
		{
			// Each field is stored as trimmed text, so collapsed paths are saved in collapsed
			// form.
			CoreOptions.path_sokouser = get_path(this.soko_user_field);
			CoreOptions.path_puzzles = get_path(this.puzzles_field);
			CoreOptions.path_backgrounds = get_path(this.backgrounds_field);
			CoreOptions.path_skins = get_path(this.skins_field);
		}

		public string validate(Context c)
		{
			string s;
			// The short-circuit || stops at the first failing field, so only that field is focused
			// and only its message is returned; fields after it are not checked, and no folders
			// are created for them.
			if ((s = validate_dir(this.soko_user_field)) != null
				|| (s = validate_dir(this.puzzles_field)) != null
				|| (s = validate_dir(this.backgrounds_field)) != null
				|| (s = validate_dir(this.skins_field)) != null)
			{
				return s;
			}
			return null;
		}

		private static string get_path(TextBox field)
		{
			return field.Text.Trim();
		}

		private static string expand(string path)
		{
			return CoreOptions.path_expander.expand(path);
		}

		private static string collapse(string path)
		{
			return CoreOptions.path_expander.collapse(path);
		}

		/// <summary>
		/// Returns null when the expanded path is an existing folder or could be created; otherwise
		/// it focuses the field and returns a message ending in the entered path. Creating a
		/// missing folder is a side effect of validation.
		/// </summary>
		private static string validate_dir(TextBox field)
		{
			string msg = null;

			string path = get_path(field);
			string expanded = expand(path);
			if (!Directory.Exists(expanded))
			{
				// An existing file at that path blocks folder creation, so the localized
				// "error.notfolder" text is used.
				if (File.Exists(expanded))
				{
					msg = new ResourceManagerJSON(typeof(FoldersPane))["error.notfolder"];
				}
				else
				{
					try
					{
						Directory.CreateDirectory(expanded);
					}
					catch (Exception e)
					{
						Logger.report(e);
						// The exception text becomes the message shown to the user; the exception
						// itself also goes to the log.
						msg = e.Message;
					}
				}
			}

			if (msg != null)
			{
				field.SelectAll();
				field.Focus();

				// Any trailing period is dropped, then restored or replaced by the path. Example:
				// "Access denied." with path "Skins" gives "Access denied: Skins"; with an empty
				// path it gives "Access denied.".
				StringBuilder b = new StringBuilder(msg);
				if (b.Length > 0 && b[b.Length - 1] == '.')
				{
					b.Length -= 1;
				}

				if (String.IsNullOrEmpty(path))
				{
					b.Append('.');
				}
				else
				{
					b.Append(": ").Append(path);
				}

				return b.ToString();
			}
			return null;
		}

		#region Minor visual tweaks

		private void lost_focus_puzzles(object sender, System.EventArgs e)
		{
			// Re-collapses whatever the user typed once the field loses focus, matching how load
			// shows it.
			puzzles_field.Text = collapse(get_path(puzzles_field));
		}

		private void lost_focus_backgrounds(object sender, System.EventArgs e)
		{
			backgrounds_field.Text = collapse(get_path(backgrounds_field));
		}

		private void lost_focus_skins(object sender, System.EventArgs e)
		{
			skins_field.Text = collapse(get_path(skins_field));
		}

		#endregion
		#region Folder-finding buttons

		private void soko_user_click(object sender, System.EventArgs e)
		{
			// false means the user folder is passed to the dialog and written back without
			// expanding or collapsing.
			choose_dir(soko_user_field, false);
		}

		private void puzzles_click(object sender, System.EventArgs e)
		{
			choose_dir(puzzles_field, true);
		}

		private void backgrounds_click(object sender, System.EventArgs e)
		{
			choose_dir(backgrounds_field, true);
		}

		private void skins_click(object sender, System.EventArgs e)
		{
			choose_dir(skins_field, true);
		}

		private void choose_dir(TextBox t, bool massage)
		{
			string p = get_path(t);
			if (massage)
			{
				p = expand(p);
			}

			// A missing start folder is created before the dialog opens; if creation fails, it is
			// only logged and the dialog still opens with p.
			if (!String.IsNullOrEmpty(p) && !Directory.Exists(p))
			{
				try
				{
					Directory.CreateDirectory(p);
				}
				catch (Exception e)
				{
					Logger.report(e);
				}
			}
			DirectoryInfo d = DirBrowserDialog.choose_dir(p);
			// A null result means nothing was chosen, and the field keeps its text.
			if (d != null)
			{
				p = d.FullName;
				t.Text = massage ? collapse(p) : p;
			}
		}

		#endregion
		#region Component Designer generated code

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Generated
		private static readonly string HELP_SECTION = "customization";

		private System.ComponentModel.IContainer components = null;

		private string localized_text;

		private System.Windows.Forms.Label soko_user_label;
		private System.Windows.Forms.Label puzzles_label;
		private System.Windows.Forms.Label backgrounds_label;
		private System.Windows.Forms.Label skins_label;
		private System.Windows.Forms.Panel soko_user_panel;
		private System.Windows.Forms.Button soko_user_button;
		/// <summary>
		/// The MobileTextBox fields are handed to get_path and validate_dir as TextBox.
		/// </summary>
		private ZenroNex.Visual.MobileTextBox soko_user_field;
		private System.Windows.Forms.Panel puzzles_panel;
		private ZenroNex.Visual.MobileTextBox puzzles_field;
		private System.Windows.Forms.Button puzzles_button;
		private System.Windows.Forms.Panel backgrounds_panel;
		private ZenroNex.Visual.MobileTextBox backgrounds_field;
		private System.Windows.Forms.Button backgrounds_button;
		private System.Windows.Forms.Panel skins_panel;
		private ZenroNex.Visual.MobileTextBox skins_field;
		private System.Windows.Forms.Button skins_button;
		private System.Windows.Forms.Panel soko_user_spacer;
		private System.Windows.Forms.Panel puzzles_spacer;
		private System.Windows.Forms.Panel backgrounds_spacer;
		private System.Windows.Forms.Panel skins_spacer;
		private System.Windows.Forms.Panel top_spacer;
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FoldersPane));
			this.soko_user_label = new System.Windows.Forms.Label();
			this.puzzles_label = new System.Windows.Forms.Label();
			this.backgrounds_label = new System.Windows.Forms.Label();
			this.skins_label = new System.Windows.Forms.Label();
			this.soko_user_panel = new System.Windows.Forms.Panel();
			this.soko_user_button = new System.Windows.Forms.Button();
			this.soko_user_field = new ZenroNex.Visual.MobileTextBox();
			this.puzzles_panel = new System.Windows.Forms.Panel();
			this.puzzles_button = new System.Windows.Forms.Button();
			this.puzzles_field = new ZenroNex.Visual.MobileTextBox();
			this.backgrounds_panel = new System.Windows.Forms.Panel();
			this.backgrounds_button = new System.Windows.Forms.Button();
			this.backgrounds_field = new ZenroNex.Visual.MobileTextBox();
			this.skins_panel = new System.Windows.Forms.Panel();
			this.skins_button = new System.Windows.Forms.Button();
			this.skins_field = new ZenroNex.Visual.MobileTextBox();
			this.soko_user_spacer = new System.Windows.Forms.Panel();
			this.puzzles_spacer = new System.Windows.Forms.Panel();
			this.backgrounds_spacer = new System.Windows.Forms.Panel();
			this.skins_spacer = new System.Windows.Forms.Panel();
			this.top_spacer = new System.Windows.Forms.Panel();
			this.soko_user_panel.SuspendLayout();
			this.puzzles_panel.SuspendLayout();
			this.backgrounds_panel.SuspendLayout();
			this.skins_panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// soko_user_label
			// 
			resources.ApplyResources(this.soko_user_label, "soko_user_label");
			this.soko_user_label.Name = "soko_user_label";
			// 
			// puzzles_label
			// 
			resources.ApplyResources(this.puzzles_label, "puzzles_label");
			this.puzzles_label.Name = "puzzles_label";
			// 
			// backgrounds_label
			// 
			resources.ApplyResources(this.backgrounds_label, "backgrounds_label");
			this.backgrounds_label.Name = "backgrounds_label";
			// 
			// skins_label
			// 
			resources.ApplyResources(this.skins_label, "skins_label");
			this.skins_label.Name = "skins_label";
			// 
			// soko_user_panel
			// 
			this.soko_user_panel.Controls.Add(this.soko_user_field);
			this.soko_user_panel.Controls.Add(this.soko_user_spacer);
			this.soko_user_panel.Controls.Add(this.soko_user_button);
			resources.ApplyResources(this.soko_user_panel, "soko_user_panel");
			this.soko_user_panel.Name = "soko_user_panel";
			// 
			// soko_user_button
			// 
			resources.ApplyResources(this.soko_user_button, "soko_user_button");
			this.soko_user_button.Name = "soko_user_button";
			this.soko_user_button.Click += new System.EventHandler(this.soko_user_click);
			// 
			// soko_user_field
			// 
			resources.ApplyResources(this.soko_user_field, "soko_user_field");
			this.soko_user_field.Name = "soko_user_field";
			// 
			// puzzles_panel
			// 
			this.puzzles_panel.Controls.Add(this.puzzles_field);
			this.puzzles_panel.Controls.Add(this.puzzles_spacer);
			this.puzzles_panel.Controls.Add(this.puzzles_button);
			resources.ApplyResources(this.puzzles_panel, "puzzles_panel");
			this.puzzles_panel.Name = "puzzles_panel";
			// 
			// puzzles_button
			// 
			resources.ApplyResources(this.puzzles_button, "puzzles_button");
			this.puzzles_button.Name = "puzzles_button";
			this.puzzles_button.Click += new System.EventHandler(this.puzzles_click);
			// 
			// puzzles_field
			// 
			resources.ApplyResources(this.puzzles_field, "puzzles_field");
			this.puzzles_field.Name = "puzzles_field";
			this.puzzles_field.LostFocus += new System.EventHandler(this.lost_focus_puzzles);
			// 
			// backgrounds_panel
			// 
			this.backgrounds_panel.Controls.Add(this.backgrounds_field);
			this.backgrounds_panel.Controls.Add(this.backgrounds_spacer);
			this.backgrounds_panel.Controls.Add(this.backgrounds_button);
			resources.ApplyResources(this.backgrounds_panel, "backgrounds_panel");
			this.backgrounds_panel.Name = "backgrounds_panel";
			// 
			// backgrounds_button
			// 
			resources.ApplyResources(this.backgrounds_button, "backgrounds_button");
			this.backgrounds_button.Name = "backgrounds_button";
			this.backgrounds_button.Click += new System.EventHandler(this.backgrounds_click);
			// 
			// backgrounds_field
			// 
			resources.ApplyResources(this.backgrounds_field, "backgrounds_field");
			this.backgrounds_field.Name = "backgrounds_field";
			this.backgrounds_field.LostFocus += new System.EventHandler(this.lost_focus_backgrounds);
			// 
			// skins_panel
			// 
			this.skins_panel.Controls.Add(this.skins_field);
			this.skins_panel.Controls.Add(this.skins_spacer);
			this.skins_panel.Controls.Add(this.skins_button);
			resources.ApplyResources(this.skins_panel, "skins_panel");
			this.skins_panel.Name = "skins_panel";
			// 
			// skins_button
			// 
			resources.ApplyResources(this.skins_button, "skins_button");
			this.skins_button.Name = "skins_button";
			this.skins_button.Click += new System.EventHandler(this.skins_click);
			// 
			// skins_field
			// 
			resources.ApplyResources(this.skins_field, "skins_field");
			this.skins_field.Name = "skins_field";
			this.skins_field.LostFocus += new System.EventHandler(this.lost_focus_skins);
			// 
			// soko_user_spacer
			// 
			resources.ApplyResources(this.soko_user_spacer, "soko_user_spacer");
			this.soko_user_spacer.Name = "soko_user_spacer";
			// 
			// puzzles_spacer
			// 
			resources.ApplyResources(this.puzzles_spacer, "puzzles_spacer");
			this.puzzles_spacer.Name = "puzzles_spacer";
			// 
			// backgrounds_spacer
			// 
			resources.ApplyResources(this.backgrounds_spacer, "backgrounds_spacer");
			this.backgrounds_spacer.Name = "backgrounds_spacer";
			// 
			// skins_spacer
			// 
			resources.ApplyResources(this.skins_spacer, "skins_spacer");
			this.skins_spacer.Name = "skins_spacer";
			// 
			// top_spacer
			// 
			resources.ApplyResources(this.top_spacer, "top_spacer");
			this.top_spacer.Name = "top_spacer";
			// 
			// FoldersPane
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.skins_label);
			this.Controls.Add(this.skins_panel);
			this.Controls.Add(this.backgrounds_label);
			this.Controls.Add(this.backgrounds_panel);
			this.Controls.Add(this.puzzles_label);
			this.Controls.Add(this.puzzles_panel);
			this.Controls.Add(this.soko_user_label);
			this.Controls.Add(this.soko_user_panel);
			this.Controls.Add(this.top_spacer);
			this.Name = "FoldersPane";
			this.soko_user_panel.ResumeLayout(false);
			this.puzzles_panel.ResumeLayout(false);
			this.backgrounds_panel.ResumeLayout(false);
			this.skins_panel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		#endregion
	}
}
