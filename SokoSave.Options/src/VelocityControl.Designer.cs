using System.Resources;


namespace SokoSave.Options
{
    partial class VelocityControl
    {
        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VelocityControl));
			this.preview = new SokoSave.Visual.PuzzleView();
			this.title_label = new System.Windows.Forms.Label();
			this.animate_switch = new System.Windows.Forms.CheckBox();
			this.slider = new ZenroNex.Visual.Slider();
			this.SuspendLayout();
			// 
			// preview
			// 
			resources.ApplyResources(this.preview, "preview");
			this.preview.Name = "preview";
			// 
			// title_label
			// 
			resources.ApplyResources(this.title_label, "title_label");
			this.title_label.Name = "title_label";
			// 
			// animate_switch
			// 
			this.animate_switch.Checked = true;
			this.animate_switch.CheckState = System.Windows.Forms.CheckState.Checked;
			resources.ApplyResources(this.animate_switch, "animate_switch");
			this.animate_switch.Name = "animate_switch";
			this.animate_switch.CheckStateChanged += new System.EventHandler(this.animate_changed);
			// 
			// slider
			// 
			this.slider.BackColor = System.Drawing.SystemColors.Window;
			resources.ApplyResources(this.slider, "slider");
			this.slider.Name = "slider";
			// 
			// VelocityControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.animate_switch);
			this.Controls.Add(this.preview);
			this.Controls.Add(this.slider);
			this.Controls.Add(this.title_label);
			this.Name = "VelocityControl";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);
		}

        #endregion
    }
}
