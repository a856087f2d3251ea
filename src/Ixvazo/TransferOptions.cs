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
			keyValue.B();
			firstLabel.B();
			secondLabel.B();
			thirdLabel.B();
			fourthLabel.B();
			fifthLabel.B();
			sixthLabel.B();
			seventhLabel.B();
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
			return keyValue.H();
		}

		public void SetKeyValue(string value)
		{
			keyValue.m(value);
		}

		public string GetFirstLabel()
		{
			return firstLabel.H();
		}

		public void SetFirstLabel(string value)
		{
			firstLabel.m(value);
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
			return secondLabel.H();
		}

		public void SetSecondLabel(string value)
		{
			secondLabel.m(value);
		}

		public string GetThirdLabel()
		{
			return thirdLabel.H();
		}

		public void SetThirdLabel(string value)
		{
			thirdLabel.m(value);
		}

		public string GetFourthLabel()
		{
			return fourthLabel.H();
		}

		public void SetFourthLabel(string value)
		{
			fourthLabel.m(value);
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
			return fifthLabel.H();
		}

		public void SetFifthLabel(string value)
		{
			fifthLabel.m(value);
		}

		public string GetSixthLabel()
		{
			return sixthLabel.H();
		}

		public void SetSixthLabel(string value)
		{
			sixthLabel.m(value);
		}

		public string GetSeventhLabel()
		{
			return seventhLabel.H();
		}

		public void SetSeventhLabel(string value)
		{
			seventhLabel.m(value);
		}

		/// <summary>
		/// Virtual so subclasses can replace the copy. The base copy gives the clone its own buffers.
		/// </summary>
		public virtual object Clone()
		{
			TransferOptions copy = (TransferOptions)this.MemberwiseClone();
			copy.keyValue = new TextBuffer(keyValue.H());
			copy.firstLabel = new TextBuffer(firstLabel.H());
			copy.secondLabel = new TextBuffer(secondLabel.H());
			copy.thirdLabel = new TextBuffer(thirdLabel.H());
			copy.fourthLabel = new TextBuffer(fourthLabel.H());
			copy.fifthLabel = new TextBuffer(fifthLabel.H());
			copy.sixthLabel = new TextBuffer(sixthLabel.H());
			copy.seventhLabel = new TextBuffer(seventhLabel.H());
			return copy;
		}
	}

}
