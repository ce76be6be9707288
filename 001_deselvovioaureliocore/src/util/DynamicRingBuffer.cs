using System;
using System.Text;

namespace de.selvovio.aurelio.core.util {
	/// <summary>
	/// A byte FIFO on a circular array that grows when a write does not fit. Bytes are read in
	/// the order they were written. All members lock on the buffer, so one thread may write
	/// while another reads.
	/// </summary>
	public class DynamicRingBuffer {
		private const int DEFAULT_CAPACITY = 64;

		private readonly object syncObject = new object();
		private byte[] data;
		/// <summary>
		/// Growth step in bytes; 0 or less doubles the capacity instead.
		/// </summary>
		private readonly int growBy;
		/// <summary>
		/// Index of the oldest unread byte.
		/// </summary>
		private int head = 0;
		/// <summary>
		/// Number of unread bytes, starting at head and wrapping at the array end.
		/// </summary>
		private int count = 0;

		/// <summary>
		/// An empty buffer with a default capacity that doubles when full.
		/// </summary>
		public DynamicRingBuffer() : this(DEFAULT_CAPACITY, 0) {
		}

		/// <summary>
		/// A buffer holding a copy of the given bytes, ready to be read. A null array gives an
		/// empty buffer.
		/// </summary>
		public DynamicRingBuffer(byte[] content) : this(content == null ? DEFAULT_CAPACITY : Math.Max(content.Length, 1), 0) {
			if (content != null) {
				write(content);
			}
		}

		/// <summary>
		/// An empty buffer with room for initialCapacity bytes that grows in steps of growBy
		/// bytes (doubling if growBy is 0 or less).
		/// </summary>
		public DynamicRingBuffer(int initialCapacity, int growBy) {
			if (initialCapacity < 1) {
				initialCapacity = 1;
			}
			this.data = new byte[initialCapacity];
			this.growBy = growBy;
		}

		/// <summary>
		/// Number of bytes that can be read.
		/// </summary>
		public int available() {
			lock (syncObject) {
				return count;
			}
		}

		/// <summary>
		/// Removes and returns the oldest byte. Throws InvalidOperationException when the buffer
		/// is empty; check available first.
		/// </summary>
		public byte read() {
			lock (syncObject) {
				if (count == 0) {
					throw new InvalidOperationException("DynamicRingBuffer is empty");
				}
				byte b = data[head];
				head = (head + 1) % data.Length;
				count--;
				if (count == 0) {
					head = 0;
				}
				return b;
			}
		}

		/// <summary>
		/// Removes and returns up to max bytes, fewer if fewer are available. Never null; empty
		/// when nothing is available or max is 0 or less.
		/// </summary>
		public byte[] read(int max) {
			lock (syncObject) {
				int n = Math.Min(Math.Max(max, 0), count);
				byte[] result = new byte[n];
				copyOut(result, n);
				consume(n);
				return result;
			}
		}

		/// <summary>
		/// Like read(max), but stops after the first byte equal to stopAfter; that byte is the
		/// last one of the result. The result thus ends either with stopAfter or after max bytes
		/// or when the buffer runs empty.
		/// </summary>
		public byte[] read(int max, byte stopAfter) {
			lock (syncObject) {
				int limit = Math.Min(Math.Max(max, 0), count);
				int n = 0;
				while (n < limit) {
					n++;
					if (data[(head + n - 1) % data.Length] == stopAfter) {
						break;
					}
				}
				byte[] result = new byte[n];
				copyOut(result, n);
				consume(n);
				return result;
			}
		}

		/// <summary>
		/// Appends one byte, growing the buffer if needed.
		/// </summary>
		public void write(byte b) {
			lock (syncObject) {
				ensureCapacity(count + 1);
				data[(head + count) % data.Length] = b;
				count++;
			}
		}

