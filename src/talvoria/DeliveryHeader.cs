/*
 * Holds the delivery header of an SBDH message and converts it to and from XML. Values are kept in
 * RBx fields that are written through the base class's save and read back by load, which walks the
 * parsed document by element paths. toSaveString and load mirror each other: each handles the
 * secure-transport flag, the date-time, a receiver block, a sender block and a tracking ID, with a
 * shared helper for the two partner blocks. The partner domain is fixed to "DUNS": saving writes
 * it back to that value and loading rejects anything else.
 */
using System;
using System.Runtime.CompilerServices;
using talvoria;

namespace talvoria
{
	/// <summary>  Describes the delivery header information for a 'SBDH Message'.
	/// </summary>
	internal sealed class DeliveryHeader:izH
	{
		/// <summary>
		/// This value is not written as an element of its own; it only appears as an argument when
		/// the domain element is written.
		/// </summary>
		private RBx messageData_v = new talvoria.RBx();
		private RBx isSecureTransportRequired_d = new talvoria.RBx();
		private RBx messageDateTime_d = new talvoria.RBx();
		private RBx messageReceiverIdentification_partnerIdentification_domain_v = new talvoria.RBx();
		private RBx messageReceiverIdentification_partnerIdentification_gloablBusinessId_d = new talvoria.RBx();
		private RBx messageReceiverIdentification_partnerIdentification_locationId_d = new talvoria.RBx();
		private RBx messageSenderIdentification_partnerIdentification_domain_v = new talvoria.RBx();
		private RBx messageSenderIdentification_partnerIdentification_globalBusinessId_d = new talvoria.RBx();
		private RBx messageSenderIdentification_partnerIdentification_locationId_d = new talvoria.RBx();
		private RBx messageTrackingID_d = new talvoria.RBx();
		
		/// <summary>
		/// When true, toSaveString puts the XML declaration and the DOCTYPE line in front of the
		/// root element.
		/// </summary>
		private bool useDTD = true;
		
		public DeliveryHeader(System.Object lockobj):base(lockobj, "Delivery")
		{
			// Running reset here gives a new header its defaults: secure transport on, both
			// domains "DUNS", the other values empty.
			reset();
		}
		
		protected internal void  reset()
		{
			// An RBi thrown by a setter ends the remaining defaults early, and the exception is
			// dropped.
			try
			{
				setSecureTransportRequired(true);
				setMessageDateTime("");
				setMessageReceiverIdentification_partnerIdentification_domain("DUNS");
				setMessageReceiverIdentification_partnerIdentification_gloablBusinessId("");
				setMessageReceiverIdentification_partnerIdentification_locationId("");
				setMessageSenderIdentification_partnerIdentification_domain("DUNS");
				setMessageSenderIdentification_partnerIdentification_gloablBusinessId("");
				setMessageSenderIdentification_partnerIdentification_locationId("");
				setMessageTrackingID("");
			}
			catch (RBi)
			{
			}
			finally
			{
				// Placed in finally so unlockAccess runs whether or not a setter threw.
				unlockAccess();
			}
			
			return ;
		}
		
		/// <summary>  Converts the header to a String suitable for recreation. </summary>
		protected internal override System.String toSaveString()
		{
			RBx r = new RBx();
			
			// Both domains are forced back to "DUNS" before writing, so a different value set
			// earlier never reaches the output.
			save(messageReceiverIdentification_partnerIdentification_domain_v, "DUNS");
			save(messageSenderIdentification_partnerIdentification_domain_v, "DUNS");
			if (useDTD)
			{
				r.append("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\r\n");
				r.append("<!DOCTYPE DeliveryHeader SYSTEM \"DeliveryHeader_MS_V02_00.dtd\">\r\n");
			}
			beginEl(r, "DeliveryHeader", 0, true);
			
			write(r, "isSecureTransportRequired", "AffirmationIndicator", isSecureTransportRequired_d, 2);
			
			write(r, "messageDateTime", "DateTimeStamp", messageDateTime_d, 1);
			
			writePartnerIdentification("messageReceiverIdentification", r, messageReceiverIdentification_partnerIdentification_domain_v, messageReceiverIdentification_partnerIdentification_gloablBusinessId_d, messageReceiverIdentification_partnerIdentification_locationId_d);
			writePartnerIdentification("messageSenderIdentification", r, messageSenderIdentification_partnerIdentification_domain_v, messageSenderIdentification_partnerIdentification_globalBusinessId_d, messageSenderIdentification_partnerIdentification_locationId_d);
			
			write(r, "messageTrackingID", "InstanceIdentifier", messageTrackingID_d, 1);
			
			endEl(r, "DeliveryHeader", 0);
			
			return r.toString();
		}
		
		private void  writePartnerIdentification(System.String aName, RBx r, RBx v1, RBx v2, RBx v3)
		{
			// Nesting is the partner element, then PartnerIdentification, then domain,
			// GlobalBusinessIdentifier and locationID.
			beginEl(r, aName, 1, true);
			beginEl(r, "PartnerIdentification", 2, true);
			
			// The domain and locationID elements are left out when their values are empty, while
			// GlobalBusinessIdentifier is always handed to save3rd.
			if (v1.length() > 0)
			{
				beginEl(r, "domain", "FreeFormText", messageData_v.toString(), v1, 3);
			}
			
			save3rd(r, "GlobalBusinessIdentifier", v2, 3);
			
			if (v3.length() > 0)
			{
				write(r, "locationID", "Value", v3, 3);
			}
			
			endEl(r, "PartnerIdentification", 2);
			endEl(r, aName, 1);
			return ;
		}
		
