/*
 * Fingerprints a string by joining the MD5 and SHA-1 digests of its UTF-8 bytes, and round-trips
 * that through Base64 text. Equality compares the bytes, so a deserialized checksum matches one
 * computed again from the same source.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace ZenroNex.Core
{
	public class Checksum
	{
		private byte[] _value;
		public byte[] value {
			get {
				return _value;
			}
		}
		
		private Checksum(byte[] x) {
			_value = x;
		}
		
		public Checksum(string source) {
			// Compute the value of this hash purely from the source file.
			var utf8 = Encoding.UTF8.GetBytes(source);
			var md5 = MD5.Create().ComputeHash(utf8);
			var sha1 = SHA1.Create().ComputeHash(utf8);
			
			// MD5 yields 16 bytes and SHA-1 yields 20, so the value is 36 bytes with SHA-1
			// starting at offset 16.
			_value = new byte[md5.Length + sha1.Length];
			Array.Copy(md5, _value, md5.Length);
			Array.Copy(sha1, 0, _value, md5.Length, sha1.Length);
		}

		public string serialize() {
			return Convert.ToBase64String(value);
		}

		public static Checksum deserialize(string s) {
			return new Checksum(Convert.FromBase64String(s));
		}
		
		public override string ToString() {
			return serialize();
		}
		
		public override bool Equals(object other) {
			if (this == other) return true;
			Checksum checksum = other as Checksum;
			if (checksum == null) return false;
			if (value.Length != checksum.value.Length) return false;
			for (int i = 0, iLim = value.Length; i < iLim; ++i) {
				if (value[i] != checksum.value[i]) return false;
			}
			return true;
		}
		
		public override int GetHashCode() {
			int hash = 0;
			foreach (byte b in value) {
				// Equals hash * 65599 + b, wrapping on overflow in the default unchecked context.
				hash = b + (hash << 6) + (hash << 16) - hash;
			}
			return hash;
		}
	}
}
