/*
 * Holds one record's state as six numeric fields and five text fields, each text field in a
 * TextBuffer. Every field has a get and set pair, and no setter checks the value it stores. The
 * constructor calls Reset, so a new instance starts with zeros and cleared text.
 */
using System;
namespace Ixvazo
{
	internal sealed class RecordState2 : ICloneable
	{
		private long timestamp;
		private long length;
		private int flags;
		private long checksum;
		private int mode;
		private long counter;
		private TextBuffer firstText = new TextBuffer();
		private TextBuffer secondText = new TextBuffer();
		private TextBuffer thirdText = new TextBuffer();
		private TextBuffer plainText = new TextBuffer();
		private TextBuffer fourthText = new TextBuffer();
		public RecordState2()
		{
			Reset();
		}
		/// <summary>
		/// Calls Clear on the existing buffers instead of replacing them, so the same five buffer
		/// objects stay with the instance for its whole life.
		/// </summary>
		public void Reset()
		{
			timestamp = 0L;
			length = 0L;
			flags = 0;
			checksum = 0L;
			mode = 0;
			counter = 0L;
			firstText.Clear();
			secondText.Clear();
			thirdText.Clear();
			plainText.Clear();
			fourthText.Clear();
		}
		public long GetTimestamp()
		{
			return timestamp;
		}
		public void SetTimestamp(long value)
		{
			timestamp = value;
		}
		public string GetFirstText()
		{
			return firstText.GetText();
		}
		public void SetFirstText(string value)
		{
			firstText.SetText(value);
		}
		public string GetSecondText()
		{
			return secondText.GetText();
		}
		public void SetSecondText(string value)
		{
			secondText.SetText(value);
		}
		public string GetThirdText()
		{
			return thirdText.GetText();
		}
		public void SetThirdText(string value)
		{
			thirdText.SetText(value);
		}
		public string GetPlainText()
		{
			return plainText.GetText();
		}
		public void SetPlainText(string value)
		{
			plainText.SetText(value);
		}
		public string GetFourthText()
		{
			return fourthText.GetText();
		}
		public void SetFourthText(string value)
		{
			fourthText.SetText(value);
		}
		public long GetLength()
		{
			return length;
		}
		public void SetLength(long value)
		{
			length = value;
		}
		public int GetFlags()
		{
			return flags;
		}
		public void SetFlags(int value)
		{
			flags = value;
		}
		public long GetChecksum()
		{
			return checksum;
		}
		public void SetChecksum(long value)
		{
			checksum = value;
		}
		public int GetMode()
		{
			return mode;
		}
		public void SetMode(int value)
		{
			mode = value;
		}
		public long GetCounter()
		{
			return counter;
		}
		public void SetCounter(long value)
		{
			counter = value;
		}
		public object Clone()
		{
			// This is a shallow copy: the numeric fields are copied, but the clone and the
			// original refer to the same five TextBuffer objects. The class has no method that
			// copies the text into separate buffers.
			return MemberwiseClone();
		}
	}
}
