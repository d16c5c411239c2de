namespace SokoSave.Mobile {
    partial class AboutView {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutView));
            this.background_view = new ZenroNex.Visual.TransparentControlContainer();
            this.contact_link_label = new ZenroNex.Visual.TransparentLinkLabel();
            this.copyright_label = new ZenroNex.Visual.TransparentLabel();
            this.website_link_label = new ZenroNex.Visual.TransparentLinkLabel();
            this.app_name_label = new ZenroNex.Visual.TransparentLabel();
            this.author_label = new ZenroNex.Visual.TransparentLabel();
            this.app_icon_box = new System.Windows.Forms.PictureBox();
            this.update_panel = new ZenroNex.Visual.ProductUpdatePanel();
            this.background_view.SuspendLayout();
            this.SuspendLayout();
            // 
            // background_view
            // 
            this.background_view.Controls.Add(this.contact_link_label);
            this.background_view.Controls.Add(this.copyright_label);
            this.background_view.Controls.Add(this.website_link_label);
            this.background_view.Controls.Add(this.app_name_label);
            this.background_view.Controls.Add(this.author_label);
            this.background_view.Controls.Add(this.app_icon_box);
            this.background_view.Controls.Add(this.update_panel);
            resources.ApplyResources(this.background_view, "background_view");
            this.background_view.Name = "background_view";
            // 
            // contact_link_label
            // 
            resources.ApplyResources(this.contact_link_label, "contact_link_label");
            this.contact_link_label.ForeColor = System.Drawing.Color.Blue;
            this.contact_link_label.highlight_color = System.Drawing.Color.Transparent;
            this.contact_link_label.Name = "contact_link_label";
            this.contact_link_label.shadow_color = System.Drawing.Color.Transparent;
            this.contact_link_label.string_align = System.Drawing.StringAlignment.Far;
            this.contact_link_label.Click += new System.EventHandler(this.email_contact_click);
            // 
            // copyright_label
            // 
            resources.ApplyResources(this.copyright_label, "copyright_label");
            this.copyright_label.ForeColor = System.Drawing.Color.Coral;
            this.copyright_label.highlight_color = System.Drawing.Color.Transparent;
            this.copyright_label.Name = "copyright_label";
            this.copyright_label.shadow_color = System.Drawing.Color.Black;
            this.copyright_label.string_align = System.Drawing.StringAlignment.Far;
            // 
            // website_link_label
            // 
            resources.ApplyResources(this.website_link_label, "website_link_label");
            this.website_link_label.ForeColor = System.Drawing.Color.Blue;
            this.website_link_label.highlight_color = System.Drawing.Color.Transparent;
            this.website_link_label.Name = "website_link_label";
            this.website_link_label.shadow_color = System.Drawing.Color.Transparent;
            this.website_link_label.string_align = System.Drawing.StringAlignment.Far;
            this.website_link_label.Click += new System.EventHandler(this.visit_website_click);
            // 
            // app_name_label
            // 
            resources.ApplyResources(this.app_name_label, "app_name_label");
            this.app_name_label.ForeColor = System.Drawing.Color.Magenta;
            this.app_name_label.highlight_color = System.Drawing.Color.LavenderBlush;
            this.app_name_label.Name = "app_name_label";
            this.app_name_label.shadow_color = System.Drawing.Color.DarkViolet;
            this.app_name_label.string_align = System.Drawing.StringAlignment.Far;
            // 
            // author_label
            // 
            resources.ApplyResources(this.author_label, "author_label");
            this.author_label.ForeColor = System.Drawing.Color.Gold;
            this.author_label.highlight_color = System.Drawing.Color.White;
            this.author_label.Name = "author_label";
            this.author_label.shadow_color = System.Drawing.Color.DimGray;
            this.author_label.string_align = System.Drawing.StringAlignment.Far;
            // 
            // app_icon_box
            // 
            resources.ApplyResources(this.app_icon_box, "app_icon_box");
            this.app_icon_box.Name = "app_icon_box";
            // 
            // update_panel
            // 
            resources.ApplyResources(this.update_panel, "update_panel");
            this.update_panel.Name = "update_panel";
            // 
            // AboutView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.background_view);
            this.Name = "AboutView";
            resources.ApplyResources(this, "$this");
            this.background_view.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private ZenroNex.Visual.TransparentControlContainer background_view;
        private System.Windows.Forms.PictureBox app_icon_box;
        private ZenroNex.Visual.TransparentLabel author_label;
        private ZenroNex.Visual.TransparentLabel app_name_label;
        private ZenroNex.Visual.TransparentLinkLabel website_link_label;
        private ZenroNex.Visual.TransparentLabel copyright_label;
        private ZenroNex.Visual.TransparentLinkLabel contact_link_label;
        private ZenroNex.Visual.ProductUpdatePanel update_panel;
    }
}
