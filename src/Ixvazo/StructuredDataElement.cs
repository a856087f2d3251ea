/*
 * Holds one structured-data element as an id plus parallel lists of parameter names and values.
 * Parse fills it from text such as id a="1" b="2" given without the surrounding brackets, and
 * ToString writes it back as [id a="1" b="2"]. SyslogClient uses it both for outgoing structured
 * data and for elements parsed from received messages.
 */
using System;

namespace Ixvazo {
	internal sealed class StructuredDataElement {
		private string id = "";
		private ObjectList paramNames = new ObjectList();
		private ObjectList paramValues = new ObjectList();

		/// <summary>
		/// The text is split on single spaces, so a quoted value that contains a space fails the
		/// quote check. A failing token returns false, but any parameters already added stay in the
		/// lists.
		/// </summary>
		public bool Parse(string text) {
			if ("-".Equals(text)) {
				return true;
			}

			char[] space = new char[] { ' ' };

			string[] sa = text.Split(space);

			id = sa[0];
			
			int v;
			for (int i = 1; i < sa.Length; i++) {
				v = sa[i].IndexOf("=",System.StringComparison.Ordinal);

				if (v <= 0 || v >= sa[i].Length - 1) {
					return false;
				}

				string param = sa[i].Substring(0, v);
				string value = sa[i].Substring(v+1);

				int vlen = value.Length;
				if (vlen <= 2 || value[0] != '"' || value[vlen - 1] != '"') {
					return false;
				}

				paramNames.Add(param);
				paramValues.Add(StringHelper.Substring(value, 1, vlen - 1));
			}

			return true;
		}

		public override string ToString() {
			string text = "[" + id;

			for (int i = 0; i < paramNames.GetCount(); i++) {
				text += " " + paramNames.Get(i)?.ToString() + "=\"" + paramValues.Get(i)?.ToString() + "\"";
			}

			text += "]";

			return text;
		}

		public string GetParamName(int index) {
			return (String)paramNames.Get(index);
		}

		public void SetParamName(string name, int index) {
			paramNames.Set(name, index);
		}

		public string GetParamValue(int index) {
			return (String)paramValues.Get(index);
		}

		public void SetParamValue(string value, int index) {
			paramValues.Set(value, index);
		}

		public string GetId() {
			return id;
		}

		public void SetId(string value) {
			id = value;
		}

		public int GetParamCount() {
			return paramNames.GetCount();
		}

		/// <summary>
		/// Both lists are resized together so that names and values stay aligned by index.
		/// </summary>
		public void SetParamCount(int count) {
			paramNames.SetCount(count);
			paramValues.SetCount(count);
		}
	}
}
