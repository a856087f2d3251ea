using System;

namespace Ixvazo
{

	using ICloneable = System.ICloneable;

	/// <summary>
	/// Part record with two numbers and five text fields. A new instance has version and sequence
	/// zero.
	/// </summary>
	internal class MessageEnvelope : ICloneable
	{

		private int version;
		private long sequence;
		private TextBuffer senderId = new TextBuffer();
		private TextBuffer receiverId = new TextBuffer();
		private TextBuffer controlNumber = new TextBuffer();
		private TextBuffer dateText = new TextBuffer();
		private TextBuffer typeText = new TextBuffer();

		public MessageEnvelope()
		{

		}

		public MessageEnvelope(int versionValue, string receiver, string control, long sequenceValue, string sender, string type, string date)
		{
			this.version = versionValue;
			receiverId.m(receiver);
			controlNumber.m(control);
			this.sequence = sequenceValue;
			senderId.m(sender);
			typeText.m(type);
			dateText.m(date);
		}

		public string GetSenderId()
		{
			return senderId.H();
		}

		public string GetReceiverId()
		{
			return receiverId.H();
		}

		public string GetControlNumber()
		{
			return controlNumber.H();
		}

		public string GetDateText()
		{
			return dateText.H();
		}

		public string GetTypeText()
		{
			return typeText.H();
		}

		public int GetVersion()
		{
			return version;
		}

		public long GetSequence()
		{
			return sequence;
		}

		public void SetSenderId(string value)
		{
			senderId.m(value);
		}

		public void SetReceiverId(string value)
		{
			receiverId.m(value);
		}

		public void SetControlNumber(string value)
		{
			controlNumber.m(value);
		}

		public void SetDateText(string value)
		{
			dateText.m(value);
		}

		public void SetTypeText(string value)
		{
			typeText.m(value);
		}

		public void SetVersion(int value)
		{
			version = value;
		}

		public void SetSequence(long value)
		{
			sequence = value;
		}

		/// <summary>
		/// Memberwise copy: the clone gets its own text buffers holding the same text.
		/// </summary>
		public object Clone()
		{
			MessageEnvelope copy = (MessageEnvelope)this.MemberwiseClone();
			copy.senderId = new TextBuffer();
			copy.senderId.m(senderId.H());
			copy.receiverId = new TextBuffer();
			copy.receiverId.m(receiverId.H());
			copy.controlNumber = new TextBuffer();
			copy.controlNumber.m(controlNumber.H());
			copy.dateText = new TextBuffer();
			copy.dateText.m(dateText.H());
			copy.typeText = new TextBuffer();
			copy.typeText.m(typeText.H());
			return copy;
		}
	}

}
