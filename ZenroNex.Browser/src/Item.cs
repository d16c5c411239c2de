/*
 * Declares an Item exposing its VirtualPath, display name, and an int icon from a TaggedImageList.
 */
using ZenroNex.Core;
namespace ZenroNex.Browser {
	public interface Item {
		VirtualPath get_path();
		string get_display_name();
		int get_icon(TaggedImageList images);
	}
}
