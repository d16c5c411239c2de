/*
 * Options page for automatic product-update checks. The constructor lays out the designer
 * controls, sizes the update container to the panel's preferred height and orders the interval
 * radios by day count. load maps the stored interval onto a radio, and save writes the checked
 * radio's days back. activate starts a check until one has succeeded, deactivate aborts it, and
 * product_checked records the outcome.
 */
using System;
using System.Windows.Forms;
using ZenroNex.Core;
using ZenroNex.Options;
using ZenroNex.Visual;
using SokoSave.Core;
using System.ComponentModel;

namespace SokoSave.Options
{
    public class UpdatesPane :  UserControl, Pane
    {
        private System.ComponentModel.IContainer components;
        private CheckBox auto_switch;
        private Label product_updates_label;
        private Panel update_container;
        private ProductUpdatePanel update_panel;
        private Panel radio_panel;
        private RadioButton monthly_radio;
        private RadioButton weekly_radio;
        private RadioButton daily_radio;
        private Panel radio_indent;
        /// <summary>
        /// Daily, weekly and monthly in ascending day order (Tags 1, 7, 30); the first-match search
        /// in load depends on this order.
        /// </summary>
        private RadioButton[] intervals;
        private bool checked_version;

        private ResourceManagerJSON res;

        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }


        #region Visual Studio designer initialization
        /// <summary>
        /// By default automatic checking is on and daily is selected; each radio's Tag holds its
        /// interval in days.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdatesPane));
            this.auto_switch = new System.Windows.Forms.CheckBox();
            this.product_updates_label = new System.Windows.Forms.Label();
            this.update_container = new System.Windows.Forms.Panel();
            this.update_panel = new ZenroNex.Visual.ProductUpdatePanel();
            this.radio_panel = new System.Windows.Forms.Panel();
            this.monthly_radio = new System.Windows.Forms.RadioButton();
            this.weekly_radio = new System.Windows.Forms.RadioButton();
            this.daily_radio = new System.Windows.Forms.RadioButton();
            this.radio_indent = new System.Windows.Forms.Panel();
            this.update_container.SuspendLayout();
            this.radio_panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // auto_switch
            // 
            this.auto_switch.Checked = true;
            this.auto_switch.CheckState = System.Windows.Forms.CheckState.Checked;
            resources.ApplyResources(this.auto_switch, "auto_switch");
            this.auto_switch.Name = "auto_switch";
            this.auto_switch.CheckStateChanged += new System.EventHandler(this.auto_changed);
            // 
            // product_updates_label
            // 
            resources.ApplyResources(this.product_updates_label, "product_updates_label");
            this.product_updates_label.Name = "product_updates_label";
            // 
            // update_container
            // 
            this.update_container.Controls.Add(this.update_panel);
            resources.ApplyResources(this.update_container, "update_container");
            this.update_container.Name = "update_container";
            // 
            // update_panel
            // 
            resources.ApplyResources(this.update_panel, "update_panel");
            this.update_panel.Name = "update_panel";
            // 
            // radio_panel
            // 
            this.radio_panel.Controls.Add(this.monthly_radio);
            this.radio_panel.Controls.Add(this.weekly_radio);
            this.radio_panel.Controls.Add(this.daily_radio);
            this.radio_panel.Controls.Add(this.radio_indent);
            resources.ApplyResources(this.radio_panel, "radio_panel");
            this.radio_panel.Name = "radio_panel";
            // 
            // monthly_radio
            // 
            resources.ApplyResources(this.monthly_radio, "monthly_radio");
            this.monthly_radio.Name = "monthly_radio";
            this.monthly_radio.TabStop = false;
            this.monthly_radio.Tag = "30";
            // 
            // weekly_radio
            // 
            resources.ApplyResources(this.weekly_radio, "weekly_radio");
            this.weekly_radio.Name = "weekly_radio";
            this.weekly_radio.TabStop = false;
            this.weekly_radio.Tag = "7";
            // 
            // daily_radio
            // 
            this.daily_radio.Checked = true;
            resources.ApplyResources(this.daily_radio, "daily_radio");
            this.daily_radio.Name = "daily_radio";
            this.daily_radio.Tag = "1";

