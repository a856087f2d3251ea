using System.Text;

namespace Ixvazo
{
	/// <summary>
	/// Base of the envelope formats (X12, EDIFACT, HL7, TRADACOMS, XML and others). It holds the
	/// six envelope tags (interchange, group and transaction headers, then transaction, group and
	/// interchange trailers), the delimiters, the validation mode and the message version, and
	/// declares the operations each format implements. The derived formats know these
	/// operations under different names; all names of one operation form a chain in which each
	/// passes on to the next, ending in the default behaviour.
	/// </summary>
	internal abstract class EnvelopeBase
	{
		/// <summary>
		/// The envelope tags, in the order described above; a format without a level has "".
		/// </summary>
		protected internal string[] envelopeTags;
		private DelimiterSet delimiters;
		private bool validationMode;
		private string messageVersion = "";
		private string xmlNamespace = "";

		protected EnvelopeBase()
		{
			this.envelopeTags = new string[] { "ISA", "GS", "ST", "SE", "GE", "IEA" };
			this.delimiters = new DelimiterSet();
			ConfigureDelimiters(this.delimiters);
		}

		protected internal string[] EnvelopeTags
		{
			get
			{
				return this.envelopeTags;
			}
			set
			{
				this.envelopeTags = value;
			}
		}

		protected internal string[] envelopeNames
		{
			get
			{
				return this.envelopeTags;
			}
			set
			{
				this.envelopeTags = value;
			}
		}

		public string[] GetEnvelopeNames()
		{
			return this.envelopeTags;
		}

		private string Tag(int index)
		{
			if (this.envelopeTags == null || index >= this.envelopeTags.Length || this.envelopeTags[index] == null)
			{
				return "";
			}
			return this.envelopeTags[index];
		}

		/// <summary>
		/// True when the name is the non-empty tag at the given position.
		/// </summary>
		private bool IsTag(int index, string name)
		{
			string tag = Tag(index);
			return tag.Length > 0 && tag.Equals(name);
		}

		public string InterchangeHeaderTagName()
		{
			return Tag(0);
		}

		public string GetInterchangeHeaderTag()
		{
			return InterchangeHeaderTagName();
		}

		public string GroupHeaderTagName()
		{
			return Tag(1);
		}

		public string GetGroupHeaderTag()
		{
			return GroupHeaderTagName();
		}

		public string TransactionHeaderTagName()
		{
			return Tag(2);
		}

		public string GetTransactionHeaderTag()
		{
			return TransactionHeaderTagName();
		}

		public string TransactionTrailerTagName()
		{
			return Tag(3);
		}

		public string GetTransactionTrailerTag()
		{
			return TransactionTrailerTagName();
		}

		public string GroupTrailerTagName()
		{
			return Tag(4);
		}

		public string GetGroupTrailerTag()
		{
			return GroupTrailerTagName();
		}

		public string InterchangeTrailerTagName()
		{
			return Tag(5);
		}

		public string GetInterchangeTrailerTag()
		{
			return InterchangeTrailerTagName();
		}

		public bool MatchesInterchangeHeader(string name)
		{
			return IsTag(0, name);
		}

		public bool IsInterchangeHeader(string name)
		{
			return MatchesInterchangeHeader(name);
		}

		public bool IsInterchangeStart(string name)
		{
			return IsInterchangeHeader(name);
		}

		public bool MatchesGroupHeader(string name)
		{
			return IsTag(1, name);
		}

		public bool IsGroupHeader(string name)
		{
			return MatchesGroupHeader(name);
		}

		public bool IsGroupStart(string name)
		{
			return IsGroupHeader(name);
		}

		public bool MatchesTransactionHeader(string name)
		{
			return IsTag(2, name);
		}

		public bool IsTransactionHeader(string name)
		{
			return MatchesTransactionHeader(name);
		}

		public bool IsTransactionStart(string name)
		{
			return IsTransactionHeader(name);
		}

		public bool MatchesTransactionTrailer(string name)
		{
			return IsTag(3, name);
		}

		public bool IsTransactionTrailer(string name)
		{
			return MatchesTransactionTrailer(name);
		}

		public bool IsTransactionEnd(string name)
		{
			return IsTransactionTrailer(name);
		}

		public bool MatchesGroupTrailer(string name)
		{
			return IsTag(4, name);
		}

