using System;
using System.Windows.Forms;

namespace ZenroNex.Visual
{
    /// <summary>
    /// A text box that shows the soft input panel while it has the focus.
    /// </summary>
    public class MobileTextBox : TextBox
    {
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            set_sip(true);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            set_sip(false);
            base.OnLostFocus(e);
        }

        private static void set_sip(bool x)
        {
            using (var panel = new SoftInputPanel())
                panel.Enabled = x;
        }
    }
}
