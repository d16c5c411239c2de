using System;
using System.Collections.Generic;
using System.IO;

namespace ZenroNex.Core {
	/// <summary>
	/// Turns folder macros, written "%name%", into the folders they stand for (expand) and back
	/// (collapse). A macro's folder is asked for at each use, so it may change.
	/// </summary>
	public class PathExpander {
		private Dictionary<string, Func<string>> macros = new Dictionary<string, Func<string>>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// name without the '%' signs.
		/// </summary>
		public void add(string name, Func<string> folder) {
			macros.Add(name, folder);
		}

		/// <summary>
		/// Every known "%name%" in path is replaced by its folder; unknown ones stay.
		/// </summary>
		public string expand(string path) {
			if (path == null) return null;
			foreach (KeyValuePair<string, Func<string>> kv in macros) {
				string token = "%" + kv.Key + "%";
				for (int i; (i = path.IndexOf(token, StringComparison.OrdinalIgnoreCase)) >= 0; ) {
					path = path.Substring(0, i) + kv.Value().TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + path.Substring(i + token.Length);
				}
			}
			return path;
		}

		/// <summary>
		/// A path in (or at) a macro's folder starts with that macro instead; the longest folder
		/// wins. Other paths stay as they are.
		/// </summary>
		public string collapse(string path) {
			if (path == null) return null;
			string best = null;
			int best_length = 0;
			foreach (KeyValuePair<string, Func<string>> kv in macros) {
				string folder = kv.Value().TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				if (folder.Length > best_length && path.StartsWith(folder, PathUtil.comparison) &&
					(path.Length == folder.Length || path[folder.Length] == Path.DirectorySeparatorChar || path[folder.Length] == Path.AltDirectorySeparatorChar)) {
					best = kv.Key;
					best_length = folder.Length;
				}
			}
			return best == null ? path : "%" + best + "%" + path.Substring(best_length);
		}
	}
}
