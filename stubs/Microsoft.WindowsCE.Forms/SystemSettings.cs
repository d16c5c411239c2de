// Stand-in for the Windows CE device API (Microsoft.WindowsCE.Forms): the screen orientation.
// Setting another angle turns the program's open forms as the device's screen would turn.
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    public static class SystemSettings
    {
        private static ScreenOrientation orientation = ScreenOrientation.Angle0;

        public static ScreenOrientation ScreenOrientation
        {
            get { return orientation; }
            set {
                bool turned = is_landscape(value) != is_landscape(orientation);
                orientation = value;
                if (turned) {
                    foreach (Form f in Application.OpenForms)
                        f.Size = new System.Drawing.Size(f.Height, f.Width);
                }
            }
        }

        private static bool is_landscape(ScreenOrientation o)
        {
            return o == ScreenOrientation.Angle90 || o == ScreenOrientation.Angle270;
        }
    }
}
