/*
 * Holds configuration flags and progress figures, and turns configuration properties into actions.
 * TransformOptions stores a comma-separated "type,options,namespaces" text in rightBuffer. A later
 * Transform property parses that text and canonicalizes the property's value through a new
 * TransformPipe, returning the result. Progress and log calls go to ReadRangeFlags and
 * ReadRangeName, which are empty virtual methods here. CloseTagNode restores every default and
 * makes the processor its own context.
 */
using System;

namespace Ixvazo
{
	internal class TransformProcessor : NamespaceWriter, IConfigStore
	{
		protected internal bool preserveWhitespace;
		protected internal bool normalizeLineEndings;
		protected internal bool readProgressEvent;
		protected internal bool cacheEnabled;
		protected internal bool writeProgressEvent;
		protected internal bool validateInput;
		protected internal int logLevel;
		protected internal long totalBytes;
		protected internal int currentProgress;
		protected internal int startProgress;
		protected internal int endProgress;
		/// <summary>
		/// Empty hook; ReportIfLevel calls it for messages at or below logLevel.
		/// </summary>
		public virtual void ReadRangeName(string message)
		{
		}
		/// <summary>
		/// Empty hook that receives byte counts and progress from the Update and Report methods;
		/// cancel is passed through as given.
		/// </summary>
		public virtual void ReadRangeFlags(long bytes, int progress, int operation, bool[] cancel)
		{
		}
		/// <summary>
		/// Reports the preserveWhitespace flag.
		/// </summary>
		public bool GetSyncLock()
		{
			return this.preserveWhitespace;
		}
		public void SetPreserveWhitespace(bool value)
		{
			this.preserveWhitespace = value;
		}
		/// <summary>
		/// Reports the normalizeLineEndings flag.
		/// </summary>
		public bool PopDepth()
		{
			return this.normalizeLineEndings;
		}
		public void SetNormalizeLineEndings(bool value)
		{
			this.normalizeLineEndings = value;
		}
		public bool GetReadProgressEvent()
		{
			return this.readProgressEvent;
		}
		public void SetReadProgressEvent(bool value)
		{
			this.readProgressEvent = value;
		}
		public bool GetWriteProgressEvent()
		{
			return this.writeProgressEvent;
		}
		public void SetWriteProgressEvent(bool value)
		{
			this.writeProgressEvent = value;
		}
		public bool GetCacheEnabled()
		{
			return this.cacheEnabled;
		}
		public void SetCacheEnabled(bool value)
		{
			this.cacheEnabled = value;
		}
		public bool GetValidateInput()
		{
			return this.validateInput;
		}
		public void SetValidateInput(bool value)
		{
			this.validateInput = value;
		}
		public int GetLogLevel()
		{
			return this.logLevel;
		}
		public void SetLogLevel(int value)
		{
			this.logLevel = value;
		}
		public long GetTotalBytes()
		{
			return this.totalBytes;
		}
		public void SetTotalBytes(long value)
		{
			this.totalBytes = value;
		}
		public int GetCurrentProgress()
		{
			return this.currentProgress;
		}
		public void SetCurrentProgress(int value)
		{
			this.currentProgress = value;
		}
		public int GetStartProgress()
		{
			return this.startProgress;
		}
		public void SetStartProgress(int value)
		{
			this.startProgress = value;
		}
		public int GetEndProgress()
		{
			return this.endProgress;
		}
		public void SetEndProgress(int value)
		{
			this.endProgress = value;
		}
		/// <summary>
		/// With the default logLevel 1, messages at level 0 and 1 reach ReadRangeName and level 2
		/// does not.
		/// </summary>
		public void ReportIfLevel(string message, int level)
		{
			if (level <= this.logLevel)
			{
				this.ReadRangeName(message);
			}
		}
		/// <summary>
		/// percent maps linearly into start..end using integer arithmetic: start 20, end 60 and
		/// percent 50 give 20 + 40 * 50 / 100 = 40.
		/// </summary>
		public void UpdateProgress(long bytes, int start, int end, int percent, int operation, bool[] cancel)
		{
			this.totalBytes = bytes;
			this.startProgress = start;
			this.endProgress = end;
			this.currentProgress = this.startProgress + (this.endProgress - this.startProgress) * percent / 100;
			this.ReadRangeFlags(this.totalBytes, this.currentProgress, operation, cancel);
		}
		/// <summary>
		/// Replaces currentProgress but keeps the last totalBytes.
		/// </summary>
		public void ReportCurrentProgress(int progress, int operation, bool[] cancel)
		{
			this.currentProgress = progress;
			this.ReadRangeFlags(this.totalBytes, this.currentProgress, operation, cancel);
		}
		/// <summary>
		/// Reports the given bytes with currentProgress unchanged; totalBytes is not updated.
		/// </summary>
		public void ReportByteProgress(long bytes, int operation, bool[] cancel)
		{
			this.ReadRangeFlags(bytes, this.currentProgress, operation, cancel);
		}
		public void WriteOutput(string text)
		{
			this.SetBufferedOutput(text);
		}
		public string GetOutputText2()
		{
			return ((XmlOutputWriter)this).GetPosition2();
		}
		public void SetInputText(string text)
		{
			((XmlOutputWriter)this).SetOutputText(text);
		}
		/// <summary>
		/// Logs where the input comes from, checking in order a stream with available bytes, a file
		/// name from GetContext and inline XML from GetPosition2; only the first that applies is
		/// logged. An exception while checking the stream is ignored and the other sources are then
		/// checked.
		/// </summary>
		protected internal void GetOutputText()
		{
			try
			{
				if (this.InputStream != null && this.InputStream.GetAvailableBytes() > 0L)
				{
					this.ParseLong("Input source is a stream. There are " + this.InputStream.GetAvailableBytes().ToString() + " available bytes.");
					return;
				}
			}
			catch (Exception)
			{
			}
			if (this.GetLength(((XmlOutputWriter)this).GetContext()) > 0)
			{
				this.ParseLong(this.AppendText("Input file is: ", ((XmlOutputWriter)this).GetContext()));
				return;
			}
			if (this.GetLength(((XmlOutputWriter)this).GetPosition2()) > 0)
			{
				this.ParseLong("Input XML is:");
				this.ParseLong(((XmlOutputWriter)this).GetPosition2());
				this.ParseLong("End of Input XML.");
			}
		}
		private void ApplyTransformInternal(string input, string method, string options, string visibleNamespaces, TextBuffer result)
		{
			this.ApplyTransform(input, method, options, visibleNamespaces, result);
		}
		/// <summary>
		/// Input shorter than 256 characters with no '&lt;' goes through SetEncoding; anything else
		/// is written as final XML text. A new pipe is built for each call, and preserveWhitespace
		/// is passed in its withComments position.
		/// </summary>
		public void ApplyTransform(string input, string method, string options, string visibleNamespaces, TextBuffer result)
		{
			bool isShortText = this.GetLength(input) < 256 && IndexOfFrom(input, "<", 0) < 0;
			TransformPipe pipe = new TransformPipe();
			pipe.AddDefaultCanonicalProcessor(method, options, this.preserveWhitespace, this.normalizeLineEndings, visibleNamespaces);
			if (isShortText)
			{
				pipe.SetEncoding(input);
			}
			else
			{
				pipe.SetFirstInput(input, true);
			}
			result.SetText(pipe.GetOutput());
		}
		/// <summary>
		/// The base state is reset first. Defaults are line-ending normalization on, logLevel 1,
		/// and every other flag off or zero.
		/// </summary>
		public override void CloseTagNode()
		{
			base.CloseTagNode();
			this.preserveWhitespace = false;
			this.normalizeLineEndings = true;
			this.readProgressEvent = false;
			this.writeProgressEvent = false;
			this.validateInput = false;
			this.cacheEnabled = false;
			this.logLevel = 1;
			this.totalBytes = 0L;
			this.currentProgress = 0;
			this.startProgress = 0;
			this.endProgress = 0;
			this.SetContext(this);
		}
		public virtual void IsReady()
		{
		}
		/// <summary>
		/// Splits the rightBuffer text on commas, keeping non-empty parts: the first is the type,
		/// the second the options and the third the namespace list, so "A,,B" gives type A and
		/// options B. namespaces is not cleared, so it keeps its contents when there are fewer than
		/// three parts.
		/// </summary>
		private void ParseTransformOptions(TextBuffer type, TextBuffer options, TextBuffer namespaces)
		{
			ValueStack parts = new ValueStack();
			type.Clear();
			options.Clear();
			WriteNonEmptyTokens(this.rightBuffer.GetText(), ",", parts);
			if (parts.Count() == 0)
			{
				throw new PgpException(602, "Transform type must not be empty");
			}
			type.SetText(parts.ItemAsText(0));
			if (parts.Count() > 1)
			{
				options.SetText(parts.ItemAsText(1));
			}
			if (parts.Count() > 2)
			{
				namespaces.SetText(parts.ItemAsText(2));
			}
		}
		/// <summary>
		/// A PgpException thrown while resetting is swallowed, so construction still succeeds.
		/// </summary>
		public TransformProcessor(object owner, object syncRoot) : base(owner, syncRoot)
		{
			try
			{
				this.CloseTagNode();
			}
			catch (PgpException)
			{
			}
		}
		/// <summary>
		/// Transform needs a value. The type from TransformOptions is passed through
		/// MapAlgorithmUriToName, and the canonical text is returned from leftBuffer. A valueless
		/// Transform falls through to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			if (property.IsNamed("Transform") && !property.IsValueless())
			{
				TextBuffer type = new TextBuffer();
				TextBuffer options = new TextBuffer();
				TextBuffer namespaces = new TextBuffer();
				this.ParseTransformOptions(type, options, namespaces);
				if (type.Length() == 0)
				{
					throw new PgpException(602, "Transform type must not be empty");
				}
				this.MapAlgorithmUriToName(type.GetText(), type);
				this.ApplyTransformInternal(property.GetRawValue(), type.GetText(), options.GetText(), namespaces.GetText(), this.leftBuffer);
				return this.leftBuffer.GetText();
			}
			// A valueless query returns the stored text; a value is stored for the next Transform
			// and an empty string is returned.
			if (property.IsNamed("TransformOptions"))
			{
				if (property.IsValueless())
				{
					return this.rightBuffer.GetText();
				}
				this.rightBuffer.SetText(property.GetRawValue());
				return "";
			}
			else if (property.IsNamed("LogLevel"))
			{
				// Queries without a value return the current setting as text; a value sets it, and
				// the method then returns an empty string.
				if (property.IsValueless())
				{
					return this.GetLogLevel().ToString() ?? "";
				}
				this.SetLogLevel(property.GetIntValue());
			}
			else if (property.IsNamed("PreserveWhitespace"))
			{
				if (property.IsValueless())
				{
					return this.GetSyncLock().ToString() ?? "";
				}
				this.SetPreserveWhitespace(property.GetBooleanValue());
			}
			else if (property.IsNamed("NormalizeLineEndings"))
			{
				if (property.IsValueless())
				{
					return this.PopDepth().ToString() ?? "";
				}
				this.SetNormalizeLineEndings(property.GetBooleanValue());
			}
			else if (property.IsNamed("ReadFromProgressEvent"))
			{
				if (property.IsValueless())
				{
					return this.GetReadProgressEvent().ToString() ?? "";
				}
				this.SetReadProgressEvent(property.GetBooleanValue());
			}
			else
			{
				if (!property.IsNamed("WriteToProgressEvent"))
				{
					return base.ApplyConfigProperty(property);
				}
				if (property.IsValueless())
				{
					return this.GetWriteProgressEvent().ToString() ?? "";
				}
				this.SetWriteProgressEvent(property.GetBooleanValue());
			}
			return "";
		}
	}
}
