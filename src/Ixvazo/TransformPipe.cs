/*
 * Chains processors so that each one's output becomes the next one's input. The first stage
 * receives text through SetFirstInput or SetEncoding. FeedProcessor(index, text) passes the output
 * of stage index to stage index + 1, or into outputBuffer for the last stage, and FinishProcessor
 * sends a final empty write down the chain. Each processor gets this pipe as its progress sink and
 * its position as its level. CloseOpenElement empties the pipe for reuse.
 */
using System;

namespace Ixvazo
{
	internal class TransformPipe : XmlCryptoUtilities, IIndexWriter2
	{
		protected internal ObjectList processors = new ObjectList();
		protected internal TextBuffer outputBuffer = new TextBuffer();
		internal TransformPipe()
		{
			this.CloseTagNode();
		}
		public int GetConfiguration()
		{
			return this.processors.GetCount();
		}
		/// <summary>
		/// Adds a plain NamespaceWriter stage configured by input and mode; streaming is turned on
		/// when the stage ends up with a context.
		/// </summary>
		public void AddInputProcessor(string input, int mode)
		{
			NamespaceWriter created = new NamespaceWriter(null, new object());
			this.processors.Add(created);
			NamespaceWriter processor = (NamespaceWriter)this.processors.GetItem(this.processors.GetCount() - 1);
			processor.SetProgressSink(this);
			processor.SetContext(this.GetContext());
			processor.SetLevel(this.processors.GetCount() - 1);
			processor.SetBuffering(false);
			processor.SetMode(mode);
			processor.ApplyConfig(input);
			if (((XmlCryptoUtilities)processor).GetContext() != null)
			{
				processor.SetStreaming(true);
			}
		}
		public void AddDefaultCanonicalProcessor(string method, string outputText, bool withComments, bool normalizeLineEndings, string visibleNamespaces)
		{
			this.AddCanonicalProcessor(method, outputText, withComments, normalizeLineEndings, visibleNamespaces, false);
		}
		/// <summary>
		/// Configuration is applied before SetOutputMode, and SetStreaming(true) comes last, so it
		/// overrides the streaming value SetOutputMode chooses. An unknown method throws from
		/// GetTransformMode after the stage has already been added to the list.
		/// </summary>
		public void AddCanonicalProcessor(string method, string outputText, bool withComments, bool normalizeLineEndings, string visibleNamespaces, bool keepCData)
		{
			CanonicalProcessor created = new CanonicalProcessor(this, new object());
			this.processors.Add(created);
			CanonicalProcessor processor = (CanonicalProcessor)this.processors.GetItem(this.processors.GetCount() - 1);
			processor.SetProgressSink(this);
			processor.SetContext(this.GetContext());
			processor.SetLevel(this.processors.GetCount() - 1);
			processor.SetBuffering(false);
			processor.SetOutputText(outputText);
			processor.SetOutputMode(this.GetTransformMode(method));
			processor.SetWithComments(withComments);
			processor.SetNormalizeLineEndings(normalizeLineEndings);
			processor.SetVisibleNamespaces(visibleNamespaces);
			processor.SetKeepCData(keepCData);
			if (((XmlCryptoUtilities)processor).GetContext() != null)
			{
				processor.SetStreaming(true);
			}
		}
		public override void CloseOpenElement()
		{
			this.processors.Clear();
			this.outputBuffer.Clear();
		}
		/// <summary>
		/// With no processors the text is discarded; the trace is written only on the final chunk.
		/// </summary>
		public void SetFirstInput(string text, bool isFinal)
		{
			if (this.processors.GetCount() > 0)
			{
				((NamespaceWriter)this.processors.GetItem(0)).WriteString(text, isFinal);
			}
			if (isFinal)
			{
				this.WriteTrace();
			}
		}
		/// <summary>
		/// Clears earlier output, hands input to the first stage's DigestNameToIndex and starts
		/// that stage with WriteFromSources, then writes the trace; with no processors only the
		/// trace runs.
		/// </summary>
		public void SetEncoding(string input)
		{
			this.outputBuffer.Clear();
			if (this.processors.GetCount() > 0)
			{
				NamespaceWriter first = (NamespaceWriter)this.processors.GetItem(0);
				first.DigestNameToIndex(input);
				first.WriteFromSources();
			}
			this.WriteTrace();
		}
		public virtual string GetOutput()
		{
			return this.outputBuffer.GetText();
		}
		public virtual void FeedProcessor(int index, string text)
		{
			if (index < this.GetConfiguration() - 1)
			{
				((NamespaceWriter)this.processors.GetItem(index + 1)).WriteString(text, false);
				return;
			}
			this.outputBuffer.Append(text);
		}
		public virtual void FinishProcessor(int index)
		{
			if (index < this.GetConfiguration() - 1)
			{
				((NamespaceWriter)this.processors.GetItem(index + 1)).WriteString("", true);
			}
		}
		/// <summary>
		/// Case-insensitive name match. The exclusive names give 2 and 3, C14nName and its comments
		/// variant give 0 and 1, and C14n11Name and its comments variant give 4 and 5. Anything
		/// else throws PgpException 602.
		/// </summary>
		private int GetTransformMode(string method)
		{
			int result = -1;
			TextBuffer name = new TextBuffer();
			name.SetText(method);
			if (name.EqualsIgnoreCase(ExcC14nName))
			{
				result = 2;
			}
			else if (name.EqualsIgnoreCase(ExcC14nCommentsName))
			{
				result = 3;
			}
			else if (name.EqualsIgnoreCase(C14nName))
			{
				result = 0;
			}
			else if (name.EqualsIgnoreCase(C14nCommentsName))
			{
				result = 1;
			}
			else if (name.EqualsIgnoreCase(C14n11Name))
			{
				result = 4;
			}
			else
			{
				if (!name.EqualsIgnoreCase(C14n11CommentsName))
				{
					TextBuffer message = new TextBuffer();
					message.SetText("The transform method '{0}' is not supported.");
					message.Replace("{0}", method);
					throw new PgpException(602, message.GetText());
				}
				result = 5;
			}
			return result;
		}
		/// <summary>
		/// Logs nothing without a context. Otherwise it logs each stage's input and then passes
		/// empty text to that stage's SetBufferedOutput, and finally logs the pipe's output.
		/// </summary>
		protected internal virtual void WriteTrace()
		{
			if (this.GetContext() == null)
			{
				return;
			}
			this.ParseLong(this.FormatWithValue("The pipe contains {0} XML processors.", this.processors.GetCount()));
			for (int i = 0; i < this.processors.GetCount(); i++)
			{
				NamespaceWriter processor = (NamespaceWriter)this.processors.GetItem(i);
				this.ParseLong(this.FormatWithValue("Input for processor {0}:", i));
				this.ParseLong(((XmlOutputWriter)processor).GetPosition2());
				processor.SetBufferedOutput("");
			}
			this.ParseLong("Output for the last processor:");
			this.ParseLong(this.outputBuffer.GetText());
		}
	}
}
