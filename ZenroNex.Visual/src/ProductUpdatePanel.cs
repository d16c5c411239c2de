/*
 * Shows the current product version on the top row and, on the second row, a status text with a
 * link at its right. check starts a background thread that waits briefly, asks a new ProductUpdate
 * for the newest detail and reports progress, success or failure back through BeginInvoke. The
 * UI-thread handlers update the labels and raise product_checked with the result. The link acts on
 * the latest state: download a newer version, show the failure reason, or check again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Threading;
using System.Windows.Forms;

using ZenroNex.Core;

namespace ZenroNex.Visual {
  /// <summary>
  /// A panel which reports on the version of the current product (as recorded in the Product class)
  /// and whether there is a newer version available (as reported by a remote manifest specified in
  /// the product's settings JSON block).
  /// </summary>
  public class ProductUpdatePanel:TransparentPanel {
    public delegate void ProductChecked(ProductUpdatePanel sender,ProductCheckedArgs e);

    public class ProductCheckedArgs:EventArgs {
      public ProductCheckedArgs(Result x) {
        _result=x;
      }

      private Result _result;
      public Result result {
        get {
          return _result;
        }
      }
    }

    /// <summary>
    /// ABORTED is raised only by abort; UP_TO_DATE and OUTDATED come from check_succeeded, and
    /// FAILED comes from check_failed.
    /// </summary>
    public enum Result {
      UP_TO_DATE,
      OUTDATED,
      FAILED,
      ABORTED,
    }

    private const int BACKGROUND_CHECK_DELAY_MS=250;

    // -- Fields --

    private IContainer components=null;
    private TransparentLinkLabel link_label;
    private TransparentLabel status_label;
    private TransparentLabel version_label;

    private ResourceManagerJSON res;
    private Thread thread;
    private ProductUpdate updater;
    private ProductDetail _current;
    private ProductDetail _newest;
    private String _failure_reason;
    private ProductChecked _product_checked=null;

    // -- Designer --

    protected override void Dispose(bool disposing) {
      if (disposing&&(components!=null)) {
        components.Dispose();
      }

      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      ComponentResourceManager resources=new ComponentResourceManager(typeof(ProductUpdatePanel));
      link_label=new TransparentLinkLabel();
      status_label=new TransparentLabel();
      version_label=new TransparentLabel();
      SuspendLayout();

      resources.ApplyResources(link_label,"link_label");
      link_label.ForeColor=Color.Blue;
      link_label.highlight_color=Color.Transparent;
      link_label.Name="link_label";
      link_label.shadow_color=Color.Transparent;
      link_label.string_align=StringAlignment.Far;
      link_label.Click+=link_click;

      resources.ApplyResources(status_label,"status_label");
      status_label.highlight_color=Color.Transparent;
      status_label.Name="status_label";
      status_label.shadow_color=Color.Transparent;
      status_label.string_align=StringAlignment.Near;

      resources.ApplyResources(version_label,"version_label");
      version_label.highlight_color=Color.Transparent;
      version_label.Name="version_label";
      version_label.shadow_color=Color.Transparent;
      version_label.string_align=StringAlignment.Near;

      AutoScaleDimensions=new SizeF(96F,96F);
      AutoScaleMode=AutoScaleMode.Dpi;
      BackColor=SystemColors.Window;
      Controls.Add(link_label);
      Controls.Add(status_label);
      Controls.Add(version_label);
      Name="ProductUpdatePanel";
      resources.ApplyResources(this,"$this");
      ResumeLayout(false);
    }

    // -- Object model --

    public ProductDetail current {
      get {
        return _current;
      }
    }

    public ProductDetail newest {
      get {
        return _newest;
      }
    }

    public String failure_reason {
      get {
        return _failure_reason;
      }
    }

    /// <summary>
    /// Handlers are added and removed under a lock on the panel itself.
    /// </summary>
    public event ProductChecked product_checked {
      add {
        lock (this) {
          _product_checked+=value;
        }
      }

      remove {
        lock (this) {
          _product_checked-=value;
        }
      }
    }

    // -- Appearance --

    public Color label_color {
      get {
        return version_label.ForeColor;
      }

      // The status text follows this colour only while no newer version is known; once one is
      // known, the status shows alert_color.
      set {
        version_label.ForeColor=value;

        if (newest==null) {
          status_label.ForeColor=value;
        }
      }
    }

    private Color _alert_color;
    public Color alert_color {
      get {
        return _alert_color;
      }

      set {
        _alert_color=value;

        if (newest!=null) {
          status_label.ForeColor=value;
        }
      }
    }

    // -- Construction --

    public ProductUpdatePanel() {
      res=new ResourceManagerJSON(typeof(ProductUpdatePanel));

      thread=null;
      updater=null;

      _current=Product.local_detail;

      _newest=null;
      _failure_reason=null;

      _alert_color=Color.Red;

      SuspendLayout();
      InitializeComponent();
      // The designer text of version_label is a format string that receives the current version.
      version_label.Text=String.Format(version_label.Text,current[ProductDetail.VERSION]);
      status_label.Text=String.Format(res["status.newest"],res["versionunknown"]);
      link_label.Text=res["action.checknow"];
      adjust_layout();
      ResumeLayout();
    }

    protected override bool ScaleChildren {
      get {
        return false;
      }
    }

    protected override void OnResize(EventArgs e) {
      base.OnResize(e);

      // Layout waits until InitializeComponent has created the labels.
      if (link_label!=null) {
        adjust_layout();
      }
    }

    /// <summary>
    /// Lays out two rows, each one text height plus a gap. version_label spans the first row. The
    /// second row splits into status_label and link_label, with the link sized to its text (or to
    /// "!" while hidden) and the gap between them. For example, Width 200, gap 2 and link text 40.2
    /// by 12.5 give rows 15 high, status 157 wide at x 0 and link 41 wide at x 159.
    /// </summary>
    private void adjust_layout() {
      int space=2;
      int vspace=Device.Dpi.scale_lores_metric(space);
      String s=link_label.Visible?link_label.Text:"!";
      SizeF size;

      using (Graphics g=CreateGraphics()) {
        size=g.MeasureString(s,Font);
      }

      int height=(int)Math.Ceiling(size.Height)+vspace;
      int width=(int)Math.Ceiling(size.Width);

      SuspendLayout();
      version_label.Bounds=new Rectangle(0,0,Width,height);
      status_label.Bounds=new Rectangle(0,height,Width-width-vspace,height);
      link_label.Bounds=new Rectangle(Width-width,height,width,height);
      ResumeLayout();
    }

    private void set_font(Font f) {
      SuspendLayout();
      base.Font=f;
      version_label.Font=f;
      status_label.Font=f;
      // The link gets its own underlined copy of the font.
      link_label.Font=new Font(f.Name,f.Size,f.Style|FontStyle.Underline);
      adjust_layout();
      ResumeLayout();
    }

    public override Font Font {
      set {
        set_font(value);
      }
    }

    // -- Use --

    public int get_preferred_height() {
      return version_label.Height+status_label.Height;
    }

    public void check() {
      // Only one check runs at a time. The link is hidden and the panel repainted before the
      // thread starts, so the old link disappears at once.
      if (thread==null) {
        _failure_reason=null;
        link_label.Visible=false;
        adjust_layout();
        Refresh();

        thread=new Thread(check_version);
        thread.IsBackground=true;
        thread.Start();
      }
    }

    public void abort() {
      // The worker clears thread as it ends, so it is held in a local for Abort and Join.
      Thread t=thread;
      if (t!=null) {
        t.Abort();
        t.Join();
        thread=null;

        status_label.Text=String.Format(res["status.newest"],res["versionunknown"]);
        link_label.Text=res["action.checknow"];
        link_label.Visible=true;
        adjust_layout();
        on_product_checked(Result.ABORTED);
      }
    }

    private void check_version() {
      Thread.Sleep(BACKGROUND_CHECK_DELAY_MS);
      updater=new ProductUpdate();
      updater.progress+=updater_progress;

      try {
        ProductDetail detail=updater.check();

        // thread is cleared before the result is queued, so check can start again as soon as the
        // outcome is on its way.
        thread=null;
        BeginInvoke(new CheckSucceeded(check_succeeded),new Object[] { detail });
      }
      catch (Exception e) {
        // An abort may arrive wrapped in another exception; abort() resets the labels and raises
        // ABORTED itself, so nothing is reported here.
        if ((Thread.CurrentThread.ThreadState&ThreadState.AbortRequested)!=0) {
          return;
        }

        String reason=UriDownloader.describe(e);

        Logger.report(reason+"\r\n"+e.ToString());
        thread=null;
        BeginInvoke(new CheckFailed(check_failed),new Object[] { reason });
      }
    }
 
    /// <summary>
    /// Progress is raised on the worker thread, so it is forwarded to the UI thread.
    /// </summary>
    private void updater_progress(ProductUpdate sender,UriDownloader.ProgressArgs e) {
      BeginInvoke(new RefreshStatus(refresh_status),e.state);
    }

    private delegate void RefreshStatus(UriDownloader.State x);

    private void refresh_status(UriDownloader.State x) {
      status_label.Text=String.Format(res["status.checking"],UriDownloader.describe(x));
    }

    private delegate void CheckSucceeded(ProductDetail detail);

    private void check_succeeded(ProductDetail detail) {
      _newest=detail;
      _failure_reason=null;
      // A null detail is taken as up to date, and the current version is shown in its place.
      status_label.Text=String.Format(res["status.newest"],(newest!=null?newest:current)[ProductDetail.VERSION]);

      if (newest!=null) {
        status_label.ForeColor=alert_color;
        link_label.Text=res["action.download"];
        link_label.Visible=true;
        adjust_layout();
      }

      on_product_checked(newest==null?Result.UP_TO_DATE:Result.OUTDATED);
    }

    private delegate void CheckFailed(String reason);

    private void check_failed(String reason) {
      _failure_reason=reason;
      status_label.Text=res["status.failed"];
      status_label.ForeColor=label_color;
      link_label.Text=res["action.reason"];
      link_label.Visible=true;
      adjust_layout();
      on_product_checked(Result.FAILED);
    }

    /// <summary>
    /// The link's meaning follows the last outcome: download the newer version, show why the check
    /// failed, or start a check.
    /// </summary>
    private void link_click(object sender,EventArgs e) {
      if (newest!=null) {
        UriUtil.open(newest[ProductDetail.DOWNLOAD]);
      }
      else
      if (failure_reason!=null) {
        MessageBox.Show(failure_reason,res["reasoncaption"]);
      }
      else {
        check();
      }
    }

    protected virtual void on_product_checked(Result x) {
      // Copying the delegate first means that a handler removed on another thread during the call
      // cannot make it null here.
      ProductChecked handler=_product_checked;

      if (handler!=null) {
        handler(this,new ProductCheckedArgs(x));
      }
    }
  }
}
