namespace Ixvazo
{
	/// <summary>
	/// A parser for segments without element separators. A segment ends after a fixed number of chars.
	/// </summary>
	internal sealed class MessageScanner:ElementParser
	{
		/// <summary>
		/// Holds the number of chars that make up the segment tag.
		/// </summary>
		private int tagLength;
		/// <summary>
		/// Holds the number of chars after which a segment ends, or -1 if not known.
		/// </summary>
		private int segmentLength;
		/// <summary>
		/// Holds the envelope that is notified of the parsed segments.
		/// </summary>
		
		private readonly EnvelopeBase envelope;
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="envelope">the envelope this object will notify events to.</param>
		public MessageScanner(EnvelopeBase envelope)
		{
			// The tag length comes from the envelope, so a segment starts once that many chars
			// have been buffered.
			this.envelope = envelope;
			tagLength = this.envelope.GetDepth();
			// Minus one means no fixed length is known yet; IsSegmentTerminator then defers to the
			// base rules.
			segmentLength = - 1;
		}
		
		/// <summary>
		/// Implements the hook to init after a configuration has been set up.
		/// </summary>
		/// <param name="definition">the configuration for the parser.</param>
		public override void SetLoopDefinition(LoopDefinition definition)
		{
			base.SetLoopDefinition(definition);
			if (definition != null)
			{
				// A definition fixes the segment length, so from here on a segment ends by char
				// count rather than by a terminator char.
				segmentLength = definition.TotalLength();
			}
		}
		
		/// <summary>
		/// Ends a pending value before flushing.
		/// </summary>
		public override void Flush()
		{
			// A value still pending in state 1 would be lost at end of input, so it is ended with
			// a newline before the base flush.
			if ((this.GetState() == 1) && (this.BufferLength() > 0))
			{
				this.ReadValue('\n');
			}
			base.Flush();
		}
		
		/// <summary>
		/// Return whether or not this char can end a segment.
		/// </summary>
		/// <param name="c">the char that can end a segment.</param>
		/// <returns>true if segment end, false otherwise.</returns>
		protected internal override bool IsSegmentTerminator(char c)
		{
			if (segmentLength > 0)
			{
				// With a known length, the char itself is ignored: the segment ends exactly when
				// the buffer holds segmentLength chars.
				return BufferLength() == segmentLength;
			}
			return base.IsSegmentTerminator(c);
		}
		
		/// <summary>
		/// Return whether or not the identified char ends an element.
		/// </summary>
		/// <param name="c">the terminating char</param>
		/// <returns>always false.</returns>
		
		protected internal override bool IsElementSeparator(char c)
		{
			// Fixed-length segments have no element separators, so no char ever splits an element
			// here.
			return false;
		}
		
		/// <summary>
		/// Appends a char to the segment tag and starts the segment once the tag is complete.
		/// </summary>
		/// <param name="source">the input source.</param>
		/// <param name="c">the char to append.</param>
		protected internal override void ReadSegmentTag(EdiInputSource source, char c)
		{
			base.ReadSegmentTag(source, c);
			// The segment starts as soon as the tag reaches its full length; no separator follows
			// the tag in this format.
			if (BufferLength() == tagLength)
			{
				StartSegment(source);
			}
		}
		
		
		/// <summary>
		/// Starts a new segment.
		/// </summary>
		
		protected internal override void StartSegment(EdiInputSource source)
		{
			// Each new segment drops the previous fixed length, so a length only applies until the
			// next definition sets it.
			segmentLength = - 1;
			base.StartSegment(source);
		}
		
		/// <summary>
		/// Reads a value. While no definition is set, a value of two chars is passed to the envelope.
		/// </summary>
		/// <param name="c">the character with which the value ends.</param>
		protected internal override void ReadValue(char c)
		{
			base.ReadValue(c);
			// Without a definition, a value of exactly two chars is taken as the one the envelope
			// needs and reported at once; other lengths pass on silently.
			if (envelope != null && this.GetLoopDefinition() == null && BufferLength() == 2)
			{
				envelope.SetMessageType(this.BufferText());
				this.ReportSegment(envelope);
			}
		}
	}
}
