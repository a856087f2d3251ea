namespace Ixvazo
{
	using System;

	/// <summary>
	/// Fields of a list item: names, values and type names.
	/// </summary>
	internal sealed class ListItemRow : System.ICloneable
	{
		private int rowIndex;
		private ValueStack names = new ValueStack();
		private ValueStack values = new ValueStack();
		private ValueStack typeNames = new ValueStack();

		/// <summary>
		/// Constructor.
		/// </summary>
		public ListItemRow()
		{
			this.rowIndex = 0;
		}

		/// <summary>
		/// Get the number of fields.
		/// </summary>
		/// <returns>The number of fields.</returns>
		public int GetColumnCount()
		{
			return this.names.Count();
		}

		/// <summary>
		/// Get the current index.
		/// </summary>
		/// <returns>The current index.</returns>
		public int GetRowIndex()
		{
			return this.rowIndex;
		}

		/// <summary>
		/// Get the field name.
		/// </summary>
		/// <returns>The field name.</returns>
		public string GetName()
		{
			return this.names.ItemAsText(this.rowIndex);
		}

		/// <summary>
		/// Get the field value.
		/// </summary>
		/// <returns>The field value.</returns>
		public string GetValue()
		{
			return this.values.ItemAsText(this.rowIndex);
		}

		/// <summary>
		/// Get the type name.
		/// </summary>
		/// <returns>The type name.</returns>
		public string GetTypeName()
		{
			return this.typeNames.ItemAsText(this.rowIndex);
		}

		/// <summary>
		/// Set the size.
		/// </summary>
		/// <param name="b">The new size.</param>
		public void ResizeColumns(int b)
		{
			this.names.RemoveItem(b);
			this.values.RemoveItem(b);
			this.typeNames.RemoveItem(b);
		}

		/// <summary>
		/// Set the current index.
		/// </summary>
		/// <param name="b">The new index.</param>
		public void SetRowIndex(int b)
		{
			this.rowIndex = b;
		}

		/// <summary>
		/// Set the field name.
		/// </summary>
		/// <param name="b">The new name.</param>
		public void SetName(string b)
		{
			this.names.InsertString(this.rowIndex, b);
		}

		/// <summary>
		/// Set the field value.
		/// </summary>
		/// <param name="b">The new value.</param>
		public void SetValue(string b)
		{
			this.values.InsertString(this.rowIndex, b);
		}

		/// <summary>
		/// Set the type name.
		/// </summary>
		/// <param name="b">The new type name.</param>
		public void SetTypeName(string b)
		{
			this.typeNames.InsertString(this.rowIndex, b);
		}

		/// <summary>
		/// Add a field and make it the current one.
		/// </summary>
		public void AddRow()
		{
			ResizeColumns(GetColumnCount() + 1);
			this.rowIndex = GetColumnCount() - 1;
		}

		/// <summary>
		/// Clone the object.
		/// </summary>
		/// <returns>The cloned object.</returns>
		public object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}
