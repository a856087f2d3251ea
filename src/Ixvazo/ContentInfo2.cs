namespace Ixvazo {
internal sealed class ContentInfo2 : AtomBase {
	/* The identifier. */
	private string identifier;
	/* The domain. */
	private string domain;
	/* The qualifier. */
	private string qualifier;

	/*
	 * Returns the qualifier.
	 */
	public string GetQualifier() {
		return qualifier;
	}

	/*
	 * Sets the qualifier.
	 */
	public void SetQualifier(string value) {
		qualifier = value;
	}

	/*
	 * Returns the identifier.
	 */
	public string GetIdentifier() {
		return identifier;
	}

	/*
	 * Sets the identifier.
	 */
	public void SetIdentifier(string value) {
		identifier = value;
	}

	/*
	 * Returns the domain.
	 */
	public string GetDomain() {
		return domain;
	}

	/*
	 * Sets the domain.
	 */
	public void SetDomain(string value) {
		domain = value;
	}
}

}
