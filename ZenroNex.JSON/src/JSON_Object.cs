using System.Collections;
using System.Collections.Generic;

namespace ZenroNex.JSON {
	/// <summary>
	/// An encapsulated dictionary of JSON values and their keys (key values must be strings).
	/// </summary>
	public class JSON_Object : JSON_Collection<Dictionary<string, JSON_Value>, KeyValuePair<string, JSON_Value>>, IEnumerable<KeyValuePair<string, JSON_Value>> {
		/// <summary>
		/// Written with a space on each side, as in "\"k\" : v".
		/// </summary>
		public const string OBJECT_DELIM = ":";

		public JSON_Object () : this ((Dictionary<string, JSON_Value>)null) { }

		/// <summary>
		/// Null becomes an empty dictionary; otherwise entries are copied, so the caller's
		/// dictionary is not shared.
		/// </summary>
		public JSON_Object (Dictionary<string, JSON_Value> other) : base (other == null ? new Dictionary<string, JSON_Value> () : new Dictionary<string, JSON_Value> (other)) { }

		/// <summary>
		/// Gets the values of the object.
		/// </summary>
		/// <value>The values contained within this object.</value>
		public Dictionary<string, JSON_Value> get_values ()
		{
			// Returns the live dictionary, not a copy; changes made through it change this object.
			return values;
		}

		/// <summary>
		/// Adds a value to the dictionary of values indexed by the provided key.
		/// </summary>
		/// <param name="key">The key index into the object. If the key already exists, its
		/// value is replaced by the value provided.</param>
		/// <param name="value">A JSON value object (or a parent of one). Its value is listed
		/// in the object with the appropriate key.</param>
		public void add_value (string key, JSON_Value value)
		{
			// The indexer replaces an existing key rather than throwing; a null key throws.
			values [key] = value;
		}

		/// <summary>
		/// Adds a value to the dictionary of values indexed by the provided key.
		/// </summary>
		/// <param name="key">The key index into the object. If the key already exists, its
		/// value is replaced by the value provided. The key must be a <see cref="ZenroNex.JSON.JSON_String"/>.</param>
		/// <param name="value">A JSON value object (or a parent of one). Its value is listed
		/// in the object with the appropriate key.</param>
		public void add_value (JSON_String key, JSON_Value value)
		{
			// The key is unwrapped to plain text; JSON_String.ToString would add quotes and
			// escapes.
			this.add_value (key.get_string (), value);
		}

		public override string collection_open
		{
			get { return "{"; }
		}

		public override string collection_close
		{
			get { return "}"; }
		}

		public override string collection_sep
		{
			get { return ","; }
		}

		/// <summary>
		/// The key is quoted and escaped here; serialized order follows dictionary enumeration
		/// order.
		/// </summary>
		protected override string ToString (KeyValuePair<string, JSON_Value> x)
		{
			return JSON_String.ToString (x.Key) + ' ' + JSON_Object.OBJECT_DELIM + ' ' + x.Value.ToString ();
		}

		/// <summary>
		/// Gets a hash table containing objects of natural CLI types that represent the values
		/// of this JSON object evaluated recursively.
		/// </summary>
		/// <value>The key-value pairs of this collection in their native CLI types.</value>
		/// <see cref="ZenroNex.JSON.JSON_Value.to_native"/>
		public override object to_native ()
		{
			// Values are converted recursively; a JSON null becomes a null entry under its key.
			Hashtable h = new Hashtable ();

			foreach (KeyValuePair<string, JSON_Value> pair in this.values) {
				h [pair.Key] = pair.Value.to_native ();
			}

			return h;
		}

		/// <summary>
		/// Gets the enumerator for the collection of values in this collection.
		/// </summary>
		/// <see cref="ZenroNex.JSON.JSON_Array.GetEnumerator"/>
		public IEnumerator<KeyValuePair<string, JSON_Value>> GetEnumerator ()
		{
			return values.GetEnumerator ();
		}

		IEnumerator IEnumerable.GetEnumerator ()
		{
			return values.GetEnumerator ();
		}
	}
}
