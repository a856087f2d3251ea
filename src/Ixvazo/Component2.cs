/*
 * Models one component of a data element that may itself hold sub-components. Its own text lives
 * in data, while name and label are copied from an optional FieldDefinitionBase schema. The
 * inherited X12ComponentList stores the children. Several members here hide base ones (Clear,
 * GetCount, GetAt), so code in this class reaches the child list through base. When the schema is
 * a SchemaGroup, children get their schemas by position as they are added or created on demand.
 * WriteTo and Validate then walk that tree recursively, and a cursor, currentIndex, picks the
 * child read by the GetCurrent members.
 */
using System;
using System.Text;

namespace Ixvazo
{
	
	internal sealed class Component2:X12ComponentList
	{
		
		/// <summary>
		/// The component's own text; the setters store null as an empty string.
		/// </summary>
		private string data;
		
		/// <summary>
		/// Copied from schema.GetValue() whenever a schema is applied, and settable directly
		/// through SetRawValue.
		/// </summary>
		private string name;
		
		/// <summary>
		/// Copied from schema.GetLabel(); GetEffectiveValue prefers it when useDefaults is on.
		/// </summary>
		private string label;
		
		private FieldDefinitionBase schema;
		
		private bool useDefaults;
		
		/// <summary>
		/// Cursor into the child list used by GetCurrentValue, GetCurrentName and the related
		/// readers; only GetAt moves it, after a bounds check.
		/// </summary>
		private int currentIndex;
		
		public Component2()
		{
			data = "";
			schema = null;
			useDefaults = false;
			currentIndex = 0;
		}
		
		public void SetSchema(FieldDefinitionBase definition)
		{
			SetSchemaWithName(definition, "");
		}
		
		/// <summary>
		/// Resets the component for a new schema. The text is replaced, the cursor returns to 0 and
		/// all children are dropped. Name and label are then refreshed from the schema, or blanked
		/// when it is null.
		/// </summary>
		public void SetSchemaWithName(FieldDefinitionBase definition, string text)
		{
			
			schema = definition;
			
			data = (text == null)?"":text;
			currentIndex = 0;
			// base.Clear empties the child list; this class's own Clear only reads the first
			// character of data.
			base.Clear();
			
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
		}
		
		/// <summary>
		/// Returns label when useDefaults is on and label is non-empty, otherwise name; error
		/// messages use it to identify the component.
		/// </summary>
		public string GetEffectiveValue()
		{
			if (useDefaults && !StringHelper.IsEmpty(label))
				return label;
			return name;
		}
		
		/// <summary>
		/// Falls back in order: the schema's value when useDefaults is on and a schema exists, then
		/// a non-empty name, then label.
		/// </summary>
		public string GetValueOrDefault()
		{
			if (useDefaults && GetSchema() != null)
				return GetSchema().GetValue();
			if (!StringHelper.IsEmpty(name))
				return name;
			return label;
		}
		
		public void SetRawValue(string text)
		{
			name = text;
		}
		
		/// <summary>
		/// Unlike base.GetCount, which counts children, this returns the label text.
		/// </summary>
		public string GetCount()
		{
			return label;
		}
		
		public void SetDisplayValue(string text)
		{
			label = text;
		}
		
		/// <summary>
		/// Pushes the flag down to every existing child, recursively; children added later keep
		/// their own setting.
		/// </summary>
		public void SetUseDefaults(bool enabled)
		{
			useDefaults = enabled;
			int i = 0;
			int count = base.GetCount(); while (i < count)
			{
				base.GetAt(i).SetUseDefaults(useDefaults);
				i++;
			}
		}
		
		/// <summary>
		/// Returns the component's text, not the schema-derived name field.
		/// </summary>
		public string GetName()
		{
			return data;
		}
		
		public string K()
		{
			return GetValue();
		}

		public string GetValue()
		{
			return GetName();
		}

		public void SetValue(string text)
		{
			SetName(text);
		}

		public void P(string text)
		{
			SetValue(text);
		}

		public bool Y()
		{
			return HasChildren();
		}

		public int O()
		{
			return GetChildCount();
		}

		public int GetSubComponentCount()
		{
			return GetChildCount();
		}

		public Component2 GetSubComponent(int index)
		{
			return GetChild(index);
		}

		public int CountTrimmedSubComponents()
		{
			return CountTrailingEmpty();
		}