		public bool IsGroupTrailer(string name)
		{
			return MatchesGroupTrailer(name);
		}

		public bool IsGroupEnd(string name)
		{
			return IsGroupTrailer(name);
		}

		public bool MatchesInterchangeTrailer(string name)
		{
			return IsTag(5, name);
		}

		public bool IsInterchangeTrailer(string name)
		{
			return MatchesInterchangeTrailer(name);
		}

		public bool IsInterchangeEnd(string name)
		{
			return IsInterchangeTrailer(name);
		}

		/// <summary>
		/// The delimiters in use; changes to the returned set apply to this envelope.
		/// </summary>
		public DelimiterSet CurrentDelimiters()
		{
			return this.delimiters;
		}

		public DelimiterSet GetDelimiters()
		{
			return CurrentDelimiters();
		}

		public bool IsStrictValidation()
		{
			return this.validationMode;
		}

		public bool P()
		{
			return GetValidationMode();
		}

		public bool GetValidationMode()
		{
			return IsStrictValidation();
		}

		/// <summary>
		/// Namespace written on the XML root element; empty for none.
		/// </summary>
		public string GetXmlNamespace()
		{
			return this.xmlNamespace;
		}

		public void SetXmlNamespace(string value)
		{
			this.xmlNamespace = value;
		}

		/// <summary>
		/// Appends count copies of the character; nothing when count is 0 or less.
		/// </summary>
		public static void AppendRepeated(int count, char fill, StringBuilder output)
		{
			for (int i = 0; i < count; i++)
			{
				output.Append(fill);
			}
		}

		/// <summary>
		/// Appends an element value, putting the release character before every character that is
		/// a delimiter in use or the release character itself. Without a release character the
		/// value is written as it is. Without an element separator the elements are fixed-width,
		/// so the value is padded with spaces to the length its definition gives.
		/// </summary>
		public static void WriteElementValue(SimpleElement schema, string value, DelimiterSet delimiters, StringBuilder output)
		{
			if (value == null)
			{
				return;
			}
			if (schema != null && delimiters != null && delimiters.GetElementSeparator() == '\0')
			{
				output.Append(value);
				AppendRepeated(schema.GetMaxLength() - value.Length, ' ', output);
				return;
			}
			char release = delimiters == null ? '\0' : delimiters.GetReleaseCharacter();
			if (release == '\0')
			{
				output.Append(value);
				return;
			}
			for (int i = 0; i < value.Length; i++)
			{
				char c = value[i];
				if (c == release || IsInUse(c, delimiters.GetSegmentTerminator()) || IsInUse(c, delimiters.GetElementSeparator()) || IsInUse(c, delimiters.GetSubElementSeparator()) || IsInUse(c, delimiters.GetComponentSeparator()) || IsInUse(c, delimiters.GetRepetitionSeparator()))
				{
					output.Append(release);
				}
				output.Append(c);
			}
		}

		private static bool IsInUse(char c, char delimiter)
		{
			return delimiter != '\0' && c == delimiter;
		}

		/// <summary>
		/// Full reset of the envelope state: the message version is cleared and the delimiters go back
		/// to this format's defaults.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual void Reset()
		{
			ResetAll();
		}

		public virtual void ResetAll()
		{
			ResetToDefaults();
		}

		public virtual void ResetToDefaults()
		{
			this.messageVersion = "";
			this.delimiters.CopyFrom(new DelimiterSet());
			ConfigureDelimiters(this.delimiters);
		}

		/// <summary>
		/// Reset of the parsing state between documents; the base keeps nothing of its own to clear.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual void ResetState()
		{
			ClearState();
		}

		public virtual void ClearState()
		{
			ResetParserState();
		}

		public virtual void ResetParserState()
		{
			ResetParsing();
		}

		public virtual void ResetParsing()
		{
		}

		/// <summary>
		/// Format code of this envelope; 0 here.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual int Ru()
		{
			return GetProtocolVersion();
		}

		public virtual int GetProtocolVersion()
		{
			return GetDialectId();
		}

		public virtual int GetDialectId()
		{
			return LevelCount();
		}

		public virtual int LevelCount()
		{
			return GetDelimiterCount();
		}

		public virtual int GetDelimiterCount()
		{
			return GetMaxDepth();
		}

