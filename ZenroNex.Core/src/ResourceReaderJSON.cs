using System;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using ZenroNex.JSON;

namespace ZenroNex.Core {
	/// <summary>
	/// Flattens a JSON object into resources: a member object's keys get its name and '.' as
	/// prefix, so {"menu": {"game": {"text": "x"}}} gives "menu.game.text".
	/// </summary>
	public class ResourceReaderJSON : IResourceReader {
		protected IDictionary table = new Hashtable();
		protected string source;

		public ResourceReaderJSON(JSON_Object o, string source) {
			this.source = source;
			evaluate_object(o, "");
		}

		private void evaluate_object(JSON_Object o, string prefix) {
			foreach (KeyValuePair<string, JSON_Value> kv in o) {
				evaluate_element(kv.Key, kv.Value, prefix);
			}
		}

		protected virtual void evaluate_element(string k, JSON_Value v, string prefix) {
			JSON_Object o = v as JSON_Object;
			if (o != null) {
				evaluate_object(o, prefix + k + ".");
			} else {
				table[prefix + k] = to_string(v);
			}
		}

		/// <summary>
		/// A string's text; null for null; the JSON text of anything else.
		/// </summary>
		protected string to_string(JSON_Value v) {
			if (v is JSON_Null) return null;
			JSON_String s = v as JSON_String;
			return s != null ? s.get_string() : v.ToString();
		}

		/// <summary>
		/// v as a T; else throws, naming key (when given) and the source.
		/// </summary>
		protected T check<T>(JSON_Value v, string key) where T : JSON_Value {
			T x = v as T;
			if (x == null) {
				throw new ApplicationException("Expected " + typeof(T).Name + (key != null ? " for " + key : "") + " but found: " + v + " (" + source + ')');
			}
			return x;
		}

		public IDictionaryEnumerator GetEnumerator() {
			return table.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		public void Close() {
		}

		public void Dispose() {
		}
	}
}
