/*
 * Keeps string settings in memory per scope and mirrors them to a JSON file: each scope loads its
 * file once when first used, and every set rewrites the whole file from the in-memory values. The
 * user and app instances are made on first access and dropped when application_id changes. Bools
 * and dates are stored as text through the string methods, so their getters parse what the setters
 * wrote.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ZenroNex.JSON;

namespace ZenroNex.Core {
	/// <summary>
	/// Settings kept as text by key, in two scopes: user and app. Each scope is a JSON object in
	/// &lt;application data&gt;/&lt;application_id&gt;/&lt;scope&gt;.json, written on every set.
	/// </summary>
	public class Preferences {
		private static string _application_id;
		/// <summary>
		/// Set before any read; setting it again reloads both scopes from disk.
		/// </summary>
		public static string application_id {
			get {
				// Without an explicit id, the program file's name without extension is used, e.g.
				// "Viewer.exe" gives "Viewer".
				return _application_id ?? Path.GetFileNameWithoutExtension(PathUtil.app_path);
			}
			set {
				_application_id = value;
				_user = null;
				_app = null;
			}
		}

		private static Preferences _user;
		public static Preferences user {
			get {
				if (_user == null) _user = new Preferences("user");
				return _user;
			}
		}

		private static Preferences _app;
		public static Preferences app {
			get {
				if (_app == null) _app = new Preferences("app");
				return _app;
			}
		}

		private string file;
		private Dictionary<string, string> values = new Dictionary<string, string>();

		private Preferences(string scope) {
			string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), application_id);
			file = Path.Combine(folder, scope + ".json");
			if (File.Exists(file)) {
				// Each value must be a JSON string, or the cast throws and the scope cannot be
				// made; a missing file leaves the scope empty.
				foreach (KeyValuePair<string, JSON_Value> kv in Product.parse(File.ReadAllText(file), file)) {
					values[kv.Key] = ((JSON_String) kv.Value).get_string();
				}
			}
		}

		public string get_string(string key) {
			return get_string(key, null);
		}

		public string get_string(string key, string fallback) {
			lock (values) {
				string x;
				return values.TryGetValue(key, out x) ? x : fallback;
			}
		}

		public void set_string(string key, string value) {
			lock (values) {
				if (value == null) {
					values.Remove(key);
				} else {
					values[key] = value;
				}
				JSON_Object o = new JSON_Object();
				foreach (KeyValuePair<string, string> kv in values) {
					o.add_value(kv.Key, new JSON_String(kv.Value));
				}
				// The folder may not exist before the first write, so it is made before the file.
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				File.WriteAllText(file, new JSON_Formatter().format(o));
			}
		}

		public bool get_bool(string key, bool fallback) {
			string x = get_string(key);
			// Text other than "true" or "false" in any case makes Boolean.Parse throw.
			return x == null ? fallback : Boolean.Parse(x);
		}

		public void set_bool(string key, bool value) {
			set_string(key, value ? "true" : "false");
		}

		/// <summary>
		/// UTC; an absent key gives DateTime.MinValue, long past.
		/// </summary>
		public DateTime get_datetime(string key) {
			string x = get_string(key);
			return x == null ? DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc)
				: DateTime.Parse(x, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
		}

		public void set_datetime(string key, DateTime value) {
			// The round-trip "o" format of the UTC time reads back through get_datetime as the
			// same instant with Utc kind.
			set_string(key, value.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture));
		}
	}
}
