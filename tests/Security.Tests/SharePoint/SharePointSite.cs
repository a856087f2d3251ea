using System;
using System.Collections.Generic;
using Ixvazo;

namespace Security.Tests
{
	/// <summary>The SharePoint stand-in started by .ci/servers/16-sharepoint.sh.</summary>
	internal static class SharePointSite
	{
		public const string Url = "http://127.0.0.1:10810/";
		public const string User = "alice";
		public const string Password = "alice-pw";

		public static string UniqueName(string prefix)
		{
			return prefix + " " + Guid.NewGuid().ToString("N").Substring(0, 8);
		}

		/// <summary>Records what TransferClient3 reports.</summary>
		internal sealed class ListEvents : IHashWriter
		{
			public readonly List<string> Fields = new List<string>();
			public readonly List<string> ContentTypes = new List<string>();
			public readonly List<string> Lists = new List<string>();
			public void WriteHashEntry(string type, string name, string displayName, bool required, string column) { Fields.Add(type + " " + name + " " + displayName); }
			public void WriteHashPair(string id, string name, string group, string description, string version) { ContentTypes.Add(name); }
			public void WriteHashNumber(string title, string description, string created, string modified, int count) { }
			public void WriteHashCode(int code, string text) { }
			public void WriteHashRecord(string id, int template, int baseType, string title, string description, string created, string modified, int count, string url) { Lists.Add(title + " " + template + " " + count); }
			public void WriteHashBlock(byte[] data, string a, string b, string c, bool[] flags) { }
			public void WriteHashName(string message) { }
			public void WriteHashValue(string title, string url) { }
			public void WriteHashField(string name, string displayName, string type, string description) { }
		}

		public static TransferClient3 OpenLists(ListEvents events)
		{
			TransferClient3 lists = new TransferClient3(events);
			lists.SetAuthTypeName("BASIC");
			lists.SetBaseName(Url);
			lists.SetBaseLabel(User);
			lists.SetBaseText(Password);
			return lists;
		}

		/// <summary>Adds a list (template 100: custom list, 101: document library).</summary>
		public static string CreateList(string prefix, int template)
		{
			string title = UniqueName(prefix);
			using (TransferClient3 lists = OpenLists(null))
			{
				lists.Invoke(title, template);
			}
			return title;
		}
	}
}
