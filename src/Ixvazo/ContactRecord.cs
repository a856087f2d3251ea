namespace Ixvazo
{
	/// <summary>
	/// Holds twenty-one text values, three ints, three flags and one long.
	/// </summary>
	internal sealed class ContactRecord
	{
		private string name = "";
		private string alias = "";
		private string email = "";
		private string phone = "";
		private string address = "";
		private string city = "";
		private string region = "";
		private string country = "";
		private string zip = "";
		private string web = "";
		private string note = "";
		private string fax = "";
		private string mobile = "";
		private string pager = "";
		private string source = "";
		private string label = "";
		private int order = 0;
		private bool enabled = false;
		private string format = "";
		private string prefix = "";
		private bool hidden = false;
		private long created = 0L;
		private int weight = 0;
		private string suffix = "";
		private bool locked = false;
		private string code = "";
		private int rank = 0;
		private string key = "";

		internal string GetName()
		{
			return name;
		}
		internal void SetName(string value)
		{
			name = value == null ? "" : value;
		}

		internal string GetAlias()
		{
			return alias;
		}
		internal void SetAlias(string value)
		{
			alias = value == null ? "" : value;
		}

		internal string GetEmail()
		{
			return email;
		}
		internal void SetEmail(string value)
		{
			email = value == null ? "" : value;
		}

		internal string GetPhone()
		{
			return phone;
		}
		internal void SetPhone(string value)
		{
			phone = value == null ? "" : value;
		}

		internal string GetAddress()
		{
			return address;
		}
		internal void SetAddress(string value)
		{
			address = value == null ? "" : value;
		}

		internal string GetCity()
		{
			return city;
		}
		internal void SetCity(string value)
		{
			city = value == null ? "" : value;
		}

		internal string GetRegion()
		{
			return region;
		}
		internal void SetRegion(string value)
		{
			region = value == null ? "" : value;
		}

		internal string GetCountry()
		{
			return country;
		}
		internal void SetCountry(string value)
		{
			country = value == null ? "" : value;
		}

		internal string GetZip()
		{
			return zip;
		}
		internal void SetZip(string value)
		{
			zip = value == null ? "" : value;
		}

		internal string GetWeb()
		{
			return web;
		}
		internal void SetWeb(string value)
		{
			web = value == null ? "" : value;
		}

		internal string GetNote()
		{
			return note;
		}
		internal void SetNote(string value)
		{
			note = value == null ? "" : value;
		}

		internal string GetFax()
		{
			return fax;
		}
		internal void SetFax(string value)
		{
			fax = value == null ? "" : value;
		}

		internal string GetMobile()
		{
			return mobile;
		}
		internal void SetMobile(string value)
		{
			mobile = value == null ? "" : value;
		}

		internal string GetPager()
		{
			return pager;
		}
		internal void SetPager(string value)
		{
			pager = value == null ? "" : value;
		}

		internal string GetSource()
		{
			return source;
		}
		internal void SetSource(string value)
		{
			source = value == null ? "" : value;
		}

		internal string GetLabel()
		{
			return label;
		}
		internal void SetLabel(string value)
		{
			label = value == null ? "" : value;
		}

		internal int GetOrder()
		{
			return order;
		}
		internal void SetOrder(int value)
		{
			order = value;
		}

		internal bool GetEnabled()
		{
			return enabled;
		}
		internal void SetEnabled(bool value)
		{
			enabled = value;
		}

		internal string GetFormat()
		{
			return format;
		}
		internal void SetFormat(string value)
		{
			format = value == null ? "" : value;
		}

		internal string GetPrefix()
		{
			return prefix;
		}
		internal void SetPrefix(string value)
		{
			prefix = value == null ? "" : value;
		}

		internal bool GetHidden()
		{
			return hidden;
		}
		internal void SetHidden(bool value)
		{
			hidden = value;
		}

		internal long GetCreated()
		{
			return created;
		}
		internal void SetCreated(long value)
		{
			created = value;
		}

		internal int GetWeight()
		{
			return weight;
		}
		internal void SetWeight(int value)
		{
			weight = value;
		}

		internal string GetSuffix()
		{
			return suffix;
		}
		internal void SetSuffix(string value)
		{
			suffix = value == null ? "" : value;
		}

		internal bool GetLocked()
		{
			return locked;
		}
		internal void SetLocked(bool value)
		{
			locked = value;
		}

		internal string GetCode()
		{
			return code;
		}
		internal void SetCode(string value)
		{
			code = value == null ? "" : value;
		}

		internal int GetRank()
		{
			return rank;
		}
		internal void SetRank(int value)
		{
			rank = value;
		}

		internal string GetKey()
		{
			return key;
		}
		internal void SetKey(string value)
		{
			key = value == null ? "" : value;
		}

		/// <summary>
		/// Copies every value of other into this instance. A null other throws before anything is
		/// copied.
		/// </summary>
		internal void CopyFrom(ContactRecord other)
		{
			if (other == null)
			{
				throw new System.NullReferenceException();
			}
			SetName(other.GetName());
			SetAlias(other.GetAlias());
			SetEmail(other.GetEmail());
			SetPhone(other.GetPhone());
			SetAddress(other.GetAddress());
			SetCity(other.GetCity());
			SetRegion(other.GetRegion());
			SetCountry(other.GetCountry());
			SetZip(other.GetZip());
			SetWeb(other.GetWeb());
			SetNote(other.GetNote());
			SetFax(other.GetFax());
			SetMobile(other.GetMobile());
			SetPager(other.GetPager());
			SetSource(other.GetSource());
			SetLabel(other.GetLabel());
			SetOrder(other.GetOrder());
			SetEnabled(other.GetEnabled());
			SetFormat(other.GetFormat());
			SetPrefix(other.GetPrefix());
			SetHidden(other.GetHidden());
			SetCreated(other.GetCreated());
			SetWeight(other.GetWeight());
			SetSuffix(other.GetSuffix());
			SetLocked(other.GetLocked());
			SetCode(other.GetCode());
			SetRank(other.GetRank());
			SetKey(other.GetKey());
		}
	}
}
