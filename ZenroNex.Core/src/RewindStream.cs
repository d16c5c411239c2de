/*
 * Lets a stream that cannot seek be read again from its start: bytes taken from the source are
 * appended to a memory copy, rewind() sends reads back to that copy until it is used up, and reads
 * then go on from the source.
 */
using System;
using System.IO;

namespace ZenroNex.Core {
	/// <summary>
	/// A read stream that can go back to its first byte, even when its source cannot seek: the
	/// bytes read so far are kept, and read again after rewind().
	/// </summary>
	public class RewindStream : Stream {
		private Stream source;
		private MemoryStream kept = new MemoryStream();
		private long position;

		public RewindStream(Stream source) {
			this.source = source;
		}

		public void rewind() {
			position = 0;
		}

		public override int Read(byte[] buffer, int offset, int count) {
			// Reads from the copy stop at its end, so a 10-byte request with 4 kept bytes left
			// returns 4; the next call reaches the source.
			if (position < kept.Length) {
				kept.Position = position;
				int n = kept.Read(buffer, offset, (int) Math.Min(count, kept.Length - position));
				position += n;
				return n;
			}
			int read = source.Read(buffer, offset, count);
			// New bytes must go at the end, since a replay may have left kept positioned earlier.
			kept.Position = kept.Length;
			kept.Write(buffer, offset, read);
			position += read;
			return read;
		}

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return false; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position {
			get { return position; }
			set { throw new NotSupportedException(); }
		}
		public override void Flush() { }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
		public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }

		protected override void Dispose(bool disposing) {
			if (disposing) {
				source.Dispose();
				kept.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
