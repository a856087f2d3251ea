/*
 * Turns a TransactionSchema loaded by SchemaLoader3 into a TransactionSet2 tree. BuildJson creates
 * the root, then AddSegments walks the top-level definitions and AddNode recurses: definitions
 * with children become loop nodes, and childless ones become LoopDefinition nodes filled from the
 * segment definition with the same tag. AddFields, BuildComposite and BuildSimple expand each
 * segment's elements into field nodes. sequenceNames keeps every leaf label handed out during the
 * converter's life.
 */
namespace Ixvazo
{
	//===================================================================
	//
	// class SchemaConverter
	//
	//===================================================================
	
	
/*---CLASS DECLARATION----------------*/
internal sealed class SchemaConverter : AtomBase
{

	//---CONSTRUCTORS---------------------

	public SchemaConverter() : base()
	{
	}
	
	
	//---CLASS INSTANCE METHODS-----------
	public TransactionSet2 BuildJson(string path, ByteStream2 input, string name)
	{
		TransactionSchema schema = SchemaLoader3.LoadSchema(path, input, name);
		TransactionSet2 result = new TransactionSet2();
		result.SetSpecName("JSON");
		result.SetDocType(schema.Release());
		result.SetVersion(schema.DocumentType());
		// The label joins maxOccurs, IsRequired and minOccurs with underscores, read from the new
		// set.
		string label = result.GetMaxOccurs() + "_" + result.IsRequired() + "_" + result.GetMinOccurs();
		result.SetLabel(label);
		AddSegments(result, schema);
		return result;
	}
	
	void AddSegments(SchemaNode parent, TransactionSchema schema)
	{
		for (int i = 0; i < schema.SegmentCount(); ++i)
		{
			ElementDefinition s = schema.GetSegment(i);
			// A null entry stops the whole conversion with code 1044.
			if (s == null)
				throw new PgpException(1044, "Cannot find schema.");
			AddNode(parent, schema, s);
		}
	}
	
	void AddNode(SchemaNode parent, TransactionSchema schema, ElementDefinition definition)
	{
		if (definition.HasChildren())
		{
			SchemaNode x = null;
			if (!definition.IsAlternate())
			{
				LoopNode f = new LoopNode();
				x = f;
			}
			else
			{
				LoopNode2 f = new LoopNode2();
				x = f;
			}
			
			// The node is attached before its label and counts are set, and its children are then
			// added under it recursively in definition order.
			parent.AddChild(x);
			
			string s = definition.GetTag();
			if (!Hl7Utilities.IsNullOrEmpty(s))
			{
				x.SetLabel(s);
			}
			x.SetMaxOccurs(definition.GetMaxOccurs());
			x.SetMinOccurs(definition.GetMinOccurs());
			
			ObjectList p = definition.GetChildren();
			int l = p.GetCount();
			for (int i = 0; i < l; ++i)
			{
				ElementDefinition j = (ElementDefinition)p.Get(i);
				AddNode(x, schema, j);
			}
		}
		else
		{
			LoopDefinition f = new LoopDefinition();
			parent.AddChild(f);
			f.SetTag(definition.GetTag());
			f.SetMinOccurs(definition.GetMinOccurs());
			f.SetMaxOccurs(definition.GetMaxOccurs());
			
			// The label comes from Hl7Utilities.NextSequenceName with this converter's
			// sequenceNames table, which stays filled across every leaf of the build.
			string n = Hl7Utilities.NextSequenceName(sequenceNames, definition.GetTag(), false);
			f.SetLabel(n);

			SegmentDefinition q = schema.FindSegment(definition.GetTag());
			if (q == null)
				throw Hl7Utilities.SchemaValidationError("Could not find segment " + definition.GetTag());
			
			AddFields(f, q);
			f.SetQualifier(q.GetCode());
			// Validators from the definition's own element list take precedence; the segment
			// definition's list is used only when that one is empty.
			if (definition.ElementCount() > 0)
				f.SetValidators(definition.GetElementList());
			else
				f.SetValidators(q.GetChildren());
		}
	}
	
	void AddFields(LoopDefinition segment, SegmentDefinition definition)
	{
		FieldDefinitionBase c = null;
		for (int i = 0; i < definition.CompositeCount(); ++i)
		{
			SchemaElement u = definition.GetComposite(i);
			int l = u.OccurrenceCount();
			// Each occurrence adds its own field node, so an element with OccurrenceCount 3
			// appears as three consecutive fields of the segment.
			for (int j = 0; j < l; ++j)
			{
				if (u.HasComponents())
				{
					c = BuildComposite(u);
				}
				else
				{
					c = BuildSimple(u);
				}
				segment.AddSegment(c);
			}
		}
	}
	
	SchemaGroup BuildComposite(SchemaElement element)
	{
		SchemaGroup x = new SchemaGroup();
		for (int i = 0; i < element.ComponentCount(); ++i)
		{
			SchemaElement f = element.GetComponent(i);
			int l = f.OccurrenceCount();
			for (int j = 0; j < l; ++j)
			{
				if (f.HasComponents())
				{
					x.AddChild(BuildComposite(f));
				}
				else
				{
					x.AddChild(BuildSimple(f));
				}
			}
		}
		
		x.SetValue(element.Name());
		x.SetLabel(element.Id());
		x.SetNote(element.Description());
		// ToInt maps IsRequired true to minOccurs 1 and false to 0.
		x.SetMinOccurs(ToInt(element.IsRequired()));
		x.SetMaxOccurs(element.RepeatCount());
		x.SetRules(element.SyntaxRules());
		return x;
	}
	
	SimpleElement BuildSimple(SchemaElement element)
	{
		SimpleElement b = new SimpleElement();
		b.SetValue(element.Name());
		b.SetLabel(element.Id());
		b.SetNote(element.Description());
		b.SetMinLength(element.MinLength());
		b.SetMaxLength(element.MaxLength());
		b.SetTypeCode(Hl7Utilities.DataTypeCode(element.DataType()));
		b.SetMinOccurs(ToInt(element.IsRequired()));
		b.SetMaxOccurs(element.RepeatCount());
		
		// Only the first qualifier feeds the value list and attribute table; further qualifiers
		// are not read.
		if (element.QualifierCount() > 0)
		{
			SegmentData r = element.GetQualifier(0);
			b.SetValues(r.GetElements());
			b.SetAttributes(r.ToHashtable());
		}
		
		return b;
	}
	
	int ToInt(bool value)
	{
		if (value)
		{
			return 1;
		}
		
		return 0;
	}

	//---PRIVATE CLASS DATA---------------

	private System.Collections.Hashtable sequenceNames = new System.Collections.Hashtable();
} //End class SchemaConverter
}
