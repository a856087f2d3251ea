/*
 * Wraps one XmlStreamWriter behind string-based methods and forwards its ITraceSink status
 * callback to an optional IPingSender listener. The constructor seeds three writer settings with
 * "\r\n", "\t" and an empty string. Append, AppendLine and AppendTrimmed call the writer's
 * SetNewLine, SetRecordFile and SetThreadCulture, replacing those settings rather than adding
 * text. The Write* methods pass their arguments straight to XmlStreamWriter members, wrapped calls
 * turn PgpException into CryptoException, and getters let exceptions through. After Dispose the
 * writer is null, so anything but Dispose, SetListener and WriteTokenCode throws
 * NullReferenceException.
 */
namespace Ixvazo
{
	#region using ...

	using System;
	using System.IO;

	#endregion

	internal class FormattedTextWriter : ITraceSink, IDisposable
	{
		/// <summary>
		/// Set to null by Dispose, and left null if the XmlStreamWriter constructor threw the
		/// swallowed PgpException.
		/// </summary>
		private XmlStreamWriter writer;
		private IPingSender listener;

		#region Methods ...

		public FormattedTextWriter() : this(null)
		{ }

		public FormattedTextWriter(IPingSender listener) : this(listener, null)
		{ }

		public FormattedTextWriter(IPingSender listener, Object owner)
		{
			this.listener = listener;

			try
			{
				// A null owner is replaced by this wrapper; the wrapper itself, as an ITraceSink,
				// is always the first argument.
				writer = new XmlStreamWriter(this, owner == null ? this : owner);
				writer.SetNewLine("\r\n");
				writer.SetRecordFile("\t");
				writer.SetThreadCulture("");
			}
			catch (PgpException)
			{ }
		}

		public void Dispose()
		{
			if (writer != null)
			{
				writer.Dispose();
				writer = null;
			}
		}

		public void SetListener(IPingSender listener)
		{
			this.listener = listener;
		}

		public String GetText()
		{
			return writer.AttachCurrentThread();
		}

		/// <summary>
		/// Despite the name, this replaces the writer's new-line setting, which the constructor set
		/// to "\r\n".
		/// </summary>
		public void Append(String value)
		{
			try
			{
				this.writer.SetNewLine(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public String GetOutput()
		{
			return writer.GetRecordFile();
		}

		/// <summary>
		/// Replaces the setting the constructor initialised to "\t", which GetOutput reads back
		/// through GetRecordFile.
		/// </summary>
		public void AppendLine(String value)
		{
			try
			{
				this.writer.SetRecordFile(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public byte[] GetBytes()
		{
			return writer.StartTimeoutClock();
		}

		public String GetRawText()
		{
			return writer.GetOutputPath();
		}

		/// <summary>
		/// Replaces the setting the constructor initialised to an empty string.
		/// </summary>
		public void AppendTrimmed(String value)
		{
			try
			{
				this.writer.SetThreadCulture(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void Flush()
		{
			try
			{
				writer.IsReady();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public String FormatText(String text)
		{
			try
			{
				return writer.ApplyConfig(text);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void CloseWriter()
		{
			try
			{
				writer.GetAbsoluteTimeout();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void ResetWriter()
		{
			try
			{
				writer.Reset();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// output must be a ByteStream2: any other Stream fails the cast with InvalidCastException,
		/// which is not wrapped.
		/// </summary>
		public void WriteToStream(Stream output)
		{
			try
			{
				writer.SetBaseStream((ByteStream2) output);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void WriteWithSuffix(String value, String name)
		{
			try
			{
				writer.WriteStartElement(value, name);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void WriteTriple(String name, String type, String uri)
		{
			try
			{
				writer.WriteAttributeString(name, type, uri);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void WriteEntry(String uri)
		{
			try
			{
				writer.WriteCData(uri);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void WriteIndent(String uri)
		{
			try
			{
				writer.WriteComment(uri);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void WriteSectionParts(String name, String type, String uri)
		{
			try
			{
				writer.WriteElementString(name, type, uri);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void WriteSection(String type)
		{
			try
			{
				writer.ParseIntLenient(type);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void WriteName(String suffix)
		{
			try
			{
				writer.WriteString(suffix);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void WriteFlagged(String value, bool first, bool allBut)
		{
			try
			{
				writer.WriteStartDocument(value, first, allBut);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Forwards to the listener's OnStatus when one is set and otherwise drops the event. The
		/// listener is read on each call, so SetListener takes effect immediately.
		/// </summary>
		public virtual void WriteTokenCode(int code, String text)
		{

			if (listener != null)
			{
				listener.OnStatus(code, text);
			}
		}

		#endregion
	}
}