		public virtual int GetMaxDepth()
		{
			return GetDefaultOffset();
		}

		public virtual int GetDefaultOffset()
		{
			return 0;
		}

		/// <summary>
		/// Stores this format's default delimiters into the given set; the base sets none.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual void ConfigureDelimiters(DelimiterSet delimiters)
		{
			SetDefaultDelimiters(delimiters);
		}

		public virtual void SetDefaultDelimiters(DelimiterSet delimiters)
		{
			ApplyDelimiters(delimiters);
		}

		public virtual void ApplyDelimiters(DelimiterSet delimiters)
		{
		}

		/// <summary>
		/// Takes over delimiters found in the data (a service string advice or header).
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual void SetDelimiters(DelimiterSet delimiters)
		{
			Ay(delimiters);
		}

		public virtual void Ay(DelimiterSet delimiters)
		{
			ConfigureSegmentDelimiters(delimiters);
		}

		protected internal virtual void ConfigureSegmentDelimiters(DelimiterSet delimiters)
		{
			ApplyServiceAdvice(delimiters);
		}

		protected internal virtual void ApplyServiceAdvice(DelimiterSet delimiters)
		{
			this.delimiters.CopyFrom(delimiters);
		}

		/// <summary>
		/// Control number read from an interchange header; empty here.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual string Ak(Segment3 segment)
		{
			return GetLeadingText(segment);
		}

		public virtual string GetLeadingText(Segment3 segment)
		{
			return GetHeaderPrefix(segment);
		}

		public virtual string GetHeaderPrefix(Segment3 segment)
		{
			return GetVersionCode(segment);
		}

		public virtual string GetVersionCode(Segment3 segment)
		{
			return GetIsaControlNumber(segment);
		}

		public virtual string GetIsaControlNumber(Segment3 segment)
		{
			return ReadFourCharField(segment);
		}

		public virtual string ReadFourCharField(Segment3 segment)
		{
			return "";
		}

		/// <summary>
		/// Control number read from a group header; empty here.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual string At(Segment3 segment)
		{
			return GetTrailingText(segment);
		}

		public virtual string GetTrailingText(Segment3 segment)
		{
			return GetTrailerPrefix(segment);
		}

		public virtual string GetTrailerPrefix(Segment3 segment)
		{
			return GetEmptyValue(segment);
		}

		public virtual string GetEmptyValue(Segment3 segment)
		{
			return GetGsControlNumber(segment);
		}

		public virtual string GetGsControlNumber(Segment3 segment)
		{
			return ReadFourCharSecondField(segment);
		}

		public virtual string ReadFourCharSecondField(Segment3 segment)
		{
			return "";
		}

		/// <summary>
		/// Control number read from a transaction header; empty here.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual string Ap(Segment3 segment)
		{
			return GetSegmentCode(segment);
		}

		public virtual string GetSegmentCode(Segment3 segment)
		{
			return GetSubcomponentValue(segment);
		}

		public virtual string GetSubcomponentValue(Segment3 segment)
		{
			return GetFunctionalCode(segment);
		}

		public virtual string GetFunctionalCode(Segment3 segment)
		{
			return GetControlCount(segment);
		}

		public virtual string GetControlCount(Segment3 segment)
		{
			return ReadZeroCharField(segment);
		}

		public virtual string ReadZeroCharField(Segment3 segment)
		{
			return "";
		}

		/// <summary>
		/// Transaction set identifier read from a transaction header; empty here.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual string As(Segment3 segment)
		{
			return GetElementValue(segment);
		}

		public virtual string GetElementValue(Segment3 segment)
		{
			return GetCompositeFieldValue(segment);
		}

		public virtual string GetCompositeFieldValue(Segment3 segment)
		{
			return GetSegmentTag(segment);
		}

		public virtual string GetSegmentTag(Segment3 segment)
		{
			return GetSegmentId(segment);
		}

		public virtual string GetSegmentId(Segment3 segment)
		{
			return ReadFirstCompositeValue(segment);
		}

		public virtual string ReadFirstCompositeValue(Segment3 segment)
		{
			return "";
		}

		/// <summary>
		/// Control number read from a trailer: its second field.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual string Az(Segment3 segment)
		{
			return GetSuffix(segment);
		}

