/*
 * Converts a parsed SEF file into runtime schema trees. Each transaction set becomes a
 * TransactionSet2 whose children are loops and segments. Each segment's field specs become simple
 * elements or composite groups, followed by the segment's validators. The current set, segment and
 * composite are held in fields during the build so that ApplyCodeList can match code-list items
 * against where an element sits. The names table receives every label generated for one set and is
 * cleared when each set starts.
 */
using System.Collections;

namespace Ixvazo
{
	internal sealed class SchemaLoader : AtomBase
	{
		private TransactionSet currentSet;
		private DataElement currentElement;
		private FieldSpec currentComposite;
		private Hashtable names;

		public SchemaLoader()
		{
			names = new Hashtable();
			currentSet = null;
			currentElement = null;
			currentComposite = null;
		}

		/// <summary>
		/// Reads the named file with SefReader, wrapping any IOException in a PgpException before
		/// building.
		/// </summary>
		public TransactionSet2[] LoadFromString(string fileName)
		{
			SefFile file;
			try
			{
				SefReader reader = new SefReader();
				file = reader.ReadFile(fileName);
			}
			catch (System.IO.IOException ioexception)
			{
				throw new PgpException(ioexception);
			}
			return this.BuildSchemas(file);
		}

		public TransactionSet2[] LoadFromStream(ByteStream2 stream)
		{
			SefFile file = null;
			try
			{
				SefReader reader = new SefReader();
				file = reader.ReadStream(stream);
			}
			catch (System.IO.IOException ioexception)
			{
				throw new PgpException(ioexception);
			}
			return this.BuildSchemas(file);
		}

		/// <summary>
		/// Builds one schema per transaction set in the file. A file with no sets throws error 1044
		/// rather than returning an empty array.
		/// </summary>
		public TransactionSet2[] BuildSchemas(SefFile file)
		{
			Hashtable sets = file.GetElements();
			TransactionSet2[] schemas = new TransactionSet2[DictionaryHelper.GetCount(sets)];
			names.Clear();
			int i = 0;
			IEnumerator enumeration = DictionaryHelper.GetKeys(sets);
			while (enumeration.MoveNext())
			{
				string key = (string) enumeration.Current;
				TransactionSet set = (TransactionSet) DictionaryHelper.Get(sets, key);
				schemas[i++] = BuildSchema(set, file);
			}
			if (schemas.Length == 0)
			{
				throw new PgpException(1044, "Error while reading schema file.");
			}
			return schemas;
		}

		private TransactionSet2 BuildSchema(TransactionSet set, SefFile file)
		{
			// names is the table passed to every NextSequenceName call while this set is built;
			// clearing it keeps the previous set's entries out.
			names.Clear();
			// currentSet is read by ApplyCodeList to match code-list items on the set name.
			currentSet = set;
			TransactionSet2 schema = new TransactionSet2();
			schema.SetSpecName(this.FormatName(file.GetFormType()));
			schema.SetDocType(set.GetName());
			schema.SetVersion(file.GetName());
			string label = schema.GetMaxOccurs() + "_" + schema.IsRequired() + "_" + schema.GetMinOccurs();
			schema.SetLabel(label);
			ObjectList elements = set.GetElementList();
			// Entries are either SefGroup loops or DataElement segments; any other entry is
			// skipped.
			for (int i = 0; i < elements.GetCount(); i++)
			{
				object entry = elements.Get(i);
				if (entry is SefGroup)
					schema.AddChild(BuildLoop((SefGroup) entry, file));
				else if (entry is DataElement)
					schema.AddChild(BuildSegment((DataElement) entry, file));
			}
			return schema;
		}

		private SchemaNode BuildLoop(SefGroup group, SefFile file)
		{
			LoopNode loop = new LoopNode();
			// The maximum occurrence comes from the group's index text.
			loop.SetMaxOccurs(group.GetIndexText());
			loop.SetMinOccurs(1);
			ObjectList children = group.GetChildren();
			for (int i = 0; i < children.GetCount(); i++)
			{
				object entry = children.Get(i);
				if (entry is SefGroup)
					loop.AddChild(BuildLoop((SefGroup) entry, file));
				else if (entry is DataElement)
					loop.AddChild(BuildSegment((DataElement) entry, file));
				// The loop copies its minimum occurrence, position and skipped flag from its first
				// child, so a loop whose leading segment is optional becomes optional as a whole.
				if (i == 0)
				{
					SchemaNode first = loop.GetChild(loop.ChildCount() - 1);
					loop.SetMinOccurs(first.GetMinOccurs());
					loop.SetPosition(first.GetPosition());
					loop.SetSkipped(first.IsSkipped());
				}
			}
			loop.SetLabel(Hl7Utilities.NextSequenceName(names, loop.GetTag() + "Loop", true));
			return loop;
		}

