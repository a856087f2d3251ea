/*
 * Holds a named value with a datatype, language and comment, plus parallel name and value lists
 * that are read at a settable index. The five-argument constructor substitutes a default XML
 * Schema string datatype URI when the given one is empty. Clone copies the scalar fields and
 * clones both lists.
 */
using System;

namespace Ixvazo {
internal sealed class TypedLiteral : AtomBase {
	private string language;
	private int index;
	private string name;
	private string value;
	private string dataType;
	private string comment;
	private ObjectList names = new ObjectList();
	private ObjectList values = new ObjectList();
	
	/// <summary>
	/// Leaves every field at its default, including a null dataType, because the default datatype
	/// is applied only by the other constructor.
	/// </summary>
	public TypedLiteral(){
	}
	
	public TypedLiteral(string name, string value, string dataType, string language, string comment)
	{
		this.name = name;
		this.value = value;
		this.dataType = dataType;
		this.language = language;
		this.index = 0;
		if (StringHelper.IsEmpty(this.dataType))
		{
			this.dataType = "http://www.w3.org/2001/XMLSchema#string";
		}
		this.comment = comment;
	}
	
	public string Language() {
	return this.language;
	}
	
	public string Comment() {
	return this.comment;
	}

	public int NameCount() {
	return this.names.GetCount();
	}

	public int Index() {
	return this.index;
	}

	public void SetIndex(int index)
	{
		this.index = index;
	}

	/// <summary>
	/// AddPair is the only method that adds to names and values, so the two lists stay the same
	/// length and one index selects a matching pair.
	/// </summary>
	public string CurrentName() {
	return (string) this.names.Get(this.index);
	}

	public string CurrentValue() {
	return (string) this.values.Get(this.index);
	}

	public string Name()
	{
		return this.name;
	}

	public string Value()
	{
		return this.value;
	}

	public string DataType()
	{
		return this.dataType;
	}

	public override object Clone()
	{
		TypedLiteral copy = new TypedLiteral();
		copy.value = this.value;
		copy.dataType = this.dataType;
		copy.name = this.name;
		copy.language = this.language;
		// The copy gets its own list objects, so later AddPair calls on either object do not
		// change the other's lists.
		copy.values = (ObjectList) this.values.Clone();
		copy.names = (ObjectList) this.names.Clone();
		copy.index = this.index;
		copy.comment = this.comment;
		return copy;
	}

	public void AddPair(string name, string value)
	{
		this.names.Add(name);
		this.values.Add(value);
	}

	public override string ToString()
	{
		// Returns the name alone; the value and datatype are left out.
		return this.name;
	}
}
}
