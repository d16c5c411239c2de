using System;
using System.Collections;
using System.Globalization;

namespace ZenroNex.JSON {
	/// <summary>
	/// Static wizard that instantiates JSON values from native values. This factory
	/// method is of utmost necessity for evaluating JSON Schema values in native CLI code.
	/// </summary>
	public static class JSON_Factory {
		/// <summary>
		/// Create a JSON value based on the given native value. The type of the given native value is
		/// evaluated in the following order:
		/// <list type="bullet">
		/// <item>
		/// <term>Null</term>
		/// </item>
		/// <item>
		/// <term>Number (signed, unsigned, floating point, or decimal)</term>
		/// </item>
		/// <item>
		/// <term>Boolean</term>
		/// </item>
		/// <item>
		/// <term>Char</term>
		/// </item>
		/// <item>
		/// <term>String (other than System.Char)</term>
		/// </item>
		/// <item>
		/// <term>Object (enumerated calls <c>to_string</c> recursively)</term>
		/// </item>
		/// <item>
		/// <term>Object (convertable to string)</term>
		/// </item>
		/// </list></summary>
		/// <param name="x">The native value to convert to a JSON value.</param>
		public static JSON_Value create (object x)
		{
			// Checks run in order; each numeric type is tested before bool, char and string, and
			// enums before collections.
			if (x == null) {
				return new JSON_Null ();
			} else if (x is byte) {
				return new JSON_Number ((byte) x);
			} else if (x is sbyte) {
				return new JSON_Number ((sbyte) x);
			} else if (x is short) {
				return new JSON_Number ((short) x);
			} else if (x is ushort) {
				return new JSON_Number ((ushort) x);
			} else if (x is int) {
				return new JSON_Number ((int) x);
			} else if (x is uint) {
				return new JSON_Number ((uint) x);
			} else if (x is long) {
				return new JSON_Number ((long) x);
			} else if (x is ulong) {
				return new JSON_Number ((ulong) x);
			} else if (x is float) {
				return new JSON_Number ((float) x);
			} else if (x is double) {
				return new JSON_Number ((double) x);
			} else if (x is decimal) {
				return new JSON_Number ((decimal) x);
			} else if (x is bool) {
				return new JSON_Boolean ((bool) x);
			} else if (x is char) {
				// A char becomes a one-character string, not its code as a number.
				return new JSON_String ((char) x);
			} else if (x is string) {
				// String must be tested before IEnumerable, since strings enumerate as chars and
				// would otherwise become an array.
				return new JSON_String ((string) x);
			} else if (x is Enum) {
				// An enum is serialized as its underlying integer value, not its name.
				return create (System.Convert.ChangeType (x, Enum.GetUnderlyingType (x.GetType ()), NumberFormatInfo.CurrentInfo));
			} else if (x is IDictionary) {
				JSON_Object obj = new JSON_Object ();

				foreach (DictionaryEntry e in (IDictionary) x) {
					// Keys are stringified, so distinct keys with equal text collapse, the later
					// one winning; a null value becomes JSON null.
					obj.add_value (e.Key.ToString (), create (e.Value));
				}

				return obj;
			} else if (x is IEnumerable) {
				JSON_Array arr = new JSON_Array ();

				foreach (object value in (IEnumerable) x) {
					// Elements are converted recursively; a self-referencing collection recurses
					// without end.
					arr.add_value (create (value));
				}

				return arr;
			} else {
				// Any other object becomes a JSON string of its ToString text.
				return new JSON_String (x.ToString ());
			}
		}
	}
}
