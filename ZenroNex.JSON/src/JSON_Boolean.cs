using System;

namespace ZenroNex.JSON {
	/// <summary>
	/// Represents the static values <c>true</c> and <c>false</c> in JSON.
	/// </summary>
	public class JSON_Boolean : JSON_Value {
		private bool value;


		/// <summary>
		/// Initializes a JSON true or false value.
		/// </summary>
		/// <param name="b">Value to set JSON value to.</param>
		public JSON_Boolean (bool b)
		{
			this.value = b;
		}

		/// <summary>
		/// Initializes the boolean with a specified bool-valued string literal.
		/// </summary>
		/// <param name="s">String containing one of the literals <c>"true"</c> and <c>"false"</c>.</param>
		/// <exception cref="System.ArgumentException">If the string literal is not one of the acceptable values.</exception>
		public JSON_Boolean (string s)
		{
			// Comparison is case-sensitive; "True" is rejected.
			if (s == "true")
			{
				this.value = true;
			} else if (s == "false") {
				this.value = false;
			} else {
				throw new ArgumentException ("Literal is not \"true\" or \"false\": " + s);
			}
		}

		/// <summary>
		/// Returns the value of the boolean as a native CLI boolean value.
		/// </summary>
		public bool get_boolean () {
			return this.value;
		}

		/// <summary>
		/// Emits the lowercase JSON literals that the string constructor accepts.
		/// </summary>
		public override string ToString ()
		{
			return (this.value) ? "true" : "false";
		}

		/// <summary>
		/// Returns the encapsulated native boolean representation of this JSON value.
		/// </summary>
		/// <see cref="ZenroNex.JSON.JSON_Value.to_native"/>
		public override object to_native ()
		{
			return this.get_boolean ();
		}
	}
}
