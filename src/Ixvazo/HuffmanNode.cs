namespace Ixvazo
{

	/// <summary>
	/// Huffman tree node.
	/// </summary>
	internal sealed class HuffmanNode
	{
		/// <param name="weight">Frequency value</param>
		/// <param name="symbol">Symbol value for leaf nodes. Should be -1 for non-leaf nodes.</param>
		public HuffmanNode(int weight, int symbol)
		{
			this.Weight = weight;
			this.Symbol = symbol;
			this.Left = null;
			this.Right = null;
		}
		
		/// <summary>
		/// Constructs a non-leaf node by merging two nodes together.
		/// </summary>
		/// <param name="first">First child node</param>
		/// <param name="second">Second child node</param>
		public HuffmanNode(HuffmanNode first, HuffmanNode second)
		{
			this.Left = first;
			this.Right = second;
			// A merged node's weight is the sum of its children's, so 3 and 5 give 8.
			this.Weight = first.Weight + second.Weight;
			this.Symbol = -1;
		}
		
		/// <summary>
		/// Resolves this tree's Huffman code lengths.
		/// </summary>
		/// <param name="codeLengths">Result array of Huffman code lengths</param>
		/// <param name="depth">Depth within the tree</param>
		public void AssignCodeLengths(byte[] codeLengths, int depth)
		{
			// A leaf is detected by a null Left, because merged nodes always have both children.
			// The code length equals the depth, so the root's direct children get 1.
			if (this.Left == null)
			{
				codeLengths[this.Symbol] = (byte)depth;
				return;
			}
			this.Left.AssignCodeLengths(codeLengths, depth + 1);
			this.Right.AssignCodeLengths(codeLengths, depth + 1);
		}
		
		public int Weight;
		
		public int Symbol;
		
		public HuffmanNode Left;
		
		public HuffmanNode Right;
	}
}
