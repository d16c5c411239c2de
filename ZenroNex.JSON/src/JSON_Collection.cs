/*
 * Base for JSON arrays and objects. Subclasses supply the delimiters and the text for each
 * element, and ToString joins the elements with the separator plus a space.
 */
using System.Text;
using System.Collections.Generic;

namespace ZenroNex.JSON {
	public abstract class JSON_Collection<T, U> : JSON_Value where T : IEnumerable<U>
	{
		protected T values;

		public abstract string collection_open { get; }
		public abstract string collection_close { get; }
		public abstract string collection_sep { get; }

		public JSON_Collection (T x) {
			values = x;
		}

		public override string ToString ()
		{
			StringBuilder B = new StringBuilder ();

			foreach (U x in values) {
				if (B.Length > 0) {
					B.Append (collection_sep).Append (' ');
				}

				B.Append (ToString (x));
			}

			// Elements 1 and 2 give "[ 1, 2 ]", with a space inside each delimiter, while no
			// elements give "[]".
			if (B.Length != 0) {
				return collection_open + ' ' + B.ToString () + ' ' + collection_close;
			} else {
				return collection_open + collection_close;
			}
		}

		protected abstract string ToString (U x);
	}
}
