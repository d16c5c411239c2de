/*
 * Serializable path with name parts, equality and prefix tests, opened as a byte stream for
 * reading.
 */
using ZenroNex.Core;
using System.IO;
using System.Security.Cryptography;

namespace ZenroNex.Core {
    public interface VirtualPath : Serializable, System.IEquatable<VirtualPath> {
		string full_name { get; }
		string name { get; }
		string extension { get; }
	
		bool equals(VirtualPath x);
		bool has_prefix(VirtualPath x);
	
		System.IO.Stream open_read();
    }
}