		public virtual string GetSuffix(Segment3 segment)
		{
			return ReadSegmentName(segment);
		}

		public virtual string ReadSegmentName(Segment3 segment)
		{
			return segment.GetFieldValue(1);
		}

		/// <summary>
		/// Handles a transaction header that was read; nothing to do here.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual void Au(Segment3 segment)
		{
			ApplySegment(segment);
		}

		public virtual void ApplySegment(Segment3 segment)
		{
			ProcessMshSegment(segment);
		}

		public virtual void ProcessMshSegment(Segment3 segment)
		{
			ValidateDxsSegment(segment);
		}

		public virtual void ValidateDxsSegment(Segment3 segment)
		{
			ValidateEnvelopeSegment(segment);
		}

		public virtual void ValidateEnvelopeSegment(Segment3 segment)
		{
			ReadMessageHeader(segment);
		}

		public virtual void ReadMessageHeader(Segment3 segment)
		{
		}

		/// <summary>
		/// Whether the format version supports repeated data elements; true here.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual bool Rn()
		{
			return RequiresBatchHeader();
		}

		public virtual bool RequiresBatchHeader()
		{
			return IsSupportedVersion();
		}

		public virtual bool IsSupportedVersion()
		{
			return HasSupportedVersion();
		}

		public virtual bool HasSupportedVersion()
		{
			return SkipsValidation();
		}

		public virtual bool SkipsValidation()
		{
			return true;
		}

		/// <summary>
		/// Whether the format has an interchange trailer; true here.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual bool bd()
		{
			return IsFileMessage();
		}

		public virtual bool IsFileMessage()
		{
			return HasChildren();
		}

		public virtual bool HasChildren()
		{
			return true;
		}

		/// <summary>
		/// Whether the format has a transaction trailer; true here.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual bool bv()
		{
			return HasSegmentTerminator();
		}

		public virtual bool HasSegmentTerminator()
		{
			return IsIgnored();
		}

		public virtual bool IsIgnored()
		{
			return true;
		}

		/// <summary>
		/// Whether the transaction header counts as a segment of the transaction; true here.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual bool bG()
		{
			return IsCompound();
		}

		public virtual bool IsCompound()
		{
			return true;
		}

		/// <summary>
		/// Envelope depth value of the format; 0 here.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual int bo()
		{
			return GetDepth();
		}

		public virtual int GetDepth()
		{
			return 0;
		}

		/// <summary>
		/// Whether the format has an interchange header; true here.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual bool Rz()
		{
			return IsOptional();
		}

		public virtual bool IsOptional()
		{
			return true;
		}

		/// <summary>
		/// Whether the segment carries elements to write; false here.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual bool nd(Segment3 segment)
		{
			return HasElements(segment);
		}

		public virtual bool HasElements(Segment3 segment)
		{
			return false;
		}

		/// <summary>
		/// Whether control numbers in the trailers are checked against their headers; true here.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual bool Rl()
		{
			return IsRepeatable();
		}

		public virtual bool IsRepeatable()
		{
			return RequiresTrailer();
		}

		public virtual bool RequiresTrailer()
		{
			return IsAtEnd();
		}

		public virtual bool IsAtEnd()
		{
			return true;
		}

		/// <summary>
		/// Service string advice (or other leading text) to write before the interchange; empty here.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual string BuildServiceAdvice()
		{
			return GetPrefix();
		}

		public virtual string GetPrefix()
		{
			return GetBatchTag();
		}

		public virtual string GetBatchTag()
		{
			return GetSegmentPrefix();
		}

		public virtual string GetSegmentPrefix()
		{
			return GetDefaultSeparator();
		}

		public virtual string GetDefaultSeparator()
		{
			return "";
		}

		/// <summary>
		/// Parses an interchange header read from the source; null here, as there is no header format.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual Segment3 Ah(EdiInputSource source, string text)
		{
			return ParseSegment(source, text);
		}

		public virtual Segment3 ParseSegment(EdiInputSource source, string text)
		{
			return ParseHeaderSegment(source, text);
		}

		public virtual Segment3 ParseHeaderSegment(EdiInputSource source, string text)
		{
			return ParseInterchange(source, text);
		}

		public virtual Segment3 ParseInterchange(EdiInputSource source, string text)
		{
			return null;
		}

