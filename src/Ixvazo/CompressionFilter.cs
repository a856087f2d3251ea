/*
 * Wraps raw deflate, zlib and gzip codecs chosen by FormatKind. They can be used as stream
 * wrappers through Compress and Decompress, or as a push interface: bytes handed to
 * SetPendingInput are compressed by Finish or decompressed by GetLastError. Results go to the
 * IBufferWriter2 passed at construction. While GetDelay or ProcessPending runs, results are also
 * collected in capturedOutput for GetActiveThread. Encoder and decoder objects persist between
 * calls so data can arrive in pieces. IsLegacyPlatformSecurity closes them and sets raw format,
 * level 4 and rawMode on.
 */
using System;

namespace Ixvazo {
	internal sealed partial class CompressionFilter : ExpectSession {
		/// <summary>
		/// These are the values compared against FormatKind. With any other value, CreateDecoder
		/// returns null and no header decoder beyond the plain StreamDecoder is used.
		/// </summary>
		public static int Raw = 0;
		public static int Zlib = 1;
		public static int GZip = 2;
		public int FormatKind;
		private byte[] pendingInput;
		private IBufferWriter2 bufferWriter;
		private MemoryOutputStream memoryOutput;
		private ByteStream2 compressStream;
		private DecodingStream2 decodeStream;
		private InputBuffer compressedInput;
		private bool capturing;
		private StreamDecoder headerDecoder;
		/// <summary>
		/// Passed to decoders as their stop-on-empty setting and to encoders as their sync-flush
		/// flag.
		/// </summary>
		private bool rawMode;
		private string charset = "";
		private ByteBuffer2 capturedOutput = new ByteBuffer2();
		private int level = 4;

		public CompressionFilter (object sink, object owner) : base (owner) {
			if (sink is IBufferWriter2) {
				bufferWriter = (IBufferWriter2) sink;
			}
		}

		/// <summary>
		/// Returns the level handed to every encoder created afterwards; it is 4 unless Level
		/// changed it.
		/// </summary>
		public int GetSyncLock () {
			return level;
		}

		public void Level (int value) {
			level = value;
		}

		public bool RawMode () {
			return rawMode;
		}

		public void RawMode (bool value) {
			rawMode = value;
		}

		public int Format () {
			return FormatKind;
		}

		public void Format (int value) {
			FormatKind = value;
		}

		/// <summary>
		/// The source is cast to ByteStream2, so callers must pass one. The zlib decoder is told
		/// its header was already read, and the header is parsed separately by Decompress or
		/// skipped by ChecksumSkipper.
		/// </summary>
		private DecodingStream2 CreateDecoder (System.IO.Stream source) {
			try {
				DecodingStream2 decoder = null;
				if (FormatKind == GZip) {
					decoder = new GZipDecodingStream ((ByteStream2) source);
				} else if (FormatKind == Zlib) {
					decoder = new ZlibInflateStream ((ByteStream2) source, false);
					((ZlibInflateStream) decoder).SetHeaderRead (true);
				} else if (FormatKind == Raw) {
					decoder = new DecodingStream2 ((ByteStream2) source);
				}
				if (decoder != null) {
					decoder.SetStopOnEmpty (rawMode);
				}
				return decoder;
			} catch (System.IO.IOException exception) {
				throw new PgpException ((System.Exception) exception);
			}
		}

		public System.IO.Stream Decompress (System.IO.Stream source) {
			ByteStream2 wrapped = new ByteStream2 (source);
			DecodingStream2 decoder = CreateDecoder (wrapped);
			// An IOException while reading the header is discarded, and the DecompressionStream is
			// returned anyway.
			if (decoder is GZipDecodingStream) {
				try {
					((GZipDecodingStream) decoder).ReadHeader (charset);
				} catch (System.IO.IOException) {
				}
			} else if (decoder is ZlibInflateStream) {
				try {
					((ZlibInflateStream) decoder).ReadZlibHeader ();
				} catch (System.IO.IOException) {
				}
			}
			return new DecompressionStream (decoder);
		}

		private ByteStream2 CreateEncoder (System.IO.Stream target) {
			DeflateOutputStream encoder = null;
			if (FormatKind == GZip) {
				encoder = new GZipOutputStream ((ByteStream2) target);
			} else if (FormatKind == Zlib) {
				encoder = new ZlibDeflateStream ((ByteStream2) target);
			} else if (FormatKind == Raw) {
				encoder = new DeflateOutputStream ((ByteStream2) target);
			}
			if (encoder != null) {
				encoder.SetSyncFlush (rawMode);
				encoder.SetLevel (level);
			}
			return (ByteStream2) (System.IO.Stream) new CompressionWrapper (encoder);
		}

		public System.IO.Stream Compress (System.IO.Stream target) {
			return CreateEncoder (target);
		}

		/// <summary>
		/// Compresses pendingInput into memoryOutput and emits whatever compressed bytes the
		/// encoder has produced so far. With final false, the encoder stays open and the buffer is
		/// cleared, so later calls continue the same stream. With final true, the encoder is
		/// flushed and closed so its trailer is written, and both objects are dropped so the next
		/// call starts a new stream.
		/// </summary>
		public void Finish (bool final) {
			try {
				if (compressStream == null) {
					if (memoryOutput == null) {
						memoryOutput = new MemoryOutputStream ();
					}
					compressStream = CreateEncoder (memoryOutput);
				}
				if (pendingInput != null && pendingInput.Length != 0) {
					compressStream.Write (pendingInput, 0, pendingInput.Length);
					pendingInput = null;
				}
				if (final) {
					compressStream.Flush ();
					compressStream.Close ();
					compressStream = null;
				}
				byte[] compressed = memoryOutput.ToArray ();
				EmitCompressed (compressed);
				if (final) {
					memoryOutput = null;
				} else {
					memoryOutput.Clear ();
				}
			} catch (System.IO.IOException exception) {
				throw new PgpException ((System.Exception) exception);
			}
		}

