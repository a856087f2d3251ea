using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
namespace talvoria
{
	/// <summary>
	/// Holds a schema declaration together with a list of named document parameters.
	/// </summary>	
	internal sealed class SchemaParameterSet : RBk
	{
		private System.Collections.Hashtable parameterTable = null;
		private string schemaDeclaration = "";
		private RCi parameterNames = new RCi();
		private RCi parameterValues = new RCi();
	
		/// <summary>
		/// Initializes the instance.
		/// </summary>
		public SchemaParameterSet()
		{
		}
	
		/// <summary>
		/// Resets the state, clears the schema declaration and the parameters.
		/// </summary>
		public void Reset()
		{
			schemaDeclaration = "";
			this.parameterNames.Clear();
			parameterValues.Clear();
		}
		
		/// <summary>
		/// Gets the schema declaration.
		/// </summary>
		public string GetSchemaDeclaration()
		{
			return schemaDeclaration;
		}
		
		/// <summary>
		/// Sets the schema declaration.
		/// </summary>
		public void SetSchemaDeclaration(string value)
		{
			schemaDeclaration = value;
		}
	
		/// <summary>
		/// Gets the document parameter value with the given index.
		/// </summary>
		public string GetParameterValue(int index)
		{
			return (string)parameterValues.s(index);
		}
	
		/// <summary>
		/// Sets the document parameter value at a specific index.
		/// </summary>
		public void SetParameterValue(int index, string value)
		{
			parameterValues.Y(value, index);
		}
		
		/// <summary>
		/// Adds a document parameter value to the end of the current list.
		/// </summary>
		public void AddParameterValue(string value)
		{
			parameterValues.Add(value);
		}
	
		/// <summary>
		/// Gets the document parameter name at given index.
		/// </summary>
		public string GetParameterName(int index)
		{
			return (string)this.parameterNames.s(index);
		}
	
		/// <summary>
		/// Sets the document parameter name at a specific index. 
		/// </summary>
		public void SetParameterName(int index, string name)
		{
			this.parameterNames.Y(name, index);
		}
		
		/// <summary>
		/// Adds a new document parameter name to the end of the current list.
		/// </summary>
		public void AddParameterName(string name)
		{
			this.parameterNames.Add(name);
		}
		
		/// <summary>
		/// Gets the number of document parameters.
		/// </summary>
		public int GetParameterCount()
		{
			return this.parameterNames.T();
		}
		
		/// <summary>
		/// Gets the list of document parameter names.
		/// </summary>
		public RCi GetParameterNames()
		{
			return this.parameterNames;
		}
	
		/// <summary>
		/// Returns a hashtable with the parameters (name,value).
		/// </summary>
		public System.Collections.Hashtable GetParameterTable()
		{
			// The table is built once and cached; names or values changed later are not reflected,
			// and Reset does not clear the cache.
			if (this.parameterTable != null)
			{
				return this.parameterTable;
			}
			System.Collections.Hashtable table = new System.Collections.Hashtable();
			for (int count = this.GetParameterCount(), index = 0; index < count; index++)
			{
				// Names and values are paired by index, so both lists must be the same length; the
				// count is taken from the names list.
				RBR.D(table, this.parameterNames.s(index), parameterValues.s(index));
			}
			this.parameterTable = table;
			return this.parameterTable;
		}
	}
	
	/// <summary>
	/// Data source reader for JSON Schema.
	/// </summary>	
	internal sealed class JsonSchemaReader : RBk
	{
		private System.Collections.Hashtable nameTable;
		
		public JsonSchemaReader()
		{
			nameTable = new System.Collections.Hashtable();
		}
	
		public RTf Read(string path, RCD stream, string jsonNamespace)
		{
			RRH source = RRB.B(path, stream, jsonNamespace);
			RTf schema = new RTf();
			schema.w("JSON");
			schema.I(source.c());
			schema.c(source.X());
			// The schema name is built from three schema values joined by underscores, set after
			// the values it reads.
			string schemaName = schema.q() + "_" + schema.T() + "_" + schema.p();
			schema.U(schemaName);
			this.ReadItems(schema, source);
			return schema;
		}
	
		private void ReadItems(SchemaObject parent, RRH source)
		{
			for (int index = 0; index < source.h(); index++)
			{
				SchemaItem item = source.T(index);
				if (item == null)
				{
					// A null item at any index stops the whole read; no part of the schema is
					// returned.
					throw new RBi(1044, "Cannot find schema.");
				}
				this.ReadItem(parent, source, item);
			}
		}
		
		private void ReadItem(SchemaObject parent, RRH source, SchemaItem item)
		{
			if (item.HasItems())
			{
				SchemaObject group = null;
				// Items with sub-items become loops unless marked as containers; items without
				// sub-items are always segments.
				if (!item.IsContainer())
				{
					group = new SchemaLoop();
				}
				else
				{
					group = new iCB();
				}
				parent.AddChild(group);
				string tag = item.GetTag();
				// A group keeps its default empty name when the tag is empty.
				if (!Rim.q(tag))
				{
					group.SetName(tag);
				}
				group.SetMaxOccurs(item.GetMaxOccurs());
				group.SetMinOccurs(item.GetMinOccurs());
				RCi subItems = item.GetItems();
				for (int index = 0; index < subItems.T(); index++)
				{
					SchemaItem subItem = (SchemaItem)subItems.s(index);
					this.ReadItem(group, source, subItem);
				}
				return;
			}
			RTk segment = new RTk();
			parent.AddChild(segment);
			segment.B(item.GetTag());
			segment.SetMinOccurs(item.GetMinOccurs());
			segment.SetMaxOccurs(item.GetMaxOccurs());
			// Segment names come from a shared lookup table on the reader instance, so names stay
			// consistent across all segments read by one reader.
			segment.SetName(Rim.J(this.nameTable, item.GetTag(), false));
			SchemaSegment definition = source.e(item.GetTag());
			if (definition == null)
			{
				// Every segment tag used in the structure must have a definition in the source;
				// otherwise reading fails.
				throw Rim.OD("Could not find segment " + item.GetTag());
			}
			this.ReadElements(segment, definition);
			segment.SetDescription(definition.GetDescription());
			// Qualifiers given on the item override the qualifiers of the segment definition.
			if (item.GetQualifierCount() > 0)
			{
				segment.s(item.GetQualifiers());
				return;
			}
			segment.s(definition.GetQualifiers());
		}
		
		private void ReadElements(RTk segment, SchemaSegment definition)
		{
			RsQ element = null;
			for (int index = 0; index < definition.GetElementCount(); index++)
			{
				RRY declaration = definition.GetElement(index);
				// Each declaration is added once per repeat, so a declaration with a repeat count
				// of 3 yields 3 separate element entries in the segment.
				for (int repeat = 0; repeat < declaration.a(); repeat++)
				{
					if (declaration.p())
					{
						element = this.CreateComposite(declaration);
					}
					else
					{
						element = this.CreateElement(declaration);
					}
					segment.K(element);
				}
			}
		}
		
