/*
 * Loads the installed product's details once, from the settings file in the program folder, and
 * offers the shared JSON parsing that settings and update manifests also use.
 */
using System;
using System.IO;
using ZenroNex.JSON;

namespace ZenroNex.Core {
	/// <summary>
	/// The running product, described by the product settings (product.json in the program
	/// folder).
	/// </summary>
	public static class Product {
		public const string SETTINGS_FILE = "product.json";

		private static ProductDetail _local_detail;
		public static ProductDetail local_detail {
			get {
				if (_local_detail == null) {
					string path = Path.Combine(PathUtil.system_folder, SETTINGS_FILE);
					_local_detail = new ProductDetail(parse(File.ReadAllText(path), path));
				}
				return _local_detail;
			}
		}

		internal static JSON_Object parse(string text, string source) {
			JSON_Parser p = new JSON_Parser(text, source, true);
			JSON_Object o = p.parse() as JSON_Object;
			p.assert_done();
			// A top-level value other than an object, such as an array, throws with the source
			// named, so the failing file can be found.
			if (o == null) {
				throw new FormatException("Expected a JSON object (" + source + ")");
			}
			return o;
		}
	}
}
