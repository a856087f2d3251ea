namespace Ixvazo
{
	/// <summary>
	/// Permission record: id, email and domain texts, the allow-file-discovery flag, and role, grantee type and pending operation (kind) numbers.
	/// </summary>
	internal sealed class PermissionResource
	{
		private bool allowFileDiscovery = false;
		private string id = "";
		private string email = "";
		private string domain = "";
		private int role = 0;
		private int granteeType = 0;
		private int kind = 0;

		internal bool IsAllowFileDiscovery()
		{
			return allowFileDiscovery;
		}
		internal bool X()
		{
			return allowFileDiscovery;
		}
		internal void SetAllowFileDiscovery(bool value)
		{
			allowFileDiscovery = value;
		}
		internal void w(bool value)
		{
			allowFileDiscovery = value;
		}

		internal string GetId()
		{
			return id;
		}
		internal string N()
		{
			return id;
		}
		internal void SetId(string value)
		{
			id = value == null ? "" : value;
		}
		internal void B(string value)
		{
			id = value == null ? "" : value;
		}

		internal string GetEmail()
		{
			return email;
		}
		internal string K()
		{
			return email;
		}
		internal void SetEmail(string value)
		{
			email = value == null ? "" : value;
		}
		internal void I(string value)
		{
			email = value == null ? "" : value;
		}

		internal string GetDomain()
		{
			return domain;
		}
		internal string S()
		{
			return domain;
		}
		internal void SetDomain(string value)
		{
			domain = value == null ? "" : value;
		}
		internal void H(string value)
		{
			domain = value == null ? "" : value;
		}

		internal int GetRole()
		{
			return role;
		}
		internal int I()
		{
			return role;
		}
		internal void SetRole(int value)
		{
			role = value;
		}
		internal void F(int value)
		{
			role = value;
		}

		internal int GetGranteeType()
		{
			return granteeType;
		}
		internal int j()
		{
			return granteeType;
		}
		internal void SetGranteeType(int value)
		{
			granteeType = value;
		}
		internal void O(int value)
		{
			granteeType = value;
		}

		internal int GetKind()
		{
			return kind;
		}
		internal int C()
		{
			return kind;
		}
		internal void SetKind(int value)
		{
			kind = value;
		}
		internal void N(int value)
		{
			kind = value;
		}
	}
}