		public void AddSubComponent(Component2 child)
		{
			AddChild(child);
		}

		public void m(Component2 child)
		{
			AddChild(child);
		}

		public bool Dw()
		{
			return IsEmpty();
		}

		public FieldDefinitionBase GetDefinition()
		{
			return GetSchema();
		}

		public string S(int index)
		{
			return GetValueAt(index);
		}

		public void SetEndingMode(bool enabled)
		{
			SetUseDefaults(enabled);
		}

		public void SetPreserveEmpty(bool enabled)
		{
			SetUseDefaults(enabled);
		}

		public void SetName(string text)
		{
			data = text;
			if (data == null)
			{
				data = "";
			}
		}
		
		/// <summary>
		/// Reads a child's text; an index at or beyond the child count throws the missing-component
		/// error and does not create the child.
		/// </summary>
		public string GetValueAt(int index)
		{
			if (index >= base.GetCount())
			{
				throw Hl7Utilities.MissingComponentError(GetEffectiveValue(), index);
			}
			return base.GetAt(index).GetValue();
		}
		
		/// <summary>
		/// Writes a child's text, creating it and any gaps through GetOrCreateChild. The upper
		/// limit is the schema group's child count, or 999999999 with no schema.
		/// </summary>
		public void SetValueAt(int index, string text)
		{
			if (index < 0 || index >= GetMaxComponents())
			{
				throw Hl7Utilities.MissingComponentError(GetEffectiveValue(), index);
			}
			GetOrCreateChild(index).SetValue(text);
		}
		
		/// <summary>
		/// Resolves the name against the schema group's children, then delegates to SetValueAt; an
		/// unknown name gives -1 and throws.
		/// </summary>
		public void SetValueByName(string componentName, string text)
		{
			int index = IndexOfName(componentName);
			if (index < 0 || index >= GetMaxComponents())
			{
				throw Hl7Utilities.MissingComponentError(GetEffectiveValue(), currentIndex);
			}
			SetValueAt(index, text);
		}
		
		/// <summary>
		/// Returns the first character of the text, or NUL when it is empty.
		/// </summary>
		public char Clear()
		{
			if (data != null && data.Length > 0)
			{
				return data[0];
			}
			return '\x0000';
		}
		
		/// <summary>
		/// Parses the text as an integer through Hl7Utilities.ParseInt.
		/// </summary>
		public int GetNameLength()
		{
			return Hl7Utilities.ParseInt(data);
		}
		
		public FieldDefinitionBase GetSchema()
		{
			return schema;
		}
		
		/// <summary>
		/// Applies a schema without touching the text or the number of children. Name and label are
		/// refreshed, and for a composite schema each existing child i receives group child i,
		/// recursively. A null schema leaves name and label unchanged.
		/// </summary>
		public void SetSchemaAndChildren(FieldDefinitionBase definition)
		{
			schema = definition;
			if (schema != null)
			{
				name = schema.GetValue();
				label = schema.GetLabel();
				if (schema.IsComposite())
				{
					SchemaGroup group = (SchemaGroup) schema;
					int i = 0;
					int count = base.GetCount(); while (i < count)
					{
						base.GetAt(i).SetSchemaAndChildren(group.GetChild(i));
						i++;
					}
				}
			}
		}
		
		/// <summary>
		/// A schema, when present, decides on its own: a composite schema reports children even
		/// with none stored, and a simple one reports none even if children exist. Without a
		/// schema, any stored child counts.
		/// </summary>
		public bool HasChildren()
		{
			if (schema != null)
			{
				return schema.IsComposite();
			}
			return base.GetCount() > 0;
		}
		
		public Component2 GetChild(int index)
		{
			if (base.GetCount() <= index)
			{
				return null;
			}
			return base.GetAt(index);
		}
		
		public int GetChildCount()
		{
			return base.GetCount();
		}
		
		/// <summary>
		/// Returns how many children to keep once trailing empty ones are trimmed. Trimming stops
		/// at the first child from the end that has text, or that is required while this component
		/// is also required. Example: four children whose last two are empty and optional give 2.
		/// </summary>
		public int CountTrailingEmpty()
		{
			int count = base.GetCount();
			for (; count > 0; count--)
			{
				Component2 child = base.GetAt(count - 1);
				if (!child.IsEmpty() || (!IsOptional() && !child.IsOptional()))
				{
					break;
				}
			}
			return count;
		}
		
