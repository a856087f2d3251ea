/*
 * Holds a cursor's active flag, position and span. All three are value types, so Clone's
 * MemberwiseClone and CopyFrom both give fully independent copies. Reset, called by the
 * constructor, sets the cursor inactive with position and span at 0.
 */
using System;

namespace Ixvazo
{
	internal sealed class CursorState : ICloneable
	{
		private bool active;

		private long position;

		private long span;

		public CursorState()
		{
			Reset();
		}

		public void Reset()
		{
			active = false;
			position = 0L;
			span = 0L;
		}

		public bool IsActive()
		{
			return active;
		}

		public void SetActive(bool value)
		{
			active = value;
		}

		public long Position()
		{
			return position;
		}

		public void SetPosition(long value)
		{
			position = value;
		}

		public long Span()
		{
			return span;
		}

		public void SetSpan(long value)
		{
			span = value;
		}

		public object Clone()
		{
			return MemberwiseClone();
		}

		public void CopyFrom(CursorState other)
		{
			SetActive(other.IsActive());
			SetPosition(other.Position());
			SetSpan(other.Span());
		}
	}
}
