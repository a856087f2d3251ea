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
			receiverId.SetContent(receiver);
			controlNumber.SetContent(control);
			this.sequence = sequenceValue;
			senderId.SetContent(sender);
			typeText.SetContent(type);
			dateText.SetContent(date);
		}

		public string GetSenderId()
		{
			return senderId.ToText();
		}

		public string GetReceiverId()
		{
			return receiverId.ToText();
		}

		public string GetControlNumber()
		{
			return controlNumber.ToText();
		}

		public string GetDateText()
		{
			return dateText.ToText();
		}

		public string GetTypeText()
		{
			return typeText.ToText();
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
			senderId.SetContent(value);
		}

		public void SetReceiverId(string value)
		{
			receiverId.SetContent(value);
		}

		public void SetControlNumber(string value)
		{
			controlNumber.SetContent(value);
		}

		public void SetDateText(string value)
		{
			dateText.SetContent(value);
		}

		public void SetTypeText(string value)
		{
			typeText.SetContent(value);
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
			copy.senderId.SetContent(senderId.ToText());
			copy.receiverId = new TextBuffer();
			copy.receiverId.SetContent(receiverId.ToText());
			copy.controlNumber = new TextBuffer();
			copy.controlNumber.SetContent(controlNumber.ToText());
			copy.dateText = new TextBuffer();
			copy.dateText.SetContent(dateText.ToText());
			copy.typeText = new TextBuffer();
			copy.typeText.SetContent(typeText.ToText());
			return copy;
		}
	}

}
