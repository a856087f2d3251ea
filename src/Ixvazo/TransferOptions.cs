/*
 * Mutable option record for transfers: two flags, a size limit, a key and seven labels, each text
 * in its own reusable buffer. Both constructors start from ResetOptions, so a fresh object is
 * disabled, marked default, with a zero limit and empty text. DefaultTransferOptions is the
 * concrete form TransferSession2 creates for object entries.
 */
using System;

namespace Ixvazo
{
	using ICloneable = System.ICloneable;

	internal class TransferOptions : ICloneable
	{
		private bool isEnabled;
		private bool isDefault;
		private long sizeLimit;
		private TextBuffer keyValue = new TextBuffer();
		private TextBuffer firstLabel = new TextBuffer();
		private TextBuffer secondLabel = new TextBuffer();
		private TextBuffer thirdLabel = new TextBuffer();
		private TextBuffer fourthLabel = new TextBuffer();
		private TextBuffer fifthLabel = new TextBuffer();
		private TextBuffer sixthLabel = new TextBuffer();
		private TextBuffer seventhLabel = new TextBuffer();

		public TransferOptions()
		{
			ResetOptions();
		}

		/// <summary>
		/// Parameter order differs from field order; the seventh label and both flags are not
		/// parameters and keep their reset values.
		/// </summary>
		public TransferOptions(string second, string first, long limit, string fifth, string key, string fourth, string third, string sixth)
		{
			ResetOptions();
			SetSecondLabel(second);
			this.SetFirstLabel(first);
			// The limit is stored as given, with no check on range or sign.
			this.SetSizeLimit(limit);
			SetFifthLabel(fifth);
			SetKeyValue(key);
			SetFourthLabel(fourth);
			this.SetThirdLabel(third);
			this.SetSixthLabel(sixth);
		}

		/// <summary>
		/// Clears every buffer in place rather than replacing it.
		/// </summary>
		public void ResetOptions()
		{
			// isDefault starts true and changes only through SetIsDefault; no other setter touches
			// it.
			isEnabled = false;
			isDefault = true;
			sizeLimit = 0L;
			keyValue.Clear();
			firstLabel.Clear();
			secondLabel.Clear();
			thirdLabel.Clear();
			fourthLabel.Clear();
			fifthLabel.Clear();
			sixthLabel.Clear();
			seventhLabel.Clear();
		}


		public bool GetIsEnabled()
		{
			return isEnabled;
		}

		public void SetIsEnabled(bool value)
		{
			isEnabled = value;
		}

		public string GetKeyValue()
		{
			return keyValue.GetText();
		}

		public void SetKeyValue(string value)
		{
			keyValue.SetText(value);
		}

		public string GetFirstLabel()
		{
			return firstLabel.GetText();
		}

		public void SetFirstLabel(string value)
		{
			firstLabel.SetText(value);
		}

		public bool GetIsDefault()
		{
			return isDefault;
		}

		public void SetIsDefault(bool value)
		{
			isDefault = value;
		}

		public string GetSecondLabel()
		{
			return secondLabel.GetText();
		}

		public void SetSecondLabel(string value)
		{
			secondLabel.SetText(value);
		}

		public string GetThirdLabel()
		{
			return thirdLabel.GetText();
		}

		public void SetThirdLabel(string value)
		{
			thirdLabel.SetText(value);
		}

		public string GetFourthLabel()
		{
			return fourthLabel.GetText();
		}

		public void SetFourthLabel(string value)
		{
			fourthLabel.SetText(value);
		}

		public long GetSizeLimit()
		{
			return sizeLimit;
		}

		public void SetSizeLimit(long value)
		{
			sizeLimit = value;
		}

		public string GetFifthLabel()
		{
			return fifthLabel.GetText();
		}

		public void SetFifthLabel(string value)
		{
			fifthLabel.SetText(value);
		}

		public string GetSixthLabel()
		{
			return sixthLabel.GetText();
		}

		public void SetSixthLabel(string value)
		{
			sixthLabel.SetText(value);
		}

		public string GetSeventhLabel()
		{
			return seventhLabel.GetText();
		}

		public void SetSeventhLabel(string value)
		{
			seventhLabel.SetText(value);
		}

		/// <summary>
		/// Virtual so subclasses can replace the copy. The base copy gives the clone its own buffers.
		/// </summary>
		public virtual object Clone()
		{
			// Flags and size limit come over through MemberwiseClone as values; only the eight
			// buffer references are then replaced.
			TransferOptions copy = (TransferOptions)this.MemberwiseClone();
			copy.keyValue = new TextBuffer(keyValue.GetText());
			copy.firstLabel = new TextBuffer(firstLabel.GetText());
			copy.secondLabel = new TextBuffer(secondLabel.GetText());
			copy.thirdLabel = new TextBuffer(thirdLabel.GetText());
			copy.fourthLabel = new TextBuffer(fourthLabel.GetText());
			copy.fifthLabel = new TextBuffer(fifthLabel.GetText());
			copy.sixthLabel = new TextBuffer(sixthLabel.GetText());
			copy.seventhLabel = new TextBuffer(seventhLabel.GetText());
			return copy;
		}
	}

}
