/*
 * Toggles the device orientation 250 ms after the given hardware key is released. Releases while a
 * toggle is pending are swallowed, and other keys go to the base handler.
 */
using System;
using System.Windows.Forms;

using Microsoft.WindowsCE.Forms;

using ZenroNex.Core;

namespace ZenroNex.Visual {
  public class OrientationToggleForm:Form {
    private const int DEBOUNCE_MS=250;

    private HardwareKeys trigger;
    private Timer timer;

    public OrientationToggleForm(HardwareKeys trigger) {
      this.trigger=trigger;
      timer=null;
    }

    protected override void OnKeyUp(KeyEventArgs e) {
      if (e.KeyCode==(Keys)trigger) {
        if (timer==null) {
          timer=new Timer();
          timer.Interval=DEBOUNCE_MS;
          timer.Tick+=timer_tick;
          timer.Enabled=true;
        }

        e.Handled=true;
      }
      else {
        base.OnKeyUp(e);
      }
    }

    private void timer_tick(object sender,EventArgs e) {
      // The timer is one-shot: it is discarded here so that the next release starts a new one.
      timer.Enabled=false;
      timer.Dispose();
      timer=null;
      Device.toggle_orientation();
    }
  }
}
