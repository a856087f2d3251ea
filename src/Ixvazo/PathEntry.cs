/*
 * Holds a path string and a marked flag as a mutable pair; by default the path is an empty string
 * and the flag is false.
 */
using System.Security;
namespace Ixvazo
{
	internal sealed class PathEntry
	{
		//
		// Instance fields.
		///////////////////////////////////////////////////////////
		//
#region FIELDS________DOMAINES_____CAMPI________CAMPI
		private string path = "";

		private bool marked;
#endregion

		//
		// Methods (in original order).
		//
		//

		public PathEntry()
		{
		}

		public PathEntry(string path, bool marked)
		{
			this.path = path;
			this.marked = marked;
		}

		public string GetPath()
		{
			return path;
		}

		public void SetPath(string value)
		{
			path = value;
		}

		public bool GetMarked()
		{
			return marked;
		}

		public void SetMarked(bool value)
		{
			marked = value;
		}

		/// <summary>
		/// Returns a new PathEntry with the same path and flag, typed as object, so later Set calls
		/// on one leave the other unchanged.
		/// </summary>
		public object Copy()
		{
			PathEntry copy = new PathEntry(path, marked);
			return copy;
		}
	}
}
