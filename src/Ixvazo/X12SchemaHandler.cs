using System;
namespace Ixvazo
{
	
	/// <summary> Envelope handler for DXS/DXE interchanges.
	/// 
	/// </summary>
	internal sealed class X12SchemaHandler:EnvelopeBase
	{
		/// <summary>
		/// Envelope handler for DXS and DXE segments; the field layouts are built once by the
		/// constructor.
		/// </summary>
		private const int ControlNumberIndex = 3;
		
		/// <summary> parser for the DXS segment. </summary>
		private ElementParser m_ISAordEn = new ElementParser();
		
		/// <summary> index to DXS</summary>
		private const int DxsIndex = 0;
		
		/// <summary> index to DXE</summary>
		private const int DxeIndex = 1;
		
		/// <summary> seg store for the DXS segment. </summary>
		private LoopDefinition m_documentBeginStore = new LoopDefinition();
		/// <summary> seg store for the DXE segment. </summary>
		private LoopDefinition m_documentEndStore = new LoopDefinition();
		
		public X12SchemaHandler() : base()
		{
			// The segment list must be set before the stores are defined, and both are done before
			// any parsing.
			InitSegmentConfig();
			InitSegmentStores();
		}
		
		public override int GetMaxDepth()
		{
			return 7;
		}
		
		/// <summary> Sets the default delimiters.
		/// 
		/// </summary>
		/// <param name="delims">Delimiter storage location, output.
		/// </param>
		public override void  SetDefaultDelimiters(DelimiterSet delims)
		{
			// The release character is '\0', so with these defaults escaping a value that holds
			// any delimiter raises error 1099.
			delims.SetElementSeparator('*');
			delims.SetSegmentTerminator('~');
			delims.SetSubElementSeparator('>');
			delims.SetRepetitionSeparator('^');
			delims.SetReleaseCharacter('\0');
		}
		
		public override void  ResetState()
		{
			base.ResetState();
			m_ISAordEn.Reset();
		}
		