		private SchemaNode BuildSegment(DataElement element, SefFile file)
		{
			// currentElement lets ApplyCodeList match on this segment's name and offset.
			currentElement = element;
			LoopDefinition segment = new LoopDefinition();
			// The casts select SchemaItem.GetName, the string name; DataElement.GetName would
			// return the marker character.
			segment.SetTag(((SchemaItem) element).GetName());
			segment.SetLabel(Hl7Utilities.NextSequenceName(names, ((SchemaItem) element).GetName(), false));
			Segment definition = file.FindField(((SchemaItem) element).GetName());
			if (definition == null)
				throw Hl7Utilities.SchemaValidationError("Could not find segment " + ((SchemaItem) element).GetName());
			// Kind and marker decide the minimum (see IsMandatoryOccurrence) and repeat gives the
			// maximum. The position is the base index that ReadSegmentBody assigned.
			segment.SetMinOccurs(IsMandatorySegment(element, definition) ? 1 : 0);
			segment.SetMaxOccurs(element.GetRepeat());
			segment.SetSkipped(IsNotUsed(element));
			segment.SetPosition(((SchemaItem) element).GetIndex());
			// The element's '*' mask number picks which code string of the segment definition
			// supplies per-field delimiter entries, and 0 selects none. For example, a mask of 2
			// parses the second code string.
			ObjectList delimiters = ParseDelimiters(definition.GetCodes(), element.GetLength());
			ObjectList specs = definition.GetElements();
			for (int i = 0; i < specs.GetCount(); i++)
			{
				FieldSpec spec = (FieldSpec) specs.Get(i);
				ElementInfo info = file.FindElementInfo(spec.GetLabel());
				FieldDefinitionBase field;
				// A spec with no element info is treated as a composite reference. Simple elements
				// are named from the segment tag and their 1-based field number.
				if (info == null)
					field = this.BuildComposite(spec, file);
				else
					field = this.BuildSimpleElement(Hl7Utilities.AppendTwoDigitCode(segment.GetTag(), i + 1), info, spec, file);
				// Delimiter entry i applies to field i, overriding the occurrence and length taken
				// from the definition.
				ApplyDelimiters(field, spec, delimiters, i, file);
				segment.AddSegment(field);
			}
			// Each rule function of the segment becomes a validator over fields of this segment's
			// tag.
			ObjectList functions = definition.GetFunctions();
			for (int i = 0; i < functions.GetCount(); i++)
			{
				ElementRule rule = (ElementRule) functions.Get(i);
				ElementRuleValidator validator = this.BuildValidator(rule, file, segment.GetTag());
				segment.AddValidator(validator);
			}
			return segment;
		}

		private void ApplyDelimiters(FieldDefinitionBase field, FieldSpec spec, ObjectList delimiters, int i, SefFile file)
		{
			// Fields beyond the number of delimiter entries keep their defaults.
			if (i >= delimiters.GetCount())
				return;
			Delimiters entry = (Delimiters) delimiters.Get(i);
			// The checks run in order and later ones win, so an entry with open '#' and close 'M'
			// ends with minimum 1. A number of -2 means ParseEntry found none, and the field keeps
			// its own limit.
			if (entry.GetOpen() == '#' || entry.GetOpen() == '-')
				field.SetMinOccurs(0);
			if (entry.GetOpen() == '@')
				field.SetMinOccurs(1);
			if (entry.GetClose() == 'M')
				field.SetMinOccurs(1);
			if (entry.GetClose() == 'C' || entry.GetClose() == 'X')
				field.SetMinOccurs(0);
			// Field kind 1 is handled as a SimpleElement. Any other field is a SchemaGroup, where
			// a positive flags value selects which composite note applies to its components.
			if (field.GetFieldKind() == 1)
			{
				SimpleElement element = (SimpleElement) field;
				if (entry.GetMin() != -2)
					element.SetMinLength(entry.GetMin());
				if (entry.GetMax() != -2)
					element.SetMaxLength(entry.GetMax());
				if (entry.GetOccurrence() != -2)
					element.SetMaxOccurs(entry.GetOccurrence());
			}
			else
			{
				SchemaGroup group = (SchemaGroup) field;
				if (entry.GetFlags() > 0)
					ApplyCompositeDelimiters(group, spec, entry.GetFlags(), file);
			}
		}

