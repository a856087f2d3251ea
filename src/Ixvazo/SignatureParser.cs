/*
 * Holds the parts of an XML Signature and converts between them and the Signature XML text in
 * signatureXml. ParseSignatureElement loads that text into a DOM parser and reads the Id, methods,
 * value and each Reference into fields and SignatureReference entries. It maps algorithm URIs to
 * internal names and passes KeyInfo to signatureVerifier. GetSyncLock goes the other way,
 * rebuilding signatureXml from the fields. The path and name helpers share the scratch buffer.
 */
using System;

namespace Ixvazo
{
	internal sealed class SignatureParser : XmlCryptoUtilities
	{
		private TextBuffer scratch = new TextBuffer();
		public TextBuffer signatureId = new TextBuffer();
		public TextBuffer canonicalizationMethod = new TextBuffer();
		public TextBuffer signatureMethod = new TextBuffer();
		public TextBuffer signatureValue = new TextBuffer();
		public TextBuffer signatureXml = new TextBuffer();
		public TextBuffer inclusiveNamespacePrefixes = new TextBuffer();
		public ObjectList references = new ObjectList();
		public KeyInfoProcessor signatureVerifier = new KeyInfoProcessor();
		public SignatureParser() : base()
		{
			this.CloseOpenElement();
		}
		public override void CloseOpenElement()
		{
			this.ResetFields(false);
		}
		/// <summary>
		/// Restores defaults: the C14N and RSA-SHA1 names stand until a parse or a caller replaces
		/// them. Passing true for keepKeyInfo leaves signatureVerifier's state untouched.
		/// </summary>
		public void ResetFields(bool keepKeyInfo)
		{
			this.signatureId.Clear();
			this.canonicalizationMethod.SetText(C14nName);
			this.signatureMethod.SetText(RsaSha1Name);
			this.signatureValue.Clear();
			this.signatureXml.Clear();
			this.references.Clear();
			this.inclusiveNamespacePrefixes.Clear();
			if (!keepKeyInfo)
			{
				this.signatureVerifier.CloseOpenElement();
			}
		}
		/// <summary>
		/// signatureXml must already hold the Signature element text, since that is what gets
		/// parsed.
		/// </summary>
		public void ParseSignatureElement(TransformProcessor processor, CertificateManager2 certificate)
		{
			XmlStreamParser parser = new XmlStreamParser(null, new object());
			this.ParseLong("Parsing signature element:");
			this.ParseLong(this.signatureXml.GetText());
			parser.SetBuildDom(true);
			parser.WriteRaw(this.signatureXml.GetText());
			this.ReadAttributeInto(parser, "/Signature", "id", this.signatureId);
			this.ReadAttributeInto(parser, "/Signature/SignedInfo/CanonicalizationMethod", "Algorithm", this.canonicalizationMethod);
			this.ReadAttributeInto(parser, "/Signature/SignedInfo/CanonicalizationMethod/InclusiveNamespaces", "PrefixList", this.inclusiveNamespacePrefixes);
			this.ReadAttributeInto(parser, "/Signature/SignedInfo/SignatureMethod", "Algorithm", this.signatureMethod);
			this.ReadContentInto(parser, "/Signature/SignatureValue", this.signatureValue);
			this.ReadReferences(parser);
			// The URIs read above are replaced in place by internal names, which later comparisons
			// such as HmacSha1Name rely on.
			this.MapC14nUriToNameStrict(this.canonicalizationMethod.GetText(), this.canonicalizationMethod);
			this.MapSignatureUriToName(this.signatureMethod.GetText(), this.signatureMethod);
			this.ParseLong("Finished parsing signature element:");
			this.ParseLong(this.AppendText("SignatureId            =", this.signatureId.GetText()));
			this.ParseLong(this.AppendText("CanonicalizationMethod =", this.canonicalizationMethod.GetText()));
			this.ParseLong(this.AppendText("SignatureMethod        =", this.signatureMethod.GetText()));
			this.ParseLong(this.AppendText("SignatureValue         =", this.signatureValue.GetText()));
			this.GetContext();
			// KeyInfo is parsed under /Signature, and the last argument is false only for
			// HMAC-SHA1.
			this.signatureVerifier.ParseKeyInfo(processor, parser, this.signatureXml.GetText(), "/Signature", certificate, !XmlCryptoUtilities.CompareOrdinal(this.signatureMethod.GetText(), HmacSha1Name));
		}
		/// <summary>
		/// Serializes the fields into a ds:Signature element and replaces signatureXml with it.
		/// KeyInfo is produced first and is told whether a signature value exists.
		/// </summary>
		public void GetSyncLock()
		{
			TextBuffer xml = new TextBuffer();
			TextBuffer idAttribute = new TextBuffer();
			TextBuffer c14nUri = new TextBuffer();
			TextBuffer signatureUri = new TextBuffer();
			TextBuffer keyInfoXml = new TextBuffer();
			if (this.signatureId.Length() > 0)
			{
				// The Id attribute, with its trailing space, is emitted only when an Id is set.
				idAttribute.SetText(this.FormatOne("Id=\"{0}\" ", this.signatureId.GetText()));
			}
			this.MapC14nNameToUriStrict(this.canonicalizationMethod.GetText(), c14nUri);
			this.MapSignatureNameToUri(this.signatureMethod.GetText(), signatureUri);
			this.signatureVerifier.WriteKeyInfo(keyInfoXml, this.signatureValue.Length() > 0);
			xml.Append(this.FormatTwo("<ds:Signature {0}xmlns:ds=\"{1}\">", idAttribute.GetText(), "http://www.w3.org/2000/09/xmldsig#"));
			xml.Append("<ds:SignedInfo>");
			xml.Append(this.FormatOne("<ds:CanonicalizationMethod Algorithm=\"{0}\"></ds:CanonicalizationMethod>", c14nUri.GetText()));
			xml.Append(this.FormatOne("<ds:SignatureMethod Algorithm=\"{0}\"></ds:SignatureMethod>", signatureUri.GetText()));
			for (int i = 0; i < this.references.GetCount(); i++)
			{
				SignatureReference reference = (SignatureReference)this.references.GetItem(i);
				ValueStack transforms = new ValueStack();
				ValueStack prefixLists = new ValueStack();
				TextBuffer digestUri = new TextBuffer();
				// Transforms are split with empty entries dropped and prefix lists with empty
				// entries kept, so position j in both lists refers to the same transform. For
				// example, "A,B" with ",ns1" gives B the PrefixList ns1.
				this.WriteNonEmptyTokens(reference.GetCanonicalMethod(), ",", transforms);
				this.WriteAllTokens(reference.GetTransformData(), ",", prefixLists);
				for (int j = 0; j < transforms.Count(); j++)
				{
					TextBuffer transformUri = new TextBuffer();
					this.MapC14nNameToUri(transforms.ItemAsText(j), transformUri);
					transforms.InsertString(j, transformUri.GetText());
				}
				this.MapDigestNameToUri(reference.GetDigestMethod(), digestUri);
				// A non-empty URI is written as is when IsDigestChecked is true and with a "#"
				// prefix otherwise, so "obj1" becomes "#obj1". An empty URI gives URI="", which
				// refers to the whole document.
				if (this.GetLength(reference.GetReferenceType()) > 0)
				{
					if (reference.IsDigestChecked())
					{
						xml.Append(this.FormatOne("<ds:Reference URI=\"{0}\">", reference.GetReferenceType()));
					}
					else
					{
						xml.Append(this.FormatOne("<ds:Reference URI=\"#{0}\">", reference.GetReferenceType()));
					}
				}
				else
				{
					xml.Append("<ds:Reference URI=\"\">");
				}
				xml.Append("<ds:Transforms>");
				// The enveloped-signature transform is always written first and skipped in the
				// loop, so it appears once.
				xml.Append(this.FormatOne("<ds:Transform Algorithm=\"{0}\"></ds:Transform>", "http://www.w3.org/2000/09/xmldsig#enveloped-signature"));
				for (int j = 0; j < transforms.Count(); j++)
				{
					if (!XmlCryptoUtilities.CompareOrdinal(transforms.ItemAsText(j), "http://www.w3.org/2000/09/xmldsig#enveloped-signature"))
					{
						xml.Append(this.FormatOne("<ds:Transform Algorithm=\"{0}\">", transforms.ItemAsText(j)));
						// An InclusiveNamespaces child is added only when both lists have the same
						// length and the trimmed prefix list is non-empty.
						if (transforms.Count() == prefixLists.Count())
						{
							TextBuffer prefixList = new TextBuffer();
							prefixList.SetText(prefixLists.ItemAsText(j));
							prefixList.Trim();
							if (prefixList.Length() > 0)
							{
								xml.Append(this.FormatOne("<ec:InclusiveNamespaces xmlns:ec=\"http://www.w3.org/2001/10/xml-exc-c14n#\" PrefixList=\"{0}\"/>", prefixLists.ItemAsText(j)));
							}
						}
						xml.Append("</ds:Transform>");
					}
				}
				xml.Append("</ds:Transforms>");
				xml.Append(this.FormatOne("<ds:DigestMethod Algorithm=\"{0}\"></ds:DigestMethod>", digestUri.GetText()));
				xml.Append(this.FormatOne("<ds:DigestValue>{0}</ds:DigestValue>", reference.GetDigestValue()));
				xml.Append("</ds:Reference>");
			}
			xml.Append("</ds:SignedInfo>");
			xml.Append(this.FormatOne("<ds:SignatureValue>{0}</ds:SignatureValue>", this.signatureValue.GetText()));
			xml.Append(keyInfoXml.GetText());
			xml.Append("</ds:Signature>");
			this.signatureXml.SetText(xml.GetText());
		}
		/// <summary>
		/// Logs the reference count and each reference's fields. ParseSignatureElement calls it
		/// after parsing.
		/// </summary>
		public void GetContext()
		{
			this.ParseLong(this.FormatWithValue("{0} references in the signature:", this.references.GetCount()));
			for (int i = 0; i < this.references.GetCount(); i++)
			{
				SignatureReference reference = (SignatureReference)this.references.GetItem(i);
				this.ParseLong(this.FormatWithValue("Reference {0}:", i));
				this.ParseLong(this.AppendText("XMLElement      =", reference.GetUri()));
				this.ParseLong(this.AppendText("URI             =", reference.GetReferenceType()));
				this.ParseLong(this.AppendText("DigestAlgorithm =", reference.GetDigestMethod()));
				this.ParseLong(this.AppendText("DigestValue     =", reference.GetDigestValue()));
				this.ParseLong(this.AppendText("Transforms      =", reference.GetCanonicalMethod()));
			}
		}
		/// <summary>
		/// Walks SignedInfo's children by position and turns each Reference into a
		/// SignatureReference, skipping other children. Transform algorithms and their PrefixList
		/// values are collected as two comma lists. An empty entry stands where a Transform has no
		/// prefix list.
		/// </summary>
		private void ReadReferences(XmlStreamParser parser)
		{
			string signedInfoPath = "/Signature/SignedInfo";
			if (parser.HasNode(signedInfoPath))
			{
				parser.ExpectXPath(signedInfoPath);
				int childCount = parser.GetNodeIndex();
				for (int i = 0; i < childCount; i++)
				{
					// SignedInfo is selected again before each child lookup. GetChildLocalName
					// reads the children of the parser's current node, and the reads below select
					// other paths.
					parser.ExpectXPath(signedInfoPath);
					if (XmlCryptoUtilities.CompareOrdinal(this.GetChildLocalName(parser, i), "Reference"))
					{
						SignatureReference reference = new SignatureReference();
						TextBuffer referencePath = new TextBuffer();
						TextBuffer uri = new TextBuffer();
						TextBuffer digestMethod = new TextBuffer();
						TextBuffer digestValue = new TextBuffer();
						TextBuffer transforms = new TextBuffer();
						TextBuffer prefixLists = new TextBuffer();
						TextBuffer transformAlgorithm = new TextBuffer();
						TextBuffer prefixList = new TextBuffer();
						// Paths use 1-based positions, so child 0 is addressed as
						// "/Signature/SignedInfo/[1]".
						referencePath.SetText(this.BuildIndexedPath(signedInfoPath, "/", i));
						this.ReadAttributeInto(parser, referencePath.GetText(), "URI", uri);
						this.ReadAttributeInto(parser, this.AppendText(referencePath.GetText(), "/DigestMethod"), "Algorithm", digestMethod);
						this.ReadContentInto(parser, this.AppendText(referencePath.GetText(), "/DigestValue"), digestValue);
						this.MapDigestUriToName(digestMethod.GetText(), digestMethod);
						string transformsPath = this.AppendText(referencePath.GetText(), "/Transforms");
						if (parser.HasNode(transformsPath))
						{
							parser.ExpectXPath(transformsPath);
							int transformCount = parser.GetNodeIndex();
							int appendedCount = 0;
							for (int j = 0; j < transformCount; j++)
							{
								parser.ExpectXPath(this.AppendText(referencePath.GetText(), "/Transforms"));
								if (XmlCryptoUtilities.CompareOrdinal(this.GetChildLocalName(parser, j), "Transform"))
								{
									TextBuffer transformPath = new TextBuffer();
									transformPath.SetText(this.BuildIndexedPath(referencePath.GetText(), "/Transforms/", j));
									parser.ExpectXPath(transformPath.GetText());
									this.ReadAttributeInto(parser, transformPath.GetText(), "Algorithm", transformAlgorithm);
									this.MapAlgorithmUriToName(transformAlgorithm.GetText(), transformAlgorithm);
									// A comma is added before every Transform after the first, so
									// non-Transform children do not shift the lists; transforms and
									// prefix lists stay parallel either way.
									if (appendedCount > 0)
									{
										transforms.Append(",");
										prefixLists.Append(",");
									}
									appendedCount++;
									transforms.Append(transformAlgorithm.GetText());
									transformPath.Append("/InclusiveNamespaces");
									prefixList.Clear();
									this.ReadAttributeInto(parser, transformPath.GetText(), "PrefixList", prefixList);
									prefixLists.Append(prefixList.GetText());
								}
							}
						}
						reference.SetReferenceType(uri.GetText());
						reference.SetDigestMethod(digestMethod.GetText());
						reference.SetDigestValue(digestValue.GetText());
						reference.SetCanonicalMethod(transforms.GetText());
						reference.SetTransformData(prefixLists.GetText());
						this.references.Add((object)reference);
					}
				}
			}
		}
		/// <summary>
		/// Returns the local name without any prefix, so "ds:Reference" gives "Reference".
		/// </summary>
		private string GetChildLocalName(XmlStreamParser parser, int index)
		{
			XmlNode node = (XmlNode)parser.GetChildNodes().GetItem(index);
			this.scratch.SetText(node.GetLocalName());
			int colon = this.scratch.IndexOf(":");
			if (colon >= 0)
			{
				this.scratch.RemoveStart(colon + 1);
			}
			return this.scratch.GetText();
		}
		private string BuildIndexedPath(string basePath, string separator, int index)
		{
			this.scratch.SetText(basePath);
			this.scratch.Append(separator);
			this.scratch.Append("[");
			this.scratch.AppendInt(index + 1);
			this.scratch.Append("]");
			return this.scratch.GetText();
		}
	}
}
