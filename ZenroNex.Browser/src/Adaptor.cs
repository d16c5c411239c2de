/*
 * Bundles plain public fields and two callback delegates into a single struct value.
 */
namespace ZenroNex.Browser {
	public struct Adaptor {
		public delegate bool SelectionValidator(Item x);
		public delegate void ItemIconsPrecacher(TaggedImageList images);
		public string form_title;
		public string preference_tag;
		public bool allow_show_all;
		/// <summary>
		/// Copying the struct copies only this array reference, so every copy shares one array.
		/// </summary>
		public Inspector[] inspectors;
		public string default_inspector_tag;
		public ItemCache item_cache;
		public ItemIconsPrecacher item_icons_precacher;
		public SelectionValidator selection_validator;
	}
}