		/// <summary>
		/// Decodes pending input incrementally. A format-specific header decoder consumes header
		/// bytes first; until it completes, each chunk is consumed and the method returns without
		/// decoding. After that, input accumulates in compressedInput, and everything decodable is
		/// emitted in 1 MiB chunks.
		/// </summary>
		public void GetLastError () {
			try {
				if (compressedInput == null) {
					compressedInput = new InputBuffer ();
				}
				if (headerDecoder == null) {
					if (GZip == FormatKind) {
						headerDecoder = new HeaderDecoder ();
					} else if (Zlib == FormatKind) {
						headerDecoder = new ChecksumSkipper ();
					} else {
						headerDecoder = new StreamDecoder ();
					}
				}
				if (!headerDecoder.IsComplete ()) {
					int consumed = headerDecoder.ReadInto (pendingInput, 0, pendingInput.Length);
					if (headerDecoder.IsComplete ()) {
						// If the header decoder takes 10 of 25 bytes, the remaining 15 bytes,
						// starting at offset 10, become compressed data.
						compressedInput.AppendRange (pendingInput, consumed, pendingInput.Length - consumed);
						pendingInput = null;
					} else {
						pendingInput = null;
						return;
					}
				}
				if (pendingInput != null && pendingInput.Length != 0) {
					compressedInput.Append (pendingInput);
					pendingInput = null;
				}
				if (decodeStream == null) {
					// Created once and reused, so it keeps its position while compressedInput
					// grows with each call.
					decodeStream = CreateDecoder (compressedInput);
					decodeStream.SetFinalFlush (true);
					decodeStream.SetCloseBaseStream (true);
				}
				byte[] chunk = new byte[1048576];
				// The loop stops as soon as op() returns 0 or less, or Read yields no bytes.
				while (decodeStream.op() > 0) {
					int count = decodeStream.Read (chunk, 0, chunk.Length);
					if (count <= 0) {
						break;
					}
					EmitDecompressed (chunk, 0, count);
				}
				compressedInput.Commit ();
			} catch (System.IO.IOException exception) {
				throw new PgpException ((System.Exception) exception);
			}
		}

		/// <summary>
		/// Close errors are ignored so the reset always finishes with every stream field null and
		/// capture off.
		/// </summary>
		public void IsLegacyPlatformSecurity () {
			rawMode = true;
			level = 4;
			FormatKind = 0;
			if (compressStream != null) {
				try {
					compressStream.Close ();
				} catch (System.IO.IOException) {
				}
				compressStream = null;
			}
			if (memoryOutput != null) {
				try {
					memoryOutput.Close ();
				} catch (System.IO.IOException) {
				}
				memoryOutput = null;
			}
			if (decodeStream != null) {
				try {
					decodeStream.Close ();
				} catch (System.IO.IOException) {
				}
				decodeStream = null;
			}
			if (compressedInput != null) {
				try {
					compressedInput.Close ();
				} catch (System.IO.IOException) {
				}
				compressedInput = null;
			}
			pendingInput = null;
			headerDecoder = null;
			capturedOutput.Clear ();
			capturing = false;
		}

		public void SetPendingInput (byte[] data) {
			pendingInput = data;
		}

		public byte[] PendingInput () {
			return pendingInput;
		}

		/// <summary>
		/// Null or empty arrays are skipped. When capturing, the same array is both stored and
		/// passed to the writer.
		/// </summary>
		private void EmitCompressed (byte[] data) {
			if (data != null && data.Length != 0) {
				if (capturing) {
					capturedOutput.Append (data);
				}
				if (bufferWriter != null) {
					bufferWriter.WriteBytes (data);
				}
			}
		}

		private void EmitDecompressed (byte[] data, int offset, int count) {
			if (data != null && data.Length != 0 && count > 0) {
				// The chunk buffer is overwritten by the next Read in the decode loop, so each
				// emitted array is a separate copy.
				byte[] copy = new byte[count];
				SystemUtils.CopyElements (data, offset, copy, 0, count);

				if (capturing) {
					capturedOutput.Append (copy);
				}
				if (bufferWriter != null) {
					bufferWriter.AppendBytes (copy);
				}
			}
		}

		public override void WriteTokenCode (int code, string text) {
			if (bufferWriter != null) {
				bufferWriter.WriteMessage (code, text);
			}
		}

		public byte[] GetActiveThread () {
			return capturedOutput.ToByteArray ();
		}

		/// <summary>
		/// Clearing capturedOutput first makes GetActiveThread return only this call's output. The
		/// finally block turns capture off even if Finish throws.
		/// </summary>
		public void GetDelay () {
			try {
				capturing = true;
				capturedOutput.Clear ();
				Finish (true);
			} finally {
				capturing = false;
			}
		}

		/// <summary>
		/// Same capture pattern as GetDelay, wrapped around one decompression pass.
		/// </summary>
		public void ProcessPending () {
			try {
				capturing = true;
				capturedOutput.Clear ();
				GetLastError ();
			} finally {
				capturing = false;
			}
		}
	}
}
