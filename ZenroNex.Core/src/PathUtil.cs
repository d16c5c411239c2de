using System;
using System.IO;
using System.Reflection;

namespace ZenroNex.Core {
	public static class PathUtil {
		/// <summary>
		/// The program folder, where the files that ship with it lie.
		/// </summary>
		public static string system_folder {
			get {
				return AppDomain.CurrentDomain.BaseDirectory;
			}
		}

		/// <summary>
		/// The program's file; without an entry assembly (a test host), the domain's name in the
		/// program folder.
		/// </summary>
		public static string app_path {
			get {
				Assembly a = Assembly.GetEntryAssembly();
				return a != null ? a.Location : Path.Combine(system_folder, AppDomain.CurrentDomain.FriendlyName);
			}
		}

		/// <summary>
		/// Same file after making both full; case counts only where the file system keeps it.
		/// </summary>
		public static bool equals(string a, string b) {
			if (a == null || b == null) return a == b;
			return String.Equals(normalize(a), normalize(b), comparison);
		}

		internal static StringComparison comparison {
			get {
				return Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			}
		}

		internal static string normalize(string path) {
			return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
		}
	}
}
