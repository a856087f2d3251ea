/*
 * Rebuilds a DOM tree from the binary format DomBuilder writes and installs it as the parser's
 * root. Load checks the two signature bytes and prepares the parser; ReadNode then reads each node
 * record recursively in the writer's order, with each string read as a 4-byte count plus UTF-8
 * bytes. Every qualified name is split into prefix and local name, and each new prefix and
 * namespace pair is added to the namespaces list that is handed to every node built. That list and
 * the 4-byte integer buffer are instance fields, so they persist across Load calls on one
 * instance.
 */
using System;
using System.IO;

namespace Ixvazo
{
    internal sealed class ReaderHelper
    {
        internal const int IntSize = 4;

        public void H(XmlStreamParser parser, string path)
        {
            Load(parser, path);
        }

        public void r(XmlStreamParser parser, ByteStream2 stream, bool closeStream)
        {
            Load(parser, stream, closeStream);
        }

        public void Load(XmlStreamParser parser, string path)
        {
            ByteStream2 stream = null;
            try
            {
                // Errors while opening are wrapped here; once the file is open, the two-argument
                // Load always closes the stream when it finishes.
                stream = (ByteStream2) FilePath.OpenFileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (Exception ex)
            {
                throw new PgpException(ex);
            }
            Load(parser, stream, true);
        }

        public void Load(XmlStreamParser parser, ByteStream2 stream, bool closeStream) {
            try
            {
                // The signature is checked before the parser is touched, so a file with the wrong
                // header leaves the parser's current state alone.
                ReadSignature(stream);
                parser.CloseOpenElement();
                parser.SetBuildDom(true);
                parser.SetRootNode(ReadNode(stream, parser, null));
                return;
            }
            catch (Exception ex)
            {
                throw new PgpException(ex);
            }
            finally
            {
                if (closeStream && stream != null)
                {
                    try
                    {
                        stream.ou();
                    }
                    catch (IOException)
                    {}
                }
            }
        }

        private void ReadSignature(ByteStream2 stream)
        {
            byte[] signature = new byte[2];
            // A short read counts as invalid, the same as wrong bytes, and both raise error 204.
            bool valid = (stream.Read(signature, 0, signature.Length) == signature.Length);
            if (valid)
            {
                valid = (signature[0] == 7 && signature[1] == 2);
            }
            if (!valid)
            {
                throw new PgpException(204, "Invalid signature found in file");
            }
        }

        private XmlNode ReadNode(ByteStream2 stream, XmlStreamParser parser, XmlNode parent)
        {
            string qualifiedName = ReadString(stream);
            string namespaceUri = ReadString(stream);
            QualifiedName name = CreateQualifiedName(parser, qualifiedName, namespaceUri);
            string annotation = ReadString(stream);
            ObjectList attributes = ReadAttributes(stream, parser);
            // The shared namespaces list goes to every node, and the annotation is appended to
            // whatever the constructor set.
            XmlNode node = new XmlNode(parent, name, attributes, namespaces, 0, 0);
            node.annotation += annotation;
            for (int count = ReadInt(stream), index = 0; index < count; index++)
            {
                XmlNode child = ReadNode(stream, parser, node);
                node.AppendChild(child);
            }
            return node;
        }

        private ObjectList ReadAttributes(ByteStream2 stream, XmlStreamParser parser)
        {
            int count = ReadInt(stream);
            ObjectList attributes = new ObjectList(count);
            for (int index = 0; index < count; index++)
            {
                attributes.Add(ReadAttribute(stream, parser));
            }
            return attributes;
        }

        private XmlAttribute ReadAttribute(ByteStream2 stream, XmlStreamParser parser)
        {
            string qualifiedName = ReadString(stream);
            string namespaceUri = ReadString(stream);
            QualifiedName name = CreateQualifiedName(parser, qualifiedName, namespaceUri);
            string value = ReadString(stream);
            return new XmlAttribute(name.LocalName, name.NamespaceUri, name.Prefix, value);
        }

        private string ReadString(ByteStream2 stream)
        {
            int length = ReadInt(stream);
            // A zero count means the writer had a null or empty string; either case comes back as
            // an empty string.
            if (length == 0)
            {
                return "";
            }
            byte[] bytes = new byte[length];
            // Only the bytes the stream actually returned are decoded, so a short read yields a
            // shorter string instead of trailing zero bytes.
            length = stream.Read(bytes, 0, length);
            return StringHelper.GetUtf8String(bytes, 0, length);
        }

        private QualifiedName CreateQualifiedName(XmlStreamParser parser, string qualifiedName, string namespaceUri)
        {
            string localName = qualifiedName;
            int colon = qualifiedName.IndexOf(':');
            string prefix = "";
            // Splits at the first colon only when it is past index 0. For example, "xs:element"
            // gives prefix "xs" and local name "element", while "element" or ":x" keeps the whole
            // string as the local name with an empty prefix.
            if (colon > 0)
            {
                prefix = StringHelper.Substring(qualifiedName, 0, colon);
                localName = StringHelper.Substring(qualifiedName, colon + 1);
            }
            RegisterNamespace(prefix, namespaceUri);
            return new QualifiedName(prefix, localName, namespaceUri, qualifiedName);
        }

        private void RegisterNamespace(string prefix, string namespaceUri)
        {
            for (int index = 0; index < namespaces.GetCount(); index++)
            {
                XmlNamespace ns = (XmlNamespace) namespaces.Get(index);
                // A pair is added only once, and a match needs both prefix and URI to be equal, so
                // one prefix bound to two URIs gives two entries.
                if (prefix.Equals(ns.GetPrefix()) && namespaceUri.Equals(ns.GetValue()))
                {
                    return;
                }
            }
            namespaces.Add(new XmlNamespace(namespaceUri, prefix));
        }

        private int ReadInt(ByteStream2 stream)
        {
            stream.Read(intBuffer, 0, IntSize);
            return StringHelper.ToInt32(intBuffer, 0, IntSize);
        }

        private byte[] intBuffer = new byte[IntSize];
        private ObjectList namespaces = new ObjectList();
    }
}
