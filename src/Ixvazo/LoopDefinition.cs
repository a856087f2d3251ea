/*
 * Describes one segment: a tag that falls back to the label, an ordered list of field definitions
 * and a list of rule validators. Field definitions are appended in call order, and every
 * index-based lookup depends on that order. Validate runs every validator in turn on one segment
 * line. BuildXml writes a seg node whose children are the field definitions followed by the
 * validators.
 */
namespace Ixvazo
{
	/// <summary> Definition of one segment: its tag, its field definitions and the rule
	/// validators that are applied to it.
	/// </summary>
	internal sealed class LoopDefinition : SchemaNode
	{
		private System.String pattern = "";
		private ObjectList keys = new ObjectList();
		private ObjectList segmentPs = new ObjectList();

		public LoopDefinition()
		{
			// Passes 1 to the base; TransactionSet2.FindLoop only casts nodes whose SchemaNode
			// kind is 1.
			Reset(1);
		}

		/// <summary>
		/// Clears the tag, field definitions and validators; InterchangeFormat calls this before
		/// rebuilding a layout.
		/// </summary>
		public void Reset()
		{
			Reset(1);
			pattern = "";
			keys.Clear();
			segmentPs.Clear();
		}

		public override string GetTag()
		{
			// An empty tag falls back to the label.
			if (pattern.Length > 0)
			{
				return pattern;
			}
			else
			{
				return GetLabel();
			}
		}

		public void SetTag(System.String p)
		{
			pattern = p;
		}

		/// <summary>
		/// Counts field definitions. This method hides the base GetKind, so a call through a
		/// SchemaNode reference, as in TransactionSet2, does not reach it.
		/// </summary>
		public int GetKind()
		{
			return keys.GetCount();
		}

		public FieldDefinitionBase GetSegment(int i)
		{
			// An index at or past the count gives null instead of failing.
			if (i < keys.GetCount())
			{
				return (FieldDefinitionBase) keys.Get(i);
			}

			return null;
		}

		public SimpleElement GetFieldDefinition(int i)
		{
			return (SimpleElement) GetSegment(i);
		}

		public SchemaGroup GetCompositeDefinition(int i)
		{
			return (SchemaGroup) GetSegment(i);
		}

		/// <summary>
		/// True only for a composite definition; a missing or simple definition gives false.
		/// </summary>
		public bool IsSegmentRequired(int i)
		{
			FieldDefinitionBase key = GetSegment(i);

			return key != null && key.IsComposite();
		}

		public void AddSegment(FieldDefinitionBase key)
		{
			keys.Add(key);
		}

		public void AddField(string seg, int type, int minL, int maxL)
		{
			AddOptionalField(seg, type, minL, maxL, false);
		}

		public void AddOptionalField(string seg, int type, int minL, int maxL, bool optional)
		{
			CreateField(seg, type, minL, maxL, optional, "");
		}

		public void CreateField(string seg, int type, int minL, int maxL, bool optional, string desc)
		{
			SimpleElement newKey = new SimpleElement();

			newKey.SetValue(seg);
			newKey.SetTypeCode(type);
			newKey.SetMinLength(minL);
			newKey.SetMaxLength(maxL);
			newKey.SetNote(desc);

			// Non-optional fields keep SimpleElement's default minimum occurrence.
			if (optional)
			{
				newKey.SetMinOccurs(0);
			}

			AddSegment(newKey);
		}

		public void AddComposite(string seg, bool optional)
		{
			CreateComposite(seg, optional, "");
		}

		public void CreateComposite(string seg, bool optional, string desc)
		{
			SchemaGroup newKey = new SchemaGroup();

			newKey.SetValue(seg);
			newKey.SetNote(desc);

			if (optional)
			{
				newKey.SetMinOccurs(0);
			}

			AddSegment(newKey);
		}

		/// <summary>
		/// Sums the maximum lengths; for example, 3, 2 and 5 give 10.
		/// </summary>
		public int TotalLength()
		{
			int length = 0;

			for (int i = 0;i < keys.GetCount();i ++)
			{
				FieldDefinitionBase key = (FieldDefinitionBase) keys.Get(i);

				length += key.GetMaxLength();
			}

			return length;
		}

		public void AddValidator(ElementRuleValidator rSegmentP)
		{
			segmentPs.Add(rSegmentP);
		}

		public void SetValidators(ObjectList v)
		{
			// Replaces the whole validator list with the given one.
			segmentPs = v;
		}

		public void Validate(ElementLookup sLine, int fieldcnt, string fDelim, int schema_version, int reppos, int Rcnt, ILogEntryWriter log)
		{
			// Validators run in the order they were added.
			for (int i = 0; i < segmentPs.GetCount(); i++)
			{
				((ElementRuleValidator) segmentPs.Get(i)).Validate(sLine, fieldcnt, fDelim, schema_version, reppos, Rcnt, log);
			}
		}

		public override XmlNode BuildXml()
		{
			ObjectList r = new ObjectList();
			r.Add(NodeFactory.CreateAttribute("tag", GetTag()));
			r.Add(NodeFactory.CreateAttribute("name", GetLabel()));
			r.Add(NodeFactory.CreateIntAttribute("minOccurs", GetMinOccurs()));
			r.Add(NodeFactory.CreateIntAttribute("maxOccurs", GetMaxOccurs()));
			XmlNode segment = NodeFactory.CreateNode("seg", r, "");

			for (int i = 0; i < GetKind(); ++i)
			{
				FieldDefinitionBase key = GetSegment(i);
				segment.AppendChild(key.GetChildElements());
			}

			for (int s = 0; s < segmentPs.GetCount(); ++s)
			{
				ElementRuleValidator segmentP = (ElementRuleValidator) segmentPs.Get(s);
				segment.AppendChild(segmentP.BuildXml());
			}
			return segment;
		}
	}
}
