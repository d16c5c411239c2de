using System.Resources;


namespace SokoSave.Options
{
    partial class AccessoriesPane
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AccessoriesPane));
			this.control_panel = new System.Windows.Forms.Panel();
			this.menu_overlay_switch = new System.Windows.Forms.CheckBox();
			this.title_overlay_switch = new System.Windows.Forms.CheckBox();
			this.navigation_overlay_switch = new System.Windows.Forms.CheckBox();
			this.score_overlay_switch = new System.Windows.Forms.CheckBox();
			this.playback_toolbar_switch = new System.Windows.Forms.CheckBox();
			this.control_panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// control_panel
			// 
			resources.ApplyResources(this.control_panel, "control_panel");
			this.control_panel.Controls.Add(this.menu_overlay_switch);
			this.control_panel.Controls.Add(this.title_overlay_switch);
			this.control_panel.Controls.Add(this.navigation_overlay_switch);
			this.control_panel.Controls.Add(this.score_overlay_switch);
			this.control_panel.Controls.Add(this.playback_toolbar_switch);
			this.control_panel.Name = "control_panel";
			// 
			// menu_overlay_switch
			// 
			resources.ApplyResources(this.menu_overlay_switch, "menu_overlay_switch");
			this.menu_overlay_switch.Name = "menu_overlay_switch";
			this.menu_overlay_switch.CheckStateChanged += new System.EventHandler(this.menu_overlay_switch_checked);
			// 
			// title_overlay_switch
			// 
			resources.ApplyResources(this.title_overlay_switch, "title_overlay_switch");
			this.title_overlay_switch.Name = "title_overlay_switch";
			this.title_overlay_switch.CheckStateChanged += new System.EventHandler(this.title_overlay_switch_checked);
			// 
			// navigation_overlay_switch
			// 
			resources.ApplyResources(this.navigation_overlay_switch, "navigation_overlay_switch");
			this.navigation_overlay_switch.Name = "navigation_overlay_switch";
			this.navigation_overlay_switch.CheckStateChanged += new System.EventHandler(this.navigation_overlay_checked);
			// 
			// score_overlay_switch
			// 
			resources.ApplyResources(this.score_overlay_switch, "score_overlay_switch");
			this.score_overlay_switch.Name = "score_overlay_switch";
			this.score_overlay_switch.CheckStateChanged += new System.EventHandler(this.score_overlay_checked);
			// 
			// playback_toolbar_switch
			// 
			resources.ApplyResources(this.playback_toolbar_switch, "playback_toolbar_switch");
			this.playback_toolbar_switch.Name = "playback_toolbar_switch";
			this.playback_toolbar_switch.CheckStateChanged += new System.EventHandler(this.playback_toolbar_checked);
			// 
			// AccessoriesPane
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.control_panel);
			this.Name = "AccessoriesPane";
			resources.ApplyResources(this, "$this");
			this.control_panel.ResumeLayout(false);
			this.ResumeLayout(false);
		}

        #endregion

        private System.Windows.Forms.Panel control_panel;
        private System.Windows.Forms.CheckBox navigation_overlay_switch;
        private System.Windows.Forms.CheckBox score_overlay_switch;
        private System.Windows.Forms.CheckBox playback_toolbar_switch;
        private System.Windows.Forms.CheckBox title_overlay_switch;
        private System.Windows.Forms.CheckBox menu_overlay_switch;
    }
}
