/*
 * Replaces the last processor's output with its hash. Text from the final stage is encoded by
 * StringHelper.GetBytes, counted and fed to a HashCalculator chunk by chunk instead of going into
 * outputBuffer. When that stage finishes, the encoded hash is stored in outputBuffer, so GetOutput
 * returns the digest. SetDigestMethod must pick the hash before input is fed.
 */
using System;

namespace Ixvazo
{
	internal sealed class DigestPipe : TransformPipe
	{
		private HashCalculator hashCalculator;
		private long byteCount;
		private TextBuffer digestMethod = new TextBuffer();
		private TextBuffer traceBuffer = new TextBuffer();
		public DigestPipe()
		{
			this.hashCalculator = new HashCalculator(null, new object());
			this.hashCalculator.SetRawOutput(false);
			this.byteCount = 0L;
		}
		/// <summary>
		/// Names are matched case-insensitively. SHA1, Sha256Name and Sha512Name select ids 0, 2
		/// and 4, and anything else throws PgpException 602 with the name in the message.
		/// </summary>
		public void SetDigestMethod(string method)
		{
			this.digestMethod.SetText(method);
			if (this.digestMethod.EqualsIgnoreCase("SHA1"))
			{
				this.hashCalculator.SetHashId(0);
				return;
			}
			if (this.digestMethod.EqualsIgnoreCase(Sha256Name))
			{
				this.hashCalculator.SetHashId(2);
				return;
			}
			if (this.digestMethod.EqualsIgnoreCase(Sha512Name))
			{
				this.hashCalculator.SetHashId(4);
				return;
			}
			TextBuffer message = new TextBuffer();
			message.SetText("The hash algorithm '{0}' is not supported.");
			message.Replace("{0}", method);
			throw new PgpException(602, message.GetText());
		}
		public void SetByteCount(long count)
		{
			this.byteCount = count;
		}
		public long GetPosition2()
		{
			return this.byteCount;
		}
		/// <summary>
		/// Only the last stage is intercepted; earlier stages forward to the next processor as in
		/// TransformPipe. byteCount keeps growing across calls until SetByteCount sets it.
		/// </summary>
		public override void FeedProcessor(int index, string text)
		{
			if (index == this.GetConfiguration() - 1)
			{
				this.AppendTrace(text);
				byte[] data = StringHelper.GetBytes(text);
				this.byteCount += data.Length;
				this.hashCalculator.TransformData(data, false);
				return;
			}
			base.FeedProcessor(index, text);
		}
		public override void FinishProcessor(int index)
		{
			if (index == this.GetConfiguration() - 1)
			{
				// An empty final chunk closes the hash, and the result is encoded with EncodeBytes
				// and then NormalizeValue.
				this.hashCalculator.TransformData(new byte[0], true);
				this.outputBuffer.SetText(StringHelper.NormalizeValue(StringHelper.EncodeBytes(this.hashCalculator.GetFinalResult())));
				return;
			}
			base.FinishProcessor(index);
		}
		protected internal override void WriteTrace()
		{
			if (this.GetContext() == null)
			{
				return;
			}
			this.ParseLong(this.FormatOne("The digest method of the pipe is {0}.", this.digestMethod.GetText()));
			this.ParseLong(this.FormatWithValue("There are {0} XML processors.", this.processors.GetCount()));
			for (int i = 0; i < this.processors.GetCount(); i++)
			{
				NamespaceWriter processor = (NamespaceWriter)this.processors.GetItem(i);
				this.ParseLong(this.FormatWithValue("Input for processor {0}:", i));
				this.ParseLong(((XmlOutputWriter)processor).GetPosition2());
				processor.SetBufferedOutput("");
			}
			this.NotifyError("Output for the last processor:");
			this.NotifyError(this.traceBuffer.GetText());
			this.ParseLong("The digest value of the pipe:");
			this.ParseLong(this.outputBuffer.GetText());
			this.traceBuffer.Clear();
		}
		/// <summary>
		/// The hashed text is kept for the trace only at log level 3; WriteTrace clears it
		/// afterwards.
		/// </summary>
		private void AppendTrace(string text)
		{
			if (this.GetContext() == null || this.GetContext().GetLogLevel() != 3)
			{
				return;
			}
			this.traceBuffer.Append(text);
		}
	}
}