		private iBk CreateComposite(RRY declaration)
		{
			iBk composite = new iBk();
			for (int index = 0; index < declaration.R(); index++)
			{
				RRY child = declaration.L(index);
				// Nested declarations repeat the same way as top-level ones, and composites may
				// nest recursively.
				for (int repeat = 0; repeat < child.a(); repeat++)
				{
					if (child.p())
					{
						composite.X((RsQ)this.CreateComposite(child));
					}
					else
					{
						composite.X((RsQ)this.CreateElement(child));
					}
				}
			}
			composite.U(declaration.g());
			composite.B(declaration.I());
			composite.L(declaration.D());
			composite.M(this.ToFlag(declaration.n()));
			composite.v(declaration.J());
			composite.s(declaration.s());
			return composite;
		}
		
		private RGN CreateElement(RRY declaration)
		{
			RGN element = new RGN();
			((RsQ)element).U(declaration.g());
			element.B(declaration.I());
			element.L(declaration.D());
			element.h(declaration.o());
			element.X(declaration.f());
			element.I(Rim.c(declaration.K()));
			element.M(this.ToFlag(declaration.n()));
			element.v(declaration.J());
			// Only the first parameter set of a declaration is used; any others are ignored.
			if (declaration.v() > 0)
			{
				SchemaParameterSet parameters = declaration.bI(0);
				element.f(parameters.GetParameterNames());
				element.n(parameters.GetParameterTable());
			}
			return element;
		}
		
		private int ToFlag(bool value)
		{
			if (value)
			{
				return 1;
			}
			return 0;
		}
	}
	
	/// <summary>
	/// Represents a message segment definition with its elements and qualifiers.
	/// </summary>	
	internal sealed class SchemaSegment : RBk
	{
		private string tag = "";
		private string description = "";
		private RCi elements = new RCi();
		private RCi qualifiers = new RCi();
		
		/// <summary>
		/// Initializes the instance.
		/// </summary>
		public SchemaSegment()
		{
		}
		
		/// <summary>
		/// Initializes the instance with a segment tag.
		/// </summary>
		public SchemaSegment(string tag)
		{
			this.tag = tag;
		}
		
		/// <summary>
		/// Resets the tag, description and elements.
		/// </summary>
		public void Reset()
		{
			Reset("");
		}
		
		/// <summary>
		/// Resets the description and elements and sets a new tag.
		/// </summary>
		public void Reset(string tag)
		{
			this.tag = tag;
			description = "";
			elements.Clear();
		}
		
		/// <summary>
		/// Gets segment tag.
		/// </summary>
		public string GetTag()
		{
			return tag;
		}
		
		/// <summary>
		/// Gets segment description.
		/// </summary>
		public string GetDescription()
		{
			return description;
		}
		
		/// <summary>
		/// Sets segment description.
		/// </summary>
		public void SetDescription(string value)
		{
			description = value;
		}
		
		/// <summary>
		/// Gets the number of element declarations.
		/// </summary>
		public int GetElementCount()
		{
			return elements.T();
		}
		
		/// <summary>
		/// Gets the element declaration at index.
		/// </summary>
		public RRY GetElement(int index)
		{
			return (RRY)elements.s(index);
		}
		
		/// <summary>
		/// Adds an element declaration.
		/// </summary>
		public void AddElement(RRY element)
		{
			elements.Add(element);
		}
		
		/// <summary>
		/// Sets the segment qualifier information.
		/// </summary>
		public void SetQualifiers(RCi value)
		{
			qualifiers = value;
		}
		
		/// <summary>
		/// Gets the segment qualifier information.
		/// </summary>
		public RCi GetQualifiers()
		{
			return qualifiers;
		}
	}
	
	/// <summary>
	/// Defines the schema declaration for a segment, loop or container.
	/// </summary>	
	internal sealed class SchemaItem : RBk
	{
		private int minOccurs;
		private int maxOccurs;
		private bool isContainer;
		private string tag = "";
		private RCi items = new RCi();
		private RCi qualifiers = new RCi();
		
		/// <summary>
		/// Initializes the instance.
		/// </summary>
		public SchemaItem()
		{
			minOccurs = 1;
			this.maxOccurs = 1;
			isContainer = false;
		}
		
		/// <summary>
		/// Resets the state of the class.
		/// </summary>
		public void Reset()
		{
			minOccurs = 1;
			this.maxOccurs = 1;
			isContainer = false;
			tag = "";
			items.Clear();
		}
		
		/// <summary>
		/// Gets tag.
		/// </summary>
		public string GetTag()
		{
			return tag;
		}
		
		/// <summary>
		/// Sets tag.
		/// </summary>
		public void SetTag(string value)
		{
			tag = value;
		}
		
		/// <summary>
		/// Gets minimum occurences.
		/// </summary>
		public int GetMinOccurs()
		{
			return minOccurs;
		}
		
		/// <summary>
		/// Sets minimum occurences.
		/// </summary>
		public void SetMinOccurs(int value)
		{
			minOccurs = value;
		}
		
		/// <summary>
		/// Gets maximum occurences.
		/// </summary>
		public int GetMaxOccurs()
		{
			return this.maxOccurs;
		}
		
		/// <summary>
		/// Sets maximum occurences.
		/// </summary>
		public void SetMaxOccurs(int value)
		{
			this.maxOccurs = value;
		}
		
		/// <summary>
		/// Gets whether it is a container.
		/// </summary>
		public bool IsContainer()
		{
			return isContainer;
		}
		
		/// <summary>
		/// Sets whether it is a container.
		/// </summary>
		public void SetContainer(bool value)
		{
			isContainer = value;
		}
		
		/// <summary>
		/// Gets the sub-items.
		/// </summary>
		public RCi GetItems()
		{
			return items;
		}
		
		/// <summary>
		/// Adds a sub-item.
		/// </summary>
		public void AddItem(SchemaItem item)
		{
			items.Add(item);
		}
		
		/// <summary>
		/// Gets the number of sub-items.
		/// </summary>
		public int GetItemCount()
		{
			return items.T();
		}
		
		/// <summary>
		/// Gets a sub-item at index.
		/// </summary>
		public SchemaItem GetItem(int index)
		{
			return (SchemaItem)items.s(index);
		}
		
		/// <summary>
		/// Gets whether there are sub-items.
		/// </summary>
		public bool HasItems()
		{
			return items.T() > 0;
		}
		
		/// <summary>
		/// Sets the optional segment qualifier information.
		/// </summary>
		public void SetQualifiers(RCi value)
		{
			this.qualifiers = value;
		}
		/// <summary>
		/// Gets the optional segment qualifier information.
		/// </summary>
		public RCi GetQualifiers()
		{
			return this.qualifiers;
		}
		
