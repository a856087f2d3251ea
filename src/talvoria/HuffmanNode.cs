/*
 * Node of a Huffman tree built by weight. Leaves hold a symbol, inner nodes sum their children's
 * weights, and AssignLengths writes each leaf's depth as its code length.
 */
namespace talvoria
{
	internal sealed class HuffmanNode
	{
		public int Weight;

		public int Symbol;

		public HuffmanNode Left;

		public HuffmanNode Right;

		public HuffmanNode(int weight, int symbol)
		{
			this.Weight = weight;
			this.Symbol = symbol;
			this.Left = null;
			this.Right = null;
		}

		public HuffmanNode(HuffmanNode left, HuffmanNode right)
		{
			this.Left = left;
			this.Right = right;
			this.Weight = left.Weight + right.Weight;
			this.Symbol = -1;
		}

		/// <summary>
		/// Inner nodes are made with both children, so checking Left alone tells a leaf apart.
		/// </summary>
		public void AssignLengths(byte[] lengths, int depth)
		{
			if (this.Left == null)
			{
				lengths[this.Symbol] = (byte)depth;
				return;
			}
			this.Left.AssignLengths(lengths, depth + 1);
			this.Right.AssignLengths(lengths, depth + 1);
		}
	}
}
