using System;
using System.Text;

namespace ZenroNex.JSON {
	/// <summary>
	/// Encapsulates a sequence of characters in a JSON value.
	/// </summary>
	public class JSON_String : JSON_Value {
		private string value;


		/// <summary>
		/// Initializes a new string value.
		/// </summary>
		public JSON_String (string s)
		{
			this.value = s;
		}

		public JSON_String (char c) : this (c.ToString ()) { }

		/// <summary>
		/// Returns the encapsulated string value.
		/// </summary>
		/// <returns>The string value.</returns>
		public string get_string ()
		{
			return this.value;
		}

		public override string ToString ()
		{
			// Serializes with surrounding quotes and escapes; get_string gives the raw text.
			return ToString (this.value);
		}

		/// <summary>
		/// Returns the escaped JSON-serialized string value for the provided string literal.
		/// </summary>
		/// <param name="x">A string literal to wrap with quotes and escape appropriately.</param>
		/// <returns>String containing the given string wrapped in quotes.</returns>
		public static string ToString (string x) {
			StringBuilder b = new StringBuilder ();

			foreach (char c in x) {
				string escape = null;
				switch (c) {
					// Quote and backslash must be escaped or the output would end or misread the
					// string.
					case '\"': escape = "\""; break;
					case '\\': escape = "\\"; break;
					case '\b': escape = "b"; break;
					case '\f': escape = "f"; break;
					case '\n': escape = "n"; break;
					case '\r': escape = "r"; break;
					case '\t': escape = "t"; break;
					default: if (c < 0x20) { escape = "u" + hexify (c, 4); } else { escape = null; } break;
				}
				if (escape == null) {
					b.Append (c);
				} else {
					b.Append('\\').Append (escape);
				}
			}

			// Characters from U+0020 upward, including non-ASCII, are written unescaped; a null
			// argument throws at the loop.
			return '\"' + b.ToString() + '\"';
		}

		private static string hexify (char c, int digits)
		{
			// Uppercase hex padded to the given width.
			return String.Format ("{0:X" + digits + "}", (ushort) c);
		}

		/// <summary>
		/// Returns the encapsulated native string representation of this JSON value.
		/// </summary>
		/// <see cref="ZenroNex.JSON.JSON_Value.to_native"/>
		public override object to_native ()
		{
			return this.get_string ();
		}
	}
}
