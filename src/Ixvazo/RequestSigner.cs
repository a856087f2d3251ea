using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Ixvazo
{
	/// <summary>
	/// Request signing for S3ClientBase: AWS Signature Version 4 (Authorization header or
	/// presigned query), the older Version 2 (HMAC-SHA1), and reading keys, session token, role and
	/// region from a named profile of the AWS shared credentials and config files.
	/// </summary>
	internal sealed class RequestSigner
	{
		private static readonly string[] SubResources = {
			"acl", "cors", "delete", "lifecycle", "location", "logging", "notification", "partNumber",
			"policy", "requestPayment", "response-cache-control", "response-content-disposition",
			"response-content-encoding", "response-content-language", "response-content-type",
			"response-expires", "restore", "tagging", "torrent", "uploadId", "uploads", "versionId",
			"versioning", "versions", "website", "object-lock", "retention", "legal-hold"
		};

		private readonly object syncLock;

		private string accessKey = "";

		private string secretKey = "";

		private string service = "s3";

		private bool signedHeadersRestricted;

		private bool awsNames = true;

		private long signingTime;

		private long expires = 3600;

		private string lastCanonicalRequest = "";

		private string lastStringToSign = "";

		private string profileAccessKey = "";

		private string profileSecretKey = "";

		private string profileSessionToken = "";

		private string profileRoleArn = "";

		private string profileRegion = "";

		public RequestSigner(object syncLock)
		{
			this.syncLock = syncLock ?? new object();
		}

		/// <summary>Clears the profile values and the last canonical request and string to sign.</summary>
		public void ClearProfile()
		{
			profileAccessKey = profileSecretKey = profileSessionToken = profileRoleArn = profileRegion = "";
			lastCanonicalRequest = lastStringToSign = "";
		}

		/// <summary>Lifetime in seconds of the next presigned URL (X-Amz-Expires).</summary>
		public void SetExpires(long seconds)
		{
			expires = seconds;
		}

		/// <summary>The canonical request built by the last Version 4 signature.</summary>
		public string GetCanonicalRequest()
		{
			return lastCanonicalRequest;
		}

		/// <summary>The string signed last.</summary>
		public string GetStringToSign()
		{
			return lastStringToSign;
		}

		/// <summary>Puts the keys, service and options back to their defaults before a signature.</summary>
		public void Reset()
		{
			accessKey = secretKey = "";
			service = "s3";
			signedHeadersRestricted = false;
			awsNames = true;
			signingTime = 0;
			expires = 3600;
		}

		public void SetCredentials(string accessKey, string secretKey, string service)
		{
			this.accessKey = accessKey ?? "";
			this.secretKey = secretKey ?? "";
			this.service = service ?? "";
		}

		/// <summary>
		/// When set, only Host, Content-MD5, Content-Type and the x-amz-/x-goog- headers are signed;
		/// otherwise every request header is.
		/// </summary>
		public void SetSignedHeadersRestricted(bool restricted)
		{
			signedHeadersRestricted = restricted;
		}

		/// <summary>
		/// True (the default) signs with the AWS names (AWS4-HMAC-SHA256, aws4_request, x-amz-date,
		/// "AWS" for Version 2); false with the Google Cloud Storage ones (GOOG4-HMAC-SHA256,
		/// goog4_request, x-goog-date, "GOOG1").
		/// </summary>
		public void SetAwsNames(bool useAwsNames)
		{
			awsNames = useAwsNames;
		}

		/// <summary>Signing time in seconds since 1970-01-01 UTC; 0 signs with the current time.</summary>
		public void SetSigningTime(long time)
		{
			signingTime = time;
		}

		/// <summary>
		/// Signs a request with Signature Version 4. Normally the date header is added to the header
		/// list and the Authorization value is written to the output. With presign set, the
		/// X-Amz-* parameters and the signature are added to the query list instead (only the Host
		/// header is signed, the payload hash should be UNSIGNED-PAYLOAD), and the output receives
		/// the signature.
		/// </summary>
		public void SignV4(bool presign, string method, string region, string url, ObjectList query, ObjectList headers, string payloadHash, TextBuffer output)
		{
			lock (syncLock)
			{
				DateTime now = GetTime();
				string amzDate = now.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
				string day = now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
				string prefix = awsNames ? "AWS4" : "GOOG4";
				string algorithm = prefix + "-HMAC-SHA256";
				string scope = day + "/" + region + "/" + service + "/" + (awsNames ? "aws4_request" : "goog4_request");
				string headerPrefix = awsNames ? "x-amz-" : "x-goog-";
				string queryPrefix = awsNames ? "X-Amz-" : "X-Goog-";

				string host;
				string path;
				SplitUrl(url, out host, out path);

				SortedDictionary<string, string> canonicalHeaders = new SortedDictionary<string, string>(StringComparer.Ordinal);
				canonicalHeaders["host"] = host;
				if (presign)
				{
					string token = FindValue(headers, headerPrefix + "security-token");
					SetValue(query, queryPrefix + "Algorithm", algorithm);
					SetValue(query, queryPrefix + "Credential", accessKey + "/" + scope);
					SetValue(query, queryPrefix + "Date", amzDate);
					SetValue(query, queryPrefix + "Expires", expires.ToString(CultureInfo.InvariantCulture));
					if (token.Length > 0)
					{
						SetValue(query, queryPrefix + "Security-Token", token);
					}
					SetValue(query, queryPrefix + "SignedHeaders", "host");
				}
				else
				{
					SetValue(headers, headerPrefix + "date", amzDate);
					for (int i = 0; i < headers.Count; i++)
					{
						SortKey header = (SortKey)headers[i];
						string name = header.GetKeyPart().Trim().ToLowerInvariant();
						if (name.Length == 0 || name == "authorization" || !IsSigned(name))
						{
							continue;
						}
						string value = CollapseSpaces(header.GetValuePart());
						canonicalHeaders[name] = canonicalHeaders.ContainsKey(name) && name != "host" ? canonicalHeaders[name] + "," + value : value;
					}
				}

				StringBuilder signedHeaders = new StringBuilder();
				StringBuilder headerLines = new StringBuilder();
				foreach (KeyValuePair<string, string> header in canonicalHeaders)
				{
					if (signedHeaders.Length > 0)
					{
						signedHeaders.Append(';');
					}
					signedHeaders.Append(header.Key);
					headerLines.Append(header.Key).Append(':').Append(header.Value).Append('\n');
				}

				StringBuilder canonical = new StringBuilder();
				canonical.Append(method).Append('\n');
				canonical.Append(path).Append('\n');
				canonical.Append(CanonicalQuery(query, presign ? queryPrefix + "Signature" : null)).Append('\n');
				canonical.Append(headerLines).Append('\n');
				canonical.Append(signedHeaders).Append('\n');
				canonical.Append(payloadHash);
				lastCanonicalRequest = canonical.ToString();

				lastStringToSign = algorithm + "\n" + amzDate + "\n" + scope + "\n" + Hex(Sha256(Encoding.UTF8.GetBytes(lastCanonicalRequest)));

				byte[] key = Encoding.UTF8.GetBytes(prefix + secretKey);
				key = HmacSha256(key, day);
				key = HmacSha256(key, region);
				key = HmacSha256(key, service);
				key = HmacSha256(key, awsNames ? "aws4_request" : "goog4_request");
				string signature = Hex(HmacSha256(key, lastStringToSign));

				if (presign)
				{
					SetValue(query, queryPrefix + "Signature", signature);
					output.SetText(signature);
				}
				else
				{
					output.SetText(algorithm + " Credential=" + accessKey + "/" + scope + ", SignedHeaders=" + signedHeaders + ", Signature=" + signature);
				}
			}
		}

		/// <summary>
		/// Signs a request with Signature Version 2: adds a Date header when no date header is there,
		/// and writes "AWS key:signature" (or "GOOG1 key:signature") to the output.
		/// </summary>
		public void SignV2(string method, string resource, string contentType, ObjectList query, ObjectList headers, TextBuffer output)
		{
			lock (syncLock)
			{
				string headerPrefix = awsNames ? "x-amz-" : "x-goog-";
				if (FindValue(headers, headerPrefix + "date").Length == 0 && FindValue(headers, "Date").Length == 0)
				{
					SetValue(headers, "Date", GetTime().ToString("R", CultureInfo.InvariantCulture));
				}

				StringBuilder text = new StringBuilder();
				text.Append(method).Append('\n');
				text.Append(FindValue(headers, "Content-MD5")).Append('\n');
				string type = FindValue(headers, "Content-Type");
				text.Append(type.Length > 0 ? type : (contentType ?? "")).Append('\n');
				// The Date line stays empty when an x-amz-date header carries the date.
				text.Append(FindValue(headers, headerPrefix + "date").Length > 0 ? "" : FindValue(headers, "Date")).Append('\n');

				SortedDictionary<string, string> prefixed = new SortedDictionary<string, string>(StringComparer.Ordinal);
				for (int i = 0; i < headers.Count; i++)
				{
					SortKey header = (SortKey)headers[i];
					string name = header.GetKeyPart().Trim().ToLowerInvariant();
					if (name.StartsWith(headerPrefix, StringComparison.Ordinal))
					{
						string value = CollapseSpaces(header.GetValuePart());
						prefixed[name] = prefixed.ContainsKey(name) ? prefixed[name] + "," + value : value;
					}
				}
				foreach (KeyValuePair<string, string> header in prefixed)
				{
					text.Append(header.Key).Append(':').Append(header.Value).Append('\n');
				}

				string host;
				string path;
				SplitUrl(resource, out host, out path);
				string bucket = VirtualHostBucket(host);
				if (bucket.Length > 0)
				{
					text.Append('/').Append(bucket);
				}
				text.Append(path);
				List<string> subResources = new List<string>();
				for (int i = 0; i < query.Count; i++)
				{
					SortKey parameter = (SortKey)query[i];
					if (Array.IndexOf(SubResources, parameter.GetKeyPart()) >= 0)
					{
						subResources.Add(parameter.GetValuePart().Length > 0 ? parameter.GetKeyPart() + "=" + parameter.GetValuePart() : parameter.GetKeyPart());
					}
				}
				subResources.Sort(StringComparer.Ordinal);
				if (subResources.Count > 0)
				{
					text.Append('?').Append(string.Join("&", subResources));
				}
				lastStringToSign = text.ToString();

				string signature;
				using (HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(secretKey)))
				{
					signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(lastStringToSign)));
				}
				output.SetText((awsNames ? "AWS " : "GOOG1 ") + accessKey + ":" + signature);
			}
		}

		/// <summary>
		/// Reads the named profile ("default" when empty) from the credentials and config files in
		/// the directory (the .aws directory in the user's home when empty). A role profile with a
		/// source_profile takes its keys from that profile.
		/// </summary>
		public void LoadProfile(string profile, string directory)
		{
			lock (syncLock)
			{
				ClearProfile();
				string name = string.IsNullOrEmpty(profile) ? "default" : profile;
				string dir = directory;
				if (string.IsNullOrEmpty(dir))
				{
					string home = Environment.GetEnvironmentVariable("HOME");
					if (string.IsNullOrEmpty(home))
					{
						home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
					}
					dir = Path.Combine(home ?? "", ".aws");
				}
				Dictionary<string, Dictionary<string, string>> credentials = ReadIni(Path.Combine(dir, "credentials"), false);
				Dictionary<string, Dictionary<string, string>> config = ReadIni(Path.Combine(dir, "config"), true);

				string source = Lookup(credentials, config, name, "source_profile");
				string keyProfile = source.Length > 0 ? source : name;
				profileAccessKey = Lookup(credentials, config, keyProfile, "aws_access_key_id");
				profileSecretKey = Lookup(credentials, config, keyProfile, "aws_secret_access_key");
				profileSessionToken = Lookup(credentials, config, keyProfile, "aws_session_token");
				profileRoleArn = Lookup(credentials, config, name, "role_arn");
				profileRegion = Lookup(credentials, config, name, "region");
			}
		}

		/// <summary>The access key read from the profile.</summary>
		public string GetProfileAccessKey()
		{
			return profileAccessKey;
		}

		/// <summary>The secret key read from the profile.</summary>
		public string GetProfileSecretKey()
		{
			return profileSecretKey;
		}

		/// <summary>The session token read from the profile.</summary>
		public string GetProfileSessionToken()
		{
			return profileSessionToken;
		}

		/// <summary>The role ARN read from the profile.</summary>
		public string GetProfileRoleArn()
		{
			return profileRoleArn;
		}

		/// <summary>The region read from the profile.</summary>
		public string GetProfileRegion()
		{
			return profileRegion;
		}

		/// <summary>Writes the lower-case hex SHA-256 of the buffer's bytes to the hash buffer.</summary>
		public static void Sha256Hex(TextBuffer text, TextBuffer hash)
		{
			hash.SetText(Hex(Sha256(text.GetBytes())));
		}

		private DateTime GetTime()
		{
			return signingTime > 0 ? DateTimeOffset.FromUnixTimeSeconds(signingTime).UtcDateTime : DateTime.UtcNow;
		}

		private bool IsSigned(string name)
		{
			if (!signedHeadersRestricted)
			{
				return true;
			}
			return name == "host" || name == "content-md5" || name == "content-type" ||
				name.StartsWith("x-amz-", StringComparison.Ordinal) || name.StartsWith("x-goog-", StringComparison.Ordinal);
		}

		/// <summary>Splits a URL into host (with a non-default port) and path ("/" when empty).</summary>
		private static void SplitUrl(string url, out string host, out string path)
		{
			string text = url ?? "";
			int query = text.IndexOf('?');
			if (query >= 0)
			{
				text = text.Substring(0, query);
			}
			host = "";
			int scheme = text.IndexOf("://", StringComparison.Ordinal);
			if (scheme >= 0)
			{
				int start = scheme + 3;
				int slash = text.IndexOf('/', start);
				host = slash >= 0 ? text.Substring(start, slash - start) : text.Substring(start);
				text = slash >= 0 ? text.Substring(slash) : "";
				string schemeName = url.Substring(0, scheme).ToLowerInvariant();
				if ((schemeName == "https" && host.EndsWith(":443", StringComparison.Ordinal)) ||
					(schemeName == "http" && host.EndsWith(":80", StringComparison.Ordinal)))
				{
					host = host.Substring(0, host.LastIndexOf(':'));
				}
			}
			host = host.ToLowerInvariant();
			path = text.Length > 0 ? text : "/";
		}

		/// <summary>
		/// The bucket of a virtual-hosted URL: the labels before the service label ("s3", "s3-...",
		/// "s3.dualstack" or the Google "storage"), or "" for a path-style host.
		/// </summary>
		private static string VirtualHostBucket(string host)
		{
			string[] labels = host.Split('.');
			for (int i = 1; i < labels.Length; i++)
			{
				if (labels[i] == "s3" || labels[i].StartsWith("s3-", StringComparison.Ordinal) || labels[i] == "storage")
				{
					return string.Join(".", labels, 0, i);
				}
			}
			return "";
		}

		private static string CanonicalQuery(ObjectList query, string skip)
		{
			List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
			for (int i = 0; i < query.Count; i++)
			{
				SortKey parameter = (SortKey)query[i];
				if (skip != null && parameter.GetKeyPart() == skip)
				{
					continue;
				}
				pairs.Add(new KeyValuePair<string, string>(Escape(parameter.GetKeyPart()), Escape(parameter.GetValuePart())));
			}
			pairs.Sort((a, b) => {
				int order = string.CompareOrdinal(a.Key, b.Key);
				return order != 0 ? order : string.CompareOrdinal(a.Value, b.Value);
			});
			StringBuilder text = new StringBuilder();
			foreach (KeyValuePair<string, string> pair in pairs)
			{
				if (text.Length > 0)
				{
					text.Append('&');
				}
				text.Append(pair.Key).Append('=').Append(pair.Value);
			}
			return text.ToString();
		}

		private static string Escape(string text)
		{
			TextBuffer escaped = new TextBuffer();
			escaped.AppendEncoded(text ?? "");
			return escaped.GetText();
		}

		private static string CollapseSpaces(string value)
		{
			StringBuilder text = new StringBuilder();
			bool space = false;
			foreach (char c in (value ?? "").Trim())
			{
				if (c == ' ' || c == '\t')
				{
					if (!space)
					{
						text.Append(' ');
					}
					space = true;
				}
				else
				{
					text.Append(c);
					space = false;
				}
			}
			return text.ToString();
		}

		private static string FindValue(ObjectList list, string name)
		{
			for (int i = 0; i < list.Count; i++)
			{
				SortKey entry = (SortKey)list[i];
				if (string.Equals(entry.GetKeyPart().Trim(), name, StringComparison.OrdinalIgnoreCase))
				{
					return entry.GetValuePart().Trim();
				}
			}
			return "";
		}

		private static void SetValue(ObjectList list, string name, string value)
		{
			for (int i = 0; i < list.Count; i++)
			{
				SortKey entry = (SortKey)list[i];
				if (string.Equals(entry.GetKeyPart().Trim(), name, StringComparison.OrdinalIgnoreCase))
				{
					entry.SetValuePart(value);
					return;
				}
			}
			list.Add(new SortKey(name, value));
		}

		/// <summary>
		/// Reads an INI file into sections of lower-case keys. In the config file the sections other
		/// than "default" are written "[profile name]"; the "profile " is dropped.
		/// </summary>
		private static Dictionary<string, Dictionary<string, string>> ReadIni(string file, bool isConfig)
		{
			Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal);
			if (!File.Exists(file))
			{
				return sections;
			}
			Dictionary<string, string> current = null;
			foreach (string raw in File.ReadAllLines(file))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line[0] == '#' || line[0] == ';')
				{
					continue;
				}
				if (line[0] == '[' && line[line.Length - 1] == ']')
				{
					string name = line.Substring(1, line.Length - 2).Trim();
					if (isConfig && name.StartsWith("profile ", StringComparison.Ordinal))
					{
						name = name.Substring(8).Trim();
					}
					if (!sections.TryGetValue(name, out current))
					{
						current = new Dictionary<string, string>(StringComparer.Ordinal);
						sections[name] = current;
					}
					continue;
				}
				int equals = line.IndexOf('=');
				if (current != null && equals > 0)
				{
					current[line.Substring(0, equals).Trim().ToLowerInvariant()] = line.Substring(equals + 1).Trim();
				}
			}
			return sections;
		}

		/// <summary>A profile value from the credentials file, else from the config file, else "".</summary>
		private static string Lookup(Dictionary<string, Dictionary<string, string>> credentials, Dictionary<string, Dictionary<string, string>> config, string profile, string key)
		{
			Dictionary<string, string> section;
			string value;
			if (credentials.TryGetValue(profile, out section) && section.TryGetValue(key, out value))
			{
				return value;
			}
			if (config.TryGetValue(profile, out section) && section.TryGetValue(key, out value))
			{
				return value;
			}
			return "";
		}

		private static byte[] Sha256(byte[] data)
		{
			using (SHA256 sha = SHA256.Create())
			{
				return sha.ComputeHash(data);
			}
		}

		private static byte[] HmacSha256(byte[] key, string text)
		{
			using (HMACSHA256 hmac = new HMACSHA256(key))
			{
				return hmac.ComputeHash(Encoding.UTF8.GetBytes(text));
			}
		}

		private static string Hex(byte[] data)
		{
			StringBuilder text = new StringBuilder(data.Length * 2);
			foreach (byte b in data)
			{
				text.Append(b.ToString("x2", CultureInfo.InvariantCulture));
			}
			return text.ToString();
		}
	}
}
