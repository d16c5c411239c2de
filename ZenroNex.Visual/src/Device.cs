/*
 * Reads and sets portrait or landscape rotation through SystemSettings, and takes the landscape
 * angle from a registry setting that is read once and cached. It decides whether softkeys apply
 * from the OS major version. The nested Dpi class measures display DPI once with a throwaway
 * auto-scaling form. It scales pixel sizes authored for 96 or 192 DPI to that DPI or to a given
 * control's DPI.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using Microsoft.Win32;
using ZenroNex.Core;

namespace ZenroNex.Visual
{
    public static class Device
    {
        public enum Orientation { PORTRAIT, LANDSCAPE };

        public static Orientation orientation
        {
            // Angle90 and Angle270 count as landscape; Angle0 and any other angle, Angle180
            // included, read as portrait.
            get {
                switch (SystemSettings.ScreenOrientation) {
                    case ScreenOrientation.Angle90: // right-handed
                    case ScreenOrientation.Angle270: // left-handed
                        return Orientation.LANDSCAPE;
                    default:
                        return Orientation.PORTRAIT;
                }
            }
            // Portrait maps to Angle0 and landscape to the cached registry angle; the system
            // setting is written only when it differs, so repeating the current orientation does
            // nothing.
            set {
                ScreenOrientation mode = value == Orientation.PORTRAIT ?
                    ScreenOrientation.Angle0 : landscape_mode.value;
                if (mode != SystemSettings.ScreenOrientation)
                    SystemSettings.ScreenOrientation = mode;
            }
        }

        public static void toggle_orientation()
        {
            orientation = orientation == Orientation.PORTRAIT ?
                Orientation.LANDSCAPE : Orientation.PORTRAIT;
        }

        private static readonly string GDI_ROTATION_LANDSCAPE_MODE_KEY = @"HKEY_LOCAL_MACHINE\System\GDI\Rotation";
        private static readonly string GDI_ROTATION_LANDSCAPE_MODE_VALUE = "LandscapeMode";
        private const int GDI_ROTATION_LANDSCAPE_MODE_RIGHT_HANDED = 1;
        private const int GDI_ROTATION_LANDSCAPE_MODE_LEFT_HANDED = 4;

        /// <summary>
        /// A registry value equal to the left-handed constant gives Angle270 and any other value
        /// gives Angle90. An absent value yields the right-handed default. Any exception, such as
        /// from casting a non-integer, is logged and Angle90 is kept.
        /// </summary>
        private static ScreenOrientation configured_landscape_mode()
        {
            ScreenOrientation mode = ScreenOrientation.Angle90;
            try {
                var value = Registry.GetValue(
                    GDI_ROTATION_LANDSCAPE_MODE_KEY, GDI_ROTATION_LANDSCAPE_MODE_VALUE, GDI_ROTATION_LANDSCAPE_MODE_RIGHT_HANDED);
                mode = (int)value == GDI_ROTATION_LANDSCAPE_MODE_LEFT_HANDED ?
                    ScreenOrientation.Angle270 : ScreenOrientation.Angle90;
            } catch (Exception e) {
                Logger.report(e);
            }
            return mode;
        }

        private static CacheVar<ScreenOrientation> landscape_mode =
            new CacheVar<ScreenOrientation>(configured_landscape_mode);

        private static string _description = null;

        /// <summary>
        /// Loaded from the Device JSON resources on first read and cached; a null result leaves the
        /// field null, so the lookup repeats next time.
        /// </summary>
        public static string description
        {
            get {
                if (_description == null) {
                    var res = new ResourceManagerJSON(typeof(Device));
                    _description = res["description.mobile"];
                }
                return _description;
            }
        }

        public static bool use_softkeys()
        {
            return Environment.OSVersion.Version.Major >= 5;
        }

        public static class Dpi
        {
            public const int LORES_DPI = 96;
            public const int HIRES_DPI = 192;

            private static int _current_dpi = -1;
            public static int current_dpi
            {
                get {
                    if (_current_dpi < 0)
                        _current_dpi = infer_dpi();
                    return _current_dpi;
                }
            }

            /// <summary>
            /// The temporary form claims a 96 DPI design size with DPI auto-scaling, so its
            /// CurrentAutoScaleDimensions reports the screen's real DPI; the form is disposed after
            /// the height is read.
            /// </summary>
            private static int infer_dpi()
            {
                int dpi;

                using (Form form = new Form()) {
                    form.SuspendLayout();
                    form.AutoScaleDimensions = new SizeF(LORES_DPI, LORES_DPI);
                    form.AutoScaleMode = AutoScaleMode.Dpi;
                    form.ResumeLayout(false);
                    dpi = control_dpi(form);
                }

                return dpi;
            }

            private static ContainerControl find_container(Control c)
            {
                ContainerControl d;
                while (c != null && ((d = c as ContainerControl) == null || d.AutoScaleDimensions.IsEmpty))
                    c = c.Parent;
                return c as ContainerControl;
            }

            /// <summary>
            /// Uses the nearest ancestor-or-self ContainerControl with AutoScaleDimensions set; x
            /// must have one, since the result is used without a null check.
            /// </summary>
            public static int control_dpi(Control x)
            {
                var container = find_container(x);
                return (int)container.CurrentAutoScaleDimensions.Height;
            }

            /// <summary>
            /// 96 and 192 pass through; anything below 192 becomes 96 and anything above becomes
            /// 192, so 120 gives 96 and 200 gives 192.
            /// </summary>
            public static int coerce_dpi(int dpi)
            {
                switch (dpi) {
                    case LORES_DPI: case HIRES_DPI: break;
                    default: dpi = dpi < HIRES_DPI ? LORES_DPI : HIRES_DPI; break;
                }
                return dpi;
            }

            public static int scale_lores_metric(int metric)
            {
                return scale_lores_metric(current_dpi, metric);
            }

            public static int scale_hires_metric(int metric)
            {
                return scale_hires_metric(current_dpi, metric);
            }

            public static int scale_lores_metric(Control c, int metric)
            {
                return scale_lores_metric(control_dpi(c), metric);
            }

            public static int scale_hires_metric(Control c, int metric)
            {
                return scale_hires_metric(control_dpi(c), metric);
            }

            /// <summary>
            /// Doubles a 96-DPI size for any dpi other than 96, not only 192: 10 at 192 gives 20,
            /// and 10 at 144 also gives 20.
            /// </summary>
            public static int scale_lores_metric(int dpi, int metric)
            {
                if (dpi != LORES_DPI)
                    metric *= 2;
                return metric;
            }

            /// <summary>
            /// Halves a 192-DPI size with integer division for any other dpi: 20 at 96 gives 10, 15
            /// gives 7.
            /// </summary>
            public static int scale_hires_metric(int dpi, int metric)
            {
                if (dpi != HIRES_DPI)
                    metric /= 2;
                return metric;
            }
        } // Dpi
    } // Device
}
