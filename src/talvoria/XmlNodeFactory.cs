/*
 * Static helpers that build iNQ attributes and iNB elements, with empty strings in the positions
 * not given.
 */
namespace talvoria {
	internal sealed class XmlNodeFactory {

		public XmlNodeFactory() {
		}

		public static iNQ createAttribute(string name, string value) {
			return new iNQ(name, "", "", value);
		}

		/// <summary>
		/// The int form stores value.ToString() as the attribute text.
		/// </summary>
		public static iNQ createAttribute(string name, int value) {
			return new iNQ(name, "", "", value.ToString());
		}

		public static iNB createElement(string name, RCi attributes, string value) {
			return new iNB((iNB)null, "", name, "", name, attributes, new RCi(), 0, 0) { emg = value };
		}
	}
}
