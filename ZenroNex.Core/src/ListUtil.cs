using System;
using System.Collections.Generic;

namespace ZenroNex.Core {
	public static class ListUtil {
		/// <summary>
		/// Null counts as empty.
		/// </summary>
		public static bool is_empty<T>(IEnumerable<T> x) {
			if (x == null) return true;
			using (IEnumerator<T> e = x.GetEnumerator()) {
				return !e.MoveNext();
			}
		}

		/// <summary>
		/// At most one element.
		/// </summary>
		public static bool is_atomic<T>(IEnumerable<T> x) {
			if (x == null) return true;
			using (IEnumerator<T> e = x.GetEnumerator()) {
				return !e.MoveNext() || !e.MoveNext();
			}
		}

		/// <summary>
		/// Null gives an empty list.
		/// </summary>
		public static List<T> to_list<T>(IEnumerable<T> x) {
			return x == null ? new List<T>() : new List<T>(x);
		}

		public static void add_range<T>(List<T> dst, IEnumerable<T> src) {
			if (src != null) dst.AddRange(src);
		}

		public static T[] concat<T>(T[] a, T[] b) {
			T[] x = new T[a.Length + b.Length];
			a.CopyTo(x, 0);
			b.CopyTo(x, a.Length);
			return x;
		}

		/// <summary>
		/// Disposes each element; null elements are skipped.
		/// </summary>
		public static void dispose<T>(IEnumerable<T> x) where T : IDisposable {
			foreach (T t in x) {
				if (t != null) t.Dispose();
			}
		}

		/// <summary>
		/// Compares two version strings: runs of digits by their number ("9" &lt; "10"), other
		/// text by ordinal, ignoring case if asked. Null is taken as "".
		/// </summary>
		public static int numeric_compare(string a, string b, bool ignore_case) {
			a = a ?? "";
			b = b ?? "";
			int i = 0, j = 0;
			while (i < a.Length && j < b.Length) {
				int i0 = i, j0 = j;
				bool digits = Char.IsDigit(a[i]);
				if (digits != Char.IsDigit(b[j])) {
					return digits ? -1 : 1;
				}
				while (i < a.Length && Char.IsDigit(a[i]) == digits) i++;
				while (j < b.Length && Char.IsDigit(b[j]) == digits) j++;
				string x = a.Substring(i0, i - i0), y = b.Substring(j0, j - j0);
				int c;
				if (digits) {
					x = x.TrimStart('0');
					y = y.TrimStart('0');
					c = x.Length != y.Length ? x.Length - y.Length : String.CompareOrdinal(x, y);
				} else {
					c = String.Compare(x, y, ignore_case ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
				}
				if (c != 0) return c < 0 ? -1 : 1;
			}
			return (a.Length - i).CompareTo(b.Length - j);
		}
	}
}