		/// <summary>
		/// Definition of an envelope segment by tag; null here.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual LoopDefinition AA(string tag)
		{
			return GetSegmentDefinition(tag);
		}

		public virtual LoopDefinition GetSegmentDefinition(string tag)
		{
			return GetLoopByName(tag);
		}

		public virtual LoopDefinition GetLoopByName(string tag)
		{
			return null;
		}

		/// <summary>
		/// Fills in an interchange header to write; nothing to do here.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual void WriteUnbDefinition(Segment3 segment)
		{
			AssignInterchangeDefinition(segment);
		}

		public virtual void An(Segment3 segment)
		{
			AssignInterchangeDefinition(segment);
		}

		public virtual void AssignInterchangeDefinition(Segment3 segment)
		{
			AssignStxLoop(segment);
		}

		public virtual void AssignStxLoop(Segment3 segment)
		{
			ApplyFileHeader(segment);
		}

		public virtual void ApplyFileHeader(Segment3 segment)
		{
			AssignDefinition(segment);
		}

		public virtual void AssignDefinition(Segment3 segment)
		{
			BuildIsaSegment(segment);
		}

		public virtual void BuildIsaSegment(Segment3 segment)
		{
			AssignIxsLoop(segment);
		}

		public virtual void AssignIxsLoop(Segment3 segment)
		{
		}

		/// <summary>
		/// Fills in a group header to write; nothing to do here.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual void WriteUngDefinition(Segment3 segment)
		{
			AssignGroupDefinition(segment);
		}

		public virtual void AssignGroupDefinition(Segment3 segment)
		{
			AssignBatLoop(segment);
		}

		public virtual void AssignBatLoop(Segment3 segment)
		{
			ApplyBatchHeader(segment);
		}

		public virtual void ApplyBatchHeader(Segment3 segment)
		{
			OnSegmentComplete(segment);
		}

		public virtual void OnSegmentComplete(Segment3 segment)
		{
			BuildGsSegment(segment);
		}

		public virtual void BuildGsSegment(Segment3 segment)
		{
			ClearSegment(segment);
		}

		public virtual void ClearSegment(Segment3 segment)
		{
		}

		/// <summary>
		/// Fills in a transaction header to write; nothing to do here.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual void WriteElementsFor(TransactionSet2 transactionSet, string messageType, Segment3 segment)
		{
			Wd(transactionSet, messageType, segment);
		}

		public virtual void Wd(TransactionSet2 transactionSet, string messageType, Segment3 segment)
		{
			WriteHeader(transactionSet, messageType, segment);
		}

		public virtual void WriteHeader(TransactionSet2 transactionSet, string messageType, Segment3 segment)
		{
			ApplyMshDefinition(transactionSet, messageType, segment);
		}

		public virtual void ApplyMshDefinition(TransactionSet2 transactionSet, string messageType, Segment3 segment)
		{
			InitializeHeader(transactionSet, messageType, segment);
		}

		public virtual void InitializeHeader(TransactionSet2 transactionSet, string messageType, Segment3 segment)
		{
			BuildSegmentHeader(transactionSet, messageType, segment);
		}

		public virtual void BuildSegmentHeader(TransactionSet2 transactionSet, string messageType, Segment3 segment)
		{
		}

		/// <summary>
		/// Checks a trailer that was read; nothing to do here.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual void ValidateControlNumber(Segment3 segment)
		{
			Finish(segment);
		}

		public virtual void Finish(Segment3 segment)
		{
			OnMessageEnd(segment);
		}

		public virtual void OnMessageEnd(Segment3 segment)
		{
		}

		/// <summary>
		/// Fills in a transaction trailer from its header and segment count: the count, then the
		/// header's control number where the format checks control numbers.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual void WriteCompositeCount(TransactionSet2 transactionSet, Segment3 header, Segment3 trailer, int count)
		{
			AssignTransactionTrailer(transactionSet, header, trailer, count);
		}

		public virtual void ib(TransactionSet2 transactionSet, Segment3 header, Segment3 trailer, int count)
		{
			AssignTransactionTrailer(transactionSet, header, trailer, count);
		}

		public virtual void AssignTransactionTrailer(TransactionSet2 transactionSet, Segment3 header, Segment3 trailer, int count)
		{
			ApplyTxeDefinition(transactionSet, header, trailer, count);
		}

