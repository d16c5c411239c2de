using System.Collections;
using System.Collections.Generic;

namespace ZenroNex.JSON {
	/// <summary>
	/// Represents an array value in JSON, comprised of zero or more JSON values.
	/// </summary>
	/// <see cref="ZenroNex.JSON.JSON_Value"/>
	public class JSON_Array : JSON_Collection<List<JSON_Value>, JSON_Value>, IEnumerable<JSON_Value> {
		/// <summary>
		/// The null is cast so overload resolution picks the IEnumerable constructor.
		/// </summary>
		public JSON_Array () : this ((IEnumerable<JSON_Value>)null) { }

		/// <summary>
		/// Null becomes an empty list; otherwise the input is copied, so later changes to the
		/// caller's sequence do not reach this array.
		/// </summary>
		public JSON_Array (IEnumerable<JSON_Value> x) : base (x == null ? new List<JSON_Value> () : new List<JSON_Value> (x)) { }


		/// <summary>
		/// Gets the values.
		/// </summary>
		public JSON_Value[] get_values()
		{
			// Returns a snapshot; changing the returned array does not change this collection.
			return values.ToArray ();
		}

		/// <summary>
		/// Adds a value to the end of the collection.
		/// </summary>
		/// <param name="x">A JSON value to add to the collection.</param>
		public void add_value(JSON_Value x)
		{
			// A null element is stored as is, but ToString and to_native will then throw on it.
			values.Add (x);
		}

		public override string collection_open
		{
			get { return "["; }
		}

		public override string collection_close
		{
			get { return "]"; }
		}

		public override string collection_sep
		{
			get { return ","; }
		}

		protected override string ToString (JSON_Value x)
		{
			return x.ToString ();
		}

		/// <summary>
		/// Gets an array containing objects of natural CLI type that represent the values
		/// of this JSON array value.
		/// </summary>
		/// <value>The items of this collection in their native CLI type.</value>
		/// <see cref="ZenroNex.JSON.JSON_Value.to_native"/>
		public override object to_native ()
		{
			// Elements are converted recursively, so nested arrays become nested object[] and
			// objects become Hashtables.
			int N = this.values.Count;
			object[] x = new object[N];

			for (int i = 0; i < N; i++) {
				x [i] = this.values [i].to_native ();
			}

			return x;
		}

		/// <summary>
		/// Gets the enumerator for the collection of JSON values in this collection.
		/// </summary>
		/// <see cref="ZenroNex.JSON.JSON_Object.GetEnumerator"/>
		public IEnumerator<JSON_Value> GetEnumerator ()
		{
			return values.GetEnumerator ();
		}

		IEnumerator IEnumerable.GetEnumerator ()
		{
			return values.GetEnumerator ();
		}
	}
}