		/// <summary>
		/// Gets the number of qualifier elements.
		/// </summary>
		public int GetQualifierCount()
		{
			return this.qualifiers.T();
		}
	}
	
	/// <summary>
	/// Implements a stream filter which adds content to a byte hash while reading from a source device and passing along the same data stream.
	/// </summary>
	/// <remarks>
	/// The constructor accepts a source device and a byte hash where the read data is stored.
	/// </remarks>
	internal sealed class ByteHashInputStream : RCD
	{
		private iBC hash;
		private RCD source;
		public ByteHashInputStream(RCD source, iBC hash, string name) : this(source, hash, name, null, true)
		{
		}
		private string name = "";
		private bool ownsSource = true;
		private byte[] singleByte = new byte[1];
		
		/// <summary>
		/// Initializes the filter stream.
		/// </summary>
		/// <param name="source">Source stream.</param>
		/// <param name="hash">Byte hash instance.</param>
		/// <param name="name">Name of the key in the byte hash where data for this filter is stored.</param>
		/// <param name="initialValue">Value stored under the key before reading, if not empty.</param>
		/// <param name="ownsSource">Whether closing the filter closes the source stream.</param>
		/// <remarks>
		/// If the byte hash instance is null, the filter passes the input through unchanged.
		/// </remarks>
		public ByteHashInputStream(RCD source, iBC hash, string name, string initialValue, bool ownsSource)
		{
			this.source = source;
			this.hash = hash;
			if (name == null){
				name = "";
			}
			this.name = name;
			this.ownsSource = ownsSource;
			// An initial value is stored before any data is read, so the hash entry starts with
			// it.
			if (this.hash != null && initialValue != null && initialValue.Length > 0){
				this.hash.I(this.name, initialValue);
			}
		}
		
		/// <inheritDoc />
		/// <remarks>
		/// Returns the available bytes of the source device.
		/// </remarks>
		public override int tS()
		{
			return source.tS();
		}
		
		/// <inheritDoc />
		/// <remarks>
		/// Reads a byte from the source device and adds it to the byte hash.
		/// </remarks>
		public override int tm()
		{
			int value = source.tm();
			if (value != -1){
				// The byte is copied into a reused one-byte buffer so the hash gets the same data
				// as the bulk read path, without an allocation per byte.
				singleByte[0] = (byte)(value & 255);
				if (hash != null){
					hash.c(name, singleByte, 0, 1);
				}
			}
			return value;
		}
		
		/// <inheritDoc />
		/// <remarks>
		/// Reads bytes from the source device and adds them to the byte hash.
		/// </remarks>
		public override int EF(byte[] buffer, int offset, int count)
		{
			count = source.EF(buffer, offset, count);
			if (count > 0 && hash != null){
				hash.c(name, buffer, offset, count);
			}
			return count;
		}

		/// <inheritDoc />
		/// <remarks>
		/// Will close the inner input stream if <paramref name="ownsSource"/> was set to true in the constructor.
		/// </remarks>
		public override void tG()
		{
			// A nested hash filter is always closed, even when this filter does not own its
			// source, so chained filters are closed together.
			if (this.ownsSource || source is ByteHashInputStream){
				try
				{
					source.tG();
				}
				catch (IOException)
				{
				}
			}
		}
	}
	
	/// <summary>
	/// Implements a stream filter which writes a copy of the data to a second stream while reading from a source device and passing along the same data stream.
	/// </summary>
	internal sealed class CopyingInputStream : RCD
	{
		private RCD copy;
		private RCD source;
		private bool closeSource = true;
		
		/// <summary>
		/// Initializes the filter stream.
		/// </summary>
		/// <param name="source">Source stream.</param>
		/// <param name="copy">Stream receiving a copy of the data.</param>
		public CopyingInputStream(RCD source, RCD copy)
		{
			this.source = source;
			this.copy = copy;
		}
		
		/// <summary>
		/// Initializes the filter stream.
		/// </summary>
		/// <param name="source">Source stream.</param>
		/// <param name="copy">Stream receiving a copy of the data.</param>
		/// <param name="closeSource">Whether to automatically close the underlying source stream.</param>
		public CopyingInputStream(RCD source, RCD copy, bool closeSource)
		{
			this.source = source;
			this.copy = copy;
			this.closeSource = closeSource;
		}
		
		/// <inheritDoc />
		/// <remarks>
		/// Returns the available bytes of the source device.
		/// </remarks>
		public override int tS()
		{
			return this.source.tS();
		}
		
		/// <inheritDoc />
		/// <remarks>
		/// Reads a byte from the source and writes it to the copy stream.
		/// </remarks>
		public override int tm()
		{
			int value = this.source.tm();
			if (value != -1){
				copy.PC(value);
			}
			return value;
		}
		
		/// <inheritDoc />
		/// <remarks>
		/// Reads bytes from source and writes them to the copy stream.
		/// </remarks>
		public override int EF(byte[] buffer, int offset, int count)
		{
			count = this.source.EF(buffer, offset, count);
			if (count > 0){
				copy.EN(buffer, offset, count);
			}
			return count;
		}
		
		/// <inheritDoc />
		/// <remarks>
		/// Closes the source stream when configured, then flushes and closes the copy stream.
		/// </remarks>
		public override void tG()
		{
			// The source is closed first, then the copy is flushed and closed; each step swallows
			// IO errors so one failure does not skip the rest.
			if (closeSource || this.source is ByteHashInputStream){
				try
				{
					this.source.tG();
				}
				catch (IOException)
				{
				}
			}
			try
			{
				copy.AV();
			}
			catch (IOException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
			try{
				copy.tG();
			}
			catch (IOException)
			{
			}
		}
	}
	
	/// <summary>
	/// Represents a message loop. Schema loops do not support loop data content.
	/// </summary>	
	internal sealed class SchemaLoop : SchemaObject
	{
		/// <summary>
		/// Initializes the instance.
		/// </summary>
		public SchemaLoop()
		{
			// Type 2 marks this object as a loop for IsLoop and error reporting.
			Reset(2);
		}
	
		/// <summary>
		/// Gets the tag of the first child, or an empty string if there is none.
		/// </summary>
		public override string GetTag()
		{
			// The tag of a loop is taken from its first child, following nested first loops
			// recursively; an empty loop has an empty tag.
			if (GetChildCount() > 0 && IsLoop(0))
			{
				return GetLoop(0).GetTag();
			}
			if (GetChildCount() > 0)
			{
				return GetChild(0).GetTag();
			}
			return "";
		}
		
		/// <inheritDoc />
		public override string ToString()
		{
			return "{ " + GetTag() + "[" + GetMinOccurs() + "," + GetMaxOccurs() + "] }";
		}
		
