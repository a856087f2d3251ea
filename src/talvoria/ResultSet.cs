namespace talvoria
{
    /// <summary>
    /// Represents a simple SQL-like result set, containing the column names and the values.
    /// </summary>
    internal sealed class ResultSet
    {
        /// <summary>The number of values in this result set.</summary>
        public int ValueCount;

        /// <summary>The column names for the result set.</summary>
        /// <remarks>The column names for the result set.</remarks>
        public string Columns = "";

        /// <summary>The values from the result set, not null terminated.</summary>
        /// <remarks>The values from the result set, not null terminated.</remarks>
        public string[] Values = new string[0];

        /// <summary>Constructs a new result set with the given columns and values.</summary>
        internal ResultSet(string columns, string[] values)
        {
            Columns = columns;
            this.ValueCount = values.Length;
            Values = values;
        }
    }
}