		protected internal override void  load()
		{
			assignBoolean(isSecureTransportRequired_d, "/DeliveryHeader/isSecureTransportRequired/AffirmationIndicator", true);
			
			assign(messageDateTime_d, "/DeliveryHeader/messageDateTime/DateTimeStamp", "../..", true);
			
			// Here's the Receiver's stuff
			loadPartnerIdentification("messageReceiverIdentification", messageReceiverIdentification_partnerIdentification_domain_v, messageReceiverIdentification_partnerIdentification_gloablBusinessId_d, messageReceiverIdentification_partnerIdentification_locationId_d);
			
			// Receiver and sender are each checked right after loading, so a bad receiver domain
			// stops the load before the sender is read.
			if (!messageReceiverIdentification_partnerIdentification_domain_v.equals("DUNS"))
			{
				throw new talvoria.RBi(3008, "Unknown value for message receiver domain.");
			}
			
			// Here's the Sender's stuff
			loadPartnerIdentification("messageSenderIdentification", messageSenderIdentification_partnerIdentification_domain_v, messageSenderIdentification_partnerIdentification_globalBusinessId_d, messageSenderIdentification_partnerIdentification_locationId_d);
			
			if (!messageSenderIdentification_partnerIdentification_domain_v.equals("DUNS"))
			{
				throw new talvoria.RBi(3008, "Unknown value for message sender domain.");
			}
			
			// We're almost to the end of this game...
			assign(messageTrackingID_d, "/DeliveryHeader/messageTrackingID/InstanceIdentifier", true);
			
			return ;
		}
		
		private void  loadPartnerIdentification(System.String prefix, RBx v1, RBx v2, RBx v3)
		{
			// The partner block itself is required, while domain and locationID below it are
			// optional.
			navigate(prefix + "/PartnerIdentification", true);
			
			if (navigate("domain", false))
			{
				assign(v1, "FreeFormText/", "../..", true);
			}
			else
			{
				// A missing domain element defaults to "DUNS", which lets the domain check in load
				// pass.
				v1.assign("DUNS");
			}
			
			assign(v2, "GlobalBusinessIdentifier", "..", true);
			
			if (navigate("locationID", false))
			{
				assign(v3, "Value/", "../..", true);
			}
			
			// Climbs back out of PartnerIdentification and the partner element, so the next lookup
			// starts from the same level as this one did.
			navigate("../..", true);
			return ;
		}
		
		//----------------Access routines
		
		public System.String getMessageData()
		{
			return messageData_v.toString();
		}
		
		public bool getUseDTD()
		{
			return useDTD;
		}
		
		public System.String getMessageDateTime()
		{
			return messageDateTime_d.toString();
		}
		
		public System.String getMessageReceiverIdentification_partnerIdentification_locationId()
		{
			return messageReceiverIdentification_partnerIdentification_locationId_d.toString();
		}
		
		public System.String getMessageReceiverIdentification_partnerIdentification_domain()
		{
			return messageReceiverIdentification_partnerIdentification_domain_v.toString();
		}
		
		public System.String getMessageReceiverIdentification_partnerIdentification_gloablBusinessId()
		{
			return messageReceiverIdentification_partnerIdentification_gloablBusinessId_d.toString();
		}
		
		public System.String getMessageSenderIdentification_partnerIdentification_locationId()
		{
			return messageSenderIdentification_partnerIdentification_locationId_d.toString();
		}
		
		public System.String getMessageSenderIdentification_partnerIdentification_domain()
		{
			return messageSenderIdentification_partnerIdentification_domain_v.toString();
		}
		
		public System.String getMessageSenderIdentification_partnerIdentification_gloablBusinessId()
		{
			return messageSenderIdentification_partnerIdentification_globalBusinessId_d.toString();
		}
		
		public System.String getMessageTrackingID()
		{
			return messageTrackingID_d.toString();
		}
		
		/// <summary>
		/// Returns the stored secure-transport flag as a bool through the base class's getBoolean.
		/// </summary>
		public bool isRequired()
		{
			return getBoolean(isSecureTransportRequired_d);
		}
		
		public void  setMessageData(System.String data)
		{
			save(messageData_v, data);
		}
		public void  setUseDTD(bool aBool)
		{
			useDTD = aBool;
		}
		public void  setMessageDateTime(System.String dateTime)
		{
			save(messageDateTime_d, dateTime);
		}
		public void  setMessageReceiverIdentification_partnerIdentification_locationId(System.String domain)
		{
			save(messageReceiverIdentification_partnerIdentification_locationId_d, domain);
		}
		public void  setMessageReceiverIdentification_partnerIdentification_domain(System.String domain)
		{
			save(messageReceiverIdentification_partnerIdentification_domain_v, domain);
		}
		public void  setMessageReceiverIdentification_partnerIdentification_gloablBusinessId(System.String domain)
		{
			save(messageReceiverIdentification_partnerIdentification_gloablBusinessId_d, domain);
		}
		public void  setMessageSenderIdentification_partnerIdentification_locationId(System.String domain)
		{
			save(messageSenderIdentification_partnerIdentification_locationId_d, domain);
		}
		public void  setMessageSenderIdentification_partnerIdentification_domain(System.String domain)
		{
			// A non-DUNS sender domain set here is replaced on the next toSaveString, and load
			// rejects it when read back.
			save(messageSenderIdentification_partnerIdentification_domain_v, domain);
		}
		public void  setMessageSenderIdentification_partnerIdentification_gloablBusinessId(System.String domain)
		{
			save(messageSenderIdentification_partnerIdentification_globalBusinessId_d, domain);
		}
		public void  setMessageTrackingID(System.String data)
		{
			save(messageTrackingID_d, data);
		}
		public void  setSecureTransportRequired(bool aBool)
		{
			save(this.isSecureTransportRequired_d, aBool);
		}
	}
}
