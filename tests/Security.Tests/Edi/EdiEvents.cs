using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Security.Tests
{
	/// <summary>
	/// Records every call a wrapper makes on its listener interface as "Method|arg|arg...", and
	/// finds the schemas that ship with the library beside the test assembly.
	/// </summary>
	public class EdiEvents : DispatchProxy
	{
		public List<string> Calls = new List<string>();

		public static T Listen<T>(out EdiEvents events)
		{
			T listener = Create<T, EdiEvents>();
			events = (EdiEvents)(object)listener;
			return listener;
		}

		protected override object Invoke(MethodInfo method, object[] args)
		{
			Calls.Add(method.Name + "|" + string.Join("|", args));
			return null;
		}

		public string[] Named(string method)
		{
			return Calls.Where(c => c.StartsWith(method + "|", StringComparison.Ordinal)).ToArray();
		}

		public static string Schema(string standard, string name)
		{
			return Path.Combine(AppContext.BaseDirectory, "Schemas", standard, name + ".json");
		}
	}
}