		/// <inheritDoc />
		public override iNB ToStructureXml()
		{
			RCi attributes = new RCi();
			attributes.Add(iHf.L("name", GetName()));
			attributes.Add(iHf.s("minOccurs", GetMinOccurs()));
			attributes.Add(iHf.s("maxOccurs", GetMaxOccurs()));
			iNB node = iHf.a("loop", attributes, "");
			AppendChildrenXml(node);
			return node;
		}
	}

	
	/// <summary>
	/// Represents a validation rule which dictates how the element should relate to a list of others.
	/// </summary>	
	internal sealed class RelationalRule : RBk
	{
		private int ruleType;
		private RCi subjects = new RCi();
		
		/// <summary>
		/// Initializes the instance.
		/// </summary>
		/// <remarks>
		/// The default type is Paired.
		/// </remarks>
		public RelationalRule()
		{
			// Type 2 selects the Paired check in Validate.
			ruleType = 2;
		}
		
		/// <summary>
		/// Resets the state of the object and sets a new rule type.
		/// </summary>
		public void Reset(int type)
		{
			ruleType = type;
			subjects.Clear();
		}
		
		/// <summary>
		/// Gets the current validation rule type.
		/// </summary>
		public int GetRuleType()
		{
			return ruleType;
		}
		
		/// <summary>
		/// Sets the validation rule type.
		/// </summary>
		public void SetRuleType(int type)
		{
			ruleType = type;
		}
		
		/// <summary>
		/// Gets the main element involved in the validation.
		/// </summary>
		public string GetFirstSubject()
		{
			// Throws if no subjects were added; the first-subject rules rely on at least one
			// subject.
			return (string)subjects.s(0);
		}
		
		/// <summary>
		/// Adds an element name to the list of subjects.
		/// </summary>
		public void AddSubject(string name)
		{
			// Empty names are dropped, so subject positions count only non-empty names.
			if (Rim.q(name))
			{
				return;
			}
			subjects.Add(name);
		}
		
		/// <summary>
		/// Validates structure in the given validation info and reports all mismatches to the error writer.
		/// </summary>
		public void Validate(iBj container, int segmentPosition, string segment, int elementPosition, int line, int column, RRl errors)
		{
			// Without an error sink nothing is checked, since every check only reports.
			if (errors == null)
			{
				return;
			}
			switch (ruleType)
			{
			// Unknown rule types are ignored without a report.
			default:
				return;
			case 2:
				ValidatePaired(container, segmentPosition, segment, elementPosition, line, column, errors);
				return;
			case 3:
				this.ValidateRequired(container, segmentPosition, segment, elementPosition, line, column, errors);
				return;
			case 1:
				ValidateExclusion(container, segmentPosition, segment, elementPosition, line, column, errors);
				return;
			case 5:
				ValidateConditional(container, segmentPosition, segment, elementPosition, line, column, errors);
				return;
			case 6:
				this.ValidateListConditional(container, segmentPosition, segment, elementPosition, line, column, errors);
				return;
			case 4:
				ValidateOneOrNone(container, segmentPosition, segment, elementPosition, line, column, errors);
				return;
			case 7:
				ValidateFirstThenNone(container, segmentPosition, segment, elementPosition, line, column, errors);
				return;
			}
		}
		
		/// <summary>
		/// Returns structure info in XML format.
		/// </summary>
		public iNB ToStructureXml()
		{
			RCi attributes = new RCi();
			attributes.Add(iHf.s("valType", this.GetRuleType()));
			string subjectList = "";
			for (int index = 0; index < subjects.T(); index++)
			{
				subjectList += subjects.s(index)?.ToString();
				if (index < subjects.T() - 1)
				{
					subjectList += ",";
				}
			}
			attributes.Add(iHf.L("subjects", subjectList));
			return iHf.a("relVal", attributes, "");
		}
		
		private void ValidateOneOrNone(iBj container, int segmentPosition, string segment, int elementPosition, int line, int column, RRl errors)
		{
			RCi present = new RCi();
			for (int index = 0; index < subjects.T(); index++)
			{
				string subject = (string)subjects.s(index);
				if (IsPresent(container, subject))
				{
					present.Add(subject);
				}
			}
			if (present.T() > 1)
			{
				string message = "One or None validation failed. Only one of the elements can be present or none should be present, but the following elements are present: ";
				for (int index = 0; index < present.T(); index++)
				{
					if (index > 0)
					{
						message += ", ";
					}
					message += (string)present.s(index);
				}
				errors.H(46, message, segmentPosition, segment, "000", "8", "I12", elementPosition, line, column);
			}
		}
		
		private void ValidateFirstThenNone(iBj container, int segmentPosition, string segment, int elementPosition, int line, int column, RRl errors)
		{
			if (!IsPresent(container, this.GetFirstSubject()))
			{
				return;
			}
			string present = "";
			// The first subject is the trigger and is skipped; only the later subjects are
			// checked.
			for (int index = 1; index < subjects.T(); index++)
			{
				string subject = (string)subjects.s(index);
				if (IsPresent(container, subject))
				{
					if (present.Length > 0)
					{
						present += ", ";
					}
					present += subject;
				}
			}
			if (present.Length > 0)
			{
				string message = "First, then None validation failed. Since element " + this.GetFirstSubject();
				message += " is present, none of these elements can be present: " + present;
				errors.H(45, message, segmentPosition, segment, "000", "8", "I12", elementPosition, line, column);
			}
		}
		
		private void ValidatePaired(iBj container, int segmentPosition, string segment, int elementPosition, int line, int column, RRl errors)
		{
			bool allPresent = true;
			bool anyPresent = false;
			string missing = "";
			for (int index = 0; index < subjects.T(); index++)
			{
				string subject = (string)subjects.s(index);
				if (IsPresent(container, subject))
				{
					anyPresent = true;
				}
				else
				{
					allPresent = false;
					missing += subject;
					// The separator follows every missing subject but the last in the list, so a
					// missing list can end with ", " when the last subject is present.
					if (index < subjects.T() - 1)
					{
						missing += ", ";
					}
				}
			}
			// Paired fails only when some but not all subjects are present; none present is
			// allowed.
			if (anyPresent && !allPresent)
			{
				string message = "Paired rule validation failed. The following elements are missing from this container: " + missing;
				errors.H(40, message, segmentPosition, segment, "000", "8", "1", elementPosition, line, column);
			}
		}
		
