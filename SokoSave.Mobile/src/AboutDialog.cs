/*
 * Shows an about view inside a modal mobile form. On softkey devices it adds a second menu item
 * that opens a download when an update check reports the product outdated, and the website
 * otherwise. The constructor subscribes to the update panel's result event, OnLoad may start the
 * check, and OnClosing aborts it. Each result sets newer_available, and refresh_menu rebuilds the
 * items through create_menu_items.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SokoSave.Mobile
{
public class AboutDialog : ZenroNex.Visual.MobileForm
{
    private AboutView about_control;
    /// <summary>
    /// Written only by product_checked and read by create_menu_items to choose between the download
    /// and website items.
    /// </summary>
    private bool newer_available;

    private ZenroNex.Core.ResourceManagerJSON res =
        new ZenroNex.Core.ResourceManagerJSON(typeof(AboutDialog));

    private static readonly string HELP_SECTION = "about";

    public static bool show()
    {
        using (AboutDialog aboutDialog = new AboutDialog())
            return aboutDialog.show_dialog();
    }

    public AboutDialog()
    {
        newer_available = false;
        this.Text = string.Format(res["form.title"], "SokoSave");
        track_sip = false;
        about_control = new AboutView();
        about_control.Dock = DockStyle.Fill;
        this.background.Controls.Add(about_control);
        // Subscribes only on softkey devices, because only there does the menu contain the item
        // that depends on the check result.
        if (enhance_menu())
            about_control.product_update_panel.product_checked +=
                new ZenroNex.Visual.ProductUpdatePanel.ProductChecked(product_checked);
    }

    private static bool enhance_menu()
    {
        return ZenroNex.Visual.Device.use_softkeys();
    }

    private void product_checked(ZenroNex.Visual.ProductUpdatePanel sender,
                                 ZenroNex.Visual.ProductUpdatePanel.ProductCheckedArgs e)
    {
        // Any result other than OUTDATED clears the flag, so a later failed or negative check
        // reverts the menu to the website item.
        newer_available = (e.result == ZenroNex.Visual.ProductUpdatePanel.Result.OUTDATED);
        refresh_menu();
    }

    protected override IEnumerable<MenuItem> create_menu_items(ZenroNex.Visual.Device.Orientation o)
    {
        List<MenuItem> items = new List<MenuItem>();
        items.Add(new_done_item());
        if (enhance_menu())
        {
            // The flag starts false, so the website item shows until a check reports OUTDATED.
            if (newer_available)
                items.Add(new_menu_item(res["item.download"],
                    new System.EventHandler(about_control.download_click)));
            else
                items.Add(new_menu_item(res["item.website"],
                    new System.EventHandler(about_control.visit_website_click)));
        }
        return items;
    }

    protected override void OnLoad(System.EventArgs e)
    {
        base.OnLoad(e);
        // The check starts only when the option is set; without it no result arrives and the menu
        // keeps the website item.
        if (SokoSave.Core.CoreOptions.product_update_check_auto)
            about_control.product_update_panel.check();
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        // Stops any pending check before the base class closes the form.
        about_control.product_update_panel.abort();
        base.OnClosing(e);
    }

    protected override string help_section()
    {
        return HELP_SECTION;
    }
}
}
