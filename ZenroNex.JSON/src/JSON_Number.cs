using System;
using System.Globalization;

namespace ZenroNex.JSON {
	/// <summary>
	/// Represents a number (integral or otherwise) value in JSON.
	/// </summary>
	/// <see cref="ZenroNex.JSON.JSON_Value"/>
	public class JSON_Number : JSON_Value {
		/// <summary>
		/// Stored as text so the exact digits given are kept and written back unchanged.
		/// </summary>
		private string value;


		/// <summary>
		/// Initializes a JSON number with the specified value.
		/// </summary>
		/// <param name="x">Initial value for the number.</param>
		public JSON_Number (byte x) : this (x.ToString ()) { }

		/// <summary>
		/// Initializes a JSON number with the specified value.
		/// </summary>
		/// <param name="x">Initial value for the number.</param>
		public JSON_Number (sbyte x) : this (x.ToString ()) { }

		/// <summary>
		/// Initializes a JSON number with the specified value.
		/// </summary>
		/// <param name="x">Initial value for the number.</param>
		public JSON_Number (short x) : this (x.ToString ()) { }

		/// <summary>
		/// Initializes a JSON number with the specified value.
		/// </summary>
		/// <param name="x">Initial value for the number.</param>
		public JSON_Number (ushort x) : this (x.ToString ()) { }

		/// <summary>
		/// Initializes a JSON number with the specified value.
		/// </summary>
		/// <param name="x">Initial value for the number.</param>
		public JSON_Number (int x) : this (x.ToString ()) { }

		/// <summary>
		/// Initializes a JSON number with the specified value.
		/// </summary>
		/// <param name="x">Initial value for the number.</param>
		public JSON_Number (uint x) : this (x.ToString ()) { }

		/// <summary>
		/// Initializes a JSON number with the specified value.
		/// </summary>
		/// <param name="x">Initial value for the number.</param>
		public JSON_Number (long x) : this (x.ToString ()) { }

		/// <summary>
		/// Initializes a JSON number with the specified value.
		/// </summary>
		/// <param name="x">Initial value for the number.</param>
		public JSON_Number (ulong x) : this (x.ToString ()) { }

		/// <summary>
		/// Initializes a JSON number with the specified value.
		/// </summary>
		/// <param name="x">Initial value for the number.</param>
		public JSON_Number (float x) : this (x.ToString (CultureInfo.InvariantCulture)) { }

		/// <summary>
		/// Initializes a JSON number with the specified value.
		/// </summary>
		/// <param name="x">Initial value for the number.</param>
		public JSON_Number (double x) : this (x.ToString (CultureInfo.InvariantCulture)) { }

		/// <summary>
		/// Initializes a JSON number with the specified value.
		/// </summary>
		/// <param name="x">Initial value for the number.</param>
		public JSON_Number (decimal x) : this (x.ToString (CultureInfo.InvariantCulture)) { }

		/// <summary>
		/// Initializes a JSON number with the specified value.
		/// </summary>
		/// <param name="s">Initial value for the number.</param>
		public JSON_Number (string s)
		{
			// Whitespace is trimmed because the text is written verbatim into JSON output; a null
			// argument throws here.
			value = s.Trim ();
		}

		public override string ToString ()
		{
			return value;
		}

		/// <summary>
		/// Parses the value of the number as a byte.
		/// </summary>
		public byte get_byte ()
		{
			// The cast is unchecked: 300 parses as ulong 300 and becomes byte 44.
			return (byte) this.get_ulong ();
		}

		/// <summary>
		/// Parses the value of the number as a signed byte.
		/// </summary>
		public sbyte get_sbyte ()
		{
			// Unchecked narrowing: -200 becomes sbyte 56.
			return (sbyte) this.get_long ();
		}

		/// <summary>
		/// Parses the value of the number as a short integer.
		/// </summary>
		public short get_short ()
		{
			return (short) this.get_long ();
		}

		/// <summary>
		/// Parses the value of the number as an unsigned short integer.
		/// </summary>
		public ushort get_ushort ()
		{
			return (ushort) this.get_ulong ();
		}

		/// <summary>
		/// Parses the value of the number as an integer.
		/// </summary>
		public int get_int ()
		{
			// Values outside int range wrap rather than fail, e.g. 4294967296 becomes 0.
			return (int) this.get_long ();
		}

