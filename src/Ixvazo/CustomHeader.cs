/*
 * Holds one named entry whose name and value each sit in a TextBuffer, plus an integer value type
 * that defaults to 2; JoseEngine stores its claims as these. Clone gives the copy fresh buffers,
 * and Equals matches on name, value and type together.
 */
using System;

namespace Ixvazo {
internal sealed class CustomHeader : AtomBase {
	private int valueType;
	private TextBuffer name = new TextBuffer();
	private TextBuffer value = new TextBuffer();
	
	public CustomHeader()
	{
		// The parameterless and two-argument constructors both use type 2, the same code
		// JoseEngine writes for iss, jti and sub.
		this.valueType = 2;
	}
	
	public CustomHeader(string name, string value)
	{
		this.name.SetText(name);
		this.value.SetText(value);
		this.valueType = 2;
	}
	
	public CustomHeader(string name, string value, int valueType)
	{
		this.name.SetText(name);
		this.value.SetText(value);
		this.valueType = valueType;
	}
	
	public string Name() {
	return this.name.GetText();
	}
	
	public void Name(string name)
	{
		this.name.SetText(name);
	}
	
	public string Value() {
	return this.value.GetText();
	}
	
	public void Value(string value)
	{
		this.value.SetText(value);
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
		this.name.Clear();
		this.value.Clear();
		this.valueType = 2;
	}

	public override object Clone()
	{
		// MemberwiseClone leaves the copy pointing at this header's buffers, so each is replaced
		// by a new TextBuffer built from this header's bytes.
		CustomHeader copy = (CustomHeader) this.MemberwiseClone();
		copy.name = new TextBuffer(this.name.GetBytes());
		copy.value = new TextBuffer(this.value.GetBytes());
		return copy;
	}

	public override bool Equals(object other)
	{
		if (other is CustomHeader)
		{
			CustomHeader header = (CustomHeader) other;
			return ((header.name.EqualTo(this.name.GetBytes()) && header.value.EqualTo(this.value.GetBytes())) && (header.valueType == this.valueType));
		}
		// Any object that is not a CustomHeader gets the base comparison instead.
		return base.Equals(other);
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}
}
}