		private void ValidateRequired(iBj container, int segmentPosition, string segment, int elementPosition, int line, int column, RRl errors)
		{
			bool found = false;
			string checkedList = "";
			for (int index = 0; index < subjects.T(); index++){
				string subject = (string)subjects.s(index);
				checkedList += subject;
				if (index < subjects.T() - 1)
				{
					checkedList += ", ";
				}
				if (IsPresent(container, subject))
				{
					found = true;
					// Stops at the first present subject; the message lists only the subjects
					// checked so far, which is the full list when none is found.
					break;
				}
			}
			if (!found)
			{
				string message = "Required rule validation failed. At least one of the following elements must be present in this container: " + checkedList;
				errors.H(41, message, segmentPosition, segment, "000", "8", "I9", elementPosition, line, column);
			}
		}
		
		private void ValidateExclusion(iBj container, int segmentPosition, string segment, int elementPosition, int line, int column, RRl errors)
		{
			bool onePresent = false;
			bool morePresent = false;
			string checkedList = "";
			for (int index = 0; index < subjects.T(); index++)
			{
				string subject = (string)subjects.s(index);
				checkedList += subject;
				if (index < subjects.T() - 1)
				{
					checkedList += ", ";
				}
				if (IsPresent(container, subject))
				{
					if (onePresent)
					{
						morePresent = true;
						// Stops at the second present subject, so at most one report is made.
						break;
					}
					else
					{
						onePresent = true;
					}
				}
			}
			if (morePresent)
			{
				string message = "Exclusion rule validation failed. Only one of the of the following elements can be present in this container: " + checkedList;
				errors.H(42, message, segmentPosition, segment, "000", "8", "I12", elementPosition, line, column);
			}
		}
		
		private void ValidateConditional(iBj container, int segmentPosition, string segment, int elementPosition, int line, int column, RRl errors)
		{
			if (!IsPresent(container, this.GetFirstSubject()))
			{
				return;
			}
			string missing = "";
			for (int index = 1; index < subjects.T(); index++)
			{
				string subject = (string)subjects.s(index);
				if (!IsPresent(container, subject))
				{
					missing += subject;
					if (index < subjects.T() - 1)
					{
						missing += ", ";
					}
				}
			}
			if (missing.Length > 0)
			{
				string message = "Conditional rule validation failed. " + this.GetFirstSubject();
				message = message + " is present, but the following elements are missing from this container: " + missing;
				errors.H(43, message, segmentPosition, segment, "000", "8", "I12", elementPosition, line, column);
			}
		}
		
		private void ValidateListConditional(iBj container, int segmentPosition, string segment, int elementPosition, int line, int column, RRl errors)
		{
			if (!IsPresent(container, this.GetFirstSubject()))
			{
				return;
			}
			int presentCount = 0;
			string missing = "";
			for (int index = 1; index < subjects.T(); index++)
			{
				string subject = (string)subjects.s(index);
				if (IsPresent(container, subject))
				{
					presentCount++;
				}
				else
				{
					missing += subject;
					if (index < subjects.T() - 1)
					{
						missing += ", ";
					}
				}
			}
			// Passes when at least one of the later subjects is present; with only the trigger
			// subject, it always fails once the trigger is present.
			if (presentCount < 1)
			{
				string message = "List Conditional rule validation failed. " + this.GetFirstSubject();
				message = message + " is present, but none of the following elements could be found in this container: " + missing;
				errors.H(44, message, segmentPosition, segment, "000", "8", "I12", elementPosition, line, column);
			}
		}
		
		private bool IsPresent(iBj container, string name)
		{
			return container.GZ(name);
		}
	}
	
	/// <summary>
	/// Loads schemas in several formats and finds the schema to use for a message.
	/// </summary>	
	internal sealed class SchemaCatalog : RBk
	{
		private RCi schemaKeys = new RCi();
		private RCi schemaFileNames = new RCi();
		private RCi schemas = new RCi();
		private string defaultLoopName = "";
		private string loopStartTag = "";
		private string defaultStandard = "";
		private string defaultMessageType = "";
		private string jsonNamespace = "";
		
		/// <summary>
		/// Initializes the instance.
		/// </summary>
		public SchemaCatalog()
		{
			defaultLoopName = "Loop";
		}
		
		/// <summary>
		/// Resets the state of the catalog.
		/// </summary>
		public void Reset()
		{
			this.schemaKeys.Clear();
			schemaFileNames.Clear();
			schemas.Clear();
			this.loopStartTag = "";
			defaultLoopName = "Loop";
		}
		
		/// <summary>
		/// Gets the default loop name used when reading XSD schemas.
		/// </summary>
		/// <remarks>
		/// The default value is Loop.
		/// </remarks>
		public string GetDefaultLoopName()
		{
			return defaultLoopName;
		}
		
		/// <summary>
		/// Sets the default loop name used when reading XSD schemas.
		/// </summary>
		public void SetDefaultLoopName(string value)
		{
			defaultLoopName = value;
		}
		
		/// <summary>
		/// Sets the loop tag used when reading XSD schemas.
		/// </summary>
		public void SetLoopStartTag(string value)
		{
			this.loopStartTag = value;
		}
		
		/// <summary>
		/// Sets the standard used to build the lookup key of schemas that declare none.
		/// </summary>
		public void SetDefaultStandard(string value)
		{
			defaultStandard = value;
		}
		
		/// <summary>
		/// Sets the message type used to build the lookup key of schemas that declare none.
		/// </summary>
		public void SetDefaultMessageType(string value)
		{
			defaultMessageType = value;
		}
		
		/// <summary>
		/// Sets the value passed to the JSON schema reader.
		/// </summary>
		public void SetJsonNamespace(string value)
		{
			jsonNamespace = value;
		}
		
		/// <summary>
		/// Gets the loaded schemas.
		/// </summary>
		public RCi GetSchemas()
		{
			return schemas;
		}
		
		/// <summary>
		/// Loads the schema with the given path and schema format.
		/// </summary>
		public void Load(string path, int format)
		{
			try
			{
				// Automatic detection tries the binary header first, then the file extension, and
				// falls back to the default schema-set format for anything unrecognised.
				if (format == 0)
				{
					if (IsBinarySchema(path))
					{
						LoadBinary(path);
					}
					else
					{
						if (this.IsXsdFile(path))
						{
							this.LoadXsd(path);
						}
						else
						{
							if (IsPythonFile(path))
							{
								LoadBots(path);
							}
							else
							{
								if (this.IsConfigFile(path))
								{
									LoadAltova(path);
								}
								else
								{
									if (this.IsJsonFile(path))
									{
										this.LoadJson(path, null, jsonNamespace);
									}
									else
									{
										LoadSchemaSet(path);
									}
								}
							}
						}
					}
				}
				else
				{
					if (format == 1)
					{
						LoadBinary(path);
					}
					else
					{
						if (format == 2)
						{
							this.LoadXsd(path);
						}
						else
						{
							if (format == 3)
							{
								LoadSchemaSet(path);
							}
							else
							{
								if (format == 4)
								{
									LoadBots(path);
								}
								else
								{
									if (format == 5)
									{
										LoadAltova(path);
									}
									else
									{
										if (format == 6)
										{
											this.LoadJson(path, null, jsonNamespace);
										}
										else
										{
											throw new RBi(1044, "Invalid schema format.");
										}
									}
								}
							}
						}
					}
				}
				// The file name is recorded only after a successful load, so a load that throws
				// adds neither a schema nor a name.
				this.AddSchemaFileName(path);
			}
			catch (System.IO.IOException exception)
			{
				throw new RBi(exception);
			}
		}
		
