/*
 * Try-parse helpers used by the lexer and JSON_Number. Each overload catches any parse exception,
 * sets the out value to zero and returns false. The long and ulong overloads use the default
 * integer style, so "1.5" and "1e3" fail there.
 */
using System;
using System.Globalization;

namespace ZenroNex.JSON {
	public static class JSON_Util {
		public static bool parse (string s, out long n)
		{
			try {
				n = long.Parse (s);
				return true;
			} catch (Exception) {
				n = 0;
				return false;
			}
		}
		
		public static bool parse (string s, out ulong n)
		{
			try {
				n = ulong.Parse (s);
				return true;
			} catch (Exception) {
				n = 0;
				return false;
			}
		}
		
		/// <summary>
		/// Float style admits a decimal point and an exponent, so "1e3" succeeds here after the
		/// integer overloads fail.
		/// </summary>
		public static bool parse (string s, out double n)
		{
			try {
				// Invariant-culture parse, matching what JSON_Number uses.
				n = double.Parse (s, NumberStyles.Float, CultureInfo.InvariantCulture);
				return true;
			} catch (Exception) {
				n = 0;
				return false;
			}
		}
		
		public static bool parse (string s, out decimal n)
		{
			try {
				n = decimal.Parse (s, NumberStyles.Float, CultureInfo.InvariantCulture);
				return true;
			} catch (Exception) {
				n = new decimal (0);
				return false;
			}
		}
	}
}
