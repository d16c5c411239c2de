/*
 * Wraps a file-system path string as a VirtualPath; equality and prefix tests go through PathUtil,
 * which makes both paths full and ignores case only where the separator is a backslash, while name
 * and extension come from the string as given.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ZenroNex.Core {
	/// <summary>
	/// A file or folder of the file system. Serialized as {"type": "file", "path": full_name}.
	/// </summary>
	public class FilePath : VirtualPath {
		public const string TYPE = "file";
		public const string TYPE_KEY = "type";
		public const string PATH_KEY = "path";

		private string path;

		public FilePath(string path) {
			this.path = path;
		}

		/// <summary>
		/// The info's full name is stored, so a relative FileInfo still yields an absolute path.
		/// </summary>
		public FilePath(FileInfo file) : this(file.FullName) {
		}

		public string full_name {
			get {
				return path;
			}
		}

		public string name {
			get {
				// Trailing separators are trimmed first, so a folder path ending in a separator
				// still gives the folder's own name rather than an empty one.
				return Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
			}
		}

		public string extension {
			get {
				return Path.GetExtension(path);
			}
		}

		public bool equals(VirtualPath x) {
			FilePath p = x as FilePath;
			return p != null && PathUtil.equals(path, p.path);
		}

		/// <summary>
		/// True for x itself and for each folder that holds this path.
		/// </summary>
		public bool has_prefix(VirtualPath x) {
			FilePath p = x as FilePath;
			if (p == null) return false;
			string a = PathUtil.normalize(path), b = PathUtil.normalize(p.path);
			// Appending the separator keeps "/a/bc" from counting as inside "/a/b".
			return String.Equals(a, b, PathUtil.comparison) ||
				a.StartsWith(b + Path.DirectorySeparatorChar, PathUtil.comparison);
		}

		public Stream open_read() {
			// The caller owns the returned stream and must dispose it.
			return File.OpenRead(path);
		}

		public Dictionary<string, object> serialize(Serializer x) {
			Dictionary<string, object> d = new Dictionary<string, object>();
			d[TYPE_KEY] = TYPE;
			d[PATH_KEY] = path;
			return d;
		}

		public bool Equals(VirtualPath x) {
			return equals(x);
		}

		public override string ToString() {
			return path;
		}
	}
}
