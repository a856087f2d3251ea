namespace Ixvazo {
/*
 * Holds a key and a value.
 */
internal sealed class KeyValue2 : AtomBase {
	/* The value */
	private string value = "";
	/* The key */
	private string key = "";

	/*
	 * Constructor.
	 */
	public KeyValue2() {
	}

	public KeyValue2(string newKey,string newValue) {
		key = newKey;
		value = newValue;
	}

	/*
	 * Returns the value.
	 */
	public string GetValue() {
		return value;
	}

	/*
	 * Gets the key.
	 */
	public string GetKey() {
		return key;
	}

	/*
	 * Sets the value.
	 */
	public void SetValue(string newValue) {
		value = newValue;
	}

	/*
	 * Sets the key.
	 */
	public void SetKey(string newKey) {
		key = newKey;
	}

	/*
	 * Clears the data values in this object.
	 */
	public void Clear() {
		value = "";
		key = "";
	}

	/*
	 * Returns whether the object is empty.
	 */
	public bool IsEmpty() {
		return StringHelper.IsEmpty(value) && StringHelper.IsEmpty(key);
	}
}

}
