/*
 * Res holds the state of one named transfer: its byte data, offsets, byte counters, and an input
 * or output RCD stream plus its handler, and it carries an ROz queue in jve. B opens a local file
 * as the output stream, or L attaches a caller's stream; either one marks the transfer open. D
 * separately opens a local file for reading. DO ends the transfer, releases the streams, and marks
 * it closed again.
 */
using System.IO;

namespace talvoria
{
	sealed class Res
	{
		byte [] data;
		long startByte;
		long transferred;
		long received;
		long sent;
		long length;
		long position;
		long limit;

		RCD outputStream;
		RCD inputStream;

		iGj handler;

		private bool closed = true;
		private bool closeStreams = true;
		private string name = "";
		private string localFile = "";
		public long S;

		public ROz jve = new ROz();

		internal Res(string name, byte [] data)
		{
			this.name = name;
			this.data = data;
		}

		public void f(byte [] value)
		{
			data = value;
		}

		public byte [] D()
		{
			return data;
		}

		public long f()
		{
			return startByte;
		}

		public void g(long value)
		{
			startByte = value;
		}

		public long v()
		{
			return transferred;
		}

		public void K(long value)
		{
			transferred = value;
		}

		public long R()
		{
			return position;
		}

		public void U(long value)
		{
			position = value;
		}

		public long K()
		{
			return limit;
		}

		public void M(long value)
		{
			limit = value;
		}

		public long a()
		{
			return length;
		}

		public void I(long value)
		{
			length = value;
		}

		public RCD w()
		{
			return outputStream;
		}

		public RCD s()
		{
			return inputStream;
		}

		public bool q()
		{
			return closed;
		}

		public iGj z()
		{
			return handler;
		}

		public void c(iGj value)
		{
			handler = value;
		}

		public void J(long value)
		{
			received = value;
		}

		public long DN()
		{
			return received;
		}

		/// <summary>
		/// o and R add to the received and sent totals, while J and Y replace them.
		/// </summary>
		public void o(long value)
		{
			received += value;
		}

		public void Y(long value)
		{
			sent = value;
		}

		public long DD()
		{
			return sent;
		}

		public void R(long value)
		{
			sent += value;
		}

		public void z(string value)
		{
			name = value;
		}

		public string DC()
		{
			return name;
		}

		public void fH(string value)
		{
			localFile = value;
		}

		public string DP()
		{
			return localFile;
		}

		public void DO()
		{
			// IOExceptions from these calls are swallowed, so the streams are still nulled and
			// closed is still set.
			if (outputStream != null)
			{
				try
				{
					outputStream.AV();
				}
				catch (IOException)
				{
				}
				// When closeStreams is false, as L allows, the stream is left open for its owner.
				if (closeStreams)
				{
					try
					{
						outputStream.tG();
					}
					catch (IOException)
					{
					}
				}
				outputStream = null;
			}
			if (inputStream != null)
			{
				if (closeStreams)
				{
					try
					{
						inputStream.tG();
					}
					catch (IOException)
					{
					}
				}
				inputStream = null;
			}
			closed = true;
		}

		public void B(string path, bool overwrite)
		{
			// An empty path opens nothing, but localFile is still recorded and the transfer is
			// marked open.
			if (path.Length > 0)
			{
				RBz file;

				file = new RBz(path);
				// An existing file blocks the download only when overwrite is false and startByte
				// is 0. A startByte above 0 resumes and instead requires the file to exist.
				if (!overwrite && file.w() && startByte == 0)
				{
					string message = "Cannot download file: LocalFile exists and Overwrite is set to false.";
					throw new RBi(1108, message);
				}
				if (startByte > 0 && !file.w())
				{
					string message = "Cannot download file: LocalFile does not exist and StartByte > 0";
					throw new RBi(1107, message);
				}
				try
				{
					// The flag is true unless overwrite is set and startByte is 0.
					outputStream = new RCB(path, overwrite == false || startByte > 0);
				}
				catch (IOException ex)
				{
					string message = "Cannot create file: " + RBi.U(ex);
					throw new RBi(306, message);
				}
			}
			localFile = path;
			closeStreams = true;
			closed = false;
		}

		public static RCD D(string path, long [] size, long offset)
		{
			RCD stream;
			RBz file;

			stream = null;
			if (path.Length == 0)
			{
				string message = "You must set LocalFile or UploadStream before attempting to upload.";
				throw new RBi(1107, message);
			}
			file = new RBz(path);
			if (!file.w())
			{
				string message = "Cannot upload file: LocalFile does not exist.";
				throw new RBi(1107, message);
			}
			// size is an array so the caller receives the file length through size[0].
			size[0] = file.t;
			try
			{
				stream = new RCH(path);
			}
			catch (IOException ex)
			{
				string message = "Cannot open LocalFile: " + RBi.U(ex);
				throw new RBi(303, message);
			}
			// An offset of 0 reads from the start, while a larger offset positions the stream
			// before it is returned.
			if (offset > 0)
			{
				try
				{
					stream.dP(offset);
				}
				catch (IOException ex)
				{
					string message = "Cannot seek into LocalFile: " + RBi.U(ex);
					throw new RBi(303, message);
				}
			}
			return stream;
		}

		public void L(RCD stream, bool close)
		{
            closed = false;
			outputStream = stream;
			closeStreams = close;
		}

		public void L(string path, RCD stream, bool close)
		{
			// Only this input variant resets transferred to 0.
			this.localFile = path;
            closed = false;
			inputStream = stream;
			closeStreams = close;
			transferred = 0;
		}
	}
}
