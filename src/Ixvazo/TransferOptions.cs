using System;

namespace Ixvazo
{
	using ICloneable = System.ICloneable;

	/// <summary>
	/// Object record holding seven labels, a key, a size limit and two flags. Reset defaults are
	/// disabled, default set and limit zero.
	/// </summary>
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
		/// The seventh label is not a parameter, so it stays empty after the reset.
		/// </summary>
		public TransferOptions(string second, string first, long limit, string fifth, string key, string fourth, string third, string sixth)
		{
			ResetOptions();
			SetSecondLabel(second);
			this.SetFirstLabel(first);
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
			isEnabled = false;
			isDefault = true;
			sizeLimit = 0L;
			keyValue.ClearContent();
			firstLabel.ClearContent();
			secondLabel.ClearContent();
			thirdLabel.ClearContent();
			fourthLabel.ClearContent();
			fifthLabel.ClearContent();
			sixthLabel.ClearContent();
			seventhLabel.ClearContent();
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
			return keyValue.ToText();
		}

		public void SetKeyValue(string value)
		{
			keyValue.SetContent(value);
		}

		public string GetFirstLabel()
		{
			return firstLabel.ToText();
		}

		public void SetFirstLabel(string value)
		{
			firstLabel.SetContent(value);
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
			return secondLabel.ToText();
		}

		public void SetSecondLabel(string value)
		{
			secondLabel.SetContent(value);
		}

		public string GetThirdLabel()
		{
			return thirdLabel.ToText();
		}

		public void SetThirdLabel(string value)
		{
			thirdLabel.SetContent(value);
		}

		public string GetFourthLabel()
		{
			return fourthLabel.ToText();
		}

		public void SetFourthLabel(string value)
		{
			fourthLabel.SetContent(value);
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
			return fifthLabel.ToText();
		}

		public void SetFifthLabel(string value)
		{
			fifthLabel.SetContent(value);
		}

		public string GetSixthLabel()
		{
			return sixthLabel.ToText();
		}

		public void SetSixthLabel(string value)
		{
			sixthLabel.SetContent(value);
		}

		public string GetSeventhLabel()
		{
			return seventhLabel.ToText();
		}

		public void SetSeventhLabel(string value)
		{
			seventhLabel.SetContent(value);
		}

		/// <summary>
		/// Virtual so subclasses can replace the copy. The base copy gives the clone its own buffers.
		/// </summary>
		public virtual object Clone()
		{
			TransferOptions copy = (TransferOptions)this.MemberwiseClone();
			copy.keyValue = new TextBuffer(keyValue.ToText());
			copy.firstLabel = new TextBuffer(firstLabel.ToText());
			copy.secondLabel = new TextBuffer(secondLabel.ToText());
			copy.thirdLabel = new TextBuffer(thirdLabel.ToText());
			copy.fourthLabel = new TextBuffer(fourthLabel.ToText());
			copy.fifthLabel = new TextBuffer(fifthLabel.ToText());
			copy.sixthLabel = new TextBuffer(sixthLabel.ToText());
			copy.seventhLabel = new TextBuffer(seventhLabel.ToText());
			return copy;
		}
	}

}
