/*
 * Holds one element of a segment definition as read from a JSON schema. Besides its id, name,
 * description, data type, requirement, repeat count, length limits and occurrence count, it keeps
 * a list of component elements, qualifier lists and syntax rules.
 */
namespace Ixvazo
{
	using System;

	internal sealed class SchemaElement : AtomBase
	{
		public SchemaElement()
		{
			this.minLength = 0;
			// -1 until a maxlength or length value is set; the loader copies length into both
			// limits.
			this.maxLength = -1;
			this.required = false;
			this.repeatCount = 1;
			this.occurrenceCount = 1;
		}

		public void Reset()
		{
			this.minLength = 0;
			this.maxLength = -1;
			this.required = false;
			this.repeatCount = 1;
			this.occurrenceCount = 1;
			this.id = "";
			this.name = "";
			this.description = "";
			this.dataType = "";
			this.components.Clear();
			this.qualifiers.Clear();
		}

		public string DataType()
		{
			return this.dataType;
		}

		public void DataType(string c)
		{
			this.dataType = c;
		}

		public string Id()
		{
			return this.id;
		}

		public void Id(string c)
		{
			this.id = c;
		}

		public string Name()
		{
			return this.name;
		}

		public void Name(string c)
		{
			this.name = c;
		}

		public string Description()
		{
			return this.description;
		}

		public void Description(string c)
		{
			this.description = c;
		}

		public bool IsRequired()
		{
			return this.required;
		}

		public void IsRequired(bool c)
		{
			this.required = c;
		}

		public void ParseRequired(string c)
		{
			// The text is trimmed and lower-cased first, so " Yes " gives true and "FALSE" gives
			// false; any other text throws PgpException 202.
			string a = Hl7Utilities.ToLowerCase(c.Trim());
			if (a.Equals("1") || a.Equals("yes") || a.Equals("true"))
			{
				this.required = true;
				return;
			}
			if (a.Equals("0") || a.Equals("no") || a.Equals("false"))
			{
				this.required = false;
				return;
			}
			throw new PgpException(202, "Error parsing boolean value.");
		}

		public int RepeatCount()
		{
			return this.repeatCount;
		}

		public void RepeatCount(int c)
		{
			this.repeatCount = c;
		}

		public int MinLength()
		{
			return this.minLength;
		}

		public void MinLength(int c)
		{
			this.minLength = c;
		}

		public int MaxLength()
		{
			return this.maxLength;
		}

		public void MaxLength(int c)
		{
			this.maxLength = c;
		}

		public int OccurrenceCount()
		{
			return this.occurrenceCount;
		}

		public void OccurrenceCount(int c)
		{
			this.occurrenceCount = c;
		}

		public bool HasComponents()
		{
			return this.components.GetCount() > 0;
		}

		public int ComponentCount()
		{
			return this.components.GetCount();
		}

		public SchemaElement GetComponent(int c)
		{
			// An index out of range gives null instead of throwing.
			if (c < 0 || c >= this.components.GetCount())
			{
				return null;
			}
			return (SchemaElement)this.components.Get(c);
		}

		public void AddComponent(SchemaElement c)
		{
			this.components.Add(c);
			// A composite element carries no data type of its own, so adding a component clears
			// the data type.
			this.dataType = "";
		}

		public void RemoveComponent(int c)
		{
			this.components.RemoveIndex(c);
		}

		public void AddQualifier(SegmentData c)
		{
			this.qualifiers.Add(c);
		}

		public int QualifierCount()
		{
			return this.qualifiers.GetCount();
		}

		public SegmentData GetQualifier(int c)
		{
			if (c < 0 || c >= this.qualifiers.GetCount())
			{
				return null;
			}
			return (SegmentData)this.qualifiers.Get(c);
		}

		public void SyntaxRules(ObjectList c)
		{
			this.syntaxRules = c;
		}

		public ObjectList SyntaxRules()
		{
			return this.syntaxRules;
		}

		private bool required;

		private int repeatCount;

		private int minLength;

		private int maxLength;

		private int occurrenceCount;

		private string id = "";

		private string name = "";

		private string description = "";

		private string dataType = "";

		private ObjectList qualifiers = new ObjectList();

		private ObjectList components = new ObjectList();

		private ObjectList syntaxRules = new ObjectList();
	}
}