		public int GetPosition()
		{
			return currentIndex;
		}
		
		/// <summary>
		/// Moves the cursor only. Because it hides the base GetAt, child lookups inside this class
		/// go through base.GetAt. Out-of-range indexes throw and leave the cursor unchanged.
		/// </summary>
		public void GetAt(int index)
		{
			if (index < 0 || index >= base.GetCount())
			{
				throw Hl7Utilities.MissingComponentError(name, currentIndex);
			}
			currentIndex = index;
		}
		
		public string GetCurrentValue()
		{
			if (HasChildren() && GetChild(currentIndex) != null)
			{
				return GetChild(currentIndex).GetEffectiveValue();
			}
			return "";
		}
		
		/// <summary>
		/// Maps the type code of the child under the cursor to its name, using code 0 when there is
		/// no such child.
		/// </summary>
		public string GetCurrentTypeCode()
		{
			int code = 0;
			if (HasChildren() && GetChild(currentIndex) != null)
			{
				code = GetChild(currentIndex).GetTypeCode();
			}
			return Hl7Utilities.DataTypeName(code);
		}
		
		public string GetCurrentName()
		{
			if (HasChildren() && GetChild(currentIndex) != null)
			{
				return GetChild(currentIndex).GetValue();
			}
			return GetValue();
		}
		
		public string GetCurrentSchemaType()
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
		
		/// <summary>
		/// A component with no schema counts as optional.
		/// </summary>
		public bool IsOptional()
		{
			return schema == null || schema.IsOptional();
		}
		
		public bool IsEmpty()
		{
			return data == null || data.Length == 0;
		}
		
		public string GetTypeName()
		{
			return Hl7Utilities.DataTypeName(GetTypeCode());
		}
		
		/// <summary>
		/// Returns 0 without a schema, 9 when HasChildren is true, and otherwise the SimpleElement
		/// schema's GetMaxOccurs value; GetTypeName maps the result through
		/// Hl7Utilities.DataTypeName.
		/// </summary>
		public int GetTypeCode()
		{
			if (schema == null)
			{
				return 0;
			}
			if (HasChildren())
				return 9;
			return ((SimpleElement) schema).GetMaxOccurs();
		}
		
		/// <summary>
		/// A child that arrives without a schema gets the group child at its future position, so
		/// the third child added receives group.GetChild(2). A simple schema here means the input
		/// nests deeper than the schema allows, which throws PgpException 1099.
		/// </summary>
		public void AddChild(Component2 child)
		{
			int count = base.GetCount();
			if (child.GetSchema() == null && schema != null)
			{
				if (schema.IsComposite())
				{
					SchemaGroup group = (SchemaGroup) schema;
					child.SetSchemaAndChildren(group.GetChild(count));
				}
				else
				{
					string message = "Schema says component " + GetEffectiveValue() + " is simple, but document contains composites.";
					throw new PgpException(1099, message);
				}
			}
			Add(child);
		}
		
		/// <summary>
		/// A leaf writes its text unless it is optional and empty. Otherwise children are written
		/// recursively, with the component separator between them. With includeEmpty set all
		/// children are written; without it, only the first CountTrailingEmpty children, so
		/// trailing empty optional children leave no separators behind.
		/// </summary>
		public void WriteTo(DelimiterSet delimiters, bool includeEmpty, StringBuilder output)
		{
			if (!HasChildren())
			{
				if (!IsOptional() || !this.IsEmpty())
				{
					EnvelopeBase.WriteElementValue((SimpleElement) schema, GetValue(), delimiters, output);
				}
				return ;
			}
			int count = includeEmpty?GetChildCount():CountTrailingEmpty();
			int i = 0;
			while (i < count)
			{
				base.GetAt(i).WriteTo(delimiters, includeEmpty, output);
				if (i < count - 1)
				{
					output.Append(delimiters.GetComponentSeparator());
				}
				i++;
			}
		}
		
		/// <summary>
		/// Composite components check their children; leaves are validated by Segment3 against the
		/// SimpleElement schema at sub-position 0.
		/// </summary>
		public void Validate(Segment3 segment, int position, ILogEntryWriter writer)
		{
			if (HasChildren())
			{
				ValidateChildren(segment, position, writer);
				return ;
			}
			Segment3.ValidateSimpleElement(segment, writer, (SimpleElement) schema, GetValue(), position, 0);
		}
		