		/// <summary>
		/// Attempts to find a schema declaration for a given message and subject (such as X12, 850).
		/// </summary>
		public RTf FindSchema(RiR message, string subject)
		{
			string key = message.Ob();
			string fullKey = null;
			// Only keys longer than 5 characters get a full key; shorter keys are used whole,
			// matching how AddSchemaKey cuts a default standard to 5 characters.
			if (key.Length > 5)
			{
				fullKey = (key + "-" + subject).ToUpper(System.Globalization.CultureInfo.InvariantCulture);
				key = RHz.Nv(key, 0, 5);
			}
			key = key + "-" + subject;
			key = key.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			int count = this.schemaKeys.T();
			for (int index = 0; index < count; index++)
			{
				// A full key is tried before the 5-character key, but both are tested in one pass,
				// so whichever matching entry comes first in load order wins; e.g. key "UNOA12"
				// with subject "850" gives full key "UNOA12-850" and short key "UNOA1-850".
				if (fullKey != null && fullKey.Equals(this.schemaKeys.s(index)) || key.Equals(this.schemaKeys.s(index)))
				{
					return (RTf)schemas.s(index);
				}
			}
			// The message format of the enclosing message, when there is one, takes precedence
			// over the message's own format for the fallback searches below.
			int messageFormat = message.OG();
			RiR outer = message.Oj();
			if (outer != null)
			{
				messageFormat = outer.OG();
			}
			// Fallback for format 1 with subject CONTRL: the first loaded schema whose key ends
			// with CONTRL is returned, whatever its standard.
			if (messageFormat == 1 && Rim.U(subject, "CONTRL"))
			{
				count = this.schemaKeys.T();
				for (int index = 0; index < count; index++)
				{
					key = (string)this.schemaKeys.s(index);
					if (key.EndsWith("CONTRL", System.StringComparison.Ordinal))
					{
						return (RTf)schemas.s(index);
					}
				}
			}
			// Fallback for format 4: matches the upper-cased key (such as "ABCDE-850") against the
			// stored file names, which had underscores turned into hyphens so that a file named
			// abcde_850.xsd can match.
			if (messageFormat == 4)
			{
				count = schemaFileNames.T();
				for (int index = 0; index < count; index++)
				{
					// Indexes into schemaFileNames and schemas are assumed to line up; that holds
					// only if every schema was loaded through the path Load overload, since the
					// stream loaders and LoadSchemaSet add no file name, or one name for several
					// schemas.
					if (((string)schemaFileNames.s(index)).IndexOf(key, System.StringComparison.Ordinal) >= 0)
					{
						return (RTf)schemas.s(index);
					}
				}
			}
			// Returns null when nothing matches; callers must handle the missing schema.
			return null;
		}
		
		/// <summary>
		/// Loads a schema with the given path using the binary schema format.
		/// </summary>
		public void LoadBinary(string path)
		{
			iHx reader = new iHx();
			RTf schema = reader.f(path);
			schemas.Add(schema);
			AddSchemaKey(schema);
		}
		
		/// <summary>
		/// Loads a schema with the given path using XSD schema format.
		/// </summary>
		public void LoadXsd(string path)
		{
			iHl reader = new iHl();
			reader.o(defaultLoopName);
			reader.X(this.loopStartTag);
			RTf schema = reader.e(path);
			schemas.Add(schema);
			AddSchemaKey(schema);
		}
		
		/// <summary>
		/// Loads a schema with the given path using BOTS (Python) schema format.
		/// </summary>
		public void LoadBots(string path)
		{
			iHO reader = new iHO();
			RTf schema = reader.X(path);
			schemas.Add(schema);
			AddSchemaKey(schema);
		}
		
		/// <summary>
		/// Loads a schema with the given path using Altova configuration schema format.
		/// </summary>
		public void LoadAltova(string path)
		{
			iHk reader = new iHk();
			RTf schema = reader.n(path);
			schemas.Add(schema);
			AddSchemaKey(schema);
		}
		
		/// <summary>
		/// Loads one or more schemas with the given path using the default schema format.
		/// </summary>
		public void LoadSchemaSet(string path)
		{
			RGC reader = new RGC();
			RTf[] loaded = reader.h(path);
			for (int index = 0; index < loaded.Length; index++)
			{
				schemas.Add(loaded[index]);
				AddSchemaKey(loaded[index]);
			}
		}
		
		/// <summary>
		/// Loads a schema with the given path or stream using JSON schema format.
		/// </summary>
		public void LoadJson(string path, RCD stream, string jsonNamespace)
		{
			JsonSchemaReader reader = new JsonSchemaReader();
			RTf schema = reader.Read(path, stream, jsonNamespace);
			schemas.Add(schema);
			AddSchemaKey(schema);
		}
		
		/// <summary>
		/// Loads a schema from the given input stream and schema format.
		/// </summary>
		/// <remarks>
		/// Automatic schema format is not supported for the stream overload.
		/// </remarks>
		public void Load(RCD stream, int format)
		{
			// Format codes are the same as in the path overload; automatic, BOTS and Altova need a
			// path and are rejected here.
			if (format == 0)
			{
				throw new RBi(1044, "Schema format (automatic) cannot be used with input stream.");
			}
			else
			{
				if (format == 1)
				{
					LoadBinary(stream);
				}
				else
				{
					if (format == 2)
					{
						LoadXsd(stream);
					}
					else
					{
						if (format == 3)
						{
							this.LoadSchemaSet(stream);
						}
						else
						{
							if (format == 4)
							{
								throw new RBi(1044, "Schema format (BOTS) cannot be used with input stream.");
							}
							else
							{
								if (format == 6)
								{
									this.LoadJson(null, stream, jsonNamespace);
								}
								else
								{
									if (format == 5)
									{
										throw new RBi(1044, "Schema format (Altova) cannot be used with input stream.");
									}
									else
									{
										throw new RBi(1044, "Invalid schema format.");
									}
								}
							}
						}
					}
				}
			}
		}
			
		/// <summary>
		/// Loads a schema from an input stream using the binary schema format.
		/// </summary>
		public void LoadBinary(RCD stream)
		{
			iHx reader = new iHx();
			RTf schema = reader.g(stream);
			AddSchemaKey(schema);
			schemas.Add(schema);
		}
		