		public virtual void ApplyTxeDefinition(TransactionSet2 transactionSet, Segment3 header, Segment3 trailer, int count)
		{
			AssignTxeLoop(transactionSet, header, trailer, count);
		}

		public virtual void AssignTxeLoop(TransactionSet2 transactionSet, Segment3 header, Segment3 trailer, int count)
		{
			LoopDefinition definition = transactionSet == null ? null : transactionSet.FindLoop(GetTransactionTrailerTag());
			FillTrailer(definition != null ? definition : GetSegmentDefinition(GetTransactionTrailerTag()), GetTransactionTrailerTag(), trailer, count, header == null ? null : Ap(header));
		}

		private void FillTrailer(LoopDefinition definition, string tag, Segment3 trailer, int count, string controlNumber)
		{
			trailer.Initialize(definition);
			trailer.SetCachedValue(tag);
			trailer.SetIntValue(0, count);
			if (Rl() && controlNumber != null)
			{
				trailer.SetFieldText(1, controlNumber);
			}
		}

		/// <summary>
		/// Fills in a group trailer from its header and transaction count, as for a transaction.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual void WriteSegmentCount(Segment3 header, Segment3 trailer, int count)
		{
			AssignGroupTrailer(header, trailer, count);
		}

		public virtual void AssignGroupTrailer(Segment3 header, Segment3 trailer, int count)
		{
			ApplyBtsDefinition(header, trailer, count);
		}

		public virtual void ApplyBtsDefinition(Segment3 header, Segment3 trailer, int count)
		{
			FillTrailer(GetSegmentDefinition(GetGroupTrailerTag()), GetGroupTrailerTag(), trailer, count, header == null ? null : At(header));
		}

		/// <summary>
		/// Fills in an interchange trailer from its header and group or transaction count, as for a
		/// transaction.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual void WriteRepetitionCount(Segment3 header, Segment3 trailer, int count)
		{
			AssignInterchangeTrailer(header, trailer, count);
		}

		public virtual void bz(Segment3 header, Segment3 trailer, int count)
		{
			AssignInterchangeTrailer(header, trailer, count);
		}

		public virtual void AssignInterchangeTrailer(Segment3 header, Segment3 trailer, int count)
		{
			SwapElements(header, trailer, count);
		}

		public virtual void SwapElements(Segment3 header, Segment3 trailer, int count)
		{
			ApplyFtsDefinition(header, trailer, count);
		}

		public virtual void ApplyFtsDefinition(Segment3 header, Segment3 trailer, int count)
		{
			AssignIxeLoop(header, trailer, count);
		}

		public virtual void AssignIxeLoop(Segment3 header, Segment3 trailer, int count)
		{
			FillTrailer(GetSegmentDefinition(GetInterchangeTrailerTag()), GetInterchangeTrailerTag(), trailer, count, header == null ? null : Ak(header));
		}

		/// <summary>
		/// Turns strict validation on or off.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual void SetValidationMode(bool value)
		{
			StoreValidationMode(value);
		}

		public virtual void StoreValidationMode(bool value)
		{
			this.validationMode = value;
		}

		/// <summary>
		/// Sets the message version (or type) taken from the headers.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual void AM(string value)
		{
			SetMessageType(value);
		}

		protected internal virtual void SetMessageType(string value)
		{
			ApplySetting(value);
		}

		protected internal virtual void ApplySetting(string value)
		{
			this.messageVersion = value;
		}

		/// <summary>
		/// The message version (or type) last set.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual string Ry()
		{
			return GetInterchangeControlId();
		}

		public virtual string GetInterchangeControlId()
		{
			return GetDescription();
		}

		public virtual string GetDescription()
		{
			return this.messageVersion;
		}

		/// <summary>
		/// The envelope that handles the data inside this one; null here.
		/// Each name of this operation passes on to the next, so an override of any of
		/// them is reached.
		/// </summary>
		public virtual EnvelopeBase RM()
		{
			return GetInnerDialect();
		}

		public virtual EnvelopeBase GetInnerDialect()
		{
			return GetActiveHandler();
		}

		public virtual EnvelopeBase GetActiveHandler()
		{
			return null;
		}
	}
}