		/// <summary>
		/// Sub-components are cloned before they are added, so the copy owns its own sub-components.
		/// </summary>
		public override System.Object Clone()
		{
			// The copy starts with its cursor at 0. Composite copies receive cloned children but
			// no text, while leaf copies take the text only.
			Component2 copy = new Component2();
			copy.schema = schema;
			copy.name = name;
			copy.label = label;
			// Set before the children are added; each cloned child already carries its own flag
			// from its own Clone.
			copy.SetUseDefaults(useDefaults);
			if (HasChildren())
			{
				int i = 0;
				int count = base.GetCount(); while (i < count)
				{
					copy.AddChild((Component2)base.GetAt(i).Clone());
					i++;
				}
			}
			else
			{
				copy.data = data;
			}
			return copy;
		}
		
		/// <summary>
		/// Returns the child at index, creating it when missing. Past the end, a filler child with
		/// its positional schema is appended for every gap. Example: setting index 3 on a one-child
		/// list adds fillers at 1 and 2, then the new child at 3. With no schema, the cast yields
		/// null and the new children get no schema.
		/// </summary>
		private Component2 GetOrCreateChild(int index)
		{
			SchemaGroup group = (SchemaGroup) schema;
			int count = base.GetCount();
			Component2 child = null;
			if (index < count)
			{
				child = base.GetAt(index);
			}
			if (child == null)
			{
				child = new Component2();
				ApplyChildSchema(child, group, index);
				if (index < count)
				{
					SetAt(child, index);
				}
				else if (index >= count)
				{
					int i = count; while (i < index)
					{
						Component2 filler = new Component2();
						ApplyChildSchema(filler, group, i);
						Add(filler);
						i++;
					}
					Add(child);
				}
				child = base.GetAt(index);
			}
			return child;
		}
		
		private int IndexOfName(string componentName)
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
		
		/// <summary>
		/// Without a schema the limit is 999999999, so any non-negative index below it is accepted.
		/// </summary>
		private int GetMaxComponents()
		{
			if (schema == null)
			{
				return 999999999;
			}
			return ((SchemaGroup) schema).GetChildCount();
		}
		
		private void ApplyChildSchema(Component2 child, SchemaGroup group, int index)
		{
			if (group != null)
			{
				child.SetSchema(group.GetChild(index));
			}
		}
		
		private FieldDefinitionBase GetCurrentSchema()
		{
			if (HasChildren() && GetChild(currentIndex) != null)
			{
				return GetChild(currentIndex).GetSchema();
			}
			return null;
		}
		
		private void ReportError(ILogEntryWriter writer, int code, string message, Segment3 segment, string detail, int elementPosition, int startPosition, int startOffset)
		{
			writer.Report(code, message, segment.GetPosition(), segment.GetCachedValue(), "000", "8", detail, elementPosition, startPosition, startOffset);
		}
		
		/// <summary>
		/// Returns early without a writer, or when an optional component has no children or an
		/// empty first child. Otherwise each child is validated at a 1-based position. Only the
		/// first schema child beyond those present is then checked, and if it is required, error 13
		/// is reported at this element's position.
		/// </summary>
		private void ValidateChildren(Segment3 segment, int position, ILogEntryWriter writer)
		{
			if (writer == null)
			{
				return ;
			}
			if (IsOptional())
			{
				if (base.GetCount() <= 0)
				{
					return ;
				}
				if (base.GetAt(0).IsEmpty())
				{
					return ;
				}
			}
			int i = 0;
			while (i < base.GetCount())
			{
				base.GetAt(i).Validate(segment, i + 1, writer);
				i++;
			}
			if (schema != null)
			{
				SchemaGroup group = (SchemaGroup) schema;
				if (group.GetChildCount() > base.GetCount())
				{
					FieldDefinitionBase missing = group.GetChild(base.GetCount());
					if (!missing.IsOptional())
					{
						string message = "Sub component " + missing.GetValue() + " is required, but it's missing.";
						ReportError(writer, 13, message, segment, "1", position, segment.GetStartPosition(position), segment.GetStartOffset(position));
					}
				}
			}
		}
	}
}