		/// <summary>
		/// Appends all bytes of the array in order. A null array writes nothing.
		/// </summary>
		public void write(byte[] bytes) {
			if (bytes == null) {
				return;
			}
			lock (syncObject) {
				ensureCapacity(count + bytes.Length);
				int tail = (head + count) % data.Length;
				// At most two copies: up to the array end, then from the start.
				int first = Math.Min(bytes.Length, data.Length - tail);
				Array.Copy(bytes, 0, data, tail, first);
				Array.Copy(bytes, first, data, 0, bytes.Length - first);
				count += bytes.Length;
			}
		}

		/// <summary>
		/// Appends the unread bytes of another buffer. The other buffer is left unchanged; its
		/// bytes are copied, not consumed. A null buffer writes nothing.
		/// </summary>
		public void write(DynamicRingBuffer other) {
			if (other == null) {
				return;
			}
			// The snapshot is taken under the other buffer's lock only, so two buffers writing
			// into each other cannot deadlock; it also makes writing a buffer into itself safe.
			write(other.getByteArray());
		}

		/// <summary>
		/// Discards all unread bytes. The capacity is kept.
		/// </summary>
		public void clear() {
			lock (syncObject) {
				head = 0;
				count = 0;
			}
		}

		/// <summary>
		/// Returns a copy of the unread bytes, oldest first, without removing them.
		/// </summary>
		public byte[] getByteArray() {
			lock (syncObject) {
				byte[] result = new byte[count];
				copyOut(result, count);
				return result;
			}
		}

		/// <summary>
		/// The unread bytes as text: printable ASCII as is, control characters by their name in
		/// angle brackets (for example &lt;STX&gt;), and other bytes as &lt;0xNN&gt;.
		/// </summary>
		public override string ToString() {
			byte[] bytes = getByteArray();
			StringBuilder sb = new StringBuilder(bytes.Length);
			foreach (byte b in bytes) {
				if (b >= 0x20 && b < 0x7F) {
					sb.Append((char) b);
				} else if (b < CONTROL_NAMES.Length) {
					sb.Append('<').Append(CONTROL_NAMES[b]).Append('>');
				} else if (b == 0x7F) {
					sb.Append("<DEL>");
				} else {
					sb.Append("<0x").Append(b.ToString("X2")).Append('>');
				}
			}
			return sb.ToString();
		}

		private static readonly string[] CONTROL_NAMES = new string[] {
			"NUL", "SOH", "STX", "ETX", "EOT", "ENQ", "ACK", "BEL",
			"BS", "HT", "LF", "VT", "FF", "CR", "SO", "SI",
			"DLE", "DC1", "DC2", "DC3", "DC4", "NAK", "SYN", "ETB",
			"CAN", "EM", "SUB", "ESC", "FS", "GS", "RS", "US"
		};

		/// <summary>
		/// Copies the n oldest unread bytes into target without consuming them. The caller holds
		/// the lock.
		/// </summary>
		private void copyOut(byte[] target, int n) {
			int first = Math.Min(n, data.Length - head);
			Array.Copy(data, head, target, 0, first);
			Array.Copy(data, 0, target, first, n - first);
		}

		/// <summary>
		/// Drops the n oldest unread bytes. The caller holds the lock.
		/// </summary>
		private void consume(int n) {
			count -= n;
			head = count == 0 ? 0 : (head + n) % data.Length;
		}

		/// <summary>
		/// Grows the array so it holds at least needed bytes, and unwraps the content to start at
		/// index 0. The caller holds the lock.
		/// </summary>
		private void ensureCapacity(int needed) {
			if (needed <= data.Length) {
				return;
			}
			int newCapacity = data.Length;
			if (growBy > 0) {
				// As many whole steps as it takes to fit.
				newCapacity += ((needed - data.Length + growBy - 1) / growBy) * growBy;
			} else {
				while (newCapacity < needed) {
					newCapacity *= 2;
				}
			}
			byte[] newData = new byte[newCapacity];
			copyOut(newData, count);
			data = newData;
			head = 0;
		}
	}
}
