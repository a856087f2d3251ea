/*
 * Holds one segment reference from a set body. The parser fills kind, marker, mask length, offset
 * and repeat, and the loader turns them into occurrence limits and a delimiter lookup.
 */
namespace Ixvazo
{
	internal sealed class DataElement : SchemaItem
	{
		private int kind;
		private int length;
		private int offset;
		private char marker;
		private int repeat;
		private bool required;

		public DataElement()
		{
			repeat = 1;
			length = 0;
			offset = 0;
			required = false;
		}

		/// <summary>
		/// Returns every field to its constructor default and, through SetCount, also zeroes the
		/// base count and index.
		/// </summary>
		public void Reset()
		{
			repeat = 1;
			length = 0;
			offset = 0;
			required = false;
			kind = 0;
			marker = '\0';
			SetCount(0);
		}

		public int GetKind()
		{
			return kind;
		}

		public void SetKind(char c)
		{
			kind = c;
		}

		/// <summary>
		/// Returns the marker character, not the base string name. Code that needs the name casts
		/// to SchemaItem first, as the loader does.
		/// </summary>
		public char GetName()
		{
			return marker;
		}

		public void SetMarker(char c)
		{
			marker = c;
		}

		public int GetLength()
		{
			return length;
		}

		public void SetLength(int i)
		{
			length = i;
		}

		public int GetOffset()
		{
			return offset;
		}

		public void SetOffset(int i)
		{
			offset = i;
		}

		public int GetRepeat()
		{
			return repeat;
		}

		public void SetRepeat(int i)
		{
			repeat = i;
		}

		public bool GetIndex()
		{
			return required;
		}

		public void SetRequired(bool value)
		{
			required = value;
		}
	}
}
