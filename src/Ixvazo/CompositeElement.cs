/*
 * Represents one segment element that can repeat and can split into Component2 components. Each
 * repetition owns a slot in two parallel collections: its raw text in repetitionValues and its
 * components in componentLists. repetitionIndex selects the slot that every getter, setter, writer
 * and component accessor works on, and componentIndex is a second cursor over that repetition's
 * components. Schema handling mirrors Component2: a SchemaGroup assigns component schemas by
 * position, and missing components are created along with fillers. The validation loops move
 * repetitionIndex over every repetition and leave it at 0.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace Ixvazo
{
	internal sealed class CompositeElement : X12FieldBase
	{
		
		private FieldDefinitionBase schema;
		
		private int componentIndex;
		
		/// <summary>
		/// Number of repetitions; it starts at 1 and is only ever reset to 1 or increased, so there
		/// is always at least one repetition.
		/// </summary>
		private int repeatCount;
		
		/// <summary>
		/// Index of the repetition that all per-repetition members read and write;
		/// SetRepetitionIndex checks it against repeatCount.
		/// </summary>
		private int repetitionIndex;
		
		/// <summary>
		/// Segment and field numbers given to the constructor. ValidateComponents reports them as
		/// start position and offset, and ApplyRepetitions passes them to the schema rules.
		/// </summary>
		private int segmentNumber;
		
		private int fieldNumber;
		
		private bool useDefaults;
		
		private string name = "";
		
		private string label = "";
		
		/// <summary>
		/// Raw text per repetition. The constructor, SetSchemaWithName and AddRepetition keep it
		/// the same length as componentLists and repeatCount.
		/// </summary>
		private System.Collections.Generic.List<string> repetitionValues = new System.Collections.Generic.List<string>();
		
		private ObjectList componentLists = new ObjectList();
		
		/// <summary>
		/// Begins with one repetition holding an empty component list and empty text.
		/// </summary>
		public CompositeElement()
		{
			schema = null;
			componentIndex = 0;
			repeatCount = 1;
			repetitionIndex = 0;
			X12ComponentList components = new X12ComponentList();
			componentLists.Add(components);
			repetitionValues.Add("");
			useDefaults = false;
		}

		public CompositeElement(int segment, int field) : this()
		{
			segmentNumber = segment;
			fieldNumber = field;
		}
		
		public void SetSchema(FieldDefinitionBase definition)
		{
			SetSchemaWithName(definition, "");
		}
		
		/// <summary>
		/// Discards all repetitions and components, leaving one repetition whose text is the given
		/// text, and refreshes name and label from the schema or blanks them when it is null.
		/// </summary>
		public void SetSchemaWithName(FieldDefinitionBase definition, string text)
		{
			componentIndex = 0;
			repeatCount = 1;
			repetitionIndex = 0;
			schema = definition;
			if (schema != null)
			{
				name = schema.GetValue();
				label = schema.GetLabel();
			}
			else
			{
				name = "";
				label = "";
			}
			X12ComponentList components = new X12ComponentList();
			repetitionValues.Clear();
			componentLists.Clear();
			componentLists.Add(components);
			repetitionValues.Add(text);
		}
		
		/// <summary>
		/// Returns label when useDefaults is on and label is non-empty, otherwise name; error
		/// messages use it to identify the element.
		/// </summary>
		public string GetRepetitionValue()
		{
			if (useDefaults && label.Length > 0)
				return label;
			return name;
		}
		
		public string a()
		{
			return GetRepetitionValue();
		}

		public string GetName()
		{
			return GetRepetitionValue();
		}

		public string N()
		{
			return GetCurrentSeparator();
		}

		public string j()
		{
			return GetCurrentSeparator();
		}

		public int bG()
		{
			return GetComponentIndex();
		}

		public void j(int index)
		{
			SetComponentIndex(index);
		}

		public void N(int index)
		{
			SetRepetitionIndex(index);
		}

		public int E()
		{
			return GetRepeatCount();
		}

		public int bb()
		{
			return GetComponentCount();
		}

		public bool ba()
		{
			return IsComposite();
		}

		public X12ComponentList K()
		{
			return GetCurrentComponents();
		}

		public string w(int index)
		{
			return GetComponentValue(index);
		}

		public string GetValue()
		{
			return GetCurrentSeparator();
		}

		public void Y(string text)
		{
			SetCurrentSeparator(text);
		}

		public void SetValue(string text)
		{
			SetCurrentSeparator(text);
		}

		public void SelectRepetition(int index)
		{
			SetRepetitionIndex(index);
		}

		public Component2 GetComponent(int index)
		{
			return GetComponentAt(index);
		}

		public Component2 P(int index)
		{
			return GetComponentAt(index);
		}

		public FieldDefinitionBase O()
		{
			return GetSchemaElement();
		}

		public FieldDefinitionBase GetDefinition()
		{
			return GetSchemaElement();
		}

		public void U(FieldDefinitionBase definition)
		{
			SetSchemaElement(definition);
		}

		public string X()
		{
			return GetNameOrDefault();
		}

		public int Q()
		{
			return CountNonEmptyRepetitions();
		}

		public int CountTrimmedRepetitions()
		{
			return CountNonEmptyRepetitions();
		}

		public char C()
		{
			return GetSeparatorChar();
		}

		public void F(string text)
		{
			SetName(text);
		}

		public int T()
		{
			return GetSeparatorCode();
		}

		public void T(DelimiterSet delimiters, bool includeEmpty, StringBuilder output)
		{
			WriteTo(delimiters, includeEmpty, output);
		}

		public void C(Component2 component)
		{
			AddComponent(component);
		}

		public void F(int index, string text)
		{
			SetComponentValue(index, text);
		}

		/// <summary>
		/// Falls back from the schema value when useDefaults is on, to a non-empty name, to label.
		/// </summary>
		public string GetNameOrDefault()
		{
			if (useDefaults && GetSchemaElement() != null)
				return GetSchemaElement().GetValue();
			if (!StringHelper.IsEmpty(name))
				return name;
			return label;
		}
		
		public void SetName(string text)
		{
			name = text;
		}
		
		/// <summary>
		/// Returns label; it does not read the repetition text.
		/// </summary>
		public string GetDataValue()
		{
			return label;
		}
		
		public void SetDataValue(string text)
		{
			label = text;
		}
		
		public X12ComponentList GetCurrentComponents()
		{
			return (X12ComponentList) componentLists.Get(GetRepetitionIndex());
		}
		
		/// <summary>
		/// Propagates the flag to every component of every repetition, not just the current one.
		/// </summary>
		public void SetUseDefaults(bool enabled)
		{
			useDefaults = enabled;
			int i = 0;
			int count = componentLists.GetCount();
			while (i < count)
			{
				X12ComponentList components = (X12ComponentList) componentLists.Get(i);
				int j = 0;
				int size = components.GetCount();
				while (j < size)
				{
					components.GetAt(j).SetUseDefaults(useDefaults);
					j++;
				}
				i++;
			}
		}
		
		/// <summary>
		/// Returns the current repetition's text value; GetValue and GetSeparatorText return the
		/// same string.
		/// </summary>
		public string GetCurrentSeparator()
		{
			return repetitionValues[GetRepetitionIndex()];
		}
		
		/// <summary>
		/// Null is stored as an empty string.
		/// </summary>
		public void SetCurrentSeparator(string text)
		{
			if (text == null)
			{
				text = "";
			}
        	repetitionValues[GetRepetitionIndex()] = text;
		}
		
		/// <summary>
		/// First character of the current text, or NUL when it is empty.
		/// </summary>
		public char GetSeparatorChar()
		{
			string text = GetCurrentSeparator();
			if (text != null && text.Length > 0)
			{
				return text[0];
			}
			return '\x0000';
		}
		
		public int GetSeparatorCode()
		{
			return Hl7Utilities.ParseInt(GetCurrentSeparator());
		}
		
		public string GetSeparatorText()
		{
			return GetCurrentSeparator();
		}
		
		/// <summary>
		/// Reads the text of a component in the current repetition, checking both bounds against
		/// the current component count.
		/// </summary>
		public string GetComponentValue(int index)
		{
			if (index < 0 || index >= GetComponentCount())
			{
				throw Hl7Utilities.MissingComponentError(GetRepetitionValue(), index);
			}
			return GetComponentAt(index).GetValue();
		}
		
		/// <summary>
		/// Writes a component in the current repetition, creating it and any gaps. The upper limit
		/// is the schema group's child count, or 999999999 with no schema.
		/// </summary>
		public void SetComponentValue(int index, string text)
		{
			if (index < 0 || index >= GetMaxComponents())
			{
				throw Hl7Utilities.MissingComponentError(GetRepetitionValue(), index);
			}
			GetOrCreateComponent(index).SetValue(text);
		}
		
		public void SetComponentValueByName(string componentName, string text)
		{
			int index = IndexOfComponent(componentName);
			if (index < 0 || index >= GetMaxComponents())
			{
				throw Hl7Utilities.MissingComponentError(GetRepetitionValue(), componentIndex);
			}
			GetOrCreateComponent(index).SetValue(text);
		}
		
		/// <summary>
		/// Reads sub-component subIndex of component index. For example, (1, 0) returns the text of
		/// the first sub-component of the second component. Component2.GetValueAt checks the inner
		/// index.
		/// </summary>
		public string GetComponentData(int index, int subIndex)
		{
			if (index < 0 || index >= GetComponentCount())
			{
				throw Hl7Utilities.MissingComponentError(GetRepetitionValue(), index);
			}
			return GetComponentAt(index).GetValueAt(subIndex);
		}
		
		/// <summary>
		/// Creates the component if needed, then lets Component2.SetValueAt check the inner index
		/// and create the sub-component.
		/// </summary>
		public void SetComponentData(int index, int subIndex, string text)
		{
			if (index < 0 || index >= GetMaxComponents())
			{
				throw Hl7Utilities.MissingComponentError(GetRepetitionValue(), index);
			}
			GetOrCreateComponent(index).SetValueAt(subIndex, text);
		}
		
		public void SetComponentDataByName(string componentName, string subName, string text)
		{
			int index = IndexOfComponent(componentName);
			if (index < 0 || index >= GetMaxComponents())
			{
				throw Hl7Utilities.MissingComponentError(GetRepetitionValue(), componentIndex);
			}
			GetOrCreateComponent(index).SetValueByName(subName, text);
		}
		
		public FieldDefinitionBase GetSchemaElement()
		{
			return schema;
		}
		
		/// <summary>
		/// Applies the schema without clearing data. Name and label are refreshed, and for a
		/// composite schema component j of every repetition receives group child j, recursively. A
		/// null schema leaves name and label unchanged.
		/// </summary>
		public void SetSchemaElement(FieldDefinitionBase definition)
		{
			schema = definition;
			if (schema != null)
			{
				name = schema.GetValue();
				label = schema.GetLabel();
				if (schema.IsComposite())
				{
					SchemaGroup group = (SchemaGroup) schema;
					int count = repetitionValues.Count;
					int i = 0;
					while (i < count)
					{
						X12ComponentList components = (X12ComponentList) componentLists.Get(i);
						int j = 0;
						int size = components.GetCount();
						while (j < size)
						{
							components.GetAt(j).SetSchemaAndChildren(group.GetChild(j));
							j++;
						}
						i++;
					}
				}
			}
		}
		
		/// <summary>
		/// A single repetition reports 0; only two or more report their count, so 3 repetitions
		/// give 3.
		/// </summary>
		public int GetRepeatCount()
		{
			if (repeatCount <= 1)
			{
				return 0;
			}
			return repeatCount;
		}
		
		/// <summary>
		/// Scans repetitions from the last one back and stops at the first that still has content:
		/// a composite one with components left after trimming, or a simple one with non-empty
		/// text. The result is how many repetitions to keep. The repetition index is restored
		/// afterwards, but componentIndex ends at 0 because SetRepetitionIndex resets it.
		/// </summary>
		public int CountNonEmptyRepetitions()
		{
			int count = repeatCount;
			int current = GetRepetitionIndex();
			for (; count > 0; count--)
			{
				SetRepetitionIndex(count - 1);
				if (IsComposite() && CountTrailingEmptyComponents() > 0 || !IsComposite() && !IsEmptyValue())
				{
					break;
				}
			}
			SetRepetitionIndex(current);
			return count;
		}
		
		public int GetRepetitionIndex()
		{
			return repetitionIndex;
		}
		
		/// <summary>
		/// Changing repetition resets the component cursor to 0; an index outside 0 to repeatCount
		/// - 1 throws PgpException 1022.
		/// </summary>
		public void SetRepetitionIndex(int index)
		{
			if (index < 0 || index >= repeatCount)
			{
				throw new PgpException(1022, "Invalid repeat index value.");
			}
			repetitionIndex = index;
			componentIndex = 0;
		}
		
		/// <summary>
		/// A schema decides when present; otherwise the element is composite only if its current
		/// repetition has components.
		/// </summary>
		public bool IsComposite()
		{
			if (schema != null)
			{
				return schema.IsComposite();
			}
			return GetComponentCount() > 0;
		}
		
		/// <summary>
		/// Returns null instead of throwing when index is at or past the current component count.
		/// </summary>
		public Component2 GetComponentAt(int index)
		{
			X12ComponentList components = GetCurrentComponents();
			if (components.GetCount() <= index)
			{
				return null;
			}
			return components.GetAt(index);
		}
		
		public int GetComponentCount()
		{
			return GetCurrentComponents().GetCount();
		}
		
		/// <summary>
		/// Counts the components of the current repetition left after dropping trailing ones that
		/// are empty and either optional or inside an optional field. Example: a filled component
		/// followed by two empty optional ones gives 1.
		/// </summary>
		public int CountTrailingEmptyComponents()
		{
			int count = GetComponentCount();
			for (; count > 0; count--)
			{
				Component2 component = GetComponentAt(count - 1);
				if (!component.IsEmpty() || (!IsOptionalField() && !component.IsOptional()))
				{
					break;
				}
			}
			return count;
		}
		
		public bool IsOptionalField()
		{
			return schema == null || schema.IsOptional();
		}
		
		public bool IsEmptyValue()
		{
			return Hl7Utilities.IsNullOrEmpty(GetCurrentSeparator());
		}
		
		public string GetTypeName()
		{
			return Hl7Utilities.DataTypeName(GetTypeCode());
		}
		
		/// <summary>
		/// Returns 0 without a schema, 9 when composite, and otherwise the SimpleElement schema's
		/// GetMaxOccurs value.
		/// </summary>
		public int GetTypeCode()
		{
			if (schema == null)
			{
				return 0;
			}
			if (IsComposite())
				return 9;
			return ((SimpleElement) schema).GetMaxOccurs();
		}
		
		public int GetComponentIndex()
		{
			return componentIndex;
		}
		
		/// <summary>
		/// Checks the index against the current repetition's component count.
		/// </summary>
		public void SetComponentIndex(int index)
		{
			if (index < 0 || index >= GetComponentCount())
			{
				throw Hl7Utilities.MissingComponentError(name, componentIndex);
			}
			componentIndex = index;
		}
		
		public string GetCurrentComponentValue()
		{
			if (IsComposite() && GetComponentAt(componentIndex) != null)
			{
				return GetComponentAt(componentIndex).GetEffectiveValue();
			}
			return "";
		}
		
		public string GetCurrentTypeName()
		{
			int code = 0;
			if (IsComposite() && GetComponentAt(componentIndex) != null)
			{
				code = GetComponentAt(componentIndex).GetTypeCode();
			}
			return Hl7Utilities.DataTypeName(code);
		}
		
		public string GetCurrentDisplayValue()
		{
			if (IsComposite() && GetComponentAt(componentIndex) != null)
			{
				return GetComponentAt(componentIndex).GetValue();
			}
			return GetCurrentSeparator();
		}
		
		public string GetCurrentSchemaPattern()
		{
			FieldDefinitionBase definition = GetCurrentSchema();
			if (definition != null)
			{
				return definition.GetDisplayText();
			}
			return "";
		}
		
		public string GetCurrentSchemaClass()
		{
			FieldDefinitionBase definition = GetCurrentSchema();
			if (definition != null)
			{
				return definition.GetNote();
			}
			return "";
		}
		
		public string GetSchemaClassName()
		{
			if (schema != null)
			{
				return schema.GetNote();
			}
			return "";
		}
		
		public string GetSchemaPattern()
		{
			if (schema != null)
			{
				return schema.GetDisplayText();
			}
			return "";
		}
		
		/// <summary>
		/// Finds the first component of the current repetition whose GetValueOrDefault equals
		/// componentName, ignoring case, and reports whether its text is non-empty. Returns false
		/// when no component matches.
		/// </summary>
		public override bool HasNonEmptyComponent(string componentName)
		{
			X12ComponentList components = GetCurrentComponents();
			int i = 0;
			int count = components.GetCount();
			while (i < count)
			{
				Component2 component = components.GetAt(i);
				if (Hl7Utilities.EqualsIgnoreCase(componentName, component.GetValueOrDefault()))
				{
					return !component.IsEmpty();
				}
				i++;
			}
			return false;
		}
		
		public int GetSegmentNumber()
		{
			return segmentNumber;
		}
		
		public int GetFieldNumber()
		{
			return fieldNumber;
		}
		
		/// <summary>
		/// Appends an empty repetition to both parallel collections and makes it current;
		/// componentIndex is not reset here.
		/// </summary>
		public void AddRepetition()
		{
			X12ComponentList components = new X12ComponentList();
			componentLists.Add(components);
			repetitionValues.Add("");
			repeatCount++;
			repetitionIndex = repeatCount - 1;
		}
		
		/// <summary>
		/// Applies the same rule as Component2.AddChild to the current repetition: a component
		/// without a schema gets the group child at its future position, and a simple schema throws
		/// PgpException 1099.
		/// </summary>
		public void AddComponent(Component2 component)
		{
			X12ComponentList components = GetCurrentComponents();
			int count = components.GetCount();
			if (component.GetSchema() == null && schema != null)
			{
				if (schema.IsComposite())
				{
					component.SetSchemaAndChildren(((SchemaGroup) schema).GetChild(count));
				}
				else
				{
					string message = "Schema says element " + GetRepetitionValue() + " is simple, but document contains composites.";
					throw new PgpException(1099, message);
				}
			}
			components.Add(component);
        }
		
		/// <summary>
		/// Writes only the current repetition. A simple element writes its text unless it is
		/// optional and empty. A composite writes its components with the sub-element separator
		/// between them, trimmed by CountTrailingEmptyComponents unless includeEmpty is set.
		/// </summary>
		public void WriteTo(DelimiterSet delimiters, bool includeEmpty, StringBuilder output)
		{
			if (!IsComposite())
			{
				if (!IsOptionalField() || !IsEmptyValue())
				{
					EnvelopeBase.WriteElementValue((SimpleElement) schema, GetCurrentSeparator(), delimiters, output);
                }
				return ;
			}
			int count = includeEmpty?GetComponentCount():CountTrailingEmptyComponents();
			int i = 0;
			while (i < count)
			{
				GetComponentAt(i).WriteTo(delimiters, includeEmpty, output);
				if (i < count - 1)
				{
					output.Append(delimiters.GetSubElementSeparator());
				}
				i++;
			}
		}
		
		/// <summary>
		/// Reports error 32 once when there are more repetitions than the schema's MaxOccurs, then
		/// validates each repetition in turn. The repetition index is left at 0, not at its earlier
		/// value.
		/// </summary>
		public void ValidateRepetitions(Segment3 segment, int position, ILogEntryWriter writer)
		{
			if (schema == null || writer == null)
			{
				return ;
			}
			if (repeatCount > schema.GetMaxOccurs())
			{
				string message = "Field " + GetRepetitionValue() + " has " + repeatCount.ToString() + " repetitions, but schema only allows " + schema.GetMaxOccurs().ToString() + ".";
				writer.Report(32, message, segment.GetPosition(), segment.GetCachedValue(), "000", "8", "12", position, segment.GetStartPosition(position), segment.GetStartOffset(position));
			}
			int i = 0;
			while (i < repeatCount)
			{
				SetRepetitionIndex(i);
				if (IsComposite())
				{
					ValidateComponents(segment, position, writer);
				}
				else
				{
					Segment3.ValidateSimpleElement(segment, writer, (SimpleElement) schema, GetCurrentSeparator(), position, 0);
				}
				i++;
			}
			SetRepetitionIndex(0);
		}
		
		/// <summary>
		/// Runs the same checks as ValidateRepetitions against a supplied definition. Composite
		/// repetitions go to Segment3.ValidateComposite with BuildComponentList, which may wrap raw
		/// text as a component.
		/// </summary>
		public void ValidateSchemaRepetitions(FieldDefinitionBase definition, int position, Segment3 segment, ILogEntryWriter writer)
		{
			if (definition == null || writer == null)
			{
				return ;
			}
			if (repeatCount > definition.GetMaxOccurs())
			{
				string message = "Field " + GetRepetitionValue() + " has " + repeatCount.ToString() + " repetitions, but schema only allows " + definition.GetMaxOccurs().ToString() + ".";
				writer.Report(32, message, segment.GetPosition(), segment.GetCachedValue(), "000", "8", "12", position, segment.GetStartPosition(position), segment.GetStartOffset(position));
			}
			int i = 0;
			while (i < repeatCount)
			{
				SetRepetitionIndex(i);
				if (definition.IsComposite())
				{
					Segment3.ValidateComposite(segment, writer, (SchemaGroup) definition, position, BuildComponentList());
				}
				else
				{
					Segment3.ValidateSimpleElement(segment, writer, (SimpleElement) definition, GetCurrentSeparator(), position, 0);
				}
				i++;
			}
			SetRepetitionIndex(0);
		}
		
		/// <summary>
		/// Runs the group's ApplyRules once per repetition, with this element positioned on that
		/// repetition. It is skipped for simple elements and when the schema or writer is missing.
		/// </summary>
		public void ApplyRepetitions(int segmentPosition, string segmentTag, int elementPosition, ILogEntryWriter writer)
		{
			if (schema == null || writer == null || !IsComposite())
			{
				return ;
			}
			SchemaGroup group = (SchemaGroup) schema;
			int i = 0;
			while (i < repeatCount)
			{
				SetRepetitionIndex(i);
				group.ApplyRules(this, segmentPosition, segmentTag, elementPosition, segmentNumber, fieldNumber, writer);
				i++;
			}
			SetRepetitionIndex(0);
		}
		
		/// <summary>
		/// Works like Component2.GetOrCreateChild on the current repetition's list: gaps before
		/// index are filled with new components carrying their positional schemas. For example,
		/// index 2 on an empty list adds components at 0, 1 and 2.
		/// </summary>
		private Component2 GetOrCreateComponent(int index)
		{
			X12ComponentList components = GetCurrentComponents();
			SchemaGroup group = (SchemaGroup) schema;
			int count = components.GetCount();
			Component2 component = null;
			if (index < count)
			{
				component = components.GetAt(index);
			}
			if (component == null)
			{
				component = new Component2();
				ApplyComponentSchema(component, group, index);
				if (index < count)
				{
					components.SetAt(component, index);
				}
				else if (index >= count)
				{
					int i = count; while (i < index)
					{
						Component2 filler = new Component2();
						ApplyComponentSchema(filler, group, i);
						components.Add(filler);
						i++;
					}
					components.Add(component);
				}
				component = components.GetAt(index);
			}
			return component;
		}
		
		private FieldDefinitionBase GetCurrentSchema()
		{
			if (IsComposite() && GetComponentAt(componentIndex) != null)
			{
				return GetComponentAt(componentIndex).GetSchema();
			}
			return null;
		}
		
		private int IndexOfComponent(string componentName)
		{
			if (schema != null)
			{
				SchemaGroup group = (SchemaGroup) schema;
				int i = 0;
				int count = group.GetChildCount(); while (i < count)
				{
					if (Hl7Utilities.EqualsNullSafe(componentName, group.GetChild(i).GetValue()))
					{
						return i;
					}
					i++;
				}
			}
			return - 1;
		}
		
		private int GetMaxComponents()
		{
			if (schema == null)
			{
				return 999999999;
			}
			return ((SchemaGroup) schema).GetChildCount();
		}
		
		private void ApplyComponentSchema(Component2 component, SchemaGroup group, int index)
		{
			if (group != null)
			{
				component.SetSchema(group.GetChild(index));
			}
		}
		
		/// <summary>
		/// PopulateComponents runs first, even without a writer, so repetitions that hold only raw
		/// text gain a component. An optional field with no components or an empty first one then
		/// returns early. Otherwise each component is validated at a 1-based position, and only the
		/// first missing schema child is checked, raising error 13 with segmentNumber and
		/// fieldNumber as start and offset.
		/// </summary>
		private void ValidateComponents(Segment3 segment, int position, ILogEntryWriter writer)
		{
			PopulateComponents();
			if (writer == null)
			{
				return ;
			}
			if (IsOptionalField())
			{
				if (GetComponentCount() <= 0)
				{
					return ;
				}
				if (GetComponentAt(0).IsEmpty())
				{
					return ;
				}
			}
			int i = 0;
			while (i < GetComponentCount())
			{
				GetComponentAt(i).Validate(segment, i + 1, writer);
				i++;
			}
			if (schema != null)
			{
				SchemaGroup group = (SchemaGroup) schema;
				if (group.GetChildCount() > GetComponentCount())
				{
					FieldDefinitionBase missing = group.GetChild(GetComponentCount());
					if (!missing.IsOptional())
					{
						string message = "Component " + missing.GetValue() + " is required, but it's missing.";
						ReportError(writer, 13, message, segment, "1", position, segmentNumber, fieldNumber);
					}
				}
			}
		}

		private void ReportError(ILogEntryWriter writer, int code, string message, Segment3 segment, string detail, int elementPosition, int startPosition, int startOffset)
		{
			writer.Report(code, message, segment.GetPosition(), segment.GetCachedValue(), "000", "8", detail, elementPosition, startPosition, startOffset);
		}
		
		/// <summary>
		/// Returns the current component list. When the list is empty but the repetition text is
		/// not, the text is added to the stored list as a single component. An exception from
		/// GetCurrentComponents is caught and gives null.
		/// </summary>
		private X12ComponentList BuildComponentList()
		{
			X12ComponentList components = null;
			try
			{
				components = GetCurrentComponents();
			}
			catch (System.Exception)
			{
			}
			if (components != null && components.GetCount() <= 0 && !Hl7Utilities.IsNullOrEmpty(GetCurrentSeparator()))
			{
				Component2 component = new Component2();
				component.SetValue(GetCurrentSeparator());
				components.Add(component);
			}
			return components;
		}
		
		/// <summary>
		/// For composite elements, makes sure each repetition text has a component list. Text held
		/// by a repetition with no components becomes one component carrying the group's first
		/// child schema.
		/// </summary>
		private void PopulateComponents()
		{
			if (!IsComposite())
			{
				return ;
			}
			FieldDefinitionBase first = ((SchemaGroup) GetSchemaElement()).GetChild(0);
			int count = repetitionValues.Count;
			int i = 0;
			while (i < count)
			{
				while (componentLists.GetCount() <= i)
				{
					componentLists.Add(new X12ComponentList());
				}
				X12ComponentList components = (X12ComponentList) componentLists.Get(i);
				if (components.GetCount() <= 0 && !Hl7Utilities.IsNullOrEmpty(repetitionValues[i]))
				{
					Component2 component = new Component2();
					component.SetValue(repetitionValues[i]);
					component.SetSchemaAndChildren(first);
					components.Add(component);
				}
				i++;
			}
		}
		
		/// <summary>
		/// The copy has a single repetition built from the current one, with name, label, position
		/// numbers and useDefaults copied. Composite components are added as the same Component2
		/// objects, not clones, so both elements refer to them. Simple elements copy only the text.
		/// </summary>
		public override System.Object Clone()
		{
			CompositeElement copy = new CompositeElement();
			copy.schema = schema;
			copy.name = name;
			copy.label = label;
			copy.segmentNumber = segmentNumber;
			copy.fieldNumber = fieldNumber;
			copy.SetUseDefaults(useDefaults);
			if (IsComposite())
			{
				int i = 0;
				int count = GetComponentCount(); while (i < count)
				{
					copy.AddComponent(GetComponentAt(i));
					i++;
				}
			}
			else
			{
				copy.SetCurrentSeparator(GetCurrentSeparator());
			}
			return copy;
		}
	}
}
