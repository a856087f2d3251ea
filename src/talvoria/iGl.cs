using System;

namespace talvoria
{
	internal sealed class iGl : RCi, ICloneable
	{
		internal iNB L;
		internal iGl(iNB parent)
		{
			L = parent;
		}
		/// <summary>
		/// Children title, id, entry, entry give 2, so list index 1 maps to child 3; with no entry
		/// child the offset is 0.
		/// </summary>
		private int FirstEntryIndex()
		{
			int index = 0;
			int count = L.tL();
			for (; index < count; index++)
			{
				if (L.ra(index).J().Equals("entry"))
				{
					break;
				}
			}
			if (index != count)
			{
				return index;
			}
			return 0;
		}
		public void a(iNB parent)
		{
			L = parent;
		}
		internal override void GF(int index, object item)
		{
			int offset = this.FirstEntryIndex();
			L.K(((iGQ)item).c(), offset + index);
			base.GF(index, item);
		}
		public override int Add(object item)
		{
			L.U(((iGQ)item).c());
			return base.Add(item);
		}
		public void I(object item)
		{
			base.Add(item);
		}
		public override void Clear()
		{
			while (L.rw("entry") != null)
			{
				L.rg("entry");
			}
			base.Clear();
		}
		internal override bool kN(object item)
		{
			L.rs(((iGQ)item).c());
			return base.kN(item);
		}
		internal override void ky(int index)
		{
			int offset = this.FirstEntryIndex();
			L.rh(offset + index);
			base.ky(index);
		}
		internal override void Gt(object item, int index)
		{
			int offset = this.FirstEntryIndex();
			L.K(((iGQ)item).c(), offset + index);
			base.Gt(item, index);
		}
	}
}