		private void ApplyCompositeDelimiters(SchemaGroup group, FieldSpec spec, int index, SefFile file)
		{
			// Components are passed a null spec, which stops the recursion at one level.
			if (spec == null)
				return;
			ElementSet set = file.FindSet(spec.GetLabel());
			// flags is a 1-based index into the composite's notes, and component i receives entry
			// i of the parsed note.
			ObjectList delimiters = ParseDelimiters(set.GetNotes(), index);
			if (delimiters != null)
			{
				for (int i = 0; i < group.GetChildCount(); i++)
				{
					SimpleElement element = (SimpleElement) group.GetChild(i);
					ApplyDelimiters(element, null, delimiters, i, file);
				}
			}
		}

		/// <summary>
		/// Picks the first code-list item that matches the current set, segment name, segment
		/// offset and field start. Inside a composite, the composite's start is the field start and
		/// the component's start is the sub-start. A match replaces the values already set from the
		/// expanded list; with no match those values stay.
		/// </summary>
		private void ApplyCodeList(SimpleElement element, FieldSpec spec, Segment2 codes)
		{
			ObjectList items = codes.GetItems();
			if (items.GetCount() == 0)
				return;
			string setName = currentSet == null ? "" : currentSet.GetName();
			string elementName = currentElement == null ? "" : ((SchemaItem) currentElement).GetName();
			int offset = currentElement == null ? 0 : currentElement.GetOffset();
			for (int i = 0; i < items.GetCount(); i++)
			{
				SegmentItem item = (SegmentItem) items.Get(i);
				int start = spec.GetStart();
				int subStart = 0;
				if (currentComposite != null)
				{
					start = currentComposite.GetStart();
					subStart = spec.GetStart();
				}
				if (item.Matches(setName, elementName, offset, start, subStart))
				{
					element.SetValues(item.ResolveItems());
					break;
				}
			}
		}

		/// <summary>
		/// Returns the parsed entries of the 1-based index into list. When the index is 0, out of
		/// range or names an empty string, it returns the shared static empty list instead, so
		/// callers must not add to the result.
		/// </summary>
		private ObjectList ParseDelimiters(ObjectList list, int index)
		{
			if (index > 0 && list.GetCount() >= index)
			{
				string text = (string) list.Get(index - 1);
				if (text != null && text.Length > 0)
					return SchemaParser.ParseEntries(text);
			}
			return emptyList;
		}

		private ElementRuleValidator BuildValidator(ElementRule rule, SefFile file, string tag)
		{
			ElementRuleValidator validator = new ElementRuleValidator();
			validator.SetValType(this.MapRuleKind(rule.GetKind()));
			for (int i = 0; i < rule.GetArgumentCount(); i++)
			{
				string argument = rule.GetArgument(i);
				// For form type 1, only the first two characters of each argument are used.
				if (file.GetFormType() == 1)
					argument = StringHelper.Substring(argument, 0, 2);
				// Each argument is parsed to a number and combined with the tag to name a field
				// the rule covers.
				validator.AddSubject(Hl7Utilities.AppendTwoDigitCode(tag, Hl7Utilities.ParseInt(argument)));
			}
			return validator;
		}

		/// <summary>
		/// Kinds 1 to 7 pass through unchanged; any other value becomes 0.
		/// </summary>
		private int MapRuleKind(int kind)
		{
			switch (kind)
			{
				case 1:
					return 1;
				case 2:
					return 2;
				case 3:
					return 3;
				case 4:
					return 4;
				case 5:
					return 5;
				case 6:
					return 6;
				case 7:
					return 7;
				default:
					return 0;
			}
		}

