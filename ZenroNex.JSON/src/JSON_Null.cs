using System;

namespace ZenroNex.JSON {
	/// <summary>
	/// Represents the static JSON literal <c>null</c>.
	/// </summary>
	public class JSON_Null : JSON_Value {
		/// <summary>
		/// Initializes the null value.
		/// </summary>
		public JSON_Null ()
		{
		}

		/// <summary>
		/// Initializes a null value according to a literal.
		/// </summary>
		/// <param name="s">Literal, which should be <c>"null"</c>.</param>
		/// <exception cref="System.ArgumentException">The string is not literally <c>"null"</c>.</exception>
		public JSON_Null (string s)
		{
			// Only the exact lowercase literal is accepted.
			if (s != "null")
				throw new ArgumentException ("Literal is not \"null\": " + s);
		}

		/// <summary>
		/// Returns a null CLI value.
		/// </summary>
		public object get_null ()
		{
			// to_native relies on this, so a JSON null becomes a CLI null in arrays and
			// Hashtables.
			return null;
		}

		public override string ToString ()
		{
			return "null";
		}

		/// <summary>
		/// Returns a <c>null</c> boxed native CLI object.
		/// </summary>
		/// <see cref="ZenroNex.JSON.JSON_Value.to_native"/>
		public override object to_native ()
		{
			return this.get_null ();
		}
	}
}
