using ZenroNex.Core;
using ZenroNex.Visual;

using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.IO;

namespace SokoSave.Mobile {
    public partial class AboutView : UserControl {
        public AboutView() {
            InitializeComponent();

            //automatically resize the update panel
            int up_height = update_panel.get_preferred_height();
            update_panel.Height = up_height;
            // Pins the panel to the bottom edge: a client height of 320 and a preferred height of
            // 60 give a Top of 260.
            update_panel.Top = ClientSize.Height - up_height;

            FileInfo backgroundFile = new FileInfo(SokoSave.Core.CoreOptions.path_expander.expand(Properties.Resources.about_background_image));

            background_view.image = ImageUtil.load_image(backgroundFile);

            app_icon_box.Image = ImageUtilDPIAware.load_image("appicon", Properties.Resources.ResourceManager);

            update_panel.label_color = Color.DarkViolet;

            //set the date and author using the copyright string
            ProductDetail detail = product();
            string date, author;
            // If the string does not match the pattern, both date and author come back as empty
            // strings.
            parse_copyright(detail[ProductDetail.COPYRIGHT], out date, out author);

            app_name_label.Text = detail[ProductDetail.NAME];
            // The designer's Text is a format template, and {0} receives the author.
            author_label.Text = string.Format(author_label.Text, author);
            website_link_label.Text = UriUtil.format(detail[ProductDetail.WEBSITE]);
            copyright_label.Text = format_copyright(copyright_label.Text, date, author);
            contact_link_label.Text = UriUtil.format(detail[ProductDetail.CONTACT]);
        }

        public ProductUpdatePanel product_update_panel {
            get { return update_panel; }
        }

        public void visit_website_click(Object sender, EventArgs e) {
            UriUtil.open(product()[ProductDetail.WEBSITE]);
        }

        public void download_click(Object sender, EventArgs e) {
            UriUtil.open(product()[ProductDetail.DOWNLOAD]);
        }

        public void email_contact_click(Object sender, EventArgs e) {
            UriUtil.open(product()[ProductDetail.CONTACT]);
        }

        private ProductDetail product() {
            // Falls back to the current detail when no newer one is known.
            return update_panel.newest == null ? update_panel.current : update_panel.newest;
        }

        private static void parse_copyright(string s, out string date, out string author) {
            // Because the date group is greedy, it runs up to the last whitespace-then-"by", so
            // the author is whatever follows that.
            var result = Regex.Match(s, @"Copyright\s+(?<date>.+)\s+by\s+(?<author>.+)", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
            date = result.Groups["date"].Value;
            author = result.Groups["author"].Value;
        }

        private static string format_copyright(string format, string date, string author) {
            string formatted = String.Format(format, date, author);

            //(c) replace
            string c_replacement = '\u00A9'.ToString();
            // The replacement runs after formatting, so it also catches "(c)" in the substituted
            // date or author.
            return formatted.Replace("(C)", c_replacement).Replace("(c)", c_replacement);
        }
    }
}
