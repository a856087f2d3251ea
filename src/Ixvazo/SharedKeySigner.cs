using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Ixvazo
{
	/// <summary>
	/// Azure Storage request signing for BlobClient: the SharedKey Authorization header of a
	/// request, and the sig value of a service SAS. Both are the base64 HMAC-SHA256 of a string to
	/// sign, keyed with the base64-decoded account key.
	/// </summary>
	internal sealed class SharedKeySigner
	{
		private readonly object context;

		private string account = "";

		private string accountKey = "";

		private long contentLength;

		private string lastStringToSign = "";

		public SharedKeySigner(object context)
		{
			this.context = context;
		}

		/// <summary>The string signed most recently (LastStringToSign).</summary>
		public string GetLastStringToSign()
		{
			return lastStringToSign;
		}

		/// <summary>Sets the storage account name and its base64 access key.</summary>
		public void SetAccount(string accountName, string key)
		{
			account = accountName ?? "";
			accountKey = key ?? "";
		}

		/// <summary>Clears the account, key, pending Content-Length and last string to sign.</summary>
		public void Reset()
		{
			account = "";
			accountKey = "";
			contentLength = 0;
			lastStringToSign = "";
		}

		/// <summary>
		/// Sets the Content-Length of a body that is not in the request headers (sent from a
		/// stream or file). It counts for the next signature only.
		/// </summary>
		public void SetContentLength(long length)
		{
			contentLength = length;
		}

		/// <summary>
		/// Appends the blob name to the URL, escaping each path segment and keeping the '/'
		/// separators.
		/// </summary>
		public static void AppendBlobPath(string blobName, TextBuffer url)
		{
			string[] segments = (blobName ?? "").Split('/');
			for (int i = 0; i < segments.Length; i++)
			{
				if (i > 0)
				{
					url.Append('/');
				}
				url.AppendEncoded(segments[i]);
			}
		}

		/// <summary>
		/// Signs a request with SharedKey: adds the x-ms-date header to the header list and writes
		/// "SharedKey account:signature" to the output.
		/// </summary>
		public void SignRequest(string method, string url, ObjectList query, ObjectList headers, TextBuffer authorization)
		{
			lock (context ?? this)
			{
				SetHeader(headers, "x-ms-date", DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture));

				StringBuilder text = new StringBuilder();
				text.Append(method).Append('\n');
				text.Append(FindHeader(headers, "Content-Encoding")).Append('\n');
				text.Append(FindHeader(headers, "Content-Language")).Append('\n');
				string length = FindHeader(headers, "Content-Length");
				if (length.Length == 0 && contentLength > 0)
				{
					length = contentLength.ToString(CultureInfo.InvariantCulture);
				}
				// Since version 2015-02-21 a zero length is signed as an empty line.
				text.Append(length == "0" ? "" : length).Append('\n');
				text.Append(FindHeader(headers, "Content-MD5")).Append('\n');
				text.Append(FindHeader(headers, "Content-Type")).Append('\n');
				text.Append(FindHeader(headers, "Date")).Append('\n');
				text.Append(FindHeader(headers, "If-Modified-Since")).Append('\n');
				text.Append(FindHeader(headers, "If-Match")).Append('\n');
				text.Append(FindHeader(headers, "If-None-Match")).Append('\n');
				text.Append(FindHeader(headers, "If-Unmodified-Since")).Append('\n');
				text.Append(FindHeader(headers, "Range")).Append('\n');

				// Canonicalized headers: every x-ms- header, lower-cased and sorted by name.
				SortedDictionary<string, string> msHeaders = new SortedDictionary<string, string>(StringComparer.Ordinal);
				for (int i = 0; i < headers.Count; i++)
				{
					SortKey header = (SortKey)headers[i];
					string name = header.GetKeyPart().Trim().ToLowerInvariant();
					if (name.StartsWith("x-ms-", StringComparison.Ordinal))
					{
						string value = header.GetValuePart().Trim();
						msHeaders[name] = msHeaders.ContainsKey(name) ? msHeaders[name] + "," + value : value;
					}
				}
				foreach (KeyValuePair<string, string> header in msHeaders)
				{
					text.Append(header.Key).Append(':').Append(header.Value).Append('\n');
				}

				// Canonicalized resource: /account/path, then each query parameter on its own line
				// as "name:value", names lower-cased and sorted, repeated values joined by commas.
				string path = url ?? "";
				int queryStart = path.IndexOf('?');
				if (queryStart >= 0)
				{
					path = path.Substring(0, queryStart);
				}
				int schemeEnd = path.IndexOf("://", StringComparison.Ordinal);
				if (schemeEnd >= 0)
				{
					int pathStart = path.IndexOf('/', schemeEnd + 3);
					path = pathStart >= 0 ? path.Substring(pathStart) : "/";
				}
				text.Append('/').Append(account).Append(path);
				SortedDictionary<string, List<string>> parameters = new SortedDictionary<string, List<string>>(StringComparer.Ordinal);
				for (int i = 0; i < query.Count; i++)
				{
					SortKey parameter = (SortKey)query[i];
					string name = parameter.GetKeyPart().ToLowerInvariant();
					if (!parameters.ContainsKey(name))
					{
						parameters[name] = new List<string>();
					}
					parameters[name].Add(parameter.GetValuePart());
				}
				foreach (KeyValuePair<string, List<string>> parameter in parameters)
				{
					parameter.Value.Sort(StringComparer.Ordinal);
					text.Append('\n').Append(parameter.Key).Append(':').Append(string.Join(",", parameter.Value));
				}

				contentLength = 0;
				authorization.SetText("SharedKey " + account + ":" + Sign(text.ToString()));
			}
		}

		/// <summary>
		/// Computes the sig of a service SAS for the given service ("blob" or "file") and resource
		/// (such as "container/blob" or "share/path") from the SAS fields already in the query list. The
		/// string to sign follows the version in the sv field.
		/// </summary>
		public void SignSas(string service, string resource, ObjectList query, TextBuffer signature)
		{
			lock (context ?? this)
			{
				string version = FindHeader(query, "sv");
				StringBuilder text = new StringBuilder();
				text.Append(FindHeader(query, "sp")).Append('\n');
				text.Append(FindHeader(query, "st")).Append('\n');
				text.Append(FindHeader(query, "se")).Append('\n');
				text.Append('/').Append(service).Append('/').Append(account).Append('/').Append(resource).Append('\n');
				text.Append(FindHeader(query, "si")).Append('\n');
				if (string.CompareOrdinal(version, "2015-04-05") >= 0)
				{
					text.Append(FindHeader(query, "sip")).Append('\n');
					text.Append(FindHeader(query, "spr")).Append('\n');
				}
				text.Append(version);
				if (string.CompareOrdinal(version, "2013-08-15") >= 0)
				{
					text.Append('\n');
					// Only the blob service signs the resource type and snapshot time.
					if (service == "blob" && string.CompareOrdinal(version, "2018-11-09") >= 0)
					{
						text.Append(FindHeader(query, "sr")).Append('\n');
						text.Append(FindHeader(query, "snapshot")).Append('\n');
						if (string.CompareOrdinal(version, "2020-12-06") >= 0)
						{
							text.Append(FindHeader(query, "ses")).Append('\n');
						}
					}
					text.Append(FindHeader(query, "rscc")).Append('\n');
					text.Append(FindHeader(query, "rscd")).Append('\n');
					text.Append(FindHeader(query, "rsce")).Append('\n');
					text.Append(FindHeader(query, "rscl")).Append('\n');
					text.Append(FindHeader(query, "rsct"));
				}
				signature.SetText(Sign(text.ToString()));
			}
		}

		private string Sign(string text)
		{
			lastStringToSign = text;
			byte[] key = Convert.FromBase64String(accountKey);
			using (HMACSHA256 hmac = new HMACSHA256(key))
			{
				return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text)));
			}
		}

		private static string FindHeader(ObjectList list, string name)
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

		private static void SetHeader(ObjectList list, string name, string value)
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
	}
}
