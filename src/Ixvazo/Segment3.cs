namespace Ixvazo {
	internal sealed class Segment3 : ElementLookup
	{
		public Segment3()
		{
			definition = null;
			position = 0;
			startPosition = 0;
			startOffset = 0;
			context = null;
		}

		/// <summary>
		/// GetStartPosition and GetStartOffset return start and end when they are asked for field 0
		/// or when the segment has no fields.
		/// </summary>
		public Segment3(int start, int end)
			: this()
		{
			startPosition = start;
			startOffset = end;
		}

		/// <summary>
		/// Prepares the instance for another schema: the tag comes from the schema's GetTag, or is
		/// null without a schema. The modified flag and the start position and offset are not
		/// reset.
		/// </summary>
		public void Initialize(LoopDefinition schema)
		{
			definition = schema;
			position = 0;
			if (definition != null)
				cachedValue = definition.GetTag();
			else
				cachedValue = null;
			fields.Clear();
			pendingValue = null;
			context = null;
		}

		public ObjectList GetElementList()
		{
			return fields;
		}

		public int GetPosition()
		{
			return position;
		}

		public void SetPosition(int id)
		{
			position = id;
		}

		public LoopDefinition GetSchema()
		{
			return definition;
		}

		/// <summary>
		/// Binds each existing field i to schema entry i and stops at whichever ends first, the
		/// fields or the schema's GetKind count. Fields past that point keep whatever schema
		/// element they had. A null schema clears the definition but leaves the fields unchanged.
		/// </summary>
		public void ApplySchema(LoopDefinition schema)
		{
			definition = schema;
			if (definition == null)
				return;
			int len = GetFieldCount();
			if (len > 0)
			{
				for (int i = 0; i < len; i++)
				{
					if (i >= definition.GetKind())
						break;
					GetField(i).SetSchemaElement(definition.GetSegment(i));
				}
			}
		}

		/// <summary>
		/// Returns the parent's label only when the parent's kind is 2, and an empty string in
		/// every other case.
		/// </summary>
		public string GetCompositeValue()
		{
			if (definition == null)
				return "";
			SchemaNode e = definition.GetParent();
			if (e != null && e.GetKind() == 2)
				return e.GetLabel();
			return "";
		}

		/// <summary>
		/// The schema label takes precedence over the cached tag; error messages and ToString use
		/// this value.
		/// </summary>
		public string GetValue()
		{
			if (definition != null)
				return definition.GetLabel();
			return GetCachedValue();
		}

		public string GetCachedValue()
		{
			return cachedValue;
		}

		public void SetCachedValue(string schemaId)
		{
			cachedValue = schemaId;
		}

		public string GetPendingValue()
		{
			return pendingValue;
		}

		public void SetPendingValue(string tag)
		{
			pendingValue = tag;
		}

		public PgpException GetContext()
		{
			return context;
		}

		public void SetContext(PgpException methods)
		{
			context = methods;
		}

		public bool IsModified()
		{
			return modified;
		}

		public void SetModified(bool b)
		{
			modified = b;
		}

		/// <summary>
		/// The tag is compared case-insensitively with both the repetition value and the data
		/// value; the first field that matches either one is returned, or null if none does.
		/// </summary>
		public CompositeElement FindField(string tag)
		{
			for (int i = 0; i < fields.GetCount(); i++)
			{
				CompositeElement e = (CompositeElement)fields.Get(i);
				if (Hl7Utilities.EqualsIgnoreCase(tag, e.GetRepetitionValue()) || Hl7Utilities.EqualsIgnoreCase(tag, e.GetDataValue()))
					return e;
			}
			return null;
		}

		public CompositeElement GetField(int index)
		{
			return (CompositeElement)fields.Get(index);
		}

		public int GetFieldCount()
		{
			return fields.GetCount();
		}

		/// <summary>
		/// Walks back from the end, dropping trailing fields that are null or that are optional
		/// with no non-empty repetitions, and stops at the first required or filled field. For
		/// example, [required, optional empty, optional empty] gives 1.
		/// </summary>
		public int CountTrimmedFields()
		{
			int len = GetFieldCount();
			for (; len > 0; len--)
			{
				CompositeElement segment = GetField(len - 1);
				if (segment != null && !segment.IsOptionalField())
					break;
				if (segment != null && segment.CountNonEmptyRepetitions() > 0)
					break;
			}
			return len;
		}

		public CompositeElement GetLastField()
		{
			if (fields.GetCount() > 0)
				return (CompositeElement)fields.Get(fields.GetCount() - 1);
			return null;
		}

		/// <summary>
		/// An index out of range gives false here, while GetFieldValue throws for the same index.
		/// </summary>
		public bool HasValue(int i)
		{
			if (i < 0 || i >= GetFieldCount())
				return false;
			return !Hl7Utilities.IsNullOrEmpty(GetField(i).GetCurrentSeparator());
		}

		public string GetFieldValue(int i)
		{
			if (i < 0 || i >= GetFieldCount())
				throw Hl7Utilities.MissingElementError(this.GetValue(), i);
			return GetField(i).GetCurrentSeparator();
		}

		public void SetIntValue(int f, int val_)
		{
			SetFieldText(f, val_.ToString());
		}

		/// <summary>
		/// Creates the field and any gaps before it if needed. Plain text is stored only in a
		/// non-composite field; a composite field throws instead.
		/// </summary>
		public void SetFieldText(int f, string val_)
		{
			CompositeElement segment = GetOrCreateField(f);
			if (segment == null)
				throw Hl7Utilities.MissingElementError(this.GetValue(), f);
			if (!segment.IsComposite())
				segment.SetCurrentSeparator(val_);
			else
				throw Hl7Utilities.CompositeElementError(this.GetValue(), f);
		}

		public void SetFieldTextByName(string tag, string val_)
		{
			// IndexOfTag reads the schema directly, so a schema must be set before any ByName
			// setter is called.
			int i = IndexOfTag(tag);
			SetFieldText(i, val_);
		}

		public string GetComponentValue(int i, int j)
		{
			if (i < 0 || i >= GetFieldCount())
				throw Hl7Utilities.MissingElementError(this.GetValue(), i);
			return GetField(i).GetComponentValue(j);
		}

		public void SetComponentValue(int i, int j, string val_)
		{
			CompositeElement node = GetOrCreateField(i);
			if (node != null)
			{
				// The non-composite check runs only when the field has a schema element, so a
				// field created without a schema accepts component writes.
				if (node.GetSchemaElement() != null && !node.IsComposite())
					throw Hl7Utilities.NonCompositeElementError(this.GetValue(), i);
				node.SetComponentValue(j, val_);
			}
			else
				throw Hl7Utilities.MissingElementError(this.GetValue(), i);
		}

		public void SetComponentValueByName(string tag, string j, string val_)
		{
			int i = IndexOfTag(tag);
			CompositeElement node = GetOrCreateField(i);
			if (node != null)
				node.SetComponentValueByName(j, val_);
			else
				throw Hl7Utilities.MissingElementError(this.GetValue(), i);
		}

		public string GetComponentText(int i, int j, int k)
		{
			if (i < 0 || i >= GetFieldCount())
				throw Hl7Utilities.MissingElementError(this.GetValue(), i);
			return GetField(i).GetComponentData(j, k);
		}

		public void SetComponentText(int i, int j, int k, string val_)
		{
			CompositeElement node = GetOrCreateField(i);
			if (node != null)
			{
				if (node.GetSchemaElement() != null && !node.IsComposite())
					throw Hl7Utilities.NonCompositeElementError(this.GetValue(), i);
				node.SetComponentData(j, k, val_);
			}
			else
				throw Hl7Utilities.MissingElementError(this.GetValue(), i);
		}

		public void SetComponentTextByName(string tag, string j, string k, string val_)
		{
			int i = IndexOfTag(tag);
			CompositeElement node = GetOrCreateField(i);
			if (node != null)
				node.SetComponentDataByName(j, k, val_);
			else
				throw Hl7Utilities.MissingElementError(this.GetValue(), i);
		}

		/// <summary>
		/// i is a 1-based field number: field i starts where field i-1 ends. A number past the last
		/// field is clamped to the last field. For example, with 3 fields, GetStartPosition(5)
		/// returns field 3's segment number.
		/// </summary>
		public int GetStartPosition(int i)
		{
			if (i == 0 || fields.GetCount() == 0)
				return startPosition;
			i--;
			if (fields.GetCount() <= i)
				return ((CompositeElement)fields.Get(fields.GetCount() - 1)).GetSegmentNumber();
			return ((CompositeElement)fields.Get(i)).GetSegmentNumber();
		}

		/// <summary>
		/// Works like GetStartPosition, but past the last field it adds the length of the last
		/// field's text, pointing just after it. For example, a last field at offset 40 holding
		/// "ABC" gives 43.
		/// </summary>
		public int GetStartOffset(int count)
		{
			if (count == 0 || fields.GetCount() == 0)
				return startOffset;
			count--;
			if (fields.GetCount() <= count)
				return ((CompositeElement)fields.Get(fields.GetCount() - 1)).GetFieldNumber() + GetLastField().GetCurrentSeparator().Length;
			return ((CompositeElement)fields.Get(count)).GetFieldNumber();
		}

		public FieldDefinitionBase GetElementDefinition(int index)
		{
			if (definition == null)
				return null;
			return definition.GetSegment(index);
		}

		public void AddField(CompositeElement segment)
		{
			// An unnamed field is named from the cached tag plus its 1-based position after the
			// append, padded by AppendPaddedNumber.
			if (Hl7Utilities.IsNullOrEmpty(segment.GetRepetitionValue()))
				segment.SetName(Hl7Utilities.AppendPaddedNumber(GetCachedValue(), GetFieldCount() + 1));
			fields.Add(segment);
		}

		public void AddComponent(Component2 comp)
		{
			// Does nothing when there are no fields.
			if (fields.GetCount() > 0)
				((CompositeElement)fields.Get(fields.GetCount() - 1)).AddComponent(comp);
		}

		/// <summary>
		/// Adds comp as a child of the last component in the last field's current components. If
		/// any of these is missing, the call does nothing.
		/// </summary>
		public void AddComponentToLastField(Component2 comp)
		{
			if (fields.GetCount() > 0)
			{
				CompositeElement segment = (CompositeElement)fields.Get(fields.GetCount() - 1);
				ComponentList repeats = segment.GetCurrentComponents();
				if (repeats != null)
				{
					if (repeats.GetCount() > 0)
						repeats.GetAt(repeats.GetCount() - 1).AddChild(comp);
				}
			}
		}

		public void TrimLastField()
		{
			// Starts a new repetition on the last field; does nothing when there are no fields.
			if (fields.GetCount() > 0)
				((CompositeElement)fields.Get(fields.GetCount() - 1)).AddRepetition();
		}

		/// <summary>
		/// Writes the last field to text and stores that text as its current value, so HasValue and
		/// GetFieldValue see the written form.
		/// </summary>
		public void SerializeLastField(DelimiterSet delims)
		{
			if (fields.GetCount() > 0)
			{
				CompositeElement o = (CompositeElement)fields.Get(fields.GetCount() - 1);

				System.Text.StringBuilder builder = new System.Text.StringBuilder();
				o.WriteTo(delims, true, builder);
				o.SetCurrentSeparator(builder.ToString());
			}
		}

		/// <summary>
		/// Does for the last component of the last field what SerializeLastField does for the whole
		/// field.
		/// </summary>
		public void SerializeLastComponent(DelimiterSet delims)
		{
			if (fields.GetCount() > 0)
			{
				CompositeElement o = (CompositeElement)fields.Get(fields.GetCount() - 1);

				ComponentList repeats = o.GetCurrentComponents();
				if (repeats != null)
				{
					if (repeats.GetCount() > 0)
					{
						var comp = repeats.GetAt(repeats.GetCount() - 1);
						System.Text.StringBuilder builder = new System.Text.StringBuilder();
						comp.WriteTo(delims, true, builder);
						comp.SetValue(builder.ToString());
					}
				}
			}
		}

		/// <summary>
		/// WriteSegment leaves each field on its last written repetition; this sets every field
		/// back to repetition 0.
		/// </summary>
		public void ResetFields()
		{
			for (int i = 0; i < GetFieldCount(); i++)
				GetField(i).SetRepetitionIndex(0);
		}

		public void EnsureField(int i)
		{
			CompositeElement node = GetOrCreateField(i);
			if (node == null)
				throw Hl7Utilities.MissingElementError(this.GetValue(), i);
		}

		/// <summary>
		/// Only the first field whose name matches case-insensitively decides the result: true when
		/// it is not empty. If no field matches, the result is false.
		/// </summary>
		public override bool uz(string tag)
		{
			for (int i = 0; i < fields.GetCount(); i++)
			{
				CompositeElement e = (CompositeElement)fields.Get(i);
				if (Hl7Utilities.EqualsIgnoreCase(tag, e.GetNameOrDefault()))
					return !e.IsEmptyValue();
			}
			return false;
		}

		public override string ToString()
		{
			return this.GetValue();
		}

		/// <summary>
		/// Writes the tag and then the fields starting at index count. With skipTag true it writes
		/// every field and every repetition; with false it drops trailing empty optional fields and
		/// writes only non-empty repetitions.
		/// </summary>
		public void WriteSegment(DelimiterSet delims, int count, bool skipTag, System.Text.StringBuilder builder)
		{
			builder.Append(GetCachedValue());
			int numRepeats;
			numRepeats = skipTag ? GetFieldCount() : CountTrimmedFields();
			for (int i = count; i < numRepeats; i++)
			{
				// The first field written is preceded by the decimal mark when that character is
				// non-zero; every other field, and the first one when the mark is zero, gets the
				// element separator if that is non-zero.
				if (i == count && delims.GetDecimalMark() != '\0')
					builder.Append(delims.GetDecimalMark());
				else if (delims.GetElementSeparator() != '\0')
					builder.Append(delims.GetElementSeparator());
				CompositeElement segment = GetField(i);
				if (segment != null && i == count && count > 0)
				{
					// The first field written after a skipped header field holds the encoding
					// characters themselves, so it is written as it is.
					builder.Append(segment.GetCurrentSeparator());
				}
				else if (segment != null)
				{
					// When the count is zero, the field is still written once at its current
					// repetition index.
					int numElements = skipTag ? segment.GetRepeatCount() : segment.CountNonEmptyRepetitions();
					if (numElements > 0)
					{
						for (int j = 0; j < numElements; j++)
						{
							segment.SetRepetitionIndex(j);
							segment.WriteTo(delims, skipTag, builder);
							// The separator goes only between repetitions, so three repetitions A,
							// B, C give A~B~C when '~' is the repetition separator.
							if (j < numElements - 1)
								builder.Append(delims.GetRepetitionSeparator());
						}
					}
					else
						segment.WriteTo(delims, skipTag, builder);
				}
			}
			char term = delims.GetSegmentTerminator();
			if (term != '\0')
				builder.Append(term);
		}

		/// <summary>
		/// Validates each field by its 1-based number. When flagTrailingDelims is false, an empty
		/// optional last field is reported with code 14. Afterwards only the first schema entry
		/// past the last field is checked: with 5 entries and 3 fields, entry index 3 is checked,
		/// reported as field 4.
		/// </summary>
		public void ValidateSegment(ILogEntryWriter obs, bool flagTrailingDelims)
		{
			if (definition == null || obs == null)
				return;
			var numSegments = GetFieldCount();
			for (int i = 0; i < numSegments; i++)
			{
				CompositeElement segment = GetField(i);
				segment.ValidateRepetitions(this, i + 1, obs);
				if (!flagTrailingDelims && i + 1 == numSegments)
				{
					if (segment.IsEmptyValue() && segment.IsOptionalField())
					{
						System.String msg = "Segment has trailing delimiter.";
						obs.Report(14, msg, GetPosition(), GetCachedValue(), "000", "8", "6", numSegments, GetStartPosition(numSegments), GetStartOffset(numSegments));
					}
				}
			}
			if (definition.GetKind() > GetFieldCount())
			{
				FieldDefinitionBase e = definition.GetSegment(GetFieldCount());
				if (!e.IsOptional())
				{
					var m = "Data Element " + e.GetValue() + " is required, but it's missing.";
					obs.Report(10, m, GetPosition(), GetCachedValue(), "000", "8", "1", GetFieldCount() + 1, GetStartPosition(GetFieldCount() + 1), GetStartOffset(GetFieldCount() + 1));
				}
			}
		}

		/// <summary>
		/// Uses the given schema instead of the stored one. Besides the first missing required
		/// entry, it reports each field beyond the schema's count with code 14, one report per
		/// extra field.
		/// </summary>
		public void ValidateAgainstSchema(LoopDefinition schema, ILogEntryWriter obs)
		{
			if (schema == null || obs == null)
				return;
			var jlen = GetFieldCount();
			for (int i = 0; i < jlen; i++)
				GetField(i).ValidateSchemaRepetitions(schema.GetSegment(i), i + 1, this, obs);
			var l2 = schema.GetKind();
			if (l2 > jlen)
			{
				FieldDefinitionBase e = schema.GetSegment(jlen);
				if (!e.IsOptional())
				{
					var m = "Data Element " + e.GetValue() + " is required, but it's missing.";
					obs.Report(10, m, GetPosition(), GetCachedValue(), "000", "8", "1", GetFieldCount() + 1, GetStartPosition(GetFieldCount() + 1), GetStartOffset(GetFieldCount() + 1));
				}
			}
			else if (l2 < jlen)
			{
				for (int i = l2; i < jlen; i++)
				{
					CompositeElement segment = GetField(i);
					System.String m = "Element " + segment.GetRepetitionValue() + " is not defined in the schema, but is present.";

					obs.Report(14, m, GetPosition(), GetCachedValue(), "000", "8", "13", i + 1, GetStartPosition(i + 1), GetStartOffset(i + 1));
				}
			}
		}

		public void ValidateStructure(ILogEntryWriter obs)
		{
			if (definition == null || obs == null)
				return;
			// Hands the whole segment to the schema together with the segment's own start position
			// and offset, then runs each field's repetition check with its 1-based number.
			definition.Validate(this, GetPosition(), GetCachedValue(), 0, startPosition, startOffset, obs);
			var numSegments = GetFieldCount();
			for (int i = 0; i < numSegments; i++)
				GetField(i).ApplyRepetitions(GetPosition(), GetCachedValue(), i + 1, obs);
		}

		/// <summary>
		/// Pairs repetition j with schema child j. A nested composite recurses with j+1 as its
		/// index; a simple child is checked with elIndex as the field and j+1 as the component. A
		/// repetition with no matching child is reported with code 0.
		/// </summary>
		public static void ValidateComposite(Segment3 t, ILogEntryWriter obs, SchemaGroup el, int elIndex, ComponentList reps)
		{
			if (el == null || obs == null || reps == null || !el.IsComposite())
				return;
			Component2 comp2 = null;
			// An optional composite is skipped when it has no repetitions or when its first
			// component reports true for IsEmpty. Otherwise every component is checked.
			if (el.IsOptional())
			{
				if (reps.GetCount() <= 0)
					return;
				comp2 = reps.GetAt(0);
				if (comp2.IsEmpty())
					return;
			}
			for (int j = 0; j < reps.GetCount(); j++)
			{
				comp2 = reps.GetAt(j);
				var comp = el.GetChild(j);
				if (comp != null)
				{
					if (comp.IsComposite())
						ValidateComposite(t, obs, (SchemaGroup)comp, j + 1, (ComponentList)comp2);
					else
						ValidateSimpleElement(t, obs, (SimpleElement)comp, comp2.GetValue(), elIndex, j + 1);
				}
				else
				{
					System.String msg = "Component at " + j + " is not required, but is present.";
					obs.Report(0, msg, t.GetPosition(), t.GetCachedValue(), "000", "8", "13", elIndex, t.GetStartPosition(elIndex), t.GetStartOffset(elIndex));
				}
			}
			int numComponents = el.GetChildCount();
			// As in ValidateSegment, only the first absent child is checked for being required.
			if (numComponents > reps.GetCount())
			{
				FieldDefinitionBase missing = el.GetChild(reps.GetCount());
				if (!missing.IsOptional())
				{
					var m = "Component " + missing.GetValue() + " is required, but it's missing.";
					obs.Report(13, m, t.GetPosition(), t.GetCachedValue(), "000", "8", "1", elIndex, t.GetStartPosition(elIndex), t.GetStartOffset(elIndex));
				}
			}
		}

		/// <summary>
		/// Runs up to three checks: length against the bounds from el.Reset() and GetMaxLength,
		/// enumeration membership, and a format check. The format check runs only when the
		/// segment's modified flag is set, the value is non-empty and GetMaxOccurs is above 3.
		/// </summary>
		public static void ValidateSimpleElement(Segment3 t, ILogEntryWriter obs, SimpleElement el, System.String val_, int i, int j)
		{
			if (obs == null || el == null)
				return;
			System.String msg;
			if (!IsLengthValid(val_, el.Reset(), el.GetMaxLength(), el.IsOptional()))
			{
				msg = "Value for field " + ((FieldDefinitionBase)el).GetValue() + " has length (" + (val_ == null ? 0 : val_.Length) + ") outside of range [" + el.Reset() + "," + el.GetMaxLength() + "].";
				// Code 4 marks a value that is too short and 5 one that is too long. A null value
				// counts as length zero and too short, because IsLengthValid passes null only for
				// an optional field.
				char c = (val_ == null || val_.Length < el.Reset()) ? '4' : '5';
				obs.Report(11, msg, t.GetPosition(), t.GetCachedValue(), "000", "8", c.ToString(), i, t.GetStartPosition(i), t.GetStartOffset(i));
			}
			if (!el.ContainsValue(val_))
			{
				msg = "Value for field " + ((FieldDefinitionBase)el).GetValue() + " has value (" + val_ + ") not included in enumeration.";
				obs.Report(12, msg, t.GetPosition(), t.GetCachedValue(), "000", "8", "7", i, t.GetStartPosition(i), t.GetStartOffset(i));
			}
			if (t.IsModified() && val_ != null && val_.Length > 0 && el.GetMaxOccurs() > 3)
			{
				var numtype = el.GetMaxOccurs();
				switch (numtype)
				{
					case 7:
					case 4:
						// A leading minus is skipped. Under case 4 any dot is reported. Under case
						// 7 the digits before and after the first dot must both be all digits, so
						// "12.50" passes and "1.2.3" is reported.
						int start = val_[0] == '-' ? 1 : 0;
						int dotIndex = val_.IndexOf('.');
						if (!((dotIndex >= 0 || Hl7Utilities.IsAllDigits(val_.Substring(start))) && (dotIndex < 0 || (el.GetMaxOccurs() != 4 && Hl7Utilities.IsAllDigits(val_.Substring(start, dotIndex - start)) && Hl7Utilities.IsAllDigits(val_.Substring(dotIndex + 1))))))
						{
							msg = "Value for field " + ((FieldDefinitionBase)el).GetValue() + " is an invalid  decimal numeric.";
							obs.Report(12, msg, t.GetPosition(), t.GetCachedValue(), "000", "8", "10", i, t.GetStartPosition(i), t.GetStartOffset(i));
						}
						break;
					case 5:
						// Only 6 or 8 characters can pass, parsed as yyMMdd or yyyyMMdd; any other
						// length is reported.
						if (val_.Length == 6 || val_.Length == 8)
						{
							System.String format = (val_.Length == 6) ? "yyMMdd" : "yyyyMMdd";
							if (Hl7Utilities.IsValidDateFormat(val_, format))
								break;
						}
						msg = "Value for field " + ((FieldDefinitionBase)el).GetValue() + " is an invalid date.";
						obs.Report(12, msg, t.GetPosition(), t.GetCachedValue(), "000", "8", "8", i, t.GetStartPosition(i), t.GetStartOffset(i));
						break;
					case 6:
						// Needs 4, 6, 7 or 8 digits, with hours at most 23 and minutes at most 59;
						// nothing after the first four digits is checked, so "2360" is reported
						// and "235999" passes.
						if ((val_.Length == 4 || val_.Length == 6 || val_.Length == 7 || val_.Length == 8) && Hl7Utilities.IsAllDigits(val_))
						{
							if (Hl7Utilities.ParseInt(val_.Substring(0, 2)) <= 23 && Hl7Utilities.ParseInt(val_.Substring(2, 2)) <= 59)
								break;
						}
						msg = "Value for field " + ((FieldDefinitionBase)el).GetValue() + " is an invalid time.";
						obs.Report(12, msg, t.GetPosition(), t.GetCachedValue(), "000", "8", "9", i, t.GetStartPosition(i), t.GetStartOffset(i));
						break;
				}
			}
		}

		/// <summary>
		/// A null value is valid only when the field is optional, and so is an empty one. When maxl
		/// is 0 or less there is no upper bound. For example, with bounds 2 and 5, "abcdef" fails.
		/// </summary>
		private static bool IsLengthValid(System.String val_, int minl, int maxl, bool optional)
		{
			if (val_ == null)
				return optional;
			var length = val_.Length;
			if (length <= 0 & optional)
				return true;
			if (length < minl)
				return false;
			if (maxl > 0 && length > maxl)
				return false;
			return true;
		}

		/// <summary>
		/// A linear search over the schema entries; it returns -1 when no entry's value equals tag.
		/// </summary>
		private int IndexOfTag(string tag)
		{
			for (int i = 0; i < definition.GetKind(); i++)
				if (Hl7Utilities.EqualsNullSafe(definition.GetSegment(i).GetValue(), tag))
					return i;
			return -1;
		}

		/// <summary>
		/// Returns the existing field, or creates one. A null slot inside the list is replaced in
		/// place. An index past the end pads with new schema-bound fields, so with 2 fields, i = 4
		/// adds fields 2 and 3 and then the new field 4, giving 5 in all.
		/// </summary>
		private CompositeElement GetOrCreateField(int i)
		{
			int e = fields.GetCount();
			CompositeElement segment = null;
			if (i < e)
				segment = (CompositeElement)fields.Get(i);
			if (segment == null)
			{
				var segment2 = new CompositeElement();
				ApplyDefinition(i, segment2);
				if (i < e)
					fields.Set(segment2, i);
				else if (i >= e)
				{
					for (int j = e; j < i; j++)
					{
						var segment3 = new CompositeElement();
						ApplyDefinition(j, segment3);
						fields.Add(segment3);
					}
					fields.Add(segment2);
				}
				segment = (CompositeElement)fields.Get(i);
			}
			return segment;
		}

		private void ApplyDefinition(int i, CompositeElement segment)
		{
			// Without a schema the new field stays unbound, which is why the component setters
			// skip their non-composite check for it.
			if (definition != null)
			{
				FieldDefinitionBase elem = definition.GetSegment(i);
				segment.SetSchema(elem);
			}
		}
		private LoopDefinition definition;
		private int position;
		/// <summary>
		/// Written first by WriteSegment and passed to every report as the segment identifier.
		/// </summary>
		private string cachedValue;
		private string pendingValue;
		private PgpException context;
		/// <summary>
		/// Gates the numeric, date and time format checks in ValidateSimpleElement.
		/// </summary>
		private bool modified;
		private int startPosition;
		private int startOffset;
		/// <summary>
		/// Holds CompositeElement objects, and every read casts back to that type.
		/// </summary>
		private ObjectList fields = new ObjectList();
	}
}
