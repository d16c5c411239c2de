/*
 * Declares a WinForms-based contract: pane control, tag, text, toolbar image, and inspect(Item).
 */
using System.Drawing;
using System.Windows.Forms;
namespace ZenroNex.Browser {
	public interface Inspector {
		Control get_pane_control();
		string get_tag();
		string get_text();
		Image get_toolbar_icon();
		void inspect(Item item);
	}
}