		/// <summary>
		/// Loads a schema from an input stream using XSD schema format.
		/// </summary>
		public void LoadXsd(RCD stream)
		{
			iHl reader = new iHl();
			reader.o(defaultLoopName);
			reader.X(this.loopStartTag);
			RTf schema = reader.s(stream);
			AddSchemaKey(schema);
			schemas.Add(schema);
		}
		
		/// <summary>
		/// Loads one or more schemas from an input stream using the default schema format.
		/// </summary>
		public void LoadSchemaSet(RCD stream)
		{
			RGC reader = new RGC();
			RTf[] loaded = reader.J(stream);
			for (int index = 0; index < loaded.Length; index++)
			{
				AddSchemaKey(loaded[index]);
				schemas.Add(loaded[index]);
			}
		}
		
		/// <summary>
		/// Adds the upper-cased file name of a schema path to the list of file names.
		/// </summary>
		public void AddSchemaFileName(string path)
		{
			string fileName = path.Replace("\\", "/");
			fileName = RHz.IM(fileName, fileName.LastIndexOf('/') + 1).Replace("_", "-").ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			schemaFileNames.Add(fileName);
		}
		
		/// <summary>
		/// Assigns from another instance.
		/// </summary>
		public void Gx(SchemaCatalog source)
		{
			// Keys and schemas are copied entry by entry, but the schema objects themselves are
			// shared with the source; schemaFileNames is not copied.
			base.Gx(source);
			defaultLoopName = source.defaultLoopName;
			this.loopStartTag = source.loopStartTag;
			defaultStandard = source.defaultStandard;
			defaultMessageType = source.defaultMessageType;
			jsonNamespace = source.jsonNamespace;
			this.schemaKeys.Clear();
			for (int count = source.schemaKeys.T(), index = 0; index < count; index++)
			{
				this.schemaKeys.Add(source.schemaKeys.s(index));
			}
			schemas.Clear();
			for (int index = 0; index < source.schemas.T(); index++)
			{
				schemas.Add(source.schemas.s(index));
			}
		}
		
		private void AddSchemaKey(RTf schema)
		{
			// The lookup key comes from the schema; an empty key or a bare "-" means the schema
			// declared none.
			string key = schema.B();
			if (key.Length <= 0 || key.Equals("-"))
			{
				// The default key is used only when both the default standard and the default
				// message type are set; otherwise the empty or "-" key is stored as is and will
				// rarely match a lookup.
				if (defaultStandard.Length > 0 && defaultMessageType.Length > 0)
				{
					key = defaultStandard;
					if (key.Length > 5)
					{
						// The standard is cut to 5 characters so the key has the same form as the
						// short key built in FindSchema.
						key = RHz.Nv(key, 0, 5);
					}
					key = key + "-" + defaultMessageType;
				}
			}
			key = key.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			// One key is added per schema, keeping schemaKeys index-aligned with schemas; every
			// loader must call this exactly once for each schema it adds.
			this.schemaKeys.Add(key);
		}
		
		private bool IsXsdFile(string path)
		{
			return Rim.D(path).EndsWith(".xsd", System.StringComparison.Ordinal);
		}
		
		private bool IsPythonFile(string path)
		{
			return Rim.D(path).EndsWith(".py", System.StringComparison.Ordinal);
		}
		
		private bool IsConfigFile(string path)
		{
			return Rim.D(path).EndsWith(".config", System.StringComparison.Ordinal);
		}
		
		private bool IsJsonFile(string path)
		{
			return Rim.D(path).EndsWith(".json", System.StringComparison.Ordinal);
		}

		private bool IsBinarySchema(string path)
		{
			RCD stream = null;
			try
			{
				stream = new RCH(path);
				byte[] header = new byte[2];
				// The return value of the read is not checked; a file shorter than 2 bytes leaves
				// the header bytes at zero, which is then treated as a non-binary schema.
				stream.EF(header, 0, header.Length);
				if (header[0] == 7 && header[1] == 2)
				{
					return true;
				}
				else
				{
					if (header[0] == 7 && header[1] == 1)
					{
						// Header 7,1 marks a binary schema the reader cannot load, so it fails
						// here rather than falling back to a text format.
						throw new RBi(1044, "Invalid binary schema format. This binary schema is not compatible with this edition. Please recompile the schema.");
					}
					return false;
				}
			}
			finally
			{
				// The probe stream is always closed, including when the incompatible-header
				// exception is thrown.
				if (stream != null)
				{
					stream.tG();
				}
			}
		}
	}
	
	/// <summary>
	/// Error sink that only counts the reported errors.
	/// </summary>	
	internal sealed class ErrorCounter : RRl
	{
		private int errorCount;
		public ErrorCounter()
		{
			errorCount = 0;
		}
		
		public void H(int code, string message, int segmentPosition, string segment, string category, string segmentErrorCode, string elementErrorCode, int elementPosition, int line, int column)
		{
			errorCount++;
		}
		
		public int GetErrorCount()
		{
			return errorCount;
		}
	}
	
	/// <summary>
	/// Represents a generic schema base type (segment, loop or container). Should not be used directly.
	/// </summary>
	internal class SchemaObject : RBk
	{
		private SchemaObject parent;
		private System.Collections.Generic.List<SchemaObject> children = new System.Collections.Generic.List<SchemaObject>();
		private int minOccurs;
		private int maxOccurs;
		private int objectType;
		private string name = "";
		private string description = "";
		private bool hasQualifiers = false;
		private int commonDataSequence = -1;
		
		/// <summary>
		/// Initializes the instance.
		/// </summary>
		public SchemaObject()
		{
			objectType = 1;
			this.parent = null;
			minOccurs = 1;
			maxOccurs = 1;
			hasQualifiers = false;
			this.commonDataSequence = -1;
		}
	
		/// <summary>
		/// Resets the state of the object before subsequent use.
		/// </summary>
		public void Reset(int type)
		{
			children.Clear();
			name = "";
			this.description = "";
			this.parent = null;
			minOccurs = 1;
			maxOccurs = 1;
			hasQualifiers = false;
			this.commonDataSequence = -1;
			this.objectType = type;
		}
	
		/// <summary>
		/// Gets the schema type.
		/// </summary>
		/// <remarks>
		/// The type is 1 for a segment, 2 for a loop and 3 for a container.
		/// </remarks>
		public int GetObjectType()
		{
			return this.objectType;
		}
	
		/// <summary>
		/// Gets the tag of the current segment, container or its type. For loops, this returns the tag of its first segment or child.
		/// </summary>
		public virtual string GetTag()
		{
			return "";
		}
		
		/// <summary>
		/// Gets the name of the local name/tag representing this item.
		/// </summary>
		public string GetName()
		{
			return name;
		}
		
		/// <summary>
		/// Sets the name of the local name/tag representing this item.
		/// </summary>
		public void SetName(string value)
		{
			name = value;
		}
	
