using System.IO;
namespace talvoria {
	/// <summary>
	/// Reads from a wrapped stream and stops at each occurrence of
	/// a boundary sequence, which aids in searching a stream for
	/// MIME boundaries.
	/// </summary>
internal sealed class ixU : RCD {
		private RCD source;
		private byte[] boundary;
		private const int BufferSize = 20000;
		int totalRead; /* Number of bytes read by class. */
		int position; /* Position of next byte. */
		int maxBoundaryStart; /* Maximum position of the first character in the boundary. */
		int validLength; /* Maximum valid characters in buffer. */
		internal IOException U;
		private bool boundaryFound;
		bool moreInput = true;
		bool requireHyphens;
		byte[] buffer = new byte[20000];
		int bufferLength = 20000;
		/// <summary>
		/// A position past the valid data means no boundary is in the buffer.
		/// </summary>
		int boundaryPosition = 20001;
		internal ixU(RCD source, byte[] boundary) {
			this.source = source;
			this.boundary = boundary;
		}
		void FindBoundary() {
			// This is the last index where a boundary could start and still fit entirely in the
			// valid data.
			maxBoundaryStart = validLength - boundary.Length + 1;
			int found = position;
			while (true) {
				found = RBV.B(buffer, boundary, found, validLength);
				// When hyphens are required, a match counts only if a hyphen, CR, LF, space or tab
				// follows it. Otherwise the search resumes after the match. A match at the buffer
				// end is accepted without this check.
				if (requireHyphens && found != -1 && validLength > found + boundary.Length) {
					byte next = buffer[found + boundary.Length];
					/* if the next character is a hyphen, cr, nl, space, or tab, it is a valid boundary. */
					if (next == '-' || next == '\r' || next == '\n' ||
							next == ' ' || next == '\t') {
						break;
					}
					found += boundary.Length;
				} else {
					break;
				}
			}
			boundaryPosition = found == -1 ? validLength + 1 : found;
		}
		/// <summary>
		/// Indicates whether the boundary should require a hyphen or
		/// white space after it.  This should be set to true when using
		/// this class to find a MIME boundary, and to false when
		/// searching for just the sequence regardless of what follows it.
		/// </summary>
		/// <param name="requireHyphens">
		/// Whether the boundary should be followed by a hyphen or
		/// white space.
		/// </param>
		public void L(bool requireHyphens) {
			this.requireHyphens = requireHyphens;
		}
		internal void J(byte[] boundary) {
			boundaryFound = false;
			this.boundary = boundary;
			// The buffer is refilled first so that a full boundary can fit after the current
			// position before searching.
			if (position + boundary.Length>validLength) {
				Refill();
			}
			FindBoundary();
		}
		void Refill() {
			int remaining = validLength - position;
			// Unread bytes are moved to the front so the refill appends after them.
			RBH.Y(buffer, position, buffer, 0, remaining);
			maxBoundaryStart -= position;
			position = 0;
			try {
				int read = source.EF(buffer, remaining, bufferLength - remaining);
				// A -1 from the source marks the end of input and stops further refills.
				if ((moreInput = read != -1) == false) {
					read = 0;
				}
				validLength = remaining + read;
				totalRead += read;
			} catch (IOException ex) {
				// The error is stored and thrown on the next read instead of here.
				U = ex;
			}
		}
		void Enlarge(int size) {
			int remaining = validLength - position;
			byte[] previous = buffer;
			// The buffer grows to the requested size so that one read plus a possible boundary can
			// fit.
			buffer = new byte[bufferLength = size];
			RBH.Y(previous, position, buffer, 0, remaining);
			position = 0;
			try {
				int read = source.EF(buffer, remaining, size - remaining);
				if ((moreInput = read != -1) == false) {
					read = 0;
				}
				validLength = remaining + read;
				totalRead += read;
			} catch (IOException ex) {
				U = ex;
			}
		}
		/// <summary>
		/// Reads a byte.
		/// </summary>
		/// <returns>
		/// A byte, -1 at the end of the stream, or -2 when a boundary
		/// was reached.
		/// </returns>
		public override int tm() {
			if (U != null) {
				throw(U);
			}
			if (!moreInput) {
				if (position >= validLength) {
					return -1;
				} else {
					return buffer[position++];
				}
			} else {
				// Reaching the boundary returns -2 once and skips the boundary bytes. The next
				// call continues after it.
				if (position == boundaryPosition) {
					position += boundary.Length;
					FindBoundary();
					boundaryFound = true;
					return -2;
				} else {
					if (position == maxBoundaryStart) {
						Refill();
						FindBoundary();
						return tm();
					} else {
						return buffer[position++];
					}
				}
			}
		}
		/// <summary>
		/// Returns whether a boundary has been found.
		/// </summary>
		/// <returns>
		/// Whether the boundary has been found.
		/// </returns>
		public bool f() {
			return boundaryFound;
		}
		/// <summary>
		/// Reads a collection of bytes up to the next boundary.
		/// </summary>
		/// <param name="target">
		/// The byte buffer.
		/// </param>
		/// <param name="offset">
		/// The start index in target to write to.
		/// </param>
		/// <param name="count">
		/// The number of bytes to read.
		/// </param>
		/// <returns>
		/// The number of bytes read, -1 at the end of the stream,
		/// or -2 when a boundary was reached.
		/// </returns>
		public override int EF(byte[] target, int offset, int count) {
			if (U != null) {
				throw(U);
			}
			if (!moreInput) {
				int available = count<validLength - position ? count : validLength - position;
				if (available == 0) {
					return -1;
				} else {
					RBH.Y(buffer, position, target, offset, available);
					position += available;
					return available;
				}
			} else {
				if (position == boundaryPosition) {
					position += boundary.Length;
					FindBoundary();
					boundaryFound = true;
					return -2;
				} else {
					// When the boundary lies within the requested range, only the bytes before it
					// are returned.
					if (position + count >= boundaryPosition && boundaryPosition < validLength) {
						int beforeBoundary = boundaryPosition - position;
						RBH.Y(buffer, position, target, offset, beforeBoundary);
						position = boundaryPosition;
						return beforeBoundary;
					} else {
						// A request larger than the buffered data enlarges the buffer and retries.
						if (position + count + boundary.Length>validLength) {
							Enlarge(count + boundary.Length);
							FindBoundary();
							return EF(target, offset, count);
						} else {
							if (position + count>maxBoundaryStart) {
								Refill();
								FindBoundary();
								return EF(target, offset, count);
							} else {
								RBH.Y(buffer, position, target, offset, count);
								position += count;
								return count;
							}
						}
					}
				}
			}
		}
		internal string q(RBs decoder) {
			byte[] chunk = new byte[20000];
			RBV collected = new RBV();
			try {
				int read;
				while ((read = kP(chunk)) >= 0) {
					collected.X(chunk, 0, read);
				}
			} catch (IOException ex) {
				throw(new RBi(ex));
			}
			return decoder.X(collected.h());
		}
		internal byte[] n() {
			byte[] chunk = new byte[20000];
			RBV collected = new RBV();
			try {
				int read;

				while ((read = kP(chunk)) >= 0) {
					collected.X(chunk, 0, read);
				}
			} catch (IOException ex) {
				throw(new RBi(ex));
			}
			return collected.h();
		}
		/// <summary>
		/// This is the absolute stream position of the next byte. Example: with 100 bytes read, 40
		/// valid and the position at 10, it returns 70.
		/// </summary>
		internal long c() {
			return totalRead - (validLength - position);
		}
		internal long a() {
			return totalRead;
		}
		internal bool e() {
			byte[] chunk = new byte[20000];
			int last;
			try {
				int read;
				do {
					read = kP(chunk);
					last = read;
				} while (read >= 0);
			} catch (IOException) {
				throw(new RBi(305, "Could not read file."));
			}
			// Returns true only when reading stopped at a boundary, and false at the end of the
			// stream.
			return last == -2;
		}
		/// <summary>
		/// Closes the stream and releases any system resources associated with it.
		/// </summary>
		public override void tG() {
			source.tG();
		}
	}
}
