/*
 * Holds one reading: a long timestamp, an int code and a long offset, plus label and unit text
 * buffers. Reset, run by the constructor, sets timestamp and code to -1, sets offset to 0, and
 * clears both buffers. Clone is built on CopyFrom, unlike the MemberwiseClone used by the other
 * record types.
 */
using System;

namespace Ixvazo
{
	internal sealed class Reading : ICloneable
	{
		private long timestamp;

		private int code;

		private long offset;

		private TextBuffer label = new TextBuffer();

		private TextBuffer unit = new TextBuffer();

		public Reading()
		{
			Reset();
		}

		/// <summary>
		/// Offset resets to 0 rather than -1, unlike timestamp and code.
		/// </summary>
		public void Reset()
		{
			timestamp = -1L;
			code = -1;
			offset = 0L;
			label.Clear();
			unit.Clear();
		}

		public long Timestamp()
		{
			return timestamp;
		}

		public void SetTimestamp(long value)
		{
			timestamp = value;
		}

		public string Label()
		{
			return label.GetText();
		}

		public void SetLabel(string value)
		{
			label.SetText(value);
		}

		public int Code()
		{
			return code;
		}

		public void SetCode(int value)
		{
			code = value;
		}

		public string Unit()
		{
			return unit.GetText();
		}

		public void SetUnit(string value)
		{
			unit.SetText(value);
		}

		public long Offset()
		{
			return offset;
		}

		public void SetOffset(long value)
		{
			offset = value;
		}

		/// <summary>
		/// The clone gets its own label and unit buffers holding the same text. The timestamp, code
		/// and offset fields are copied by value.
		/// </summary>
		public object Clone()
		{
			Reading copy = new Reading();
			copy.CopyFrom(this);
			return copy;
		}

		/// <summary>
		/// Copies field by field through the setters, so this reading's own buffers receive the
		/// text; a null other throws NullReferenceException.
		/// </summary>
		public void CopyFrom(Reading other)
		{
			this.SetTimestamp(other.Timestamp());
			SetLabel(other.Label());
			SetCode(other.Code());
			this.SetUnit(other.Unit());
			this.SetOffset(other.Offset());
		}
	}
}
