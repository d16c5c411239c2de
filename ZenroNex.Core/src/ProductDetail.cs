using System.Collections.Generic;
using ZenroNex.JSON;

namespace ZenroNex.Core {
	/// <summary>
	/// The details of one product, read by key: the installed product or a newer one named by
	/// the update manifest. An absent key gives null.
	/// </summary>
	public class ProductDetail {
		public const string NAME = "name";
		public const string VERSION = "version";
		/// <summary>
		/// In the form "Copyright date by author".
		/// </summary>
		public const string COPYRIGHT = "copyright";
		public const string WEBSITE = "website";
		public const string CONTACT = "contact";
		public const string DOWNLOAD = "download";
		/// <summary>
		/// Address of the update manifest, a JSON object with the keys of the newer product.
		/// </summary>
		public const string MANIFEST = "manifest";

		private Dictionary<string, string> values = new Dictionary<string, string>();

		public ProductDetail(JSON_Object o) {
			foreach (KeyValuePair<string, JSON_Value> kv in o) {
				JSON_String s = kv.Value as JSON_String;
				values[kv.Key] = s != null ? s.get_string() : kv.Value.ToString();
			}
		}

		public string this[string key] {
			get {
				string x;
				return values.TryGetValue(key, out x) ? x : null;
			}
		}
	}
}
