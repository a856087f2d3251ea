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
		this.name.m(name);
		this.value.m(value);
		this.valueType = 2;
	}
	
	public CustomHeader(string name, string value, int valueType)
	{
		this.name.m(name);
		this.value.m(value);
		this.valueType = valueType;
	}
	
	public string Name() {
	return this.name.H();
	}
	
	public void Name(string name)
	{
		this.name.m(name);
	}
	
	public string Value() {
	return this.value.H();
	}
	
	public void Value(string value)
	{
		this.value.m(value);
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
		this.name.B();
		this.value.B();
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
			return ((header.name.rP(this.name.I()) && header.value.rP(this.value.I())) && (header.valueType == this.valueType));
		}
		return base.Equals(other);
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}
}
}
