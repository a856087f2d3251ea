using System;

namespace Ixvazo
{
	internal sealed class AddressRecord : ICloneable
	{
		private long sequence;

		private TextBuffer street = new TextBuffer();

		private TextBuffer city = new TextBuffer();

		private TextBuffer region = new TextBuffer();

		private TextBuffer postal = new TextBuffer();

		private TextBuffer country = new TextBuffer();

		public AddressRecord()
		{
			Reset();
		}

		public void Reset()
		{
			// Sequence resets to -1 rather than 0, so 0 stays a usable sequence number.
			sequence = -1L;
			street.ClearContent();
			city.ClearContent();
			region.ClearContent();
			postal.ClearContent();
			country.ClearContent();
		}

		public string Street()
		{
			return street.ToText();
		}

		public void SetStreet(string value)
		{
			street.SetContent(value);
		}

		public string City()
		{
			return city.ToText();
		}

		public void SetCity(string value)
		{
			city.SetContent(value);
		}

		public string Region()
		{
			return region.ToText();
		}

		public void SetRegion(string value)
		{
			region.SetContent(value);
		}

		public long Sequence()
		{
			return sequence;
		}

		public void SetSequence(long value)
		{
			sequence = value;
		}

		public string Postal()
		{
			return postal.ToText();
		}

		public void SetPostal(string value)
		{
			postal.SetContent(value);
		}

		public string Country()
		{
			return country.ToText();
		}

		public void SetCountry(string value)
		{
			country.SetContent(value);
		}

		/// <summary>
		/// The copy is shallow: the five address buffers are shared with the original, so setting a
		/// text field on either changes both. Use CopyFrom into a new instance for separate text.
		/// </summary>
		public object Clone()
		{
			return MemberwiseClone();
		}

		/// <summary>
		/// Copies values through the setters into this record's own buffers, so no buffer is shared
		/// afterwards. A null other throws NullReferenceException.
		/// </summary>
		public void CopyFrom(AddressRecord other)
		{
			this.SetStreet(other.Street());
			this.SetCity(other.City());
			SetRegion(other.Region());
			SetSequence(other.Sequence());
			this.SetPostal(other.Postal());
			SetCountry(other.Country());
		}
	}
}
