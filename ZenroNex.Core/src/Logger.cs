using System;

namespace ZenroNex.Core {
	/// <summary>
	/// Reports faults the program carries on from, on the standard error stream.
	/// </summary>
	public static class Logger {
		public static void report(Exception e) {
			report(e.ToString());
		}

		public static void report(string message) {
			Console.Error.WriteLine(DateTime.Now.ToString("s") + " " + message);
		}
	}
}
