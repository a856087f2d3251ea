using System;

namespace Ixvazo {
internal sealed class CustomHeader : AtomBase {
	private int valueType;
	private TextBuffer name = new TextBuffer();
	private TextBuffer value = new TextBuffer();
	
	public CustomHeader()
	{
		this.valueType = 2;
	}
	
	public CustomHeader(string name, string value)
	{
		this.name.SetContent(name);
		this.value.SetContent(value);
		this.valueType = 2;
	}
	
	public CustomHeader(string name, string value, int valueType)
	{
		this.name.SetContent(name);
		this.value.SetContent(value);
		this.valueType = valueType;
	}
	
	public string Name() {
	return this.name.ToText();
	}
	
	public void Name(string name)
	{
		this.name.SetContent(name);
	}
	
	public string Value() {
	return this.value.ToText();
	}
	
	public void Value(string value)
	{
		this.value.SetContent(value);
	}
	
	public int ValueType() {
	return this.valueType;
	}

	public void ValueType(int valueType)
	{
		this.valueType = valueType;
	}

	public void Reset()
	{
		this.name.ClearContent();
		this.value.ClearContent();
		this.valueType = 2;
	}

	public override object Clone()
	{
		return this.MemberwiseClone();
	}

	public override bool Equals(object other)
	{
		if (other is CustomHeader)
		{
			CustomHeader header = (CustomHeader) other;
			return ((header.name.EqualTo(this.name.ToByteArray()) && header.value.EqualTo(this.value.ToByteArray())) && (header.valueType == this.valueType));
		}
		return base.Equals(other);
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}
}
}
