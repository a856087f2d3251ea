/*
 * Abstract IReplySender base whose callbacks are all virtual with empty bodies. A subclass
 * overrides only the notifications it cares about, and every other call is ignored. The class
 * holds no state, so an instance can be shared by several senders with no setup or ordering
 * requirement.
 */
namespace Ixvazo
{
	#region using ...

	using System;

	#endregion

	/// <summary>
	/// Being abstract with no abstract members, it cannot be created directly, but a subclass that
	/// overrides nothing still compiles and ignores every event.
	/// </summary>
	abstract class EventListenerBase : IReplySender
	{
		#region Methods ...

		public virtual void OnStart(int code)
		{ }

		public virtual void OnNamedValue(int code, String value)
		{ }

		public virtual void OnSizedText(String text, int size, String extra)
		{ }

		public virtual void OnTagged(int code, String tag)
		{ }

		public virtual void OnFlaggedPair(int code, String first, String second, bool flag)
		{ }

		public virtual void OnOptionalText(int code, String text)
		{ }

		public virtual void OnFlaggedRecord(String first, String second, String third, String fourth,
				bool[] flags)
		{ }

		/// <summary>
		/// Takes the largest parameter list here; an override must match every parameter type and
		/// position exactly.
		/// </summary>
		public virtual void OnExtendedRecord(String first, String second, String third, String fourth,
				int number, String fifth, String sixth, String seventh, String eighth, String ninth)
		{ }

		public virtual void OnKeyedValue(int key, String value)
		{ }

		public virtual void OnLabeledEntry(String first, String second, String third, int number, String label)
		{ }

		public virtual void OnReset()
		{ }

		public virtual void OnBinaryRecord(byte[] data, String first, String second, String third,
				bool[] flags)
		{ }

		public virtual void OnText(String text)
		{ }

		public virtual void OnDetailedRecord(int code, String first, String second, String third, String fourth,
				String[] items, String fifth, long size, bool[] flags)
		{ }

		public virtual void OnFlagList(String first, String second, bool[] flags)
		{ }

		public virtual void OnFinish()
		{ }

		public virtual void OnSizedBinaryRecord(int code, String first, String second, long size, int count,
				byte[] data, bool[] flags)
		{ }

		#endregion
	}
}
