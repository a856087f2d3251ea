/*
 * Builds and checks WS-Security style XML with static helpers. XmlStreamParser locates, splices or
 * compares nodes, TransformPipe canonicalizes, and other helpers hash and RSA sign or verify text,
 * run symmetric ciphers on strings and streams, and assemble Signature, Reference, KeyInfo,
 * EncryptedData, EncryptedKey, BinarySecurityToken and Timestamp elements from string templates.
 * Each element builder fills its template through ReplaceTokens, and each RSA path gets its
 * operation from CreateRsaOperation, which picks a hash id from the end of a hash name. No state
 * is shared between calls except the public BufferSize, which CopyStreamTo reads.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Security.Cryptography;

namespace Ixvazo
{
	internal sealed class WsSecurityUtil
	{

		/// <summary>
		/// Chunk size for CopyStreamTo. The field is public and mutable, so changing it affects
		/// every later copy.
		/// </summary>
		public static int BufferSize = 4096;

		/// <summary>
		/// Replaces the text between the resolved node's depth and offset positions with content
		/// and keeps everything before and after. If the path does not resolve, the input is
		/// returned unchanged.
		/// </summary>
		public static string ReplaceNodeContent(string xml, string path, string content)
		{
			XmlStreamParser parser = new XmlStreamParser(null, new object());
			parser.SetBuildDom(true);
			parser.WriteRaw(xml);
			if (parser.HasNode(path))
			{
				XmlNode node = parser.ResolvePath(path);
				return parser.GetSourceText(0, node.depth) + content + parser.GetSourceText(node.offset, xml.Length);
			}
			return xml;
		}

		/// <summary>
		/// Parses both strings into trees and compares them from their roots, so the comparison
		/// follows NodesEqual's rules rather than exact text.
		/// </summary>
		public static bool XmlStringsEqual(string xml1, string xml2)
		{
			XmlStreamParser parser = new XmlStreamParser(null, new object());
			parser.SetBuildDom(true);
			parser.WriteText(xml1);
			XmlNode root = parser.ResolvePath("/");
			XmlStreamParser parser1 = new XmlStreamParser(null, new object());
			parser1.SetBuildDom(true);
			parser1.WriteText(xml2);
			XmlNode root1 = parser1.ResolvePath("/");
			return WsSecurityUtil.NodesEqual(root, root1);
		}

		/// <summary>
		/// Compares two nodes recursively, ignoring the order of namespaces, attributes and
		/// children. Namespace values match case-insensitively. An attribute matches when its
		/// namespace URI matches case-insensitively and its local name and value match exactly.
		/// Annotations must be equal. Example: children [a, b] and [b, a] are equal.
		/// </summary>
		public static bool NodesEqual(XmlNode node1, XmlNode node2)
		{
			if (!node1.GetName().Equals(node2.GetName()))
			{
				return false;
			}
            // Copies are made so that matched entries can be removed without touching the nodes'
            // own lists.
            ObjectList namespaces1 = new ObjectList((ICollection)node1.GetNamespaces());
            ObjectList namespaces2 = new ObjectList((ICollection)node2.GetNamespaces());
			if (namespaces1.Size() != namespaces2.Size())
			{
				return false;
			}
			// Each namespace is paired with one unmatched namespace on the other side, and both
			// are removed when they match. Anything left over on either side means the two sets
			// differ, even when the counts were equal (for example values x, x against x, y).
			int index = checked(namespaces1.Size() - 1);
			while (index >= 0)
			{
				string value = ((XmlNamespace)namespaces1.Get(index)).GetValue();
				int index1 = checked(namespaces2.Size() - 1);
				while (index1 >= 0)
				{
                    XmlNamespace xmlNamespace = (XmlNamespace)namespaces2.Get(index1);
					if (StringHelper.EqualsIgnoreCase(value, xmlNamespace.GetValue()))
					{
						namespaces2.RemoveAt(index1);
						// The removal at index does not shift the entries still to be visited,
						// because the outer loop walks downward.
						namespaces1.RemoveAt(index);
						break;
					}
					else
					{
						index1 = checked(index1 - 1);
					}
				}
				index = checked(index - 1);
			}

			if (namespaces1.Size() != 0 || namespaces2.Size() != 0)
			{
				return false;
			}

			ObjectList attributes1 = new ObjectList((ICollection)node1.GetAttributes());
			ObjectList attributes2 = new ObjectList((ICollection)node2.GetAttributes());
			if (attributes1.Size() != attributes2.Size())
			{
				return false;
			}

			int index2 = checked(attributes1.Size() - 1);
			while (index2 >= 0)
			{
				XmlAttribute attribute = (XmlAttribute)attributes1.Get(index2);
				int index3 = checked(attributes2.Size() - 1);
				while (index3 >= 0)
				{
					XmlAttribute attribute1 = (XmlAttribute)attributes2.Get(index3);
					if (StringHelper.EqualsIgnoreCase(attribute.GetNamespaceUri(), attribute1.GetNamespaceUri()) && attribute.GetLocalName().Equals(attribute1.GetLocalName()) && attribute.GetValue().Equals(attribute1.GetValue()))
					{
						attributes2.RemoveAt(index3);
						attributes1.RemoveAt(index2);
						break;
					}
					else
					{
						index3 = checked(index3 - 1);
					}
				}
				index2 = checked(index2 - 1);
			}

			if (attributes1.Size() != 0 || attributes2.Size() != 0)
			{
				return false;
			}

			if (!node1.GetAnnotation().Equals(node2.GetAnnotation()))
			{
				return false;
			}

			if (node1.CountChildren() != node2.CountChildren())
			{
				return false;
			}

            // Each child of node1 must match a distinct, still unmatched child of node2. Removing
            // the matched child stops one child from being used for two duplicates.
            ObjectList children = new ObjectList((ICollection)node2.GetChildList());
			int index4 = 0;
			while (index4 < node1.CountChildren())
			{
				XmlNode child = node1.ChildAt(index4);
				bool found = false;
				int index5 = 0;
				while (index5 < children.Size())
				{
					XmlNode otherChild = (XmlNode)children.Get(index5);
					if (WsSecurityUtil.NodesEqual(child, otherChild))
					{
						found = true;
						children.RemoveAt(index5);
						break;
					}
					else
					{
						index5 = checked(index5 + 1);
					}
				}

				if (!found)
				{
					return false;
				}
				else
				{
					index4 = checked(index4 + 1);
				}
			}

			if (children.Size() != 0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Hashes the bytes with the algorithm CryptoUtilities maps from the name and returns the
		/// digest as Base64.
		/// </summary>
		public static string ComputeDigest(byte[] data, string algorithm)
		{
			HashAlgorithm hashAlgorithm = CryptoUtilities.CreateHashAlgorithm(algorithm);
			hashAlgorithm.ComputeHash(data);
			return StringHelper.ToBase64(hashAlgorithm.Hash);
		}

		public static string CanonicalizeXml(string xml, string path, string algorithm, string prefixList, bool primaryFlag, bool secondaryFlag)
		{
			return WsSecurityUtil.CanonicalizeXml(xml, path, algorithm, prefixList, primaryFlag, secondaryFlag, false);
		}

		/// <summary>
		/// Maps the algorithm URI to a processor name, adds one canonical processor for path with
		/// the given flags and prefix list, and returns the processed text.
		/// </summary>
		public static string CanonicalizeXml(string xml, string path, string algorithm, string prefixList, bool primaryFlag, bool secondaryFlag, bool extraFlag)
		{
			TransformPipe pipe = new TransformPipe();
			TextBuffer algorithmName = new TextBuffer();
			pipe.MapAlgorithmUriToName(algorithm, algorithmName);
			pipe.AddCanonicalProcessor(algorithmName.GetString(), path, primaryFlag, secondaryFlag, prefixList, extraFlag);
			pipe.SetFirstInput(xml, true);
			return pipe.GetOutput();
		}

		/// <summary>
		/// Passes true for both flags; only the last flag is left to the caller.
		/// </summary>
		public static string CanonicalizeXmlOption(string xml, string path, string algorithm, string prefixList, bool extraFlag)
		{
			return WsSecurityUtil.CanonicalizeXml(xml, path, algorithm, prefixList, true, true, extraFlag);
		}

		public static string CanonicalizeXmlDefault(string xml, string path, string algorithm, string prefixList)
		{
			return WsSecurityUtil.CanonicalizeXml(xml, path, algorithm, prefixList, true, true, false);
		}

		/// <summary>
		/// Verifies a Base64 signature over the UTF-8 bytes of data. The method identifier is split
		/// after '#', then at the first '-': "…#rsa-sha256" gives key type "rsa" and hash "sha256".
		/// Without '#', IndexOf gives -1, the start becomes 0 and the whole string is used. Only
		/// "rsa" is handled; any other key type, or a failed check, throws PgpException.
		/// </summary>
		public static void VerifySignature(string data, CertificateManager2 certificate, string signatureMethod, string signatureValue)
		{
			byte[] dataBytes = StringHelper.ToUtf8Bytes(data);
			byte[] signatureBytes = StringHelper.FromBase64(signatureValue);
            string methodName = StringHelper.SubstringFrom(signatureMethod, checked(signatureMethod.IndexOf('#') + 1));
            string keyType = StringHelper.SubstringRange(methodName, 0, methodName.IndexOf('-'));
            string hashName = StringHelper.SubstringFrom(methodName, checked(methodName.IndexOf('-') + 1));
			if (keyType.Equals("rsa"))
			{
                RsaOperation operation = WsSecurityUtil.CreateRsaOperation(hashName);
				operation.SetSignerCertificate(certificate);
				operation.SetSignature(signatureBytes);
				operation.SetDataBuffer(dataBytes);
				if (operation.Verify())
				{
					return;
				}
				else
				{
					throw new PgpException("Failed to verify signature using SignerCert.");
				}
			}
			else
			{
				throw new PgpException("Not supported for:" + signatureMethod);
			}
		}

		/// <summary>
		/// Parses signatureMethod the same way as VerifySignature, signs the UTF-8 bytes with the
		/// certificate's key, and returns the signature as Base64 text.
		/// </summary>
		public static string SignData(string data, CertificateManager2 certificate, string signatureMethod)
		{
			string methodName = StringHelper.SubstringFrom(signatureMethod, checked(signatureMethod.IndexOf('#') + 1));
			string keyType = StringHelper.SubstringRange(methodName, 0, methodName.IndexOf('-'));
			string hashName = StringHelper.SubstringFrom(methodName, checked(methodName.IndexOf('-') + 1));
			if (keyType.Equals("rsa"))
			{
                RsaOperation operation = WsSecurityUtil.CreateRsaOperation(hashName);
				byte[] dataBytes = StringHelper.ToUtf8Bytes(data);
				operation.SetKeyCertificate(certificate);
				operation.SetDataBuffer(dataBytes);
				operation.Sign();
				return StringHelper.BytesToString(StringHelper.EncodeBase64(operation.GetSignature(), false));
			}
			else
			{
				throw new PgpException("Not support signature method:" + signatureMethod);
			}
		}

		/// <summary>
		/// Matches on the lower-cased end of the name, so "RSA-SHA256" and "sha256" both give id 2.
		/// The ids are sha256 2, sha384 3, sha512 4, sha1 0, sha224 1 and md5 7. An empty name
		/// falls back to 0, like sha1; any other unmatched name throws.
		/// </summary>
		private static RsaOperation CreateRsaOperation(string hashName)
		{
			RsaOperation operation = new RsaOperation(null, new object());
			hashName = hashName.ToLower(CultureInfo.InvariantCulture);
			if (hashName.EndsWith("sha256", StringComparison.Ordinal))
			{
				operation.SetHashAlgorithmId(2);
			}
			else
			{
				if (hashName.EndsWith("sha384", StringComparison.Ordinal))
				{
					operation.SetHashAlgorithmId(3);
				}
				else
				{
					if (hashName.EndsWith("sha512", StringComparison.Ordinal))
					{
						operation.SetHashAlgorithmId(4);
					}
					else
					{
						if (hashName.EndsWith("sha1", StringComparison.Ordinal))
						{
							operation.SetHashAlgorithmId(0);
						}
						else
						{
							if (hashName.EndsWith("sha224", StringComparison.Ordinal))
							{
								operation.SetHashAlgorithmId(1);
							}
							else
							{
								if (!hashName.EndsWith("md5", StringComparison.Ordinal))
								{
									if (!StringHelper.IsNullOrEmpty(hashName))
									{
										throw new PgpException("Unsupported RSA hash algorithm: " + hashName);
									}
									else
									{
										operation.SetHashAlgorithmId(0);
									}
								}
								else
								{
									operation.SetHashAlgorithmId(7);
								}
							}
						}
					}
				}
			}
			return operation;
		}


		/// <summary>
		/// Maps the cipher URI to an algorithm name, initializes a DataDecryptor with the key,
		/// processes the text, and returns the bytes it produced.
		/// </summary>
		public static byte[] EncryptToBytes(string text, string symmetricAlgorithm, ByteBuffer3 key)
		{
			DataDecryptor encryptor = new DataDecryptor();
			symmetricAlgorithm = ((XmlCryptoUtilities)encryptor).CipherUriToAlgorithmName(symmetricAlgorithm);
			encryptor.Initialize(null, key, symmetricAlgorithm);
			encryptor.DecodeAndProcess(text);
			encryptor.GetPosition2();
			return encryptor.GetResultBytes();
		}

		/// <summary>
		/// Uses the same setup as EncryptToBytes, but passes input to output through DecryptWithIv
		/// instead of holding the result in memory.
		/// </summary>
		public static void EncryptStream(ByteStream2 input, ByteStream2 output, string symmetricAlgorithm, ByteBuffer3 key)
		{
			DataDecryptor encryptor = new DataDecryptor();
			symmetricAlgorithm = ((XmlCryptoUtilities)encryptor).CipherUriToAlgorithmName(symmetricAlgorithm);
			encryptor.Initialize(null, key, symmetricAlgorithm);
			encryptor.DecryptWithIv(input, output);
		}

		/// <summary>
		/// Maps the cipher URI with a DataEncryptor, initializes it with the key, feeds it the
		/// bytes, and returns its output as a string.
		/// </summary>
		public static string DecryptToString(byte[] data, string symmetricAlgorithm, ByteBuffer3 key)
		{
			DataEncryptor decryptor = new DataEncryptor();
			symmetricAlgorithm = decryptor.CipherUriToAlgorithmName(symmetricAlgorithm);
			decryptor.Initialize((NamespaceWriter)null, key, symmetricAlgorithm);
			decryptor.EncryptBytes(data);
			decryptor.GetConfiguration();
			return decryptor.GetEncryptedOutput();
		}

		public static void DecryptStream(ByteStream2 input, ByteStream2 output, string symmetricAlgorithm, ByteBuffer3 key)
		{
			DataEncryptor decryptor = new DataEncryptor();
			symmetricAlgorithm = decryptor.CipherUriToAlgorithmName(symmetricAlgorithm);
			decryptor.Initialize((NamespaceWriter)null, key, symmetricAlgorithm);
			decryptor.EncryptStream(input, output, true);
		}

		/// <summary>
		/// Each recognised algorithm name maps to a key length in bits. The length is divided by 8
		/// to get the number of random bytes, so 256 gives 32 bytes and 64 gives 8. The key is
		/// cleared before the new bytes are set. An unknown name throws before the key is touched.
		/// </summary>
		public static void GenerateSymmetricKey(string algorithm, ByteBuffer3 key)
		{
			int keySize = 0;
			if (StringHelper.EqualsIgnoreCase(algorithm, javax.FkJ.w(456937)) || StringHelper.EqualsIgnoreCase(algorithm, javax.FkJ.w(456948)))
			{
				keySize = 256;
			}
			else
			{
				if (StringHelper.EqualsIgnoreCase(algorithm, javax.FkJ.w(456951)) || StringHelper.EqualsIgnoreCase(algorithm, javax.FkJ.w(456962)))
				{
					keySize = 128;
				}
				else
				{
					if (StringHelper.EqualsIgnoreCase(algorithm, javax.FkJ.w(456973)) || StringHelper.EqualsIgnoreCase(algorithm, javax.FkJ.w(456986)))
					{
						keySize = 192;
					}
					else
					{
						if (StringHelper.EqualsIgnoreCase(algorithm, javax.FkJ.w(456999)))
						{
							keySize = 192;
						}
						else
						{
							if (StringHelper.EqualsIgnoreCase(algorithm, javax.FkJ.w(457016)))
							{
								keySize = 64;
							}
							else
							{
								throw new PgpException("Not implemented for:" + algorithm);
							}
						}
					}
				}
			}
			keySize = keySize / 8;
			TextBuffer buffer = new TextBuffer();
			key.Clear();
			buffer.SetBytes(CryptoUtilities.GenerateRandomBytes(keySize));
			key.SetRange(buffer.GetBytes(), buffer.GetLength());
		}

		/// <summary>
		/// OAEP is enabled only when an MGF algorithm is given; its URI is mapped to a name and the
		/// label is set. keyData is loaded and decoded into bytes, then EncryptData runs with the
		/// certificate's key, and the result is stored in output.
		/// </summary>
		public static void SetSignatureKey(string keyData, string hashMethod, CertificateManager2 certificate, string mgfAlgorithm, string oaepLabel, ByteBuffer3 output)
		{
			ByteBuffer3 data = new ByteBuffer3();
			RsaOperation operation = WsSecurityUtil.CreateRsaOperation(hashMethod);
			if (!StringHelper.IsNullOrEmpty(mgfAlgorithm))
			{
				operation.SetUseOaep(true);
				TextBuffer mgfName = new TextBuffer();
				(new TransformPipe()).MapMgfUriToName(mgfAlgorithm, mgfName);
				operation.SetMgf1HashAlgorithm(mgfName.GetString());
				operation.SetOaepLabel(oaepLabel);
			}
			data.SetString(keyData);
			data.Decode();
			operation.SetDataBuffer(data.GetData());
			operation.SetKeyCertificate(certificate);
			operation.EncryptData();
			output.SetData(operation.GetResultData());
		}

		/// <summary>
		/// OAEP settings are applied only when ParseIntLenient(encryptionMethod) is true, and the
		/// label only when it is non-empty. DecryptData runs with the recipient certificate, and
		/// its result is returned as Base64.
		/// </summary>
		public static string SignToBase64(ByteBuffer3 data, string encryptionMethod, string hashMethod, string mgfAlgorithm, CertificateManager2 certificate, string oaepLabel)
		{
			RsaOperation operation = WsSecurityUtil.CreateRsaOperation(hashMethod);
			operation.SetRecipientCertificate(certificate);
			if (XmlCryptoUtilities.ParseIntLenient(encryptionMethod))
			{
				operation.SetUseOaep(true);
				operation.SetMgf1HashAlgorithm(mgfAlgorithm);
				if (!StringHelper.IsNullOrEmpty(oaepLabel))
				{
					operation.SetOaepLabel(oaepLabel);
				}
			}
			operation.SetDataBuffer(data.GetData());
			operation.DecryptData();
			return StringHelper.BytesToString(StringHelper.EncodeBase64(operation.GetResultData(), false));
		}

		/// <summary>
		/// Depth-first search with an explicit stack. Children are pushed in reverse, so the
		/// leftmost child is popped first and matches come out in document order. A matching node's
		/// subtree is not searched, so nested matches inside a match are not returned.
		/// </summary>
		public static ObjectList FindNodes(XmlNode element, string value, string namespaceName)
		{
            ObjectList found = new ObjectList();
            ObjectList pending = new ObjectList();
			pending.Add(element);
			while (pending.Size() > 0)
			{
				XmlNode node = (XmlNode)pending.Get(pending.Size() - 1);
				pending.RemoveAt(pending.Size() - 1);
				if (node.GetValue().Equals(value) && node.GetNamespaceName().Equals(namespaceName))
				{
					found.Add(node);
				}
				else
				{
					for (int i = checked(node.CountChildren() - 1); i >= 0; i--)
					{
						pending.Add(node.ChildAt(i));
					}
				}
			}
			return found;
		}

		public static XmlNode FindFirstNode(XmlNode element, string value, string namespaceName)
		{
            ObjectList nodes = WsSecurityUtil.FindNodes(element, value, namespaceName);
			if (nodes.Size() == 0)
			{
				return null;
			}
			return (XmlNode)nodes.Get(0);
		}

		/// <summary>
		/// Returns the annotation only when exactly one node matches. Zero matches and two or more
		/// both give "".
		/// </summary>
		public static string FindSingleNodeText(XmlNode element, string value, string namespaceName)
		{
            ObjectList nodes = WsSecurityUtil.FindNodes(element, value, namespaceName);
			if (nodes.Size() == 1)
			{
				return ((XmlNode)nodes.Get(0)).GetAnnotation();
			}
			return "";
		}

		/// <summary>
		/// Returns the first attribute that MatchesName accepts, or "" when none does, so a missing
		/// attribute and an empty value look the same.
		/// </summary>
		public static string GetAttributeValue(XmlNode element, string name)
		{
            ObjectList attributes = element.attributes;
			int index = 0;
			while (index < attributes.Size())
			{
				XmlAttribute attribute = (XmlAttribute)attributes.Get(index);
				if (attribute.MatchesName(name))
				{
					return attribute.GetValue();
				}
				else
				{
					index = checked(index + 1);
				}
			}
			return "";
		}

		/// <summary>
		/// As with FindSingleNodeText, a result is given only when exactly one node matches.
		/// </summary>
		public static string FindNodeAttributeValue(XmlNode element, string value, string namespaceName, string attributeName)
		{
            ObjectList nodes = WsSecurityUtil.FindNodes(element, value, namespaceName);
			if (nodes.Size() == 1)
			{
				return WsSecurityUtil.GetAttributeValue((XmlNode)nodes.Get(0), attributeName);
			}
			return "";
		}

		/// <summary>
		/// Compares namespace URI and local name exactly, case included; no match gives "".
		/// </summary>
		public static string GetNamespacedAttribute(XmlNode element, string name, string namespaceUri)
		{
            ObjectList attributes = element.attributes;
			int index = 0;
			while (index < attributes.Size())
			{
				XmlAttribute attribute = (XmlAttribute)attributes.Get(index);
				if (attribute.GetNamespaceUri().Equals(namespaceUri) && attribute.GetLocalName().Equals(name))
				{
					return attribute.GetValue();
				}
				else
				{
					index = checked(index + 1);
				}
			}
			return "";
		}

		/// <summary>
		/// Returns the text before or after the XPath match, depending on returnPrefix. Any
		/// exception, including a failed XPath, returns the input unchanged.
		/// </summary>
		public static string ExtractXmlSegment(string xml, string xpath, bool returnPrefix)
		{
			
			try
			{
				XmlStreamParser parser = new XmlStreamParser(null, new object());
				parser.SetBuildDom(true);
				parser.WriteRaw(xml);
				parser.ExpectXPath(xpath);
				return returnPrefix ? parser.GetPrefixText() : parser.GetContentText();
			}
			catch (System.Exception)
			{
				return xml;
			}
		}

		/// <summary>
		/// Cuts the original string at two positions of the resolved node: line and column when
		/// useLineRange is set, otherwise depth and offset. Content replaces the text between the
		/// two positions.
		/// </summary>
		public static string InsertIntoElement(string xml, string path, bool useLineRange, string content)
		{
			XmlStreamParser parser = new XmlStreamParser(null, new object());
			parser.SetBuildDom(true);
			parser.WriteRaw(xml);
			XmlNode node = parser.ResolvePath(path);
			if (useLineRange)
			{
				return StringHelper.SubstringRange(xml, 0, node.line) + content + StringHelper.SubstringFrom(xml, node.column);
			}
			return StringHelper.SubstringRange(xml, 0, node.depth) + content + StringHelper.SubstringFrom(xml, node.offset);
		}

		/// <summary>
		/// Reuses the prefix of an in-scope namespace whose value matches namespaceUri. Otherwise
		/// it declares xmlns:prefix as well, if a prefix was given. The character just before the
		/// node's depth position is replaced by a space, the attribute text and '&gt;'. Example:
		/// prefix "a", name "b", value "c" with no matching namespace gives ` xmlns:a="uri"
		/// a:b="c"&gt;`.
		/// </summary>
		public static string InsertNamespaceDeclaration(string xml, string xpath, string attributeName, string namespaceUri, string prefix, string value)
		{
			XmlStreamParser parser = new XmlStreamParser(null, new object());
			parser.SetBuildDom(true);
			parser.WriteRaw(xml);
			parser.ExpectXPath(xpath);
			bool found = false;
			int index = 0;
			while (index < parser.GetNamespaceCount())
			{
				if (!parser.GetNamespaceAt(index).MatchesValue(namespaceUri))
				{
					index = checked(index + 1);
				}
				else
				{
					prefix = parser.GetNamespaceAt(index).GetPrefix();
					found = true;
					break;
				}
			}
			string attribute = "";
			if (!found)
			{
				if (!StringHelper.IsNullOrEmpty(prefix))
				{
					attribute = "xmlns:" + prefix + "=\"" + namespaceUri + "\" ";
				}
			}
			if (!StringHelper.IsNullOrEmpty(prefix))
			{
				attribute = attribute + prefix + ":";
			}
			attribute = attribute + attributeName + "=\"" + value + "\"";
			int position = checked(parser.ResolvePath(xpath).depth - 1);
			return StringHelper.SubstringRange(xml, 0, position) + " " + attribute + ">" + StringHelper.SubstringFrom(xml, position + 1);
		}

		public static string BuildReferenceElement(string uri, string transformAlgorithm, string prefixList, string digestMethod, string digestValue)
		{
			TextBuffer2 builder = new TextBuffer2();
			builder.Append(WsSecurityUtil.ReplaceTokens("<ds:Reference URI=\"{0}\">", uri));
			builder.Append(WsSecurityUtil.ReplaceTokens("<ds:Transforms><ds:Transform Algorithm=\"{0}\">", transformAlgorithm));
			// The InclusiveNamespaces element is written only for a non-null, non-empty prefix
			// list.
			if (prefixList != null && prefixList.Length > 0)
			{
				builder.Append(WsSecurityUtil.ReplaceTokens("<ec:InclusiveNamespaces xmlns:ec=\"{1}\" PrefixList=\"{0}\"/>", prefixList, "http://www.w3.org/2001/10/xml-exc-c14n#"));
			}
			builder.Append("</ds:Transform></ds:Transforms>");
			builder.Append(WsSecurityUtil.ReplaceTokens("<ds:DigestMethod Algorithm=\"{0}\"/>", digestMethod));
			builder.Append(WsSecurityUtil.ReplaceTokens("<ds:DigestValue>{0}</ds:DigestValue>", digestValue));
			builder.Append("</ds:Reference>");
			return builder.GetText();
		}

		public static string BuildSignatureElement(string id, string canonicalizationMethod, string prefixList, string signatureMethod, ObjectList references, string signatureValue, string keyInfo)
		{
			TextBuffer2 builder = new TextBuffer2();
			builder.Append(WsSecurityUtil.ReplaceTokens("<ds:Signature xmlns:ds=\"{1}\" Id=\"{0}\">", id, "http://www.w3.org/2000/09/xmldsig#"));
			builder.Append(WsSecurityUtil.ReplaceTokens("<ds:SignedInfo><ds:CanonicalizationMethod Algorithm=\"{0}\">", canonicalizationMethod));
			if (prefixList != null && prefixList.Length > 0)
			{
				builder.Append(WsSecurityUtil.ReplaceTokens("<ec:InclusiveNamespaces xmlns:ec=\"{1}\" PrefixList=\"{0}\"/>", prefixList, "http://www.w3.org/2001/10/xml-exc-c14n#"));
			}
			builder.Append("</ds:CanonicalizationMethod>");
			builder.Append(WsSecurityUtil.ReplaceTokens("<ds:SignatureMethod Algorithm=\"{0}\"/>", signatureMethod));
			// Each reference is a ready-made element string, such as one from
			// BuildReferenceElement, appended in list order. keyInfo is appended unchanged.
			int index = 0;
			while (index < references.Size())
			{
				builder.Append((string)references.Get(index));
				index = checked(index + 1);
			}
			builder.Append("</ds:SignedInfo>");
			builder.Append(WsSecurityUtil.ReplaceTokens("<ds:SignatureValue>{0}</ds:SignatureValue>", signatureValue));
			builder.Append(keyInfo);
			builder.Append("</ds:Signature>");
			return builder.GetText();
		}

		/// <summary>
		/// With useTokenType, a second namespace whose prefix is the given prefix plus "11" is
		/// declared for the TokenType attribute; prefix "wsse" gives "wsse11".
		/// </summary>
		private static string BuildSubjectKeyIdentifierKeyInfo(string keyInfoId, string referenceId, string prefix, string utilityPrefix, string keyIdentifier, bool useTokenType)
		{
			if (useTokenType)
			{
				string prefix11 = prefix + "11";
				string tokenType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509SubjectKeyIdentifier";
				return WsSecurityUtil.ReplaceTokens("<ds:KeyInfo Id=\"{0}\"><{3}:SecurityTokenReference {4}:Id=\"{1}\" xmlns:" + prefix11 + "=\"http://docs.oasis-open.org/wss/oasis-wss-wssecurity-secext-1.1.xsd\" " + prefix11 + ":TokenType=\"" + tokenType + "\"><{3}:KeyIdentifier EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\" ValueType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509SubjectKeyIdentifier\">{2}</{3}:KeyIdentifier></{3}:SecurityTokenReference></ds:KeyInfo>", keyInfoId, referenceId, keyIdentifier, prefix, utilityPrefix);
			}
			return WsSecurityUtil.ReplaceTokens("<ds:KeyInfo Id=\"{0}\"><{3}:SecurityTokenReference {4}:Id=\"{1}\"><{3}:KeyIdentifier EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\" ValueType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509SubjectKeyIdentifier\">{2}</{3}:KeyIdentifier></{3}:SecurityTokenReference></ds:KeyInfo>", keyInfoId, referenceId, keyIdentifier, prefix, utilityPrefix);
		}
        
		public static string BuildEncryptedDataElement(string id, string algorithm, string referenceUri, string cipherValue, string prefix)
		{
			TextBuffer2 builder = new TextBuffer2();
			builder.Append(WsSecurityUtil.ReplaceTokens("<xenc:EncryptedData xmlns:xenc=\"http://www.w3.org/2001/04/xmlenc#\" Id=\"{0}\" Type=\"{2}\"><xenc:EncryptionMethod Algorithm=\"{1}\"/>", id, algorithm, "http://www.w3.org/2001/04/xmlenc#Content"));
			builder.Append(WsSecurityUtil.ReplaceTokens("<ds:KeyInfo xmlns:ds=\"{3}\"><{1}:SecurityTokenReference xmlns:wsse=\"{2}\"><{1}:Reference URI=\"{0}\"/></{1}:SecurityTokenReference></ds:KeyInfo>", referenceUri, prefix, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd", "http://www.w3.org/2000/09/xmldsig#"));
			builder.Append(WsSecurityUtil.ReplaceTokens("<xenc:CipherData><xenc:CipherValue>{0}</xenc:CipherValue></xenc:CipherData></xenc:EncryptedData>", cipherValue));
			return builder.GetText();
		}

		public static string BuildEncryptedDataAttachment(string id, string algorithm, string referenceUri, string mimeType, string cipherReferenceUri, string transformAlgorithm, string prefix)
		{
            TextBuffer2 builder = new TextBuffer2();
			builder.Append(WsSecurityUtil.ReplaceTokens("<xenc:EncryptedData xmlns:xenc=\"{2}\" Id=\"{0}\" MimeType=\"{1}\" Type=\"{3}\">", id, mimeType, "http://www.w3.org/2001/04/xmlenc#", "http://docs.oasis-open.org/wss/oasis-wss-SwAProfile-1.1#Attachment-Content-Only"));
			builder.Append(WsSecurityUtil.ReplaceTokens("<xenc:EncryptionMethod Algorithm=\"{0}\"/>", algorithm));
			builder.Append(WsSecurityUtil.ReplaceTokens("<ds:KeyInfo xmlns:ds=\"{3}\"><{1}:SecurityTokenReference xmlns:{1}=\"{2}\"><{1}:Reference URI=\"{0}\"/></{1}:SecurityTokenReference></ds:KeyInfo>", referenceUri, prefix, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd", "http://www.w3.org/2000/09/xmldsig#"));
			builder.Append(WsSecurityUtil.ReplaceTokens("  <xenc:CipherData><xenc:CipherReference URI=\"{0}\"><xenc:Transforms><ds:Transform xmlns:ds=\"{2}\" Algorithm=\"{1}\"/></xenc:Transforms></xenc:CipherReference></xenc:CipherData></xenc:EncryptedData>", cipherReferenceUri, transformAlgorithm, "http://www.w3.org/2000/09/xmldsig#"));
			return builder.GetText();
		}

		private static string BuildIssuerSerialKeyInfo(string keyInfoId, string referenceId, string prefix, string utilityPrefix, string issuerName, string serialNumber)
		{
			return WsSecurityUtil.ReplaceTokens("<ds:KeyInfo Id=\"{0}\">", keyInfoId) + WsSecurityUtil.ReplaceTokens("<{0}:SecurityTokenReference {4}:Id=\"{1}\"><ds:X509Data><ds:X509IssuerSerial><ds:X509IssuerName>{2}</ds:X509IssuerName><ds:X509SerialNumber>{3}</ds:X509SerialNumber></ds:X509IssuerSerial></ds:X509Data></{0}:SecurityTokenReference></ds:KeyInfo>", prefix, referenceId, issuerName, serialNumber, utilityPrefix);
		}

		private static string BuildReferenceKeyInfo(string keyInfoId, string referenceId, string prefix, string utilityPrefix, string tokenUri, string valueType, bool useTokenType)
		{
			if (useTokenType)
			{
				string prefix11 = prefix + "11";
				return WsSecurityUtil.ReplaceTokens("<ds:KeyInfo Id=\"{0}\"><{3}:SecurityTokenReference {4}:Id=\"{1}\" xmlns:" + prefix11 + "=\"http://docs.oasis-open.org/wss/oasis-wss-wssecurity-secext-1.1.xsd\" " + prefix11 + ":TokenType=\"" + valueType + "\"><{3}:Reference URI=\"{2}\" ValueType=\"" + valueType + "\" /></{3}:SecurityTokenReference></ds:KeyInfo>", keyInfoId, referenceId, tokenUri, prefix, utilityPrefix);
			}
			return WsSecurityUtil.ReplaceTokens("<ds:KeyInfo Id=\"{0}\"><{3}:SecurityTokenReference {4}:Id=\"{1}\"><{3}:Reference URI=\"{2}\" ValueType=\"" + valueType + "\" /></{3}:SecurityTokenReference></ds:KeyInfo>", keyInfoId, referenceId, tokenUri, prefix, utilityPrefix);
		}

		/// <summary>
		/// keyFormat picks the KeyInfo form: 0 issuer name and serial, 1 an X509v3 reference, 2 a
		/// subject key identifier, 3 an X509PKIPathv1 reference. Any other value throws. For 0,
		/// useDistinguishedName picks the full distinguished name over the common name, and the
		/// serial passes through HexToDecimal. For 2, a certificate with no subject key id throws.
		/// </summary>
		public static string BuildKeyInfo(int keyFormat, string keyInfoId, string referenceId, string prefix, string utilityPrefix, CertificateManager2 certificate, string tokenUri, bool useDistinguishedName, bool useTokenType)
		{
			if (keyFormat == 0)
			{
				return WsSecurityUtil.BuildIssuerSerialKeyInfo(keyInfoId, referenceId, prefix, utilityPrefix, useDistinguishedName ? certificate.FormatDistinguishedName() : certificate.GetCommonName(), CertificateTrustInfo.HexToDecimal(certificate.GetSerialNumber()));
			}
			else
			{
				if (keyFormat == 1)
				{
					return WsSecurityUtil.BuildReferenceKeyInfo(keyInfoId, referenceId, prefix, utilityPrefix, tokenUri, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3", useTokenType);
				}
				else
				{
					if (keyFormat == 3)
					{
						return WsSecurityUtil.BuildReferenceKeyInfo(keyInfoId, referenceId, prefix, utilityPrefix, tokenUri, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509PKIPathv1", useTokenType);
					}
					else
					{
						if (keyFormat == 2)
						{
							byte[] subjectKeyIdentifier = certificate.GetSubjectKeyId();
							if (subjectKeyIdentifier == null || subjectKeyIdentifier.Length == 0)
							{
								throw new PgpException("The certificate doesn't contain SUBJECT_KEY_IDENTIFIER extension.");
							}
							string keyIdentifier = StringHelper.ToBase64(subjectKeyIdentifier);
							return WsSecurityUtil.BuildSubjectKeyIdentifierKeyInfo(keyInfoId, referenceId, prefix, utilityPrefix, keyIdentifier, useTokenType);
						}
						else
						{
							throw new PgpException("Not support key format:" + keyFormat.ToString());
						}
					}
				}
			}
		}

		public static string BuildBinarySecurityToken(string id, string prefix, string utilityPrefix, string encodingType, string valueType, string token)
		{
			return WsSecurityUtil.ReplaceTokens("<{0}:BinarySecurityToken xmlns:{1}=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\" EncodingType=\"{2}\" ValueType=\"{3}\" {1}:Id=\"{4}\">" + token + "</{0}:BinarySecurityToken>", prefix, utilityPrefix, encodingType, valueType, id);
		}

		/// <summary>
		/// Created is the current time and Expires is the current time plus expireSeconds; both use
		/// FormatTimestamp's pattern.
		/// </summary>
		public static string BuildTimestamp(int expireSeconds, string prefix, string id)
		{
			return WsSecurityUtil.ReplaceTokens("<{0}:Timestamp {0}:Id=\"{1}\"><{0}:Created>{2}</{0}:Created><{0}:Expires>{3}</{0}:Expires></{0}:Timestamp>", prefix, id, WsSecurityUtil.CurrentTimestamp(), WsSecurityUtil.FormatTimestamp(expireSeconds));
		}

		/// <summary>
		/// The algorithm is switched to the xmlenc11 RSA-OAEP URI when the method matches the first
		/// constant and either the digest matches one of two constants or the MGF differs from
		/// another constant. The MGF element is written only when the mapped URI is non-empty,
		/// differs from a fixed constant, and ParseIntLenient(encryptionMethod) is true.
		/// </summary>
		public static string BuildEncryptedKey(string id, string encryptionMethod, string digestMethod, string mgfAlgorithm, string cipherValue, ObjectList dataReferences, string oaepParams, string keyInfo)
		{
			if (StringHelper.EqualsIgnoreCase(encryptionMethod, javax.FkJ.w(713978)))
			{
				if (StringHelper.EqualsIgnoreCase(digestMethod, javax.FkJ.w(713981)) || StringHelper.EqualsIgnoreCase(digestMethod, javax.FkJ.w(713998)))
				{
					encryptionMethod = "http://www.w3.org/2009/xmlenc11#rsa-oaep";
				}
				if (!StringHelper.EqualsIgnoreCase(mgfAlgorithm, javax.FkJ.w(714079)))
				{
					encryptionMethod = "http://www.w3.org/2009/xmlenc11#rsa-oaep";
				}
			}
			string mgfElement = "";
			TextBuffer mgfUri = new TextBuffer();
			XmlCryptoUtilities.MapDigestNameToMgfUri(mgfAlgorithm, mgfUri);
			if (mgfUri.GetLength() > 0 && !StringHelper.EqualsIgnoreCase(mgfUri.GetString(), javax.FkJ.w(714084)) && XmlCryptoUtilities.ParseIntLenient(encryptionMethod))
			{
				mgfElement = "<xenc11:MGF xmlns:xenc11=\"http://www.w3.org/2009/xmlenc11#\" Algorithm=\"" + mgfUri.GetString() + "\"/>";
			}
			string paramsElement = "";
			if (!StringHelper.IsNullOrEmpty(oaepParams))
			{
				TextBuffer decoded = new TextBuffer();
				TextBuffer encoded = new TextBuffer();
				// OAEP parameters arrive as hex and are written as Base64; hex "0102" gives bytes
				// 01 02 and then "AQI=".
				XmlSignatureHelper.DecodeHex(oaepParams, decoded);
				encoded.AppendBase64(decoded.GetBytes(), decoded.GetLength());
				paramsElement = WsSecurityUtil.ReplaceTokens("<xenc:OAEPparams>{0}</xenc:OAEPparams>", encoded.GetString());
			}
			TextBuffer2 builder = new TextBuffer2();
			builder.Append(WsSecurityUtil.ReplaceTokens("<xenc:EncryptedKey xmlns:xenc=\"{1}\" Id=\"{0}\">", id, "http://www.w3.org/2001/04/xmlenc#"));
			builder.Append(WsSecurityUtil.ReplaceTokens("<xenc:EncryptionMethod Algorithm=\"{0}\"><ds:DigestMethod xmlns:ds=\"{2}\" Algorithm=\"{1}\"/>" + mgfElement + paramsElement + "</xenc:EncryptionMethod>", encryptionMethod, digestMethod, "http://www.w3.org/2000/09/xmldsig#"));
			builder.Append(keyInfo);
			builder.Append(WsSecurityUtil.ReplaceTokens("<xenc:CipherData><xenc:CipherValue>{0}</xenc:CipherValue></xenc:CipherData>", cipherValue));
			// The ReferenceList is left out entirely when there are no data references.
			if (dataReferences.Size() > 0)
			{
				builder.Append("<xenc:ReferenceList>");
				int index = 0;
				while (index < dataReferences.Size())
				{
					builder.Append(WsSecurityUtil.ReplaceTokens("<xenc:DataReference URI=\"{0}\"/>", (string)dataReferences.Get(index)));
					index = checked(index + 1);
				}
				builder.Append("</xenc:ReferenceList>");
			}
			builder.Append("</xenc:EncryptedKey>");
			return builder.GetText();
		}

		/// <summary>
		/// The underscore prefix makes the id start with a letter-like character; ChannelStreams
		/// also uses it as a temp-file name prefix.
		/// </summary>
		public static string CreateUniqueId()
		{
			string id = StringHelper.CreateUniqueString();
			return "_" + id;
		}

		public static string CurrentTimestamp()
		{
			return WsSecurityUtil.FormatTimestamp(0);
		}

		/// <summary>
		/// The offset is in seconds from now; 0 gives the current time.
		/// </summary>
		public static string FormatTimestamp(int seconds)
		{
			return SyndicationDate.CreateNow().AddSeconds(seconds).FormatUtc(javax.FkJ.w(714895));
		}

		/// <summary>
		/// Replaces every occurrence of the token, not just the first. The overloads below replace
		/// in order from {0} upward, so a value inserted for {0} that contains "{1}" is replaced
		/// again in the next step.
		/// </summary>
		public static string ReplaceTokens(string template, string value0)
		{
			return template.Replace("{0}", value0);
		}

		public static string ReplaceTokens(string template, string value0, string value1)
		{
			return template.Replace("{0}", value0).Replace("{1}", value1);
		}

		public static string ReplaceTokens(string template, string value0, string value1, string value2)
		{
			return template.Replace("{0}", value0).Replace("{1}", value1).Replace("{2}", value2);
		}

		public static string ReplaceTokens(string template, string value0, string value1, string value2, string value3)
		{
			return template.Replace("{0}", value0).Replace("{1}", value1).Replace("{2}", value2).Replace("{3}", value3);
		}

		public static string ReplaceTokens(string template, string value0, string value1, string value2, string value3, string value4)
		{
			return template.Replace("{0}", value0).Replace("{1}", value1).Replace("{2}", value2).Replace("{3}", value3).Replace("{4}", value4);
		}

		public static string ReplaceTokens(string template, string value0, string value1, string value2, string value3, string value4, string value5)
		{
			return template.Replace("{0}", value0).Replace("{1}", value1).Replace("{2}", value2).Replace("{3}", value3).Replace("{4}", value4).Replace("{5}", value5);
		}

		/// <summary>
		/// Reads until ReadBytes returns 0 or less. An IOException is rethrown as PgpException with
		/// code 1224 and the original description.
		/// </summary>
		public static void CopyStreamTo(ByteStream2 input, ByteBuffer2 output)
		{
			int count;
			byte[] buffer = new byte[WsSecurityUtil.BufferSize];
			while (true)
			{
				try
				{
					
					count = input.ReadBytes(buffer);
					if (count <= 0)
					{
						break;
					}
					output.Append(buffer, 0, count);
				}
				catch (System.IO.IOException ioException)
				{
					throw new PgpException(1224, "An I/O exception has occurred: " + PgpException.Describe(ioException));
				}
			}
		}

		/// <summary>
		/// The headers are decoded and split into a list, each header value is decoded in place,
		/// and the list is applied to a new MimePart2, which the given part then loads. The method
		/// returns true whenever it completes.
		/// </summary>
		public static bool WriteDecodedXml(MimePart part, byte[] headerBytes, ParseResult parser)
		{
			string headers = parser.DecodeHeaders(headerBytes);
            ObjectList headerList = new ObjectList();
			HeaderBlock.ParseInto(headerList, headers);
			int index = 0;
			while (index < headerList.Size())
			{
				TextAccumulator header = (TextAccumulator)headerList.ElementAt(index);
				string value = parser.DecodeValue(header.GetContent());
				header.SetContent(value);
				index = checked(index + 1);
			}
			MimePart2 mimePart = new MimePart2();
			mimePart.ApplyHeaderList(headerList, true, false);
			part.LoadFromPart(mimePart);
			return true;
		}
    }
}
