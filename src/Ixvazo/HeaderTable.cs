/*
 * Keeps an HPACK header table: an empty slot at index 0, then 61 well-known header fields, then a
 * dynamic region in which new fields are inserted at the front and the oldest sit at the end. Each
 * entry's size is its name length plus its value length plus 32; Add raises the total and EvictTo
 * trims entries from the end until the total fits a limit. Lookups scan upward from index 1 and
 * return the first match. A binary trie built from the Huffman code list decodes one Huffman-coded
 * symbol from its exact bit sequence.
 */
namespace Ixvazo
{
    internal sealed class HeaderTable
    {
        /// <summary>
        /// Index of the first dynamic entry: the empty slot plus the 61 static entries fill indices
        /// 0 to 61.
        /// </summary>
        public const int DynamicIndexBase = 62;
        /// <summary>
        /// Accumulated size of the dynamic entries in HPACK units, not a count of entries; Count
        /// returns this value.
        /// </summary>
        private int size;
        private ObjectList entries = new ObjectList();

        internal HeaderTable()
        {
            Reset();
        }

        public int Count() => this.size;

        /// <summary>
        /// Clears the size and all dynamic entries and rebuilds the 62 built-in slots. Their order
        /// fixes the indices: for example :method GET is index 2 and www-authenticate is index 61.
        /// </summary>
        public void Reset()
        {
            this.size = 0;
            this.entries.Clear();
            // Placeholder so that real entries start at index 1; the lookups never examine it.
            this.entries.Add(new global::Ixvazo.HeaderField("", ""));
            this.entries.Add(new global::Ixvazo.HeaderField(":authority", ""));
            this.entries.Add(new global::Ixvazo.HeaderField(":method", "GET"));
            this.entries.Add(new global::Ixvazo.HeaderField(":method", "POST"));
            this.entries.Add(new global::Ixvazo.HeaderField(":path", "/"));
            this.entries.Add(new global::Ixvazo.HeaderField(":path", "/index.html"));
            this.entries.Add(new global::Ixvazo.HeaderField(":scheme", "http"));
            this.entries.Add(new global::Ixvazo.HeaderField(":scheme", "https"));
            this.entries.Add(new global::Ixvazo.HeaderField(":status", "200"));
            this.entries.Add(new global::Ixvazo.HeaderField(":status", "204"));
            this.entries.Add(new global::Ixvazo.HeaderField(":status", "206"));
            this.entries.Add(new global::Ixvazo.HeaderField(":status", "304"));
            this.entries.Add(new global::Ixvazo.HeaderField(":status", "400"));
            this.entries.Add(new global::Ixvazo.HeaderField(":status", "404"));
            this.entries.Add(new global::Ixvazo.HeaderField(":status", "500"));
            this.entries.Add(new global::Ixvazo.HeaderField("accept-charset", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("accept-encoding", "gzip, deflate"));
            this.entries.Add(new global::Ixvazo.HeaderField("accept-language", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("accept-ranges", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("accept", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("access-control-allow-origin", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("age", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("allow", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("authorization", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("cache-control", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("content-disposition", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("content-encoding", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("content-language", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("content-length", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("content-location", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("content-range", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("content-type", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("cookie", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("date", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("etag", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("expect", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("expires", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("from", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("host", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("if-match", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("if-modified-since", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("if-none-match", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("if-range", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("if-unmodified-since", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("last-modified", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("link", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("location", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("max-forwards", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("proxy-authenticate", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("proxy-authorization", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("range", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("referer", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("refresh", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("retry-after", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("server", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("set-cookie", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("strict-transport-security", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("transfer-encoding", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("user-agent", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("vary", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("via", ""));
            this.entries.Add(new global::Ixvazo.HeaderField("www-authenticate", ""));
        }

        public global::Ixvazo.HeaderField GetEntry(int index)
        {
            return (global::Ixvazo.HeaderField)this.entries.Get(index);
        }

        /// <summary>
        /// Removes the last entry, which is the oldest dynamic one because Add inserts at the
        /// front, until the size is at most maxSize. Example: after Add("a","b") (34) and then
        /// Add("foo","bar") (38) the total is 72, and EvictTo(40) removes only a=b, leaving 38.
        /// </summary>
        public void EvictTo(int maxSize)
        {
            while (this.size > maxSize)
            {
                int lastIndex = this.entries.GetCount() - 1;
                object lastEntry = this.entries.Get(lastIndex);
                this.entries.Remove(lastEntry);
                HeaderField field = (HeaderField)lastEntry;
                this.size -= field.Name().Length + field.Value().Length + 32;
            }
        }

        /// <summary>
        /// Inserts at index 62, so the newest entry takes the lowest dynamic index and every older
        /// one moves up by one. The size grows by name length plus value length plus 32, for
        /// example 38 for foo and bar. Add itself never evicts.
        /// </summary>
        public void Add(string name, string value)
        {
            this.entries.InsertItem(62, new global::Ixvazo.HeaderField(name, value));
            this.size += name.Length + value.Length + 32;
        }

        /// <summary>
        /// Scans from index 1 for an entry whose name and value both match, so a static entry wins
        /// over a dynamic duplicate and the newest dynamic entry wins over older ones. Returns -1
        /// when nothing matches; :method with POST gives 3.
        /// </summary>
        public int FindExactIndex(global::Ixvazo.HeaderField field)
        {
            for (int i = 1; i < this.entries.GetCount(); i++)
            {
                if (((global::Ixvazo.HeaderField)this.entries.Get(i)).Name().Equals(field.Name()) && 
                    ((global::Ixvazo.HeaderField)this.entries.Get(i)).Value().Equals(field.Value()))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Runs the same scan on the name alone and returns the lowest matching index or -1;
        /// :status gives 8, the 200 entry.
        /// </summary>
        public int FindNameIndex(string name)
        {
            int result = -1;
            for (int i = 1; i < this.entries.GetCount(); i++)
            {
                if (((global::Ixvazo.HeaderField)this.entries.Get(i)).Name().Equals(name))
                {
                    result = i;
                    return result;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Trie node for the Huffman decoder: the node reached by a code's last bit holds that code's
    /// symbol, and nodes along the way keep the default character.
    /// </summary>
    internal sealed class HuffmanNode2
    {
        public HuffmanNode2 ZeroChild;
        public HuffmanNode2 OneChild;
        public HuffmanNode2 Parent;
        public char Symbol;

        internal HuffmanNode2(HuffmanNode2 parent, HuffmanNode2 zeroChild, HuffmanNode2 oneChild)
        {
            this.ZeroChild = zeroChild;
            this.OneChild = oneChild;
            this.Parent = parent;
        }
    }

    // 哈夫曼。HPACK哈夫曼解码 实现
    internal sealed class HuffmanTree2
    {
        private HuffmanNode2 root;

        internal HuffmanTree2()
        {
            this.root = new HuffmanNode2(null, null, null);
            this.Build();
        }

        /// <summary>
        /// Inserts every code from HuffmanCodes, pairing the bit array at each index with the
        /// symbol at the same index.
        /// </summary>
        private void Build()
        {
            for (int i = 0; i < HuffmanCodes.GetCodeCount(); i++)
            {
                byte[] arr = HuffmanCodes.GetCodeBits(i);
                this.Insert(arr, (char)HuffmanCodes.GetSymbol(i));
            }
        }

        /// <summary>
        /// Walks from the root one bit at a time and creates missing children on the way; a bit of
        /// 1 goes to OneChild and any other value to ZeroChild. Bits {1,0} therefore place the
        /// symbol at root.OneChild.ZeroChild.
        /// </summary>
        private void Insert(byte[] bits, char symbol)
        {
            global::Ixvazo.HuffmanNode2 node = this.root;
            for (int j = 0; j < bits.Length; j++)
            {
                if (bits[j] != 1)
                {
                    if (node.ZeroChild == null)
                    {
                        node.ZeroChild = new global::Ixvazo.HuffmanNode2(node, null, null);
                    }
                    node = node.ZeroChild;
                }
                else
                {
                    if (node.OneChild == null)
                    {
                        node.OneChild = new global::Ixvazo.HuffmanNode2(node, null, null);
                    }
                    node = node.OneChild;
                }
            }
            node.Symbol = symbol;
        }

        /// <summary>
        /// Follows every bit from the root and succeeds only when the final node has no children,
        /// meaning the bits form one whole code. The symbol is then appended to output; bits that
        /// stop partway down a longer code return false and append nothing.
        /// </summary>
        public bool Decode(byte[] bits, TextBuffer2 output)
        {
            global::Ixvazo.HuffmanNode2 node = this.root;
            for (int j = 0; j < bits.Length; j++)
            {
                node = ((bits[j] == 1) ? node.OneChild : node.ZeroChild);
            }
            if (node.ZeroChild == null && node.OneChild == null)
            {
                output.AppendChar(node.Symbol);
                return true;
            }
            return false;
        }
    }
}
