using System;

namespace talvoria
{
	/// 
	/// <summary> *
	/// An input stream that traces the data read through it when tracing is enabled.
	/// The headers given at construction are traced once, then each block of data
	/// is traced as it is read, all under the trace id given at construction.
	/// </summary>
	internal sealed class RPU : RCD
	{
		private ROO tracer;

		private RCD inner;

		private string traceId = "";

		public RPU(RCD inner, ROO tracer, string traceId, string headers)
		{
			this.inner = inner;
			this.tracer = tracer;
			if (traceId == null)
			{
				traceId = "";
			}
			this.traceId = traceId;
			this.TraceHeaders(headers);
		}

		public override int tS()
		{
			return this.inner.tS();
		}

		/// <summary>
		/// A single byte read is traced as a one-byte block; end of stream (-1) is not traced.
		/// </summary>
		public override int tm()
		{
			int value = this.inner.tm();
			if (value != -1)
			{
				byte[] buffer = new byte[]
				{
					(byte)(value & 255)
				};
				this.TraceData(buffer, 0, 1);
			}
			return value;
		}

		public override int EF(byte[] buffer, int offset, int count)
		{
			// Only the bytes actually read are traced, not the requested count.
			count = this.inner.EF(buffer, offset, count);
			if (count > 0)
			{
				this.TraceData(buffer, offset, count);
			}
			return count;
		}

		public override void tG()
		{
			this.inner.tG();
		}

		private void TraceHeaders(string headers)
		{
			if (this.tracer != null && this.tracer.Ot())
			{
				if (headers == null || headers.Length == 0)
				{
					return;
				}
				// The header block is padded so it ends with one blank line, keeping headers and
				// data apart in the trace.
				if (!headers.EndsWith("\r\n\r\n", System.StringComparison.Ordinal))
				{
					if (headers.EndsWith("\r\n", System.StringComparison.Ordinal))
					{
						headers += "\r\n";
					}
					else
					{
						headers += "\r\n\r\n";
					}
				}
				byte[] bytes = RHz.Hf(headers);
				this.tracer.rr(this.traceId, bytes, 0, bytes.Length);
			}
		}

		private void TraceData(byte[] buffer, int offset, int count)
		{
			if (this.tracer != null && this.tracer.Ot())
			{
				this.tracer.rr(this.traceId, buffer, offset, count);
			}
		}
	}
}
