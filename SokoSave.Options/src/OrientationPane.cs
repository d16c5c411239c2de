/*
 * Options pane that chooses which of six hardware application keys, if any, is stored in
 * VisualOptions.orientation_hardware_button. A checkbox turns the assignment on and off and
 * enables the combo box of key names. load maps the stored key to a combo index. save maps the
 * selected index back to a key, or stores None when the box is unchecked. validate never reports
 * an error.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

using ZenroNex.Core;
using ZenroNex.Options;
using ZenroNex.Visual;

using SokoSave.Core;
using SokoSave.Visual;

namespace SokoSave.Options
{
	public class OrientationPane : UserControl, Pane
	{
		/// <summary>
		/// The array order defines the combo items: item i stands for BUTTONS[i] in both load and
		/// save.
		/// </summary>
		private static readonly HardwareKeys[] BUTTONS =
		{
			HardwareKeys.ApplicationKey1, HardwareKeys.ApplicationKey2, HardwareKeys.ApplicationKey3,
			HardwareKeys.ApplicationKey4,	HardwareKeys.ApplicationKey5,	HardwareKeys.ApplicationKey6,
		};

		private string localized_text;

		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.ComboBox combo;
		private System.Windows.Forms.Panel bottom_panel;
		private System.Windows.Forms.Label label;
		private System.Windows.Forms.Panel label_spacer;
		private System.Windows.Forms.Panel checkbox_panel;
		private System.Windows.Forms.CheckBox checkbox;
		private System.Windows.Forms.Panel combo_spacer;

		public OrientationPane()
		{
			ResourceManagerJSON rm = new ResourceManagerJSON(typeof(OrientationPane));

			this.localized_text = rm["item"];

			// The outer suspend keeps layout paused until the combo items are filled, beyond
			// InitializeComponent's own suspend and resume.
			this.SuspendLayout();
			this.InitializeComponent();

			string item_pattern = rm["appbutton"];

			for (int i = 0; i < BUTTONS.Length; i++)
			{
				// Item labels are numbered from 1; index 0 is formatted with 1 in the "appbutton"
				// pattern.
				combo.Items.Add(String.Format(item_pattern, i + 1));
			}
			// Selecting index 0 gives save a valid key if load finds no match in BUTTONS.
			combo.SelectedIndex = 0;

			this.ResumeLayout();
		}

		public Control get_pane_control()
		{
			return this;
		}

		public string get_tag()
		{
			return "orientation";
		}

		public string get_text()
		{
			return this.localized_text;
		}

		public string get_help_section()
		{
			return null;
		}

		public bool has_menu_items()
		{
			return false;
		}

		public MenuItem[] get_menu_items()
		{
			return null;
		}

		public string validate(Context c)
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
			HardwareKeys hwk = VisualOptions.orientation_hardware_button;

			bool assigned = hwk != HardwareKeys.None;
			checkbox.Checked = assigned;
			combo.Enabled = assigned;
			if (assigned)
			{
				// A stored key not found in BUTTONS leaves the current selection with the checkbox
				// still checked.
				for (int i = 0; i < BUTTONS.Length; i++)
				{
					if (hwk == BUTTONS[i])
					{
						combo.SelectedIndex = i;
						break;
					}
				}
			}
		}

		public void save(Context c)
		{
			HardwareKeys hwk = HardwareKeys.None;
			if (checkbox.Checked)
			{
				int index = combo.SelectedIndex;
				// With no selection (-1), the key stays None even though the box is checked.
				if (index >= 0  && index < BUTTONS.Length)
				{
					hwk = BUTTONS[index];
				}
			}
			VisualOptions.orientation_hardware_button = hwk;
		}

		private void checkbox_changed(object sender, System.EventArgs e)
		{
			// Called on CheckStateChanged, so the combo box is only usable while an assignment is
			// enabled.
			combo.Enabled = checkbox.Checked;
		}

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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OrientationPane));
			this.combo = new System.Windows.Forms.ComboBox();
			this.bottom_panel = new System.Windows.Forms.Panel();
			this.label = new System.Windows.Forms.Label();
			this.label_spacer = new System.Windows.Forms.Panel();
			this.checkbox_panel = new System.Windows.Forms.Panel();
			this.checkbox = new System.Windows.Forms.CheckBox();
			this.combo_spacer = new System.Windows.Forms.Panel();
			this.bottom_panel.SuspendLayout();
			this.checkbox_panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// combo
			// 
			resources.ApplyResources(this.combo, "combo");
			this.combo.Name = "combo";
			// 
			// bottom_panel
			// 
			this.bottom_panel.Controls.Add(this.label);
			this.bottom_panel.Controls.Add(this.label_spacer);
			this.bottom_panel.Controls.Add(this.checkbox_panel);
			resources.ApplyResources(this.bottom_panel, "bottom_panel");
			this.bottom_panel.Name = "bottom_panel";
			// 
			// label
			// 
			resources.ApplyResources(this.label, "label");
			this.label.Name = "label";
			// 
			// label_spacer
			// 
			resources.ApplyResources(this.label_spacer, "label_spacer");
			this.label_spacer.Name = "label_spacer";
			// 
			// checkbox_panel
			// 
			this.checkbox_panel.Controls.Add(this.checkbox);
			resources.ApplyResources(this.checkbox_panel, "checkbox_panel");
			this.checkbox_panel.Name = "checkbox_panel";
			// 
			// checkbox
			// 
			resources.ApplyResources(this.checkbox, "checkbox");
			this.checkbox.Name = "checkbox";
			this.checkbox.CheckStateChanged += new System.EventHandler(this.checkbox_changed);
			// 
			// combo_spacer
			// 
			resources.ApplyResources(this.combo_spacer, "combo_spacer");
			this.combo_spacer.Name = "combo_spacer";
			// 
			// OrientationPane
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.bottom_panel);
			this.Controls.Add(this.combo);
			this.Controls.Add(this.combo_spacer);
			this.Name = "OrientationPane";
			this.bottom_panel.ResumeLayout(false);
			this.checkbox_panel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
