/*
 * Describes one named field: its name, value and description are held in text buffers, alongside a
 * size and a read-only flag. The parameterized constructor fills the buffers from its arguments
 * and stores the flag and size as given. Clone gives the copy buffers of its own, so later edits
 * on one object do not reach the other.
 */
using System;

namespace Ixvazo
{
internal sealed class FieldDescriptor : ICloneable
{
	private long size;

	private bool readOnly;

	private TextBuffer name = new TextBuffer();

	private TextBuffer value = new TextBuffer();

	private TextBuffer description = new TextBuffer();

	public FieldDescriptor()
	{
		readOnly = false;
		// The three buffers stay empty from their initializers, so a default descriptor has no
		// text, size 0 and is writable.
		size = 0L;
	}

	public FieldDescriptor(string name, string value, bool readOnly, long size, string description)
	{
		this.name.SetText(name);
		this.value.SetText(value);
		this.readOnly = readOnly;
		this.size = size;
		this.description.SetText(description);
	}

	public string GetName()
	{
		return name.GetText();
	}

	public void SetName(string text)
	{
		name.SetText(text);
	}

	public string GetValue()
	{
		return value.GetText();
	}

	public void SetValue(string text)
	{
		value.SetText(text);
	}

	public long GetSize()
	{
		return size;
	}

	public void SetSize(long newSize)
	{
		size = newSize;
	}

	public bool IsReadOnly()
	{
		return readOnly;
	}

	public void SetReadOnly(bool flag)
	{
		readOnly = flag;
	}

	public string GetDescription()
	{
		return description.GetText();
	}

	public void SetDescription(string text)
	{
		description.SetText(text);
	}

	/// <summary>
	/// A copy with its own name, value and description buffers, filled with the original's content.
	/// </summary>
	public object Clone()
	{
		FieldDescriptor copy = (FieldDescriptor)MemberwiseClone();
		copy.name = new TextBuffer(name.GetBytes());
		copy.value = new TextBuffer(value.GetBytes());
		copy.description = new TextBuffer(description.GetBytes());
		return copy;
	}
}
}
