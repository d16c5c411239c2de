/*
 * Turns a JSON object describing a visual component into entries in the resource table, each keyed
 * by the prefix plus a property name. Keys are matched case-insensitively. Text and tooltip are
 * stored as strings, items as numbered strings, location as a Point, size as a Size and tabindex
 * as an int. Any other key goes to the base reader.
 */
using System;
using System.Drawing;
using System.Globalization;
using ZenroNex.Core;
using ZenroNex.JSON;

namespace ZenroNex.Visual {
	public class ComponentResourceReaderJSON : ResourceReaderJSON {
		public ComponentResourceReaderJSON ( JSON_Object o, string source ) : base ( o, source ) { }

		protected override void evaluate_element ( string k, JSON_Value v, string prefix ) {
			switch ( k.ToLower ( CultureInfo.InvariantCulture ) ) {
				case "text":
					table [ prefix + "Text" ] = to_string ( v );
					break;
				case "tooltip":
					table [ prefix + "ToolTip" ] = to_string ( v );
					break;
				case "items":
					evaluate_items ( check<JSON_Array> ( v, "items" ), prefix );
					break;
				case "location":
					evaluate_location ( check<JSON_Array> ( v, "location" ), prefix );
					break;
				case "size":
					evaluate_size ( check<JSON_Array> ( v, "size" ), prefix );
					break;
				case "tabindex":
					table [ prefix + "TabIndex" ] = check<JSON_Number> ( v, "tabindex" ).get_int ();
					break;
				default:
					base.evaluate_element ( k, v, prefix );
					break;
			}
		}

		private void evaluate_items ( JSON_Array root, string prefix ) {
			int i = 0;
			string name;
			foreach ( JSON_Value v in root ) {
				// The first element gets no suffix, so three items are stored as Items, Items1 and
				// Items2.
				name = "Items" + ( ( i == 0 ) ? "" : i.ToString () );
				table [ prefix + name ] = to_string ( v );
				i++;
			}
		}

		private void evaluate_location ( JSON_Array root, string prefix ) {
			int n1, n2;
			evaluate_pair ( root, out n1, out n2 );
			table [ prefix + "Location" ] = new Point ( n1, n2 );
		}

		private void evaluate_size ( JSON_Array root, string prefix ) {
			int n1, n2;
			evaluate_pair ( root, out n1, out n2 );
			table [ prefix + "Size" ] = new Size ( n1, n2 );
		}

		/// <summary>
		/// Location and size both need exactly two elements, each checked as a JSON number. Any
		/// other count throws with the array and the source named.
		/// </summary>
		private void evaluate_pair ( JSON_Array root, out int n1, out int n2 ) {
			JSON_Value [] a = root.get_values ();
			if ( a.Length != 2 )
				throw new ApplicationException ( "Expected pair of numbers but found: " + root + " (" + source + ')' );

			n1 = check<JSON_Number> ( a [ 0 ], null ).get_int ();
			n2 = check<JSON_Number> ( a [ 1 ], null ).get_int ();
		}
	}
}
