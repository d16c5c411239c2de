using System.IO;

namespace ZenroNex.Core.Zip {
	public static class Util {
		/// <summary>
		/// True when s starts with a zip signature: a local file header ("PK\x03\x04") or the end
		/// record of an empty archive ("PK\x05\x06"). The caller rewinds.
		/// </summary>
		public static bool is_zip(Stream s) {
			byte[] b = new byte[4];
			int n = 0, r;
			while (n < b.Length && (r = s.Read(b, n, b.Length - n)) > 0) {
				n += r;
			}
			return n == 4 && b[0] == 'P' && b[1] == 'K' &&
				((b[2] == 3 && b[3] == 4) || (b[2] == 5 && b[3] == 6));
		}
	}
}
