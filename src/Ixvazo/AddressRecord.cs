/*
 * Holds one address as five text buffers plus a long sequence number, with a getter and setter for
 * each field. The constructor calls Reset, so a new record starts with sequence -1 and every
 * buffer cleared. Clone and CopyFrom copy in different ways, as noted at each.
 */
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
			sequence = -1L;
			street.Clear();
			city.Clear();
			region.Clear();
			postal.Clear();
			country.Clear();
		}

		public string Street()
		{
			return street.GetText();
		}

		public void SetStreet(string value)
		{
			street.SetText(value);
		}

		public string City()
		{
			return city.GetText();
		}

		public void SetCity(string value)
		{
			city.SetText(value);
		}

		public string Region()
		{
			return region.GetText();
		}

		public void SetRegion(string value)
		{
			region.SetText(value);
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
			return postal.GetText();
		}

		public void SetPostal(string value)
		{
			postal.SetText(value);
		}

		public string Country()
		{
			return country.GetText();
		}

		public void SetCountry(string value)
		{
			country.SetText(value);
		}

		/// <summary>
		/// MemberwiseClone is shallow: the clone refers to the same five TextBuffer objects as this
		/// record, and only sequence is copied by value.
		/// </summary>
		public object Clone()
		{
			return MemberwiseClone();
		}

		/// <summary>
		/// Text moves through GetText and SetText, so each record keeps its own buffers; other must
		/// not be null.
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
