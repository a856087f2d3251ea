namespace Ixvazo
{
	/// <summary>
	/// Shared drive record: id, name, creation time, hidden flag, and capability and restriction bits.
	/// </summary>
	internal sealed class SharedDriveResource
	{
		private string id = "";
		private string name = "";
		private string createdTime = "";
		private bool hidden = false;
		private int capabilities = 0;
		private int restrictions = 0;

		internal string GetId()
		{
			return id;
		}
		internal string Y()
		{
			return id;
		}
		internal void SetId(string value)
		{
			id = value == null ? "" : value;
		}

		internal string GetName()
		{
			return name;
		}
		internal string w()
		{
			return name;
		}
		internal void SetName(string value)
		{
			name = value == null ? "" : value;
		}

		internal string GetCreatedTime()
		{
			return createdTime;
		}
		internal string r()
		{
			return createdTime;
		}
		internal void SetCreatedTime(string value)
		{
			createdTime = value == null ? "" : value;
		}

		internal bool IsHidden()
		{
			return hidden;
		}
		internal bool a()
		{
			return hidden;
		}
		internal void SetHidden(bool value)
		{
			hidden = value;
		}

		internal int GetCapabilities()
		{
			return capabilities;
		}
		internal int F()
		{
			return capabilities;
		}
		internal void SetCapabilities(int value)
		{
			capabilities = value;
		}

		internal int GetRestrictions()
		{
			return restrictions;
		}
		internal int U()
		{
			return restrictions;
		}
		internal void SetRestrictions(int value)
		{
			restrictions = value;
		}
	}
}
