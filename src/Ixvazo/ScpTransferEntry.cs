/*
 * Pairs a name with the SessionChannel that owns it and an index, and derives from AtomBase so the
 * pair can be cloned.
 */
using System.Security;
namespace Ixvazo
{
	internal sealed class ScpTransferEntry : AtomBase
	{
		//
		// Instance fields.
		///////////////////////////////////////////////////////////
		//
#region FIELDS________DOMAINES_____CAMPI________CAMPI
		public SessionChannel Owner;

		public int index;

		public string name = "";
#endregion

		//
		// Methods (in original order).
		////////////////////////////////////////////////////////////////////////
		//
		public ScpTransferEntry(string name, SessionChannel owner)
		{
			this.name = name;
			Owner = owner;
		}

		public string GetName()
		{
			// A null name is returned as an empty string.
			return name ?? "";
		}

		/// <summary>
		/// The clone gets the same Owner reference and copies index, which the constructor does not
		/// set.
		/// </summary>
		public override object Clone()
		{
			return new ScpTransferEntry(name, Owner) { index = index };
		}
	}
}
