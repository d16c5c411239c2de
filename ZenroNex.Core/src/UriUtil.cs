using System;
using System.Diagnostics;

namespace ZenroNex.Core {
	public static class UriUtil {
		private const string MAILTO = "mailto:";

		/// <summary>
		/// Opens a web page, or starts a mail to an address (with or without "mailto:").
		/// </summary>
		public static void open(string uri) {
			if (uri.IndexOf(':') < 0 && uri.IndexOf('@') > 0) {
				uri = MAILTO + uri;
			}
			if (Environment.OSVersion.Platform == PlatformID.Unix) {
				// Off Windows the shell can't take an address, so the desktop opener does.
				Process.Start("xdg-open", "\"" + uri + "\"");
			} else {
				Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
			}
		}

		/// <summary>
		/// The text of a link: the address without "mailto:", "http://" or "https://" and without a
		/// closing '/'.
		/// </summary>
		public static string format(string uri) {
			foreach (string scheme in new string[] { MAILTO, "http://", "https://" }) {
				if (uri.StartsWith(scheme, StringComparison.OrdinalIgnoreCase)) {
					uri = uri.Substring(scheme.Length);
					break;
				}
			}
			return uri.TrimEnd('/');
		}
	}
}
