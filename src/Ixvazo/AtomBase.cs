using System;

namespace Ixvazo
{
	/// <summary>
	/// Common root of the small value classes. Carries no state of its own: Clone makes a
	/// shallow member-wise copy, and CopyBaseFrom (the copy step derived CopyFrom methods run
	/// first) has nothing to copy at this level.
	/// </summary>
	internal class AtomBase : ICloneable
	{
		public virtual object Clone()
		{
			return MemberwiseClone();
		}

		/// <summary>
		/// The character set used for the text this object carries; derived classes with their
		/// own setting override it.
		/// </summary>
		public virtual string hp()
		{
			return "ISO-8859-1";
		}

		public virtual string GetCharset()
		{
			return hp();
		}

		/// <summary>
		/// Copies the base-level data of another instance into this one.
		/// </summary>
		internal virtual void CopyBaseFrom(AtomBase source)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
		}
	}
}
