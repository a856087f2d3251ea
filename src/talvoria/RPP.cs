/*
 * Decompresses a message that arrives in pieces, using the same reader, optional Base64 decoding
 * and parser steps as decryption. s decodes and parses input, keeping unconsumed bytes, and Ex
 * batches content up to 64 KB before decompressing. c flushes everything, requires the parser to
 * have finished and then calls decompressor.c. Output goes to the target's rm when toMessage was
 * set, otherwise to rd.
 */
using System;

namespace talvoria
{
	internal sealed class RPP : iwD
	{
		private ROw output;
		private iel parser;
		private int pendingLength;

		//buffer to track data thru decompression
		private byte[] remainder = new byte[0];
		//buffer to store data until entire message has been received.
		private byte[] pending = new byte[65536];

		private RDN decompressor = new RDN();
		private RPA reader = new RPA(); //ISMTP Reader
		private RPl base64Decoder; //Base64 Decoder
		private bool messageOutput;

		internal RPP(ROw target, string headers, bool toMessage)
		{
			output = target;
			messageOutput = toMessage;
			parser = new iel(this);
			// Headers are lower-cased so the Base64 check ignores case; it still needs exactly one
			// space after the colon.
			headers = headers.ToLower(System.Globalization.CultureInfo.InvariantCulture);
			if (headers.Contains(("content-transfer-encoding: base64")))
			{
				base64Decoder = new RPl();
			}
		}
		/// <summary>
		/// Errors are wrapped as ROk. An RBi with code 447 keeps that code, and anything else is
		/// reported as a decompression failure.
		/// </summary>
		public int s(byte[] data, int offset, int length)
		{
			try
			{
				if (reader.Y(data, offset, length))
				{
					data = reader.s();
					offset = reader.h();
					length = reader.p();
					//if buffer's != null, it's now empty.
					if (length == 0)
					{
						return 0;
					}
					if (base64Decoder == null && reader.e())
					{
						base64Decoder = new RPl();
					}
				}
				if (base64Decoder != null)
				{
					data = base64Decoder.c(data, offset, length);
					offset = 0;
					length = data.Length;
				}
				byte[] combined = new byte[remainder.Length + length];
				RBH.Y(remainder, 0, combined, 0, remainder.Length);
				RBH.Y(data, offset, combined, remainder.Length, length);
				int consumed = parser.Gl(combined, 0);
				remainder = new byte[combined.Length - consumed];
				RBH.Y(combined, consumed, remainder, 0, combined.Length - consumed);
				return consumed;
			}
			catch (System.Exception e)
			{
				if (e is RBi && (((RBi) e).U() == 447))
				{
					throw new ROk(e, 447, "Missing data.");
				}
				throw new ROk(e, ROY.p, "Decompression failed.");
			}
		}
		public void Ex(byte[] data, int offset, int length)
		{
			// A batch is decompressed only once it would exceed 65536 bytes, so 60000 pending plus
			// 5536 new is still stored.
			if (pendingLength + length > pending.Length)
			{
				byte[] merged = new byte[pendingLength + length];
				RBH.Y(pending, 0, merged, 0, pendingLength);
				RBH.Y(data, offset, merged, pendingLength, length);
				this.Write(merged, 0, merged.Length, false);
				pendingLength = 0;
			}
			else
			{
				RBH.Y(data, offset, pending, pendingLength, length);
				pendingLength += length;
			}
		}
		/// <summary>
		/// Drains the decompressor in 64 KB pieces until it returns nothing, passing the same
		/// finish flag with every piece.
		/// </summary>
		private void Write(byte[] data, int offset, int length, bool finish)
		{
			decompressor.o(data, offset, length);
			int read = 0;
			byte[] chunk = new byte[65536];
			while ((read = decompressor.I(chunk, 0, chunk.Length)) > 0)
			{
				if (messageOutput)
				{
					output.rm(chunk, 0, read, finish);
				}
				else
				{
					output.rd(chunk, 0, read, finish);
				}
			}
		}
		public void c()
		{
			byte[] data = reader.f(); //capture any stragglers
			if (data != null)
			{
				this.s(data, 0, data.Length);
			}
			if (pendingLength > 0)
			{
				Write(pending, 0, pendingLength, true);
			}
			// Missing parser completion is reported as error 447 only after all data has been
			// flushed.
			if (!parser.k)
			{
				throw new ROk(447, "No more data.");
			}
			decompressor.c();
		}
	}
	
}
