using System;

namespace Ixvazo
{
	/// <summary>
	/// Maps friendly algorithm names to Object Identifiers (OIDs) and vice versa.
	/// </summary>
	internal sealed class AlgorithmOidMap
	{
		public const string r = "1.2.840.113549.1.1.1";
		/// <summary>
		/// Several names share an OID in the entries table, so OidToName returns the first matching name,
		/// e.g. "1.2.840.113549.3.2" gives "RC2" and never "RC2CBC128".
		/// </summary>
		public const string i = "1.2.840.113549.1.1.2";
		public const string jrw = "1.2.840.113549.1.1.3";
		public const string E = "1.2.840.113549.1.1.4";
		public const string f = "1.2.840.113549.1.1.5";
		public const string jrx = "1.2.840.113549.1.1.6";
		public const string G = "1.2.840.113549.1.1.8";
		public const string w = "1.2.840.113549.2.2";
		public const string n = "1.2.840.113549.2.4";
		public const string Y = "1.2.840.113549.2.5";
		public const string b = "1.2.840.113549.3.2";
		public const string u = "1.2.840.113549.3.4";
		public const string V = "1.2.840.113549.3.7";
		public const string t = "1.2.840.113549.3.9";
		public const string s = "1.3.14.3.2.26";
		public const string A = "1.3.14.3.2.7";
		public const string m = "2.16.840.1.101.3.4.1";
		public const string J = "2.16.840.1.101.3.4.1.6";
		public const string d = "2.16.840.1.101.3.4.1.26";
		public const string P = "2.16.840.1.101.3.4.1.46";
		public const string Q = "2.16.840.1.101.3.4.1.2";
		public const string H = "2.16.840.1.101.3.4.1.22";
		public const string k = "2.16.840.1.101.3.4.1.42";
		public const string O = "2.16.840.1.101.3.4.2.1";
		public const string l = "2.16.840.1.101.3.4.2.2";
		public const string z = "2.16.840.1.101.3.4.2.3";
		public const string ir = "2.16.840.1.101.3.4.2.4";

		/// <summary>
		/// The friendly name.
		/// </summary>
		public string FriendlyName = "";
		/// <summary>
		/// The object identifier.
		/// </summary>
		public string Oid = "";

		/// <summary>
		/// Initializes a new entry mapping a friendly name to an object identifier.
		/// </summary>
		public AlgorithmOidMap(string name, string oid)
		{
			FriendlyName = name;
			Oid = oid;
		}

		/// <summary>
		/// Names to object identifiers.
		/// </summary>
		internal static string NameToOid(string value)
		{
			// Null or empty input is returned unchanged, so callers never get an exception here.
			if ((null == value) || (0 >= value.Length))
			{
				return value;
			}
			for (int i = 0; i < entries.Length; ++i)
			{
				// The match is ordinal and case-sensitive: "sha1" is not found, while "SHA1" gives
				// "1.3.14.3.2.26".
				if (value.Equals(entries[i].FriendlyName))
				{
					return entries[i].Oid;
				}
			}
			// Unknown names pass through unchanged, so an OID that is already numeric can be given here
			// safely.
			return value;
		}

		/// <summary>
		/// Object identifiers to names.
		/// </summary>
		internal static string OidToName(string value)
		{
			if ((null == value) || (0 >= value.Length))
			{
				return value;
			}
			// This is a linear scan in table order. Where several entries share an OID, the earliest
			// name wins, e.g. "2.16.840.1.101.3.4.2.1" gives "SHA256", not "SHA-256".
			for (int i = 0; i < entries.Length; ++i)
			{
				if (value.Equals(entries[i].Oid))
				{
					return entries[i].FriendlyName;
				}
			}
			// Unknown OIDs come back unchanged, so the result may still be numeric.
			return value;
		}

		/// <summary>
		/// The name to object identifier entries.
		/// </summary>
		private static AlgorithmOidMap[] entries =
		{
			new AlgorithmOidMap("RC2", "1.2.840.113549.3.2"),
			new AlgorithmOidMap("RC2CBC40", "1.2.840.113549.3.2"),
			new AlgorithmOidMap("RC2CBC64", "1.2.840.113549.3.2"),
			new AlgorithmOidMap("RC2CBC128", "1.2.840.113549.3.2"),
			new AlgorithmOidMap("SHA1", "1.3.14.3.2.26"),
			new AlgorithmOidMap("MD2", "1.2.840.113549.2.2"),
			new AlgorithmOidMap("MD5", "1.2.840.113549.2.5"),
			new AlgorithmOidMap("MD2RSA", "1.2.840.113549.1.1.2"),
			new AlgorithmOidMap("MD4RSA", "1.2.840.113549.1.1.3"),
			new AlgorithmOidMap("MD5RSA", "1.2.840.113549.1.1.4"),
			new AlgorithmOidMap("SHA1RSA", "1.2.840.113549.1.1.5"),
			new AlgorithmOidMap("RC2CBC", "1.2.840.113549.3.2"),
			new AlgorithmOidMap("RC4", "1.2.840.113549.3.4"),
			new AlgorithmOidMap("DES", "1.3.14.3.2.7"),
			new AlgorithmOidMap("3DES", "1.2.840.113549.3.7"),
			new AlgorithmOidMap("DESCBC", "1.3.14.3.2.7"),
			new AlgorithmOidMap("3DESCBC", "1.2.840.113549.3.7"),
			new AlgorithmOidMap("DES_EDE3_CBC", "1.2.840.113549.3.7"),
			new AlgorithmOidMap("AES", "2.16.840.1.101.3.4.1.2"),
			new AlgorithmOidMap("AESCBC128", "2.16.840.1.101.3.4.1.2"),
			new AlgorithmOidMap("AESCBC192", "2.16.840.1.101.3.4.1.22"),
			new AlgorithmOidMap("AESCBC256", "2.16.840.1.101.3.4.1.42"),
			new AlgorithmOidMap("SHA256", "2.16.840.1.101.3.4.2.1"),
			new AlgorithmOidMap("SHA-256", "2.16.840.1.101.3.4.2.1"),
			new AlgorithmOidMap("SHA384", "2.16.840.1.101.3.4.2.2"),
			new AlgorithmOidMap("SHA-384", "2.16.840.1.101.3.4.2.2"),
			new AlgorithmOidMap("SHA512", "2.16.840.1.101.3.4.2.3"),
			new AlgorithmOidMap("SHA-512", "2.16.840.1.101.3.4.2.3"),
			new AlgorithmOidMap("SHA224", "2.16.840.1.101.3.4.2.4"),
			new AlgorithmOidMap("SHA-224", "2.16.840.1.101.3.4.2.4")
		};
	}
}