		private FieldDefinitionBase BuildSimpleElement(string name, ElementInfo info, FieldSpec spec, SefFile file)
		{
			SimpleElement element = new SimpleElement();
			element.SetValue(name);
			element.SetTypeCode(Hl7Utilities.DataTypeCode(info.GetText()));
			// A non-negative spec position or limit overrides the element info's minimum or
			// maximum length.
			if (spec.GetPosition() >= 0)
				element.SetMinLength(spec.GetPosition());
			else
				element.SetMinLength(info.GetMinCount());
			if (spec.GetLimit() >= 0)
				element.SetMaxLength(spec.GetLimit());
			else
				element.SetMaxLength(info.GetMaxCount());
			element.SetMaxOccurs(spec.GetRepeat());
			element.SetMinOccurs(IsMandatoryElement(spec, info) ? 1 : 0);
			// When a code list exists, its expanded values become the default, and ApplyCodeList
			// may then replace them with a position-specific item.
			Segment2 codes = file.FindSegment(spec.GetLabel());
			if (codes != null)
			{
				element.SetValues(codes.GetExpandedValues());
				ApplyCodeList(element, spec, codes);
			}
			return element;
		}

		private FieldDefinitionBase BuildComposite(FieldSpec spec, SefFile file)
		{
			// currentComposite stays set while the components are built, so ApplyCodeList uses the
			// composite's start; it is reset to null before returning.
			currentComposite = spec;
			ElementSet set = file.FindSet(spec.GetLabel());
			if (set == null)
				throw Hl7Utilities.SchemaValidationError("Could not find composite " + spec.GetLabel());
			SchemaGroup group = new SchemaGroup();
			group.SetValue(spec.GetLabel());
			group.SetMaxOccurs(spec.GetRepeat());
			group.SetMinOccurs(IsMandatoryComposite(spec, set) ? 1 : 0);
			ObjectList specs = set.GetSpecs();
			for (int i = 0; i < specs.GetCount(); i++)
			{
				FieldSpec child = (FieldSpec) specs.Get(i);
				// Components are named from the composite label and their 1-based position.
				group.AddChild((SimpleElement) this.BuildSimpleElement(Hl7Utilities.AppendTwoDigitCode(group.GetValue(), i + 1), file.FindElementInfo(child.GetLabel()), child, file));
			}
			ObjectList functions = set.GetRefs();
			for (int i = 0; i < functions.GetCount(); i++)
			{
				ElementRule rule = (ElementRule) functions.Get(i);
				ElementRuleValidator validator = this.BuildValidator(rule, file, spec.GetLabel());
				group.AddRule(validator);
			}
			currentComposite = null;
			return group;
		}

		/// <summary>
		/// Maps the file's form type to a standard name: 1 is EFACT, 0 is X12, 3 is TRADACOMS and
		/// others are Unknown.
		/// </summary>
		private string FormatName(int formType)
		{
			switch (formType)
			{
				case 1:
					return "EFACT";
				case 0:
					return "X12";
				case 3:
					return "TRADACOMS";
				default:
					return "Unknown";
			}
		}

		private static ObjectList emptyList = new ObjectList();

		private static bool IsNotUsed(DataElement element)
		{
			// Kind holds the character code stored by DataElement.SetKind, and the value 46 marks
			// the segment as skipped.
			if (element.GetKind() == 46)
				return true;
			return false;
		}

		public static bool IsMandatorySegment(DataElement element, Segment segment)
		{
			int kind = element.GetKind();
			// On DataElement, GetName returns the marker character read after the first comma of
			// the reference.
			char requirement = element.GetName();
			return IsMandatoryOccurrence(kind, requirement);
		}

		public static bool IsMandatoryElement(FieldSpec spec, ElementInfo info)
		{
			int kind = spec.GetCode();
			char requirement = spec.GetSeparator();
			return IsMandatoryOccurrence(kind, requirement);
		}

		public static bool IsMandatoryComposite(FieldSpec spec, ElementSet set)
		{
			int kind = spec.GetCode();
			char requirement = spec.GetSeparator();
			return IsMandatoryOccurrence(kind, requirement);
		}

		/// <summary>
		/// Without a kind (0), only an 'M' requirement makes the item mandatory, and a missing
		/// requirement counts as 'O'. Kind 33 is always mandatory, and every other kind is
		/// optional.
		/// </summary>
		public static bool IsMandatoryOccurrence(int kind, char requirement)
		{
			if (kind == 0)
			{
				if (requirement == '\0')
					requirement = 'O';
				if (requirement == 'M')
					return true;
				return false;
			}
			if (kind == 33)
				return true;
			return false;
		}
	}
}
