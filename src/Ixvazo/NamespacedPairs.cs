namespace Ixvazo {
internal sealed class NamespacedPairs : AtomBase {
	/* List of names. */
	private ObjectList keys = new ObjectList();
	/* List of values. */
	private ObjectList values = new ObjectList();
	/* The namespace */
	private string namespaceUri="";

	/*
	 * Constructor.
	 */
	public NamespacedPairs() {
	}

	/*
	 * Constructs with the initiator or responder namespace.
	 */
	public NamespacedPairs(bool iamInitiating){
		namespaceUri="http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/";
		namespaceUri+=iamInitiating?"initiator":"responder";
	}

	/*
	 * Constructor.
	 */
	public NamespacedPairs(string schemeName,string schemeNamespace) : this(schemeName,schemeNamespace,""){
	}

	/*
	 * Constructor.
	 */
	public NamespacedPairs(string schemeName,string schemeNamespace,string schemeValue){
		keys.Clear();
		keys.Add(schemeName);
		namespaceUri=schemeNamespace;
		values.Clear();
		values.Add(schemeValue);
	}

	/*
	 * Returns the first name on the list.
	 * @return The first name, or an empty string if there is none.
	 */
	public string GetFirstKey() {
		if (keys.GetCount() > 0) {
			return (string)keys.Get(0);
		}
		return "";
	}

	/*
	 * Replaces all names with the given one.
	 */
	public void SetFirstKey(string schemeValue) {
		keys.Clear();
		keys.Add(schemeValue);
	}

	/*
	 * Adds a name and a value.
	 */
	public void AddPair(string schemeName,string schemeValue) {
		keys.Add(schemeName);
		values.Add(schemeValue);
	}

	/*
	 * Returns the first value on the list.
	 * @return The first value, or an empty string if there is none.
	 */
	public string GetFirstValue() {
		if (values.GetCount() > 0) {
			return (string)values.Get(0);
		}
		return "";
	}

	/*
	 * Replaces all values with the given one.
	 */
	public void SetFirstValue(string schemeValue) {
		values.Clear();
		values.Add(schemeValue);
	}

	/*
	 * Return the namespace.
	 * @return The namespace.
	 */
	public string GetNamespaceUri() {
		return namespaceUri;
	}

	/*
	 * Set the namespace.
	 * @param pNamespace The namespace.
	 */
	public void SetNamespaceUri(string pNamespace) {
		namespaceUri=pNamespace;
	}

	/*
	 * Return the number of names.
	 * @return The number of names.
	 */
	public int GetCount() {
		return keys.GetCount();
	}

	/*
	 * Set the number of names and values.
	 * @param newSize The number of names and values.
	 */
	public void SetCount(int newSize) {
		keys.SetCount(newSize);
		values.SetCount(newSize);
	}

	/*
	 * Return one of the names by position.
	 * @param position The position of the name, counting from 0.
	 * @return The name at the specified position, or an empty string if the position is out of range.
	 */
	public string GetKeyAt(int position) {
		if (position >= 0 && position < keys.GetCount()) {
			return (string)keys.Get(position);
		}
		return "";
	}

	/*
	 * Set one of the names at a specified position.
	 * Positions out of range are ignored.
	 * @param position The position of the name in the list, counting from 0.
	 * @param newName The new name.
	 */
	public void SetKeyAt(int position,string newName) {
		if (position >= 0 && position < keys.GetCount()) {
			keys.Set(newName,position);
		}
	}

	/*
	 * Return one of the values by position.
	 * @param position The position of the value, counting from 0.
	 * @return The value at the specified position, or an empty string if the position is out of range.
	 */
	public string GetValueAt(int position) {
		if (position >= 0 && position < values.GetCount()) {
			return (string)values.Get(position);
		}
		return "";
	}

	/*
	 * Set one of the values at a specified position.
	 * Positions out of range are ignored.
	 * @param position The position of the value in the list, counting from 0.
	 * @param newValue The new value.
	 */
	public void SetValueAt(int position,string newValue) {
		if (position >= 0 && position < values.GetCount()) {
			values.Set(newValue,position);
		}
	}

	/*
	 * Empties all the names, values and the namespace.
	 */
	public void ClearAll() {
		keys.Clear();
		values.Clear();
		namespaceUri="";
	}
}

}
