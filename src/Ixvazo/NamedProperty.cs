namespace Ixvazo {
internal sealed class NamedProperty : AtomBase {
	/* The name */
	private string name = "";
	/* The value */
	private string value = "";
	/* The prefix on the name */
	private string prefix = "";

	/*
	 * Default constructor.
	 */
	public NamedProperty() {
	}

	/*
	 * Constructor.
	 *
	 * @param newName The name.
	 * @param newValue The value.
	 */
	public NamedProperty(string newName,string newValue) : this(newName,newValue,""){
	}

	/*
	 * Constructor.
	 *
	 * @param newName The name.
	 * @param newValue The value.
	 * @param newPrefix The prefix on the name.
	 */
	public NamedProperty(string newName,string newValue,string newPrefix) {
		name = newName;
		this.value = newValue;
		prefix = newPrefix;
	}

	/*
	 * Returns the name.
	 */
	public string GetName() {
		return name;
	}

	/*
	 * Sets the name.
	 */
	public void SetName(string newName) {
		name = newName;
	}

	/*
	 * Returns the prefix on the name.
	 * @return The prefix on the name.
	 */
	public string GetPrefix() {
		return prefix;
	}

	/*
	 * Sets the prefix on the name.
	 * @param newPrefix The prefix on the name.
	 */
	public void SetPrefix(string newPrefix) {
		prefix = newPrefix;
	}

	/*
	 * Returns the value.
	 */
	public string GetValue() {
		return this.value;
	}

	/*
	 * Sets the value.
	 */
	public void SetValue(string newValue) {
		this.value = newValue;
	}

	public override string ToString() {
		return "{[" + prefix + "]" + name + "=" + this.value + "}";
	}
}

}
