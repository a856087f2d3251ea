namespace Ixvazo
{
	/// <summary>
	/// Holds six text values and two ints. The owner, name and value texts act as filters for Matches.
	/// </summary>
	internal sealed class FieldMatcher
	{
		private string nameFilter = "";
		private string valueFilter = "";
		private int stage = 0;
		private string groupFilter = "";
		private string ownerFilter = "";
		private string kindFilter = "";
		private string regionFilter = "";
		private int mode = 0;

		internal string GetNameFilter()
		{
			return nameFilter;
		}
		internal void SetNameFilter(string value)
		{
			nameFilter = value == null ? "" : value;
		}

		internal string GetValueFilter()
		{
			return valueFilter;
		}
		internal void SetValueFilter(string value)
		{
			valueFilter = value == null ? "" : value;
		}

		internal int GetStage()
		{
			return stage;
		}
		internal void SetStage(int value)
		{
			stage = value;
		}

		internal string GetGroupFilter()
		{
			return groupFilter;
		}
		internal void SetGroupFilter(string value)
		{
			groupFilter = value == null ? "" : value;
		}

		internal string GetOwnerFilter()
		{
			return ownerFilter;
		}
		internal void SetOwnerFilter(string value)
		{
			ownerFilter = value == null ? "" : value;
		}

		internal string GetKindFilter()
		{
			return kindFilter;
		}
		internal void SetKindFilter(string value)
		{
			kindFilter = value == null ? "" : value;
		}

		internal string GetRegionFilter()
		{
			return regionFilter;
		}
		internal void SetRegionFilter(string value)
		{
			regionFilter = value == null ? "" : value;
		}

		internal int GetMode()
		{
			return mode;
		}
		internal void SetMode(int value)
		{
			mode = value;
		}

		/// <summary>
		/// The owner filter meets first, the name filter second and the value filter third. An
		/// empty filter accepts any value; otherwise the value must equal it exactly. All three
		/// must pass.
		/// </summary>
		internal bool Matches(string first, string second, string third)
		{
			return Accepts(ownerFilter, first) && Accepts(nameFilter, second) && Accepts(valueFilter, third);
		}

		private static bool Accepts(string filter, string value)
		{
			return filter.Length == 0 || string.Equals(filter, value == null ? "" : value, System.StringComparison.Ordinal);
		}
	}
}
