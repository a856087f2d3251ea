/*
 * Writes the parser's DOM tree to a binary file that ReaderHelper reads back in the same order.
 * Save(parser, path) opens the file with FileMode.Create and writes the two signature bytes 7 and
 * 2. WriteNode then emits each node depth-first: local name, namespace name, annotation, attribute
 * count with the attributes, child count, then each child. Every string goes out as a 4-byte count
 * followed by its bytes, and every failure inside Save(parser, path) surfaces as a PgpException.
 */
using System;
using System.IO;

namespace Ixvazo
{
    internal sealed class DomBuilder
    {
        /// <summary>
        /// These are the same two bytes that WriteSignature writes and ReaderHelper.ReadSignature
        /// requires at the start of a file.
        /// </summary>
        public const byte SignatureFirst = 7;
        public const byte SignatureSecond = 2;

        public void w(XmlStreamParser parser, string path)
        {
            Save(parser, path);
        }

        public void Save(XmlStreamParser parser, string path)
        {
            ByteStream2 stream = null;
            try
            {
                stream = (ByteStream2) FilePath.OpenFileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                WriteSignature(stream);
                XmlNode root = parser.rootNode;
                WriteNode(stream, root);
                return;
            }
            catch (Exception ex)
            {
                // Any error, including one from opening the file, is wrapped so callers only have
                // to catch PgpException.
                throw new PgpException(ex);
            }
            finally
            {
                // The stream is closed even on failure; an IOException while closing is dropped,
                // so it does not replace the exception already thrown.
                if (stream != null)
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

        public void Save(XmlStreamParser parser, ByteStream2 stream)
        {}

        private void WriteSignature(ByteStream2 stream) {
            byte[] signature = {
                (byte) 7,
                (byte) 2
            };
            stream.bJ(signature, 0, signature.Length);
        }

        private void WriteNode(ByteStream2 stream, XmlNode node) {
            WriteString(stream, node.GetLocalName());
            WriteString(stream, node.GetNamespaceName());
            WriteString(stream, node.annotation.ToString());
            WriteInt(stream, node.attributes.GetCount());
            for (int index = 0; index < node.attributes.GetCount(); index++)
            {
                XmlAttribute attribute = (XmlAttribute) node.attributes.Get(index);
                WriteAttribute(stream, attribute);
            }
            // The child count goes before the children so the reader knows how many recursive
            // records follow; it has to equal the number of siblings walked below.
            WriteInt(stream, node.CountChildren());
            for (XmlNode child = node.GetFirstChild(); child != null; child = child.GetNextSibling())
            {
                WriteNode(stream, child);
            }
        }

        private void WriteNamespace(ByteStream2 stream, XmlNamespace ns)
        {
            WriteString(stream, ns.GetPrefix());
            WriteString(stream, ns.GetValue());
        }

        private void WriteAttribute(ByteStream2 stream, XmlAttribute attribute)
        {
            string prefix = attribute.GetPrefix();
            // A prefix is folded into one "prefix:name" string; ReaderHelper splits it again at
            // the colon.
            if (prefix != null && prefix.Length > 0)
            {
                WriteString(stream, prefix + ":" + attribute.GetLocalName());
            }
            else
            {
                WriteString(stream, attribute.GetLocalName());
            }
            WriteString(stream, attribute.GetNamespaceUri());
            WriteString(stream, attribute.GetValue());
        }

        private void WriteString(ByteStream2 stream, string text)
        {
            // Null and empty both become a bare zero count, so the reader gets an empty string
            // back in either case.
            if (text == null || text.Length == 0)
            {
                WriteInt(stream, 0);
                return;
            }
            WriteInt(stream, text.Length);
            byte[] bytes = StringHelper.GetBytes(text);
            stream.bJ(bytes, 0, bytes.Length);
        }

        private void WriteInt(ByteStream2 stream, int value)
        {
            byte[] bytes = StringHelper.ToBigEndian32(value);
            stream.bJ(bytes, 0, bytes.Length);
        }
    }
}