		/// <summary>
		/// Gets minimum occurences.
		/// </summary>
		public int GetMinOccurs()
		{
			return minOccurs;
		}
		
		/// <summary>
		/// Sets minimum occurences.
		/// </summary>
		public void SetMinOccurs(int value)
		{
			minOccurs = value;
		}
		
		/// <summary>
		/// Gets maximum occurences.
		/// </summary>
		public int GetMaxOccurs()
		{
			return maxOccurs;
		}
		
		/// <summary>
		/// Sets maximum occurences.
		/// </summary>
		public void SetMaxOccurs(int value)
		{
			maxOccurs = value;
		}
		
		/// <summary>
		/// Returns whether the item may be absent (minimum occurences of zero or less).
		/// </summary>
		public bool IsOptional()
		{
			return GetMinOccurs() <= 0;
		}
		
		/// <summary>
		/// Gets whether there are children marked as qualifiers.
		/// </summary>
		public bool HasQualifiers()
		{
			return hasQualifiers;
		}
		
		/// <summary>
		/// Sets whether there are children marked as qualifiers.
		/// </summary>
		public void SetHasQualifiers(bool value)
		{
			hasQualifiers = value;
		}
		
		/// <summary>
		/// Gets the common data sequence of the object.
		/// </summary>
		public int GetCommonDataSequence()
		{
			return this.commonDataSequence;
		}
		
		/// <summary>
		/// Sets the common data sequence of the object.
		/// </summary>
		public void SetCommonDataSequence(int value)
		{
			this.commonDataSequence = value;
		}
		
		/// <summary>
		/// Gets an additional description about this item.
		/// </summary>
		public string GetDescription()
		{
			return this.description;
		}
		
		/// <summary>
		/// Sets an additional description about this item.
		/// </summary>
		public void SetDescription(string value)
		{
			this.description = value;
		}
		
		/// <summary>
		/// Gets the parent schema object.
		/// </summary>
		public SchemaObject GetParent()
		{
			return this.parent;
		}
	
		/// <summary>
		/// Sets the parent schema object.
		/// </summary>
		protected internal void SetParent(SchemaObject value)
		{
			this.parent = value;
		}
		
		/// <summary>
		/// Gets the number of child objects, including any data definitions.
		/// </summary>
		public int GetChildCount()
		{
			return children.Count;
		}
		
		/// <summary>
		/// Adds a child schema object.
		/// </summary>
		public void AddChild(SchemaObject child)
		{
			// The parent is set when the child is added, so a child added to a second parent
			// belongs to the last one.
			child.SetParent(this);
			children.Add(child);
		}
		
		/// <summary>
		/// Gets the child element at index.
		/// </summary>
		public SchemaObject GetChild(int index)
		{
			return children[index];
		}
		
		/// <summary>
		/// Explicit cast for child element.
		/// </summary>
		public RTk GetSegment(int index)
		{
			return (RTk)GetChild(index);
		}
		
		/// <summary>
		/// Explicit cast for child element.
		/// </summary>
		public SchemaLoop GetLoop(int index)
		{
			return (SchemaLoop)GetChild(index);
		}
		
		/// <summary>
		/// Explicit cast for child element.
		/// </summary>
		public iCB GetContainer(int index)
		{
			return (iCB)GetChild(index);
		}
		
		/// <summary>
		/// Returns true if the child at the given index is a loop.
		/// </summary>
		public bool IsLoop(int index)
		{
			SchemaObject child = GetChild(index);
			// GetChild throws for an index out of range, so the null check only covers null
			// children stored in the list.
			return child != null && child.GetObjectType() == 2;
		}
		
		/// <summary>
		/// Returns true if the child at the given index is a container.
		/// </summary>
		public bool IsContainer(int index)
		{
			SchemaObject child = GetChild(index);
			return child != null && child.GetObjectType() == 3;
		}
		
		/// <summary>
		/// Returns true if the child at the given index has the specified tag, name or type.
		/// </summary>
		public bool HasTag(int index, string tag)
		{
			string childTag = "";
			SchemaObject child = GetChild(index);
			if (child != null)
			{
				childTag = child.GetTag();
			}
			return childTag.Equals(tag);
		}
		
		/// <summary>
		/// Reports a structure error for the missing required item.
		/// </summary>
		public void ReportMissing(RRl errors, int segmentPosition, string segment, int line, int column)
		{
			if (errors == null)
			{
				return;
			}
			string message = "The " + (GetObjectType() == 2 ? "loop" : "segment") + " " + GetName() + " with tag " + GetTag() + " is required, but was not found.";
			if (!Rim.q(segment))
			{
				message += "(Error processing segment: " + segment + ")";
			}
			// Type 1 is reported as a missing segment and every other type as a missing loop,
			// though the message text says "segment" for containers.
			if (GetObjectType() == 1)
			{
				errors.H(30, message, segmentPosition, segment, "000", "3", "", 0, line, column);
			}
			else
			{
				errors.H(31, message, segmentPosition, segment, "000", "I7", "", 0, line, column);
			}
		}
		
		/// <summary>
		/// Validates the number of occurences and reports a structure error if appropriate.
		/// </summary>
		public void ReportOccurrences(RRl errors, int occurrences, int segmentPosition, string segment, int line, int column)
		{
			if (errors == null)
			{
				return;
			}
			string message = (GetObjectType() == 2 ? "Loop" : "Segment") + " " + GetName();
			// Too many occurrences is reported only when the count is exactly one over the
			// maximum, so the caller can call this after each occurrence and get a single report;
			// a maximum of zero or less means no limit.
			if (GetMaxOccurs() > 0 && occurrences == GetMaxOccurs() + 1)
			{
				message = message + " has more occurences that allowed by schema (" + GetMaxOccurs() + ")";
				errors.H(32, message, segmentPosition, segment, "000", GetObjectType() == 2 ? "4" : "5", "", 0, line, column);
				return;
			}
			// The too-many check returns first, so at most one report comes from one call.
			if (occurrences < GetMinOccurs())
			{
				message = message + " has fewer occurences that allowed by schema (" + GetMinOccurs() + ")";
				errors.H(33, message, segmentPosition, segment, "000", GetObjectType() == 2 ? "I7" : "I8", "", 0, line, column);
			}
		}

		public override string ToString()
		{
			return GetTag() + "[" + GetMinOccurs() + "," + GetMaxOccurs() + "]";
		}
		
		/// <summary>
		/// Returns structure info in XML format.
		/// </summary>
		public virtual iNB ToStructureXml()
		{
			return null;
		}
		
		/// <summary>
		/// Appends the XML structure info for all children elements.
		/// </summary>
		protected internal void AppendChildrenXml(iNB node)
		{
			for (int index = 0; index < GetChildCount(); index++)
			{
				node.U(GetChild(index).ToStructureXml());
			}
		}
	}
}
