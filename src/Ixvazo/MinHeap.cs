/*
 * A binary min-heap of HuffmanNode ordered by Weight, used to build trees and to rank symbols by
 * frequency. The constructor adds one leaf for each nonzero frequency and then heapifies. With
 * fewer than two leaves it throws error 132, which HuffmanTree handles as the single-symbol case.
 */
namespace Ixvazo {
	internal sealed class MinHeap {
		internal HuffmanNode[] nodes;

		public int Count;

		/// <summary>
		/// Weight given to a missing child in SiftDown, so an absent child never beats a node with
		/// a lower weight.
		/// </summary>
		public static int MaxWeight = 50000000;

		/// <summary>
		/// Swaps the node with its lightest child until neither child is lighter; on a tie the
		/// parent stays in place.
		/// </summary>
		private void SiftDown(int index) {
			int leftWeight = 2 * index + 1 < Count ? nodes[2 * index + 1].Weight : MaxWeight;
			int rightWeight = 2 * index + 2 < Count ? nodes[2 * index + 2].Weight : MaxWeight;
			int smallest = index;
			if (leftWeight < nodes[index].Weight) {
				smallest = 2 * index + 1;
			}
			if (rightWeight < nodes[smallest].Weight) {
				smallest = 2 * index + 2;
			}
			if (smallest != index) {
				HuffmanNode swap = nodes[index];
				nodes[index] = nodes[smallest];
				nodes[smallest] = swap;
				SiftDown(smallest);
			}
		}

		public MinHeap(short[] frequencies, int capacity) {
			nodes = new HuffmanNode[capacity];
			Count = 0;
			for (int symbol = 0; symbol < frequencies.Length; symbol++) {
				if (frequencies[symbol] != 0) {
					nodes[Count++] = new HuffmanNode(frequencies[symbol], symbol);
				}
			}
			if (Count < 2) {
				throw new PgpException(132, "Trivial heap exception.");
			}
			// Bottom-up heapify, from the last parent to the root.
			for (int index = Count / 2 - 1; index >= 0; index--) {
				SiftDown(index);
			}
		}

		/// <summary>
		/// Moves the last node to the root and sifts it down; extracting from an empty heap is
		/// error 199.
		/// </summary>
		public HuffmanNode ExtractMin() {
			if (Count < 1) {
				throw new PgpException(199, "extract attempted of empty heap");
			}
			HuffmanNode min = nodes[0];
			nodes[0] = nodes[Count - 1];
			Count--;
			SiftDown(0);
			return min;
		}

		/// <summary>
		/// Moves heavier parents down into the hole, then places the node; an insert beyond the
		/// constructor's capacity throws.
		/// </summary>
		public void Insert(HuffmanNode node) {
			if (Count == nodes.Length) {
				throw new PgpException(199, "heap too large");
			}
			Count++;
			int index = Count - 1;
			for (; index > 0 && nodes[(index - 1) / 2].Weight > node.Weight; index = (index - 1) / 2) {
				nodes[index] = nodes[(index - 1) / 2];
			}
			nodes[index] = node;
		}
	}
}