            // 
            // radio_indent
            // 
            resources.ApplyResources(this.radio_indent, "radio_indent");
            this.radio_indent.Name = "radio_indent";
            // 
            // UpdatesPane
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.radio_panel);
            this.Controls.Add(this.update_container);
            this.Controls.Add(this.auto_switch);
            this.Controls.Add(this.product_updates_label);
            this.Name = "UpdatesPane";
            this.update_container.ResumeLayout(false);
            this.radio_panel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion


        public UpdatesPane()
        {
            res = new ResourceManagerJSON(typeof(UpdatesPane));
            InitializeComponent();
            // Keeps the container's extra space around the panel while fitting the panel's
            // preferred height: a container of 120 and a panel of 100 with a preferred height of
            // 80 gives 100.
            int diff = update_container.Height - update_panel.Height;
            update_container.Height = diff + update_panel.get_preferred_height();
            intervals = new RadioButton[] { daily_radio, weekly_radio, monthly_radio };
            this.checked_version = false;
            update_panel.product_checked +=
                new ProductUpdatePanel.ProductChecked(this.product_checked);
        }

        public Control get_pane_control() { return this; }
        public string get_tag() { return "updates"; }
        public string get_text() { return res["item.updates"]; }

        public string get_help_section() { return null; }

        public bool has_menu_items() { return true; }

        public string validate( Context c ) { return null; }

        public MenuItem[] get_menu_items()
        {
            return new MenuItem[] { new_website_item() };
        }

        public void load( Context c )
        {
            auto_switch.Checked = CoreOptions.product_update_check_auto;
            // Enabling is set here because assigning an unchanged Checked value raises no
            // CheckStateChanged event.
            enable_interval( auto_switch.Checked );
            int interval = CoreOptions.product_update_check_interval_days;
            // Daily stays checked when the stored interval exceeds every radio's days.
            intervals[0].Checked = true;
            foreach( RadioButton r in intervals )
            {
                // Picks the shortest interval that covers the stored value: 10 days skips 1 and 7
                // and checks monthly, while 45 matches none.
                if( interval <= get_interval( r ) )
                {
                    r.Checked = true;
                    return;
                }
            }
        }

        public void save( Context c )
        {
            CoreOptions.product_update_check_auto = auto_switch.Checked;
            // Saved as daily if no radio is checked.
            int interval = 1;
            foreach( RadioButton r in intervals )
            {
                if( r.Checked )
                {
                    interval = get_interval( r );
                    break;
                }
            }
            CoreOptions.product_update_check_interval_days = interval;
        }

        public void activate( Context c )
        {
            // Checks only once per dialog after a check that did not end in FAILED, so revisiting
            // the page does not repeat a successful check.
            if( !checked_version && CoreOptions.product_update_check_auto )
            {
                update_panel.check();
            }
        }

        public void deactivate( Context c )
        {
            // Stops any check still running when the user leaves the page.
            update_panel.abort();
        }

        private void product_checked( ProductUpdatePanel sender,
                                      ProductUpdatePanel.ProductCheckedArgs e )
        {
            // A FAILED result leaves the flag false so the next activation tries again.
            checked_version = e.result != ProductUpdatePanel.Result.FAILED;
        }

        private MenuItem new_website_item()
        {
            MenuItem item = new MenuItem();
            item.Text = res["item.website"];
            item.Click += new EventHandler( this.website_click );
            return item;
        }

        private void website_click( object sender, EventArgs e )
        {
            // Opens the website of the newest version the check found, or the current product's
            // website when none is known.
            UriUtil.open( update_panel.newest != null ?
                          update_panel.newest[ProductDetail.WEBSITE] :
                          update_panel.current[ProductDetail.WEBSITE] );
        }

        /// <summary>
        /// Keeps the interval choices enabled only while automatic checking is on.
        /// </summary>
        private void auto_changed( object sender, EventArgs e )
        {
            enable_interval( auto_switch.Checked );
        }

        private void enable_interval( bool enable )
        {
            foreach( RadioButton r in intervals )
            {
                r.Enabled = enable;
            }
        }

        /// <summary>
        /// Reads the day count stored as text in the control's Tag; a missing or non-numeric Tag is
        /// logged and yields 1.
        /// </summary>
        private static int get_interval( Control c )
        {
            try
            {
                return int.Parse( c.Tag.ToString() );
            }
            catch( Exception e )
            {
                Logger.report( e );
            }
            return 1;   // daily
        }
    }
}
