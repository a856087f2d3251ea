/*
 * Keeps the client-side state of one HTTP/2 connection and sends its frames through an ikk
 * transport. z writes the connection preface, a settings frame and a window update. p then opens
 * each request on a new stream that becomes the active stream, and the data methods pass chunks to
 * that stream. Every send refreshes an idle deadline, which ft checks to close the active stream.
 * n resets the per-connection state, and the getters and setters expose the negotiated limits.
 */
using System;

namespace talvoria
{
	internal sealed class ikV
	{
		public const int cxl = -1;

		/// <summary>
		/// Default header table size of 4096 bytes, as HTTP/2 specifies; n restores it.
		/// </summary>
		public const int i = 4096;
		private ikk transport;
		private iVi inputBuffer = new iVi(), outputBuffer = new iVi();
		private int nextStreamId = 1;
		private int headerTableSize = ikV.i;
		private int maxConcurrentStreams = 100;
		/// <summary>
		/// Window size announced in z and added to N. n does not reset it, and it leaves
		/// maxFrameSize, the label and the idle timeout alone too.
		/// </summary>
		private int windowSize = 2097152;
		private int initialWindowSize = 65535;
		private int maxFrameSize = 16384;
		private int maxHeaderListSize = 32768;
		private ikC activeStream;
		private bool prefaceSent;
		private int flags;
		/// <summary>
		/// Starts at 65535, the HTTP/2 default window; after z it becomes 65535 + 2097152 =
		/// 2162687.
		/// </summary>
		public int N = 65535;
		public int cxq = 65535;
		private string label = "";
		private int idleTimeout;
		private long idleDeadline;
		/// <summary>
		/// The fixed client connection preface that HTTP/2 requires before any frame.
		/// </summary>
		private const string ConnectionPreface = "PRI * HTTP/2.0\r\n\r\nSM\r\n\r\n";

		internal ikV(ikk connection)
		{
			transport = connection;
			// The constructor calls n, so a new connection starts from the same state as a reset.
			n();
		}

		public ikC f()
		{
			return activeStream;
		}

		public iVi B()
		{
			return inputBuffer;
		}
		public iVi o()
		{
			return outputBuffer;
		}

		public void v()
		{
			transport = null;
		}

		/**
        * Initialize input and output buffers.
        */
		public void n()
		{
			// Clears the active stream and both buffers, restores the defaults and marks the
			// preface as not sent, so z has to run again.
			activeStream = null;
			inputBuffer.I();
			outputBuffer.I();
			headerTableSize = ikV.i;
			flags = 0;
			maxConcurrentStreams = 100;
			initialWindowSize = 65535;
			maxHeaderListSize = 32768;
			prefaceSent = false;
			nextStreamId = 1;
			N = 65535;
		}

		/// <summary>
		/// Must run before any request. The preface goes out first, then settings carrying
		/// maxConcurrentStreams and windowSize, then a window update of windowSize, each logged
		/// under "HTTP2".
		/// </summary>
		public void z()
		{
			((iVf)transport).X(ConnectionPreface);
			ikA settings = new ikA();
			settings.I(maxConcurrentStreams);
			settings.g(windowSize);
			ir(settings.Wk());
			M("Send HTTP/2 Frame type is SettingsFrame(" + settings.a().ToString() + ").", "HTTP2");
			ikH windowUpdate = new ikH();
			windowUpdate.o(windowSize);
			ir(windowUpdate.Wk());
			M("Send HTTP/2 Frame type is WindowUpdateFrame(" + windowUpdate.a().ToString() + ").", "HTTP2");
			N += windowSize;
			prefaceSent = true;
		}

		/// <summary>
		/// Sends a request on a new stream of the connection.
		/// </summary>
		/// <param name="headers"></param>
		/// <param name="endStream"></param>
		public void p(RCi headers, bool endStream)
		{
			// Each request replaces the active stream, so earlier streams are no longer tracked
			// here.
			activeStream = new ikC(this);
			activeStream.Y(nextStreamId);
			activeStream.T(headers, endStream);
			// Client streams use odd ids, so they go 1, 3, 5 and so on; n restarts them at 1.
			nextStreamId += 2;
		}