		public override System.String GetVersionCode(Segment3 node)
		{
			// Field 3 holds the version, field 1 the functional code and field 0 the tag, all
			// counted from zero.
			return node.GetFieldValue(3);
		}
		public override System.String GetEmptyValue(Segment3 node)
		{
			return "";
		}
		public override System.String GetFunctionalCode(Segment3 node)
		{
			return node.GetFieldValue(1);
		}
		public override System.String GetSegmentTag(Segment3 node)
		{
			return node.GetFieldValue(0);
		}
		public override void  ValidateDxsSegment(Segment3 DXSNode)
		{
			System.String element;
			
			//****Check Mandatory Values
			if (("DXS".Equals(DXSNode.GetCachedValue())))
			{
				// Only a segment tagged DXS is checked. It needs at least six fields, because
				// fields 1 and 5 are read below.
				if (DXSNode.GetFieldCount() < 6)
				{
					throw new PgpException(1102, "Invalid segment: Missing elements in DXS or DXS too short.");
				}
				
				System.String val;
				SimpleElement ordEl;
				for (int i = 0; i < DXSNode.GetFieldCount(); i++)
				{
					CompositeElement member = DXSNode.GetField(i);
					ordEl = (SimpleElement) member.GetSchemaElement();
					// The length limit is checked only for fields that carry a simple-element
					// definition.
					if (ordEl != null)
					{
						val = member.GetCurrentSeparator();
						if (val.Length > ordEl.GetMaxLength())
						{
							System.String message = "Value for field " + ((FieldDefinitionBase) ordEl).GetValue() + " has length (" + val.Length + ") outside of range [" + ordEl.Reset() + "," + ordEl.GetMaxLength() + "].";
							throw new PgpException(1099, message);
						}
					}
				}
				
				
				//checking value DXS02
				element = DXSNode.GetField(1).GetCurrentSeparator();
				// Only the exact value "DX" is accepted; the comparison is case-sensitive.
				if (!element.Equals("DX"))
				{
					throw new PgpException(1106, "DXS02 should be 'DX'.");
				}

                //Checking value DXS06
				element = DXSNode.GetField(5).GetCurrentSeparator();
				// The test indicator must be exactly "P" or "T".
				if (!element.Equals("P") && !element.Equals("T"))
				{
					throw new PgpException(1107, "DXS06 should be 'P' or 'T'.");
				}

			}
		}
		public override bool IsSupportedVersion()
		{
			System.String an = Ry();
			
			// An empty version string counts as unsupported instead of being parsed.
			if (Hl7Utilities.IsNullOrEmpty(an))
			{
				return false;
			}
			// Supported means the numeric version is 402 or higher. Example: "401" gives false and
			// "402" gives true.
			return Hl7Utilities.ParseInt(an) >= 402;
		}
		/// <summary> Parses the DXS segment of an interchange.
		/// 
		/// </summary>
		/// <param name="source">The input source.
		/// </param>
		/// <param name="nsDocument">The text of the DXS segment.
		/// </param>
		/// <returns> The parsed DXS segment.
		/// </returns>
		public override Segment3 ParseSegment(EdiInputSource source, System.String nsDocument)
		{
			// The text must start with "DXS"; it must also be at least 4 characters long, or the
			// read of index 3 throws.
			if (!nsDocument.StartsWith("DXS", System.StringComparison.Ordinal))
			{
				throw new PgpException(ErrorAndCharCodes.ErrorSegmentNotFound, "Did not find DXS segment");
			}
			// The character after the tag is the element separator, and the last character is the
			// terminator. Example: "DXS*...~" gives '*' and '~'.
			char comp = nsDocument[3]; //element separator.
			DelimiterSet alignDelims = new DelimiterSet();
			char comp1 = nsDocument[nsDocument.Length - 1];
			
			alignDelims.CopyFrom(GetDelimiters());
			alignDelims.SetElementSeparator(comp); //element separator.
			alignDelims.SetSegmentTerminator(comp1); //segment terminator.
			// Sub-element and repetition separators are cleared, so the DXS text is split on
			// element separators only.
			alignDelims.SetSubElementSeparator('\0');
			alignDelims.SetRepetitionSeparator('\0');
			
			LoopDefinition align = GetSegmentDefinition("DXS");
			
			// The parser is reset before the new delimiters and layout are applied, so nothing
			// from an earlier interchange is reused.
			m_ISAordEn.ResetState();
			m_ISAordEn.SetDelimiters(alignDelims);
			m_ISAordEn.SetLoopDefinition(align);
			m_ISAordEn.ProcessText(source, nsDocument);
			
			// Flushing closes the final segment so GetLastSegment returns it.
			m_ISAordEn.Flush();
			Segment3 iss = m_ISAordEn.GetLastSegment();
			
			if (iss.GetFieldCount() >= 3)
			{
				System.String nstrUNAorUNB = iss.GetField(2).GetCurrentSeparator();
				// A trailing "UCS" is removed, then one trailing "0". Example: "4010UCS" becomes
				// "4010", then "401".
				if (nstrUNAorUNB.EndsWith("UCS",System.StringComparison.Ordinal))
				{
					nstrUNAorUNB = StringHelper.Substring(nstrUNAorUNB, 0, nstrUNAorUNB.Length - 3);                    
					if (nstrUNAorUNB.EndsWith("0",System.StringComparison.Ordinal))
					{
						nstrUNAorUNB = StringHelper.Substring(nstrUNAorUNB, 0, nstrUNAorUNB.Length - 1);
					}
					SetMessageType(nstrUNAorUNB);
				}
			}
			
			// The delimiters found in the DXS text are stored for the rest of the interchange.
			Ay(alignDelims);
			
			return iss;
		}
		
		public override LoopDefinition GetSegmentDefinition(System.String nsSegID)
		{
			// Only "DXS" and "DXE" are known; any other tag, including null, returns null.
			if ("DXS".Equals(nsSegID))
			{
				return m_documentBeginStore;
			}
			else if ("DXE".Equals(nsSegID))
			{
				return m_documentEndStore;
			}
			else
				return null;
		}
		
		public override System.String GetSegmentPrefix()
		{
			return "";
		}
		public override void  AssignDefinition(Segment3 IntNode)
		{
			IntNode.Initialize(GetSegmentDefinition("DXS"));
		}
		
