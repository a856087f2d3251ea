namespace Ixvazo
{
	/// <summary>Represents a SOAP method parameter.</summary>
	/// <remarks>This class is used exclusively to represent
	/// component parameters, and the values they hold.</remarks>
	internal sealed class SoapParameter : AtomBase
	{
		private string name;
		private string attributes;

		/// <summary>Constructs a blank <see cref="SoapParameter" /> object.</summary>
		public SoapParameter()
			: this("", "", "")
		{
		}

		/// <summary>Constructs a <see cref="SoapParameter" /> object with the specified value, but no attributes.</summary>
		public SoapParameter(string paramName, string paramValue)
			: this(paramName, paramValue, "")
		{
		}
		private ByteBuffer2 valueBuffer = new ByteBuffer2();

		/// <summary>Constructs a <see cref="SoapParameter" /> object with the specified attributes and value.</summary>
		public SoapParameter(string paramName, string paramValue, string paramAttributes)
		{
			name = paramName;
			valueBuffer.SetCharset("UTF-8");
			valueBuffer.SetContent(paramValue);
			attributes = paramAttributes;
		}

		/// <summary>Constructs a <see cref="SoapParameter" /> object with the specified bytes.</summary>
		public SoapParameter(string paramName, byte[] paramValue, int byteLen)
		{
			name = paramName;
			valueBuffer.SetCharset("UTF-8");
			valueBuffer.WriteRange(paramValue, 0, byteLen);
		}

		/// <summary>Gets the name of the method parameter.</summary>
		/// <returns>Method-parameter name.</returns>
		public string GetName()
		{
			return name;
		}
		/// <summary>Gets the value of the method parameter.</summary>
		/// <returns>Method-parameter value.</returns>
		public string GetValue()
		{
			return valueBuffer.ToText();
		}

		/// <summary>Gets a range of the data for the method parameter.</summary>
		public byte[] GetChunk(int offStart, int byteLen)
		{
			return valueBuffer.Slice(offStart, offStart + byteLen);
		}

		/// <summary>Gets the length of the method parameter.</summary>
		public int GetLength()
		{
			return valueBuffer.GetLength();
		}

		/// <summary>Gets the attributes of the method parameter.</summary>
		/// <returns>Method-parameter attributes.</returns>
		public string GetAttributes()
		{
			return attributes;
		}

		/// <summary>Sets the name of the method parameter to the specified value.</summary>
		public void SetName(string paramName)
		{
			name = paramName;
		}
		/// <summary>Sets the text of the method parameter to the specified value.</summary>
		public void SetValue(string paramValue)
		{
			valueBuffer.SetContent(paramValue);
		}

		/// <summary>Sets the text of the method parameter to the specified value as
		/// an array of bytes.</summary>
		public void SetBytes(byte[] value)
		{
			valueBuffer.Load(value);
		}

		/// <summary>Sets the attributes of the method parameter to the specified value.</summary>
		public void SetAttributes(string paramAttributes)
		{
			attributes = paramAttributes;
		}

		/// <summary>Clones this object.</summary>
		public override object Clone()
		{
			SoapParameter copy = (SoapParameter)MemberwiseClone();
			copy.valueBuffer = new ByteBuffer2();
			copy.valueBuffer.SetCharset("UTF-8");
			copy.valueBuffer.Load(valueBuffer.ToArray());
			return copy;
		}
	}
}
