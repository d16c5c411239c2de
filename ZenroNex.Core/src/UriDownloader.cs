/*
 * Fetches a URI's body as text in one blocking call, raising the progress event with CONNECTING
 * before the request is made, DOWNLOADING once a response arrives and DONE after the whole body is
 * read. A failure propagates out of download_string, so DONE is then not reported. The describe
 * methods turn a State or such an exception into text from the type's JSON resource, under
 * "state.*" and "error.*" keys.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace ZenroNex.Core {
	/// <summary>
	/// Downloads the text at a URI, reporting each phase as a State, and puts states and failures
	/// into words for the user.
	/// </summary>
	public class UriDownloader {
		public enum State { CONNECTING, DOWNLOADING, DONE }

		public class ProgressArgs : EventArgs {
			private State _state;
			public ProgressArgs(State s) {
				_state = s;
			}
			public State state {
				get {
					return _state;
				}
			}
		}

		public delegate void Progress(UriDownloader sender, ProgressArgs e);
		public event Progress progress;

		/// <summary>
		/// In milliseconds: 30000 is 30 seconds.
		/// </summary>
		public const int TIMEOUT_MS = 30000;

		private static ResourceManagerJSON res = new ResourceManagerJSON(typeof(UriDownloader));
		private string uri;

		public UriDownloader(string uri) {
			this.uri = uri;
		}

		public string download_string() {
			report(State.CONNECTING);
			WebRequest request = WebRequest.Create(uri);
			request.Timeout = TIMEOUT_MS;
			using (WebResponse response = request.GetResponse()) {
				report(State.DOWNLOADING);
				// The body is decoded as UTF-8 whatever charset the response declares.
				using (StreamReader r = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) {
					string text = r.ReadToEnd();
					report(State.DONE);
					return text;
				}
			}
		}

		private void report(State s) {
			if (progress != null) progress(this, new ProgressArgs(s));
		}

		public static string describe(State s) {
			// E.g. DOWNLOADING looks up "state.downloading".
			return res["state." + s.ToString().ToLowerInvariant()];
		}

		public static string describe(Exception e) {
			WebException w = e as WebException;
			if (w == null) {
				return String.Format(res["error.other"], e.Message);
			}
			// A failure that carries an HTTP response is described by its status, e.g. 404 and its
			// description; only without a response does the status switch below apply.
			HttpWebResponse r = w.Response as HttpWebResponse;
			if (r != null) {
				return String.Format(res["error.http"], (int) r.StatusCode, r.StatusDescription);
			}
			switch (w.Status) {
				case WebExceptionStatus.NameResolutionFailure:
					return res["error.name"];
				case WebExceptionStatus.ConnectFailure:
					return res["error.connect"];
				case WebExceptionStatus.Timeout:
					return res["error.timeout"];
				default:
					return String.Format(res["error.other"], e.Message);
			}
		}
	}
}
