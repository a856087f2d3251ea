namespace Ixvazo
{
using System;
using System.Collections;
using System.Text;

/// <summary>
/// ArrayList with extra helpers; elements may be null.
/// </summary>
internal class ObjectList : ArrayList
{
  public ObjectList(ICollection items) : base(items) { }
  public ObjectList(int capacity) : base(capacity) { }
  public ObjectList() : base() { }

  internal int w() { return Count; }
  internal int Size() { return Count; }
  internal int GetCount() { return Count; }

  /// <summary>Shrinks from the end, or grows by appending nulls.</summary>
  internal void Resize(int size)
  {
	if (size < Count) RemoveRange(size, Count - size);
	else while (size > Count) Add(null);
  }
  internal void SetCount(int size) { Resize(size); }
  internal void SetSize(int size) { SetCount(size); }

  internal virtual void uo(object item, int index) { Insert(index, item); }
  internal virtual void InsertAt(object item, int index) { Insert(index, item); }
  internal virtual void uv(int index, object item) { Insert(index, item); }
  internal virtual void InsertItem(int index, object item) { Insert(index, item); }

  internal virtual void j(object item) { Add(item); }
  internal virtual void AddItem(object item) { Add(item); }
  internal virtual void AddElement(object item) { Add(item); }
  internal virtual void Push(object item) { Add(item); }
  internal virtual void AddAll(ICollection items) { AddRange(items); }

  internal virtual void r(object item, int index) { this[index] = item; }
  internal virtual void Set(object item, int index) { this[index] = item; }
  internal virtual void SetItem(object item, int index) { this[index] = item; }

  /// <summary>Last element; throws when the list is empty.</summary>
  internal object LastElement()
  {
	if (Count == 0) throw new Exception();
	return this[Count - 1];
  }
  internal object GetLast() { return LastElement(); }
  internal object U() { return GetLast(); }

  internal bool IsEmpty() { return Count == 0; }

  internal object U(int index) { return this[index]; }
  internal object N(int index) { return this[index]; }
  internal object Get(int index) { return this[index]; }
  internal object GetItem(int index) { return this[index]; }
  internal object ElementAt(int index) { return this[index]; }
  internal object GetAt(int index) { return this[index]; }
  internal object ItemAt(int index) { return this[index]; }

  /// <summary>Removes only the first equal element.</summary>
  internal virtual bool RemoveFirstMatch(object item)
  {
	int i = IndexOf(item);
	if (i != -1) RemoveAt(i);
	return i != -1;
  }
  internal virtual bool RemoveEntry(object item) { return RemoveFirstMatch(item); }
  internal virtual bool RemoveItem(object item) { return RemoveFirstMatch(item); }

  internal virtual void qx(int index) { RemoveAt(index); }
  internal virtual void RemoveIndex(int index) { RemoveAt(index); }
  internal virtual void RemoveItem(int index) { RemoveAt(index); }

  public override string ToString()
  {
	StringBuilder builder = new StringBuilder();
	builder.Append('[');
	for (int i = 0; i < Count; i++)
	{
	  if (i > 0) builder.Append(", ");
	  builder.Append(this[i]);
	}
	builder.Append(']');
	return builder.ToString();
  }

  /// <summary>Shallow copy: both lists hold the same element objects.</summary>
  public override object Clone() { return new ObjectList(this); }
}
}
