using System;

namespace Ixvazo
{
	/// <summary>A qualified XML name.</summary>
	internal sealed class QualifiedName
	{
		/// <summary>Constructs a qualified name with default field values.</summary>
		public QualifiedName()
		{
			LocalName = "";
			Prefix = "";
			NamespaceUri = "";
			QualifiedValue = "";
		}

		/// <summary>Constructs a qualified name from another qualified name.</summary>
		/// <param name="b">The copy source qualified name.</param>
		public QualifiedName(QualifiedName b)
		{
			LocalName = b.LocalName;
			Prefix = b.Prefix;
			NamespaceUri = b.NamespaceUri;
			QualifiedValue = b.QualifiedValue;
		}

		/// <summary>Constructs a qualified name from a local name.</summary>
		/// <param name="aName">Local name of this qualified name.</param>
		public QualifiedName(string aName)
		{
			LocalName = aName;
			Prefix = "";
			NamespaceUri = "";
			QualifiedValue = aName;
		}

		/// <summary>Constructs a qualified name from a prefix, local name, and namespace URI.</summary>
		/// <param name="aPrefix">The prefix string.</param>
		/// <param name="aName">The local name.</param>
		/// <param name="aNamespaceUri">The namespace URI.</param>
		public QualifiedName(string aPrefix, string aName, string aNamespaceUri)
		{
			LocalName = aName;
			NamespaceUri = aNamespaceUri;
			SetPrefix(aPrefix);
		}

		/// <summary>Constructs a qualified name from a prefix, local name, namespace URI, and qualified value.</summary>
		/// <param name="aPrefix">The prefix string.</param>
		/// <param name="aName">The local name.</param>
		/// <param name="aNamespaceUri">The namespace URI.</param>
		/// <param name="aQualifiedValue">The qualified value.</param>
		public QualifiedName(string aPrefix, string aName, string aNamespaceUri, string aQualifiedValue)
		{
			LocalName = aName;
			Prefix = aPrefix;
			NamespaceUri = aNamespaceUri;
			QualifiedValue = aQualifiedValue;
		}

		/// <summary>Determines if a value matches this qualified name.</summary>
		/// <param name="aValue">A candidate value to be tested.</param>
		/// <returns>True if <b>aValue</b> equals the qualified value, the local name or the URI.</returns>
		public bool Matches(string aValue)
		{
			return StringHelper.EqualsIgnoreCase(QualifiedValue, aValue)
				|| StringHelper.EqualsIgnoreCase(LocalName, aValue)
				|| StringHelper.EqualsIgnoreCase(aValue, BuildUri());
		}

		/// <summary>Builds the URI of this name from the namespace URI and the local name.</summary>
		/// <returns>The namespace URI followed by the local name.</returns>
		public string BuildUri()
		{
			string uri = LocalName;
			if (NamespaceUri.Length > 0 && !NamespaceUri.EndsWith("/", StringComparison.Ordinal))
			{
				uri = "/" + uri;
			}
			uri = NamespaceUri + uri;
			return uri;
		}

		/// <summary>Sets the prefix and updates the qualified value.</summary>
		/// <param name="aPrefix">The prefix string.</param>
		public void SetPrefix(string aPrefix)
		{
			Prefix = aPrefix;
			if (Prefix.Length > 0)
			{
				QualifiedValue = Prefix + ":" + LocalName;
				return;
			}
			QualifiedValue = LocalName;
		}

		/// <summary>Sets the local name and updates the qualified value.</summary>
		/// <param name="aName">The local name.</param>
		public void SetLocalName(string aName) {
			LocalName = aName;
			SetPrefix(Prefix);
		}

		public string LocalName;
		public string Prefix;
		public string NamespaceUri;
		public string QualifiedValue;

	} // class QualifiedName

}
