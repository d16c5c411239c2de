/*
 * Wraps one docked SplitContainer whose second panel starts collapsed. arrange picks the
 * orientation from Device.orientation and puts the splitter at share percent of the length along
 * it; it runs on resize, on setting is_split and on setting pref_root. splitter_moved goes the
 * other way, turning the splitter's position back into share and storing it, and the arranging
 * flag keeps the two from feeding each other.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

using ZenroNex.Core;

namespace ZenroNex.Visual
{
    /// <summary>
    /// Shows primary_view and, when split, secondary_view: side by side in landscape, stacked in
    /// portrait. A split the user drags is kept under pref_root as the primary view's share in
    /// percent.
    /// </summary>
    public class OrientedSplitView : UserControl
    {
        public const int DEFAULT_SPLIT = 50;
        /// <summary>
        /// Appended to pref_root for the preference key: a root "x" is stored under "x.split".
        /// </summary>
        private const string SPLIT_KEY = ".split";

        private SplitContainer split;
        private Control _primary_view;
        private Control _secondary_view;
        private string _pref_root;
        private int share;
        /// <summary>
        /// True while arrange moves the splitter, so splitter_moved ignores any move that arrange
        /// itself caused.
        /// </summary>
        private bool arranging;

        public OrientedSplitView()
        {
            share = DEFAULT_SPLIT;
            split = new SplitContainer();
            split.Dock = DockStyle.Fill;
            // Zero minimums let either pane be dragged down to nothing.
            split.Panel1MinSize = 0;
            split.Panel2MinSize = 0;
            split.Panel2Collapsed = true;
            split.SplitterMoved += splitter_moved;
            Controls.Add(split);
        }

        public string pref_root
        {
            get { return _pref_root; }
            set {
                _pref_root = value;
                if (value != null) {
                    int x;
                    // A missing or non-integer value keeps the current share.
                    string s = Preferences.user.get_string(value + SPLIT_KEY, null);
                    if (s != null && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out x))
                        share = x;
                    arrange();
                }
            }
        }

        public bool is_split
        {
            get { return !split.Panel2Collapsed; }
            set {
                split.Panel2Collapsed = !value;
                arrange();
            }
        }

        public Control primary_view
        {
            get { return _primary_view; }
            set { set_view(split.Panel1, ref _primary_view, value); }
        }

        public Control secondary_view
        {
            get { return _secondary_view; }
            set { set_view(split.Panel2, ref _secondary_view, value); }
        }

        private void set_view(Panel panel, ref Control view, Control value)
        {
            // The old view is only taken out, not disposed: views are shared.
            panel.Controls.Clear();
            view = value;
            if (value != null) {
                value.Dock = DockStyle.Fill;
                panel.Controls.Add(value);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            arrange();
        }

        private int length
        {
            // Vertical orientation puts the panes side by side, so the length runs along the
            // width; horizontal stacks them, so it runs along the height.
            get { return split.Orientation == Orientation.Vertical ? split.Width : split.Height; }
        }

        private void arrange()
        {
            // split is null until the constructor body assigns it, and a resize before then has
            // nothing to arrange.
            if (split == null)
                return;
            arranging = true;
            split.Orientation = Device.orientation == Device.Orientation.LANDSCAPE ?
                Orientation.Vertical : Orientation.Horizontal;
            // E.g. length 300 and share 40 give d = 120; integer division rounds down.
            int d = length * share / 100;
            // d must be above 0 and leave room for the splitter before the far end; otherwise, and
            // while not split, the splitter stays where it is.
            if (is_split && d > 0 && d < length - split.SplitterWidth)
                split.SplitterDistance = d;
            arranging = false;
        }

        private void splitter_moved(object sender, SplitterEventArgs e)
        {
            // A zero length would divide by zero below.
            if (arranging || length <= 0)
                return;
            // E.g. a splitter at 120 of 300 gives share 40.
            share = split.SplitterDistance * 100 / length;
            if (pref_root != null)
                Preferences.user.set_string(pref_root + SPLIT_KEY, share.ToString(CultureInfo.InvariantCulture));
        }
    }
}
