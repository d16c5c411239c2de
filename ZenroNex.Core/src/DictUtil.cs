using System;
using System.Collections.Generic;

namespace ZenroNex.Core {
	public static class DictUtil {
		/// <summary>
		/// ignoreCase gives keys compared without case. A Dictionary is a hash table, so isHash
		/// asks for what it always is.
		/// </summary>
		public static Dictionary<string, T> create<T>(bool ignoreCase, bool isHash) {
			return new Dictionary<string, T>(ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
		}

		/// <summary>
		/// Copies src into dst; a key in both takes src's value.
		/// </summary>
		public static void merge<K, V>(Dictionary<K, V> dst, Dictionary<K, V> src) {
			foreach (KeyValuePair<K, V> kv in src) {
				dst[kv.Key] = kv.Value;
			}
		}
	}
}
