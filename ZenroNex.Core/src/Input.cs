/*
 * Reads text line by line from one wrapped TextReader, treating \n, \r and \r\n as line ends.
 * Every constructor ends up setting that reader. Streams, virtual paths and files are wrapped in a
 * StreamReader that uses the shared default encoding unless a byte order mark names another.
 * Dispose closes the reader.
 */
using System.IO;
using System.Text;

namespace ZenroNex.Core {

    public class Input : System.IDisposable {
	public static readonly string[] PREFERRED_DEFAULT_ENCODINGS = { "iso-8859-1", "Windows-1252" };
	/// <summary>
	/// Chosen once and cached: the first preferred name the platform supports, else code page 0.
	/// </summary>
	public static System.Text.Encoding default_encoding {
	    get {
		if (_default_encoding == null) {
		    foreach (string name in Input.PREFERRED_DEFAULT_ENCODINGS) {
			try {
			    _default_encoding = System.Text.Encoding.GetEncoding(name);
			} catch (System.NotSupportedException) {
			    continue;
			} catch (System.ArgumentException) {
			    continue;
			}
			break;
		    }
		    if (_default_encoding == null) {
			_default_encoding = System.Text.Encoding.GetEncoding(0);
		    }
		}
		return _default_encoding;
	    }
	}

	static System.Text.Encoding _default_encoding = null;

	private System.IO.TextReader source;
	public Input(System.IO.TextReader r) {
	    this.source = r;
	}
	public Input(string s) : this(new System.IO.StringReader(s)) {
	}
	public Input(System.IO.Stream s) : this(new System.IO.StreamReader(s, Input.default_encoding, true)) {
	}
	public Input(VirtualPath p) : this(p.open_read()) {
	}
	/// <summary>
	/// If opening throws an IOException, any opened stream is closed before the exception is
	/// rethrown.
	/// </summary>
	public Input(System.IO.FileInfo path) {
	    System.IO.FileStream file_stream = null;
	    try {
		file_stream = path.OpenRead ();
		if (file_stream != null) {
		    this.source = new System.IO.StreamReader (file_stream, Input.default_encoding, true);
		}
	    } catch (System.IO.IOException) {
		if (file_stream != null) {
		    file_stream.Close ();
		}
		throw;
	    }
	}
	
	// returns null if at end of file
	public string get_line() {
	    return this.get_line(int.MaxValue);
	}
	/// <summary>
	/// Stops after max_read characters even mid-line, leaving the rest for the next call. Returns
	/// null only when nothing was read and the last read hit the end, so "ab\r\n" gives "ab", then
	/// null.
	/// </summary>
	public string get_line(int max_read) {
	    System.Text.StringBuilder s = new System.Text.StringBuilder();
	    int i = 0;
	    int c = -1;
	    while (i++ < max_read && (c = this.source.Read ()) >= 0) {
		if (c != '\r' && c != '\n') {
		    s.Append ((char) c);
		} else {
		    if (c == '\r' && this.source.Peek () == '\n') {
			this.source.Read ();
		    }
		    break;
		}
	    }
	    return (c >= 0 || s.Length != 0) ? s.ToString() : null;
	}
	
	public void Dispose () {
	    if (this.source != null) {
		this.source.Close ();
		source = null;
	    }
	    System.GC.SuppressFinalize (this);
	}
	
    }
    
    
}
