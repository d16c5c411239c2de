// Stand-in for the Windows CE device API (Microsoft.WindowsCE.Forms): the soft input panel. A
// desktop has none; this keeps whether it is shown, shared by every instance as on a device.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel : Component
    {
        private static bool enabled;

        public event EventHandler EnabledChanged;

        public bool Enabled
        {
            get { return enabled; }
            set {
                if (value == enabled)
                    return;
                enabled = value;
                if (EnabledChanged != null)
                    EnabledChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The screen's working area: the panel takes none of it.
        /// </summary>
        public Rectangle VisibleDesktop
        {
            get { return Screen.PrimaryScreen.WorkingArea; }
        }
    }
}
