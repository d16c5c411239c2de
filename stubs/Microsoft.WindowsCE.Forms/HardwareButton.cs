// Stand-in for the Windows CE device API (Microsoft.WindowsCE.Forms): a desktop has no hardware
// buttons, so this only keeps what is set.
using System.ComponentModel;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    public class HardwareButton : Component
    {
        public HardwareKeys HardwareKey { get; set; }
        public Control AssociatedControl { get; set; }
    }
}
