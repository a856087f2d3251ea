namespace Ixvazo
{
	/// <remarks>A generic (abstract) progress notifier class whose callbacks do nothing.</remarks>
	internal abstract class ProgressNotifierBase : IValueSetter
	{
		/// <summary>
		/// Both callbacks do nothing, so a subclass overrides only the progress reports it needs.
		/// </summary>
		public virtual void SetText(int step, string label)
		{
		}

		public virtual void SetNumber(long step, int percent)
		{
		}
	}
}
