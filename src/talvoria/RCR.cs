/*
 * A generic list over a private List<TItem>, with calls to add items, append another list, look
 * up, resize, read the last item and insert.
 */
using System;
using System.Collections.Generic;
namespace talvoria {
	internal sealed class RCR<TItem> {
		public void U(TItem item) {
			this.G.Add(item);
		}
		public void p(RCR<TItem> other) {
			for (int i = 0; i < other.T(); ++i) {
				U(other.L(i));
			}
		}
		public bool R(TItem item) {
			return G.Contains(item);
		}
		public TItem L(int index) {
			return G[index];
		}
		public void n(int index, TItem item) {
			G[index] = item;
		}
		public int T() {
			return G.Count;
		}
		/// <summary>
		/// Grows by appending default values or shrinks by removing items from the end. On a 3-item
		/// list, a(5) adds two defaults and a(1) removes index 2 and then index 1.
		/// </summary>
		public void a(int size) {
			int cnt = T();
			if (cnt < size) {
				for (int i = cnt; i < size; ++i) {
					U(default(TItem));
				}
			} else if (cnt > size) {
				for (int i = cnt; i > size; --i) {
					g(i - 1);
				}
			}
		}
		public void c() {
			G.Clear();
		}
		public bool Y() {
			return G.Count == 0;
		}
		/// <summary>
		/// Returns the last item. An empty list raises a plain Exception.
		/// </summary>
		public TItem o() {
			if (T() == 0) {
				throw new Exception();
			}
			return G[T() - 1];
		}
		public void g(int index) {
			G.RemoveAt(index);
		}
		/// <summary>
		/// The arguments come in the order item, then index, which is the reverse of List.Insert.
		/// </summary>
		public void J(TItem item, int index) {
			G.Insert(index, item);
		}
		private List<TItem> G = new List<TItem>();
	}
}
