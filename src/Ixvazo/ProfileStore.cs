using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Ixvazo
{
	/// <summary>
	/// A trading partner profile: a text file of "Name=Value" lines (names are case-insensitive,
	/// lines starting with '#' or ';' are skipped). Certificate and directory paths are taken
	/// relative to the profile's folder. A profile named "self" describes this station; any other
	/// name describes a partner. String getters return null for settings the profile lacks.
	/// </summary>
	internal sealed class ProfileStore
	{
		private readonly Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private string directory = "";
		private string partnerName = "";

		public ProfileStore(object owner, object context)
		{
		}

		/// <summary>
		/// Sets the folder SelectPartner looks in.
		/// </summary>
		public void ParseIntLenient(string profileDirectory)
		{
			directory = profileDirectory ?? "";
		}

		/// <summary>
		/// Loads "&lt;name&gt;.profile" from the folder set through ParseIntLenient.
		/// </summary>
		public void SelectPartner(string name)
		{
			LoadAggregate(Path.Combine(directory, name + ".profile"));
		}

		/// <summary>
		/// Loads the profile file at path, replacing any settings loaded before. The partner name
		/// is the PartnerName setting, or else the file name without its extension.
		/// </summary>
		public void LoadAggregate(string path)
		{
			string[] lines;
			try
			{
				lines = File.ReadAllLines(path);
			}
			catch (Exception ex)
			{
				throw new PgpException(ex, 618, "Unable to load profile " + path + ": " + PgpException.GetMessage(ex));
			}
			settings.Clear();
			foreach (string raw in lines)
			{
				string line = raw.Trim();
				int eq = line.IndexOf('=');
				if (line.Length == 0 || line[0] == '#' || line[0] == ';' || eq <= 0)
				{
					continue;
				}
				settings[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
			}
			directory = Path.GetDirectoryName(Path.GetFullPath(path)) ?? "";
			partnerName = GetSetting("PartnerName") ?? Path.GetFileNameWithoutExtension(path);
		}

		/// <summary>
		/// The named setting, or null when the profile does not have it.
		/// </summary>
		public string GetSetting(string name)
		{
			string value;
			return settings.TryGetValue(name, out value) ? value : null;
		}

		public string GetPartnerName() { return partnerName; }
		public string GetOrganization() { return GetSetting("Organization"); }
		public string GetEmail() { return GetSetting("Email"); }
		public string GetUrl() { return GetSetting("URL"); }
		public string GetAsyncMdnUrl() { return GetSetting("AsyncMDNUrl"); }
		public string GetSslCertPassword() { return GetSetting("SSLCertPassword"); }

		/// <summary>
		/// The folder logs go under (the callers add "Sent" or "Received").
		/// </summary>
		public string IsLegacyPlatformSecurity() { return GetPath("LogDirectory"); }
		public string GetIncomingPath() { return GetPath("IncomingDirectory"); }
		public string GetPendingInfoPath() { return GetPath("PendingInfoDirectory"); }

		public bool GetRequestMdn() { return GetFlag("RequestMDN"); }
		public bool GetRequestMdnSigned() { return GetFlag("RequestMDNSigned"); }
		public bool GetRequestMdnSynchronous() { return GetFlag("RequestMDNSynchronous"); }
		public bool GetOptionEncrypt() { return GetFlag("Encrypt"); }
		public bool GetOptionSign() { return GetFlag("Sign"); }
		public bool GetOptionCompress() { return GetFlag("Compress"); }
		public bool GetRequireEncrypt() { return GetFlag("RequireEncrypt"); }
		public bool GetRequireSign() { return GetFlag("RequireSign"); }

		public CertificateManager2 GetSslCert() { return GetCertificate("SSLCert"); }
		public CertificateManager2 GetEncryptionCert() { return GetCertificate("EncryptionCert"); }
		public CertificateManager2 GetSigningCert() { return GetCertificate("SigningCert"); }

		/// <summary>
		/// A message id made safe as a file name: '%', path separators, characters Windows does not
		/// allow in names and control characters become %XX (hex of the UTF-8 bytes).
		/// </summary>
		public static string GetLength(string messageId)
		{
			StringBuilder result = new StringBuilder();
			foreach (char c in messageId)
			{
				if (c < 0x20 || c == 0x7f || "%/\\:*?\"<>|".IndexOf(c) >= 0)
				{
					foreach (byte b in Encoding.UTF8.GetBytes(c.ToString()))
					{
						result.Append('%').Append(b.ToString("X2"));
					}
				}
				else
				{
					result.Append(c);
				}
			}
			return result.ToString();
		}

		private bool GetFlag(string name)
		{
			string value = GetSetting(name);
			return value != null && (value.Equals("true", StringComparison.OrdinalIgnoreCase) || value == "1" || value.Equals("yes", StringComparison.OrdinalIgnoreCase));
		}

		private string GetPath(string name)
		{
			string value = GetSetting(name);
			return StringHelper.IsEmpty(value) ? null : Path.Combine(directory, value);
		}

		/// <summary>
		/// The certificate file named by the setting; with a "&lt;name&gt;Password" setting the file
		/// is opened as a key store (format detected) with that password.
		/// </summary>
		private CertificateManager2 GetCertificate(string name)
		{
			string path = GetPath(name);
			if (path == null)
			{
				return null;
			}
			string password = GetSetting(name + "Password");
			return password == null ? new CertificateManager2(path) : new CertificateManager2(99, path, password, "*");
		}
	}
}