		/// <summary>
		/// Parses the value of the number as an unsigned integer.
		/// </summary>
		public uint get_uint ()
		{
			return (uint) this.get_ulong ();
		}

		/// <summary>
		/// Parses the value of the number as a long integer.
		/// </summary>
		public long get_long ()
		{
			// The fraction is cut off after the exponent is applied, so "12.9" gives 12 and "1e3"
			// gives 1000.
			try {
				return (long) this.get_decimal ();
			} catch (Exception) {
				// Any parse failure, including overflow or an empty string, yields zero rather
				// than an error.
				return 0;
			}
		}

		/// <summary>
		/// Parses the value of the number as an unsigned long integer.
		/// </summary>
		public ulong get_ulong ()
		{
			try {
				return (ulong) this.get_decimal ();
			} catch (Exception) {
				return 0;
			}
		}

		/// <summary>
		/// Parses the value of the number as a floating point number.
		/// </summary>
		public float get_float ()
		{
			return (float) this.get_double ();
		}

		/// <summary>
		/// Parses the value of the number as a double point number.
		/// </summary>
		public double get_double ()
		{
			try {
				return double.Parse (this.value, NumberStyles.Float, CultureInfo.InvariantCulture);
			} catch (Exception) {
				return 0;
			}
		}

		/// <summary>
		/// Parses the value of the number as a decimal number.
		/// </summary>
		public decimal get_decimal ()
		{
			try {
				return decimal.Parse (this.value, NumberStyles.Float, CultureInfo.InvariantCulture);
			} catch (Exception) {
				return new decimal (0);
			}
		}

		/// <summary>
		/// Returns parsed and natively typed number object which holds the smallest data
		/// type the number will fit into. This "small" value is boxed, so the number is
		/// returned as an object. If the value cannot ever be unboxed to anything but
		/// a JSON representation, it is returned as zero.
		/// </summary>
		/// <value>The natively typed encapsulated number value.</value>
		/// <see cref="ZenroNex.JSON.JSON_Value.to_native"/>
		public override object to_native ()
		{
			// Stays null until some parse succeeds; falling through every branch yields boxed int
			// 0.
			object n = null;
			if (this.value.Length > 0)
			{
				// A leading minus selects the signed ladder, which picks the narrowest signed
				// type; "-5" gives sbyte.
				if (this.value [0] == '-')
				{
					long l;
					if (JSON_Util.parse (this.value, out l))
					{
						// Integral text with a fraction or exponent fails both integer parses and
						// drops to the floating point checks.
						if (sbyte.MinValue <= l && l <= sbyte.MaxValue)
							n = (sbyte)l;
						else if (short.MinValue <= l && l <= short.MaxValue)
							n = (short)l;
						else if (int.MinValue <= l && l <= int.MaxValue)
							n = (int)l;
						else
							n = l;
					}
				}
				else
				{
					ulong u;
					if (JSON_Util.parse (this.value, out u))
					{
						// Non-negative ladder: 200 gives byte, 1000 gives short, 40000 gives
						// ushort, 3000000000 gives uint.
						if (u <= byte.MaxValue)
							n = (byte)u;
						else if (u <= (ulong)short.MaxValue)
							n = (short)u;
						else if (u <= ushort.MaxValue)
							n = (ushort)u;
						else if (u <= int.MaxValue)
							n = (int)u;
						else if (u <= uint.MaxValue)
							n = (uint)u;
						else if (u <= long.MaxValue)
							n = (long)u;
						else
							n = u;
					}
				}

				// Reached for fractions, exponents and integers too large for ulong.
				if (n == null)
				{
					double d;
					if (JSON_Util.parse (this.value, out d))
					{
						// Narrowed only when float holds the same value: 3.5 becomes float, 0.1
						// stays double.
						if (float.MinValue <= d && d <= float.MaxValue && (float)d == d)
							n = (float)d;
						else
							n = d;
					}
					else
					{
						decimal de;
						// Only reached when double parsing fails.
						if (JSON_Util.parse (this.value, out de))
							n = de;
					}
				}
			}
			// A JSON number never converts to null; an unparsable value reads as 0.
			return n ?? 0;
		}
	}
}
