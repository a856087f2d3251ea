/*
 * Pairs an integer id and rank with a label held in a TextBuffer; both constructors run Reset
 * first, so id stays -1 until SetId is called.
 */
namespace Ixvazo
{
	sealed class LabeledValue
	{
		public LabeledValue() => Reset();

		public LabeledValue(string label, int rank)
		{
			Reset();
			SetLabel(label);
			SetRank(rank);
		}

		public void Reset()
		{
			id = -1;
			rank = 0;
			label.Clear();
		}

		/// <summary>
		/// Clears target before appending, so it ends up holding only the label passed through
		/// AppendFirstCharsBase64 over its full length.
		/// </summary>
		public void ApplyTo(TextBuffer target)
		{
			target.Clear();
			target.AppendFirstCharsBase64(label.GetText(), label.GetLength());
		}

		public string GetLabel() => label.GetText();

		public void SetLabel(string value) => label.SetText(value);

		public int GetId() => id;

		public void SetId(int value) => id = value;

		public int GetRank() => rank;

		public void SetRank(int value) => rank = value;

		public object Clone() => MemberwiseClone();
		private int id;
		private int rank;
		private TextBuffer label = new TextBuffer();
	}
}
