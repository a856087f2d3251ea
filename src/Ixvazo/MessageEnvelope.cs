/*
 * Mutable envelope record: an integer version, a long sequence number and five text fields kept in
 * reusable buffers. The default constructor leaves version and sequence at 0 and the buffers as
 * created. DefaultMessageEnvelope is the concrete form TransferSession2 creates for part entries.
 */
using System;

namespace Ixvazo
{

	using ICloneable = System.ICloneable;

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

		/// <summary>
		/// Parameters come in a different order from the fields: version, receiver, control number,
		/// sequence, sender, type, date.
		/// </summary>
		public MessageEnvelope(int versionValue, string receiver, string control, long sequenceValue, string sender, string type, string date)
		{
			this.version = versionValue;
			receiverId.SetText(receiver);
			controlNumber.SetText(control);
			this.sequence = sequenceValue;
			senderId.SetText(sender);
			typeText.SetText(type);
			dateText.SetText(date);
		}

		public string GetSenderId()
		{
			return senderId.GetText();
		}

		public string GetReceiverId()
		{
			return receiverId.GetText();
		}

		public string GetControlNumber()
		{
			return controlNumber.GetText();
		}

		public string GetDateText()
		{
			return dateText.GetText();
		}

		public string GetTypeText()
		{
			return typeText.GetText();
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
			senderId.SetText(value);
		}

		public void SetReceiverId(string value)
		{
			receiverId.SetText(value);
		}

		public void SetControlNumber(string value)
		{
			controlNumber.SetText(value);
		}

		public void SetDateText(string value)
		{
			dateText.SetText(value);
		}

		public void SetTypeText(string value)
		{
			typeText.SetText(value);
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
			// MemberwiseClone already brings over version and sequence as values; only the five
			// buffer references are then replaced.
			MessageEnvelope copy = (MessageEnvelope)this.MemberwiseClone();
			copy.senderId = new TextBuffer();
			copy.senderId.SetText(senderId.GetText());
			copy.receiverId = new TextBuffer();
			copy.receiverId.SetText(receiverId.GetText());
			copy.controlNumber = new TextBuffer();
			copy.controlNumber.SetText(controlNumber.GetText());
			copy.dateText = new TextBuffer();
			copy.dateText.SetText(dateText.GetText());
			copy.typeText = new TextBuffer();
			copy.typeText.SetText(typeText.GetText());
			return copy;
		}
	}

}
