using System;

namespace ZenroNex.JSON {
	/// <summary>
	/// Direct interface for JSON values, which are able
	/// to serialize themselves into JSON strings or encasulated
	/// into mixed types for ease of use (see <see cref="ZenroNex.JSON.JSON_Value.to_native"/>.
	/// </summary>
	public abstract class JSON_Value {
		/// <summary>
		/// Gets the serialized JSON string for this value.
		/// </summary>
		/// <returns>Serialized JSON string.</returns>
		public abstract override string ToString ();

		/// <summary>
		/// Returns the native value (which may be a mixed type) for the specified JSON value.
		/// </summary>
		/// <returns>The native typed value.</returns>
		/// <see cref="ZenroNex.JSON.JSON_Boolean.to_native"/>
		/// <see cref="ZenroNex.JSON.JSON_Number.to_native"/>
		/// <see cref="ZenroNex.JSON.JSON_Object.to_native"/>
		/// <see cref="ZenroNex.JSON.JSON_Array.to_native"/>
		/// <see cref="ZenroNex.JSON.JSON_String.to_native"/>
		/// <see cref="ZenroNex.JSON.JSON_Null.to_native"/>
		public abstract object to_native ();

		/// <summary>
		/// Converts native to JSON. <see cref="ZenroNex.JSON.JSON_Factory.create(Object)"/>
		/// </summary>
		public static JSON_Value to_json (object x)
		{
			// Dispatch lives in the factory so every native-to-JSON path uses the same ordering of
			// type checks.
			return JSON_Factory.create (x);
		}
	}
}