		/// <summary>
		/// Sends a chunk of post data on the active stream.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="offset"></param>
		/// <param name="length"></param>
		/// <param name="endStream"></param>
		public void yZ(byte[] data, int offset, int length, bool endStream)
		{
			if (activeStream.D() != null)
			{
				activeStream.c(data, offset, length, endStream);
			}
		}

		/// <summary>
		/// Closes the active stream once the idle timeout has elapsed.
		/// </summary>
		public void ft()
		{
			// A timeout of zero or less turns idle closing off.
			if (idleTimeout <= 0)
			{
				return;
			}
			if (activeStream != null && RBH.B() > idleDeadline)
			{
				activeStream.B();
			}
		}
		/// <summary>
		/// Ends the active stream.
		/// </summary>
		public void ff()
		{
			if (activeStream.D() != null)
			{
				activeStream.L();
			}
		}
		/// <summary>
		/// Resets the connection state.
		/// </summary>
		public void fB()
		{
			n();
		}

		/// <summary>
		/// Sends all pending data.
		/// </summary>
		public void fo()
		{
			transport.X();
		}

		/// <summary>
		/// Sends a chunk of data on the active stream.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="length"></param>
		/// <param name="endStream"></param>
		public void M(byte[] data, int length, bool endStream)
		{
			if (idleTimeout > 0)
			{
				// Each send moves the deadline to RBH.B() plus idleTimeout times 1000, so only a
				// quiet period longer than the timeout lets ft close the stream.
				idleDeadline = RBH.B() + idleTimeout * 1000;
			}
			if (activeStream != null && activeStream.D() != null)
			{
				activeStream.c(data, length, endStream);
			}
		}

		public void ir(Byte[] frame)
		{
			if (idleTimeout > 0)
			{
				idleDeadline = RBH.B() + idleTimeout * 1000;
			}
			// Whole frames are sent through rl with a flag value of 1.
			rl(frame, 0, frame.Length, 1);
		}

		public void rl(byte[] data, int offset, int length, int dataFlags)
		{
			if (idleTimeout > 0)
			{
				idleDeadline = RBH.B() + idleTimeout * 1000;
			}
			transport.I(data, offset, length, dataFlags);
		}

		public void J(int eventId, Object value)
		{
			transport.U(eventId, value);
		}

		public void R(String text, String category)
		{
			transport.R(text, category);
		}

		public void M(String text, String category)
		{
			transport.L(text, category);
		}

		public int I()
		{
			return transport.ty();
		}

		public int c()
		{
			return headerTableSize;
		}

		public int X()
		{
			return flags;
		}

		public void c(int size)
		{
			headerTableSize = size;
		}

		public void f(int value)
		{
			flags = value;
		}

		public int a()
		{
			return maxConcurrentStreams;
		}

		public int q()
		{
			return windowSize;
		}

		public int U()
		{
			return initialWindowSize;
		}

		public int w()
		{
			return maxFrameSize;
		}

		public int e()
		{
			return maxHeaderListSize;
		}

		public string g()
		{
			return label;
		}

		public int p()
		{
			return idleTimeout;
		}

		public void X(int count)
		{
			maxConcurrentStreams = count;
		}

		public void w(int size)
		{
			windowSize = size;
		}

		public void n(int size)
		{
			initialWindowSize = size;
		}

		public void Y(int size)
		{
			maxFrameSize = size;
		}

		public void s(int size)
		{
			maxHeaderListSize = size;
		}

		public void J(string value)
		{
			label = value;
		}

		public void z(int seconds)
		{
			idleTimeout = seconds;
		}

		public bool R()
		{
			return prefaceSent;
		}
	}
}
