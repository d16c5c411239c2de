/*
 * Checks for a newer product version at most once per interval days. run compares the stored
 * last-check time with now in UTC and, when a check is due, starts a background thread. That
 * thread asks ProductUpdate for the latest detail, marshals a Yes/No prompt to the owner's thread
 * if one is returned, and records the check time.
 */
using System;
using System.Threading;
using System.Windows.Forms;

using ZenroNex.Core;

namespace ZenroNex.Visual {
  public class BackgroundProductUpdate {
    private const int BACKGROUND_CHECK_DELAY_MS=250;
    private delegate void ProductAvailable(ProductDetail current,ProductDetail latest);

    private Control owner;
    private int interval;
    private String pref_key;

    public BackgroundProductUpdate(Control owner,int interval,String pref_key) {
      this.owner=owner;
      this.interval=interval;
      this.pref_key=pref_key;
    }

    public void run() {
      DateTime last_check=Preferences.user.get_datetime(pref_key);
      DateTime next_check=last_check.AddDays(interval);

      // For example, a last check at noon with interval 7 makes a check due from noon seven days
      // later.
      if (next_check<=DateTime.Now.ToUniversalTime()) {
        new Thread(check) { IsBackground=true }.Start();
      }
    }

    private void check() {
      try {
        Thread.Sleep(BACKGROUND_CHECK_DELAY_MS);

        ProductUpdate update=new ProductUpdate();
        ProductDetail latest=update.check();

        if (latest!=null) {
          owner.BeginInvoke(new ProductAvailable(product_available),
                            Product.local_detail,latest);
        }
        // This line is reached only when the check did not throw, so a failed check is retried on
        // the next run.
        Preferences.user.set_datetime(pref_key,DateTime.Now.ToUniversalTime());
      }
      catch (Exception e) {
        Logger.report(e);
      }
    }

    private static void product_available(ProductDetail current,ProductDetail latest) {
      ResourceManagerJSON res=new ResourceManagerJSON(typeof(BackgroundProductUpdate));
      // The format arguments are the latest name, the latest version and the current version, in
      // that order.
      String message=String.Format(res["productavailable.message"],
                                    latest[ProductDetail.NAME],
                                    latest[ProductDetail.VERSION],
                                    current[ProductDetail.VERSION]);
      DialogResult answer=MessageBox.Show(message,res["productavailable.caption"],
                                          MessageBoxButtons.YesNo,
                                          MessageBoxIcon.Question,
                                          MessageBoxDefaultButton.Button1);

      if (answer==DialogResult.Yes) {
        UriUtil.open(latest[ProductDetail.DOWNLOAD]);
      }
    }
  }
}
