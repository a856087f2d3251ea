/*
 * Holds a loaded transaction schema: the release and document type texts, the ordered top-level
 * loop entries, and the table of segment definitions keyed by name, which FindSegment searches.
 */
namespace Ixvazo
{
	using System.Collections;

	internal sealed class TransactionSchema : AtomBase
	{
		public string Release()
		{
			return this.release;
		}

		public void Release(string c)
		{
			this.release = c;
		}

		public string DocumentType()
		{
			return this.documentType;
		}

		public void DocumentType(string c)
		{
			this.documentType = c;
		}

		public ElementDefinition GetSegment(int c)
		{
			return (ElementDefinition)this.segments.Get(c);
		}

		public int SegmentCount()
		{
			return this.segments.GetCount();
		}

		public void Segments(ObjectList c)
		{
			this.segments = c;
		}

		public void SegmentTable(Hashtable c)
		{
			this.segmentTable = c;
		}

		public SegmentDefinition FindSegment(string c)
		{
			return (SegmentDefinition)DictionaryHelper.Get(this.segmentTable, c);
		}

		private string release = "";

		private string documentType = "";

		private ObjectList segments = new ObjectList();

		/// <summary>
		/// Null until SegmentTable is called; SchemaLoader3.Parse sets it on each of its paths.
		/// </summary>
		private Hashtable segmentTable;
	}
}