		public override void  OnSegmentComplete(Segment3 k)
		{
		}
		
		public override void  SwapElements(Segment3 mT, Segment3 EDInode, int stN)
		{
			// The base swap runs first; then fields 0 and 1 of the target are exchanged.
			base.SwapElements(mT, EDInode, stN);
			// exchange the first two elements
			System.String temp = EDInode.GetFieldValue(0);
			EDInode.SetFieldText(0, EDInode.GetFieldValue(1));
			EDInode.SetFieldText(1, temp);
		}
		public override void  InitializeHeader(TransactionSet2 ord, System.String ngtStr, Segment3 gn)
		{
			if (ord != null)
			{
				// With a transaction set, the header takes the definition of its first child.
				// Without one, only the tag "ST" is set.
				gn.Initialize(ord.GetChildAsSegment(0));
			}
			else
			{
				gn.SetCachedValue("ST");
			}
			//then insert the first element - message type
			gn.SetFieldText(0, ngtStr);
		}
		
		public override void  ValidateControlNumber(Segment3 k)
		{
			//Validate control numbers
			if (IsInterchangeHeader(k.GetCachedValue()))
			{
				// One segment kind keeps its control number in field 3 and the other in field 1;
				// other segments are not checked.
				if (!k.HasValue(3))
				{
					throw Hl7Utilities.MissingFieldValueError(k.GetValue(), "Control Number");
				}
			}
			else if (IsTransactionHeader(k.GetCachedValue()))
			{
				if (!k.HasValue(1))
				{
					throw Hl7Utilities.MissingFieldValueError(k.GetValue(), "Control Number");
				}
			}
		}
		
		/// <summary> Defines the fields of an envelope segment.
		/// 
		/// </summary>
		/// <param name="sSegName">name of the segment.
		/// </param>
		/// <param name="unodis">segment definition to fill.</param>
		private void  DefineSegment(System.String sSegName, LoopDefinition unodis)
		{
			unodis.SetLabel(sSegName);
			unodis.SetTag(sSegName);
			
			// AddField arguments are name, type code, minimum length, maximum length, optional
			// flag and description.
			if (Hl7Utilities.EqualsNullSafe(sSegName, "DXS"))
			{
				//Fields
				AddField(unodis, "DXS01", 3, 1, 10, false, "Communications ID");
				AddField(unodis, "DXS02", 1, 2, 2, false, "Functional Identifier Code");
				AddField(unodis, "DXS03", 3, 1, 12, false, "Version/Release/Industry Identifier Code");
				AddField(unodis, "DXS04", 0, 1, 5, false, "Transmission Control Number");
				AddField(unodis, "DXS05", 3, 1, 10, true, "Communications ID");
				AddField(unodis, "DXS06", 1, 1, 1, true, "Test Indicator"); // optional
			}
			else if (Hl7Utilities.EqualsNullSafe(sSegName, "DXE"))
			{
				//Fields
				AddField(unodis, "DXE01", 4, 1, 5, false, "Transmission Control Number");
				AddField(unodis, "DXE02", 4, 1, 6, false, "Number of Transaction Sets Included");
			}
		}
		
		private void  AddField(LoopDefinition dxp, System.String dgf, int l, int lf, int p, bool dg, System.String gf)
		{
			dxp.CreateField(dgf, l, lf, p, dg, gf);
		}
		
		/// <summary> A one time initialization, sets the valid segments in the interchange.
		/// </summary>
		private void  InitSegmentConfig()
		{
			// The slots hold "DXS", "", "ST", "SE", "", "DXE"; the empty strings fill positions
			// this envelope does not use.
			envelopeTags = new System.String[]{"DXS", "", "ST", "SE", "", "DXE"};
		}
		
		/// <summary> Clears and defines the DXS and DXE segment stores.
		/// 
		/// </summary>
		private void  InitSegmentStores()
		{
			//Clear the field stores.
			m_documentBeginStore.Reset();
			m_documentEndStore.Reset();
			
			
			DefineSegment("DXS", m_documentBeginStore);
			DefineSegment("DXE", m_documentEndStore);
		}
	}
}
