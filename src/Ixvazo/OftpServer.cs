/*
 * Runs an OFTP server on top of ConnectionServer: each accepted socket becomes an OftpSession
 * seeded with this object's server-wide settings, and session callbacks come back through the
 * Raise methods to the owner when the owner implements IMailboxReader. Settings arrive either as
 * plain getters and setters or as named config properties. ApplyConfigProperty routes each
 * property to a server field, or to the session whose connection id is the property index.
 * Certificates are held in numbered slots and checked against a trust list loaded by
 * LoadTrustedCertificates. Values are copied into a session only when it is created, so ServerSSID
 * must be set before listening starts; only TempPath and SignNERPCreator reach sessions that are
 * already open.
 */
using System;
using System.Collections;
using System.Net.Sockets;

namespace Ixvazo
{
	internal sealed class OftpServer : ConnectionServer
	{
		/// <summary>
		/// Set only when the owner passed to the constructor implements IMailboxReader; while it is
		/// null, every Raise and Notify method below returns without doing anything.
		/// </summary>
		private IMailboxReader eventSink;

		private bool simplifyTransferEvent;

		private bool sendCdAfterEfpa;

		private int defaultReceiptHashAlgorithm;

		/// <summary>
		/// Chooses which certificate slot GetConfiguration reads and SetActiveFile writes; 0 stands
		/// for slots 1 to 4 at once, and 10 is its own slot.
		/// </summary>
		private int certificateType;

		private int recipientCertificateType;

		private int followRedirects;

		/// <summary>
		/// Slots 1 to 4 and slot 10 are independent fields; storing under certificate type 0 points
		/// slots 1 to 4 at one object and clears slot 10.
		/// </summary>
		private CertificateManager2 certificateSlot2;

		private CertificateManager2 certificateSlot10;

		private CertificateManager2 certificateSlot4;

		private CertificateManager2 certificateSlot3;

		private CertificateManager2 certificateSlot1;

		/// <summary>
		/// sfidCode, ssidCode and serverPassword are copied into each new session by
		/// CreattorleLixion as its sender code, session password and session id; changing them
		/// later leaves open sessions as they are.
		/// </summary>
		private string sfidCode = "";

		private string ssidCode = "";

		private string serverPassword = "";

		/// <summary>
		/// Used both as the work folder for SendEncryptedFile and as each session's temp path;
		/// assigning it through the TempPath property also pushes it to open sessions.
		/// </summary>
		private string tempPath = "";

		/// <summary>
		/// Source handed to TrustStatusList.ImportCertificates by LoadTrustedCertificates; the
		/// TrustedCertsData property replaces it.
		/// </summary>
		private string trustedCertsData = "http://www.odette.org/TSL/TSL_OFTP2.XML";

		private bool friendlyLogFormat = true;

		private bool deleteOnError = true;

		/// <summary>
		/// Decides whether ApplyTransferRecord throws error 690 for an untrusted certificate or
		/// only logs it and carries on.
		/// </summary>
		private bool failOnUntrustedCert = true;

		/// <summary>
		/// Copied into new sessions as the receipt-requested flag; SetSynchronizeEvents also pushes
		/// a change to sessions already open.
		/// </summary>
		private bool signNerpCreator = true;

		private bool fireEndResponseOnSend = true;

		private bool disconnectAfterEndSession = true;

		private bool allowRouting = true;

		private string virtualFileDateFormat = "MM/dd/yyyy HH:mm:ss";

		/// <summary>
		/// Store type and subject used by SendEncryptedFile when it encodes the outgoing file.
		/// </summary>
		private int exchangeCertStoreType = 8;

		private string exchangeCertSubject = "*";

		/// <summary>
		/// Copied into each new session as its receive file target name; per-session values are
		/// changed through the indexed ReceivedFileNameFormat property.
		/// </summary>
		private string receivedFileNameFormat = "%VirtualFileName%";

		/// <summary>
		/// Stored without a range check and only returned by GetSecureAuthentication and the
		/// SecureAuthentication property.
		/// </summary>
		private int secureAuthentication = 2;

		/// <summary>
		/// Filled by LoadTrustedCertificates and checked by ApplyTransferRecord; GetAllowedClients
		/// returns this same instance, so changes a caller makes to it affect later validation.
		/// </summary>
		private ObjectList trustedCertificates = new ObjectList();

		public OftpServer(object owner, object context) : base(owner, context)
		{
			if (owner is IMailboxReader)
			{
				eventSink = (IMailboxReader)owner;
			}
			// Applies the defaults that Reset manages once the base has been built.
			Reset();
		}

		/// <summary>
		/// Restores only the keep-alive level (60) and the local port (3305); other fields keep
		/// their current values.
		/// </summary>
		public override void Reset()
		{
			SetKeepAliveLevel(60);
			SetLocalPort(3305);
		}

		public CertificateManager2 GetConfiguration()
		{
			// With certificateType 0 this reads slot 1, which SetActiveFile fills together with
			// slots 2 to 4 under that type.
			return GetFileBySlot(certificateType);
		}

		/// <summary>
		/// Slots 0 and 1 share one field; any number without a case, for example 5, gives null.
		/// </summary>
		public CertificateManager2 GetFileBySlot(int slot)
		{
			switch (slot)
			{
			case 0:
			case 1:
				return certificateSlot1;
			case 2:
				return certificateSlot2;
			case 3:
				return certificateSlot3;
			case 4:
				return certificateSlot4;
			case 10:
				return certificateSlot10;
			default:
				return null;
			}
		}

		public void SetActiveFile(CertificateManager2 certificate)
		{
			// Validation comes first, so when failOnUntrustedCert is set an untrusted certificate
			// throws here before any slot changes.
			ApplyTransferRecord(certificate);
			// For example, type 0 sets slots 1 to 4 to the same object and clears slot 10, while
			// type 3 replaces slot 3 alone; a type without a case, such as 7, is validated but
			// stored nowhere.
			switch (certificateType)
			{
			case 0:
				certificateSlot1 = certificateSlot2 = certificateSlot3 = certificateSlot4 = certificate;
				certificateSlot10 = null;
				break;
			case 1:
				certificateSlot1 = certificate;
				break;
			case 2:
				certificateSlot2 = certificate;
				break;
			case 3:
				certificateSlot3 = certificate;
				break;
			case 4:
				certificateSlot4 = certificate;
				break;
			case 10:
				certificateSlot10 = certificate;
				break;
			}
		}

		public string UpdateDelayClock()
		{
			return sfidCode;
		}

		public void SetTerminalModes(string value)
		{
			sfidCode = value;
		}

		public string GetRecordFile()
		{
			return ssidCode;
		}

		public void SetServerSsid(string value)
		{
			ssidCode = value;
		}

		public string GetDataStream()
		{
			return serverPassword;
		}

		public void ParseLong(string value)
		{
			serverPassword = value;
		}

		public bool IsPlatformSecurityEnabled()
		{
			// Connection mode 3 is the value SetCleanSession(false) writes, so this is false only
			// after that call or another setting of mode 3.
			return GetConnectionMode() != 3;
		}

		public ObjectList GetAllowedClients()
		{
			return trustedCertificates;
		}

		public void SetCleanSession(bool enabled)
		{
			// true maps to connection mode 1 and false to mode 3, the mode
			// IsPlatformSecurityEnabled tests for.
			SetConnectionMode(enabled ? 1 : 3);
		}

		public int IsWindowsPlatform()
		{
			return certificateType;
		}

		public string GetCharsetModeValue()
		{
			return virtualFileDateFormat;
		}

		public string CleanSession()
		{
			return receivedFileNameFormat;
		}

		public void IntToString(int value)
		{
			certificateType = value;
		}

		public int IsLegacyPlatformSecurity()
		{
			return recipientCertificateType;
		}

		public void SetRecipientCertificateType(int value)
		{
			recipientCertificateType = value;
		}

		public bool IsReady()
		{
			return signNerpCreator;
		}

		public bool GetFireEndResponseOnSend()
		{
			return fireEndResponseOnSend;
		}

		public bool GetSharePort()
		{
			return disconnectAfterEndSession;
		}

		public bool GetAllowRouting()
		{
			return allowRouting;
		}

		public bool GetSimplifyTransferEvent()
		{
			return simplifyTransferEvent;
		}

		public bool GetSendCdAfterEfpa()
		{
			return sendCdAfterEfpa;
		}

		public void SetSynchronizeEvents(bool value)
		{
			// The field covers sessions created later, and the loop below updates every session
			// that is open now.
			signNerpCreator = value;
			// Walks the keys of Connections and casts each looked-up connection to OftpSession
			// before setting its receipt-requested flag.
			IEnumerator enumerator = DictionaryHelper.GetKeys((IDictionary)Connections);
			while (enumerator.MoveNext())
			{
				object current = enumerator.Current;
				((OftpSession)GetConnection(current)).SetReceiptRequested(value);
			}
		}

		public bool GetFriendlyLogFormat()
		{
			return friendlyLogFormat;
		}

		public bool GetDeleteOnError()
		{
			return deleteOnError;
		}

		/// <summary>
		/// The looked-up session is used without a null check, so a connection id that
		/// GetConnection does not resolve ends in an exception here.
		/// </summary>
		public void ConfigureSession(string connectionId, string directory, string fileName, string certificateName)
		{
			((OftpSession)GetConnection(connectionId)).BeginSendFile(directory, fileName, certificateName);
		}

		public void ChangeSessionDirection(string connectionId)
		{
			OftpSession session = (OftpSession)GetConnection(connectionId);
			// An unknown connection id is ignored without any error.
			if (session != null)
			{
				session.SendReceipt();
			}
		}

		public void SendEncryptedFile(string connectionId, string directory, string fileName, int requestType)
		{
			// Set only after EncodeCertificate returns, so the finally block deletes the encoded
			// temporary file and never the caller's original; if encoding throws, nothing is
			// deleted.
			bool encoded = false;
			try
			{
				// fileName is replaced by the path of the encoded copy, built with the exchange
				// certificate store type and subject, tempPath and the shared SyncLock.
				fileName = TrustStatusList.EncodeCertificate(fileName, exchangeCertStoreType, exchangeCertSubject, tempPath, SyncLock);
				encoded = true;
				ConfigureSession(connectionId, directory, fileName, OdetteMessages.GetCertificateRequestName(requestType));
			}
			finally
			{
				if (encoded)
				{
					// Runs even when ConfigureSession throws, so the encoded copy does not remain
					// in tempPath.
					new FilePath(fileName).Delete();
				}
			}
		}

		public void StartSession(string connectionId)
		{
			((OftpSession)GetConnection(connectionId)).CancelSession();
		}

		public void SendFileInfo(string connectionId, string virtualFileName, string fileDate, string destination, string originator, string creator, int reasonCode, string reasonText, string fileHash, string signature)
		{
			((OftpSession)GetConnection(connectionId)).SendReceiptAndWait(virtualFileName, fileDate, destination, originator, creator, reasonCode, reasonText, fileHash, signature);
		}

		public void LoadTrustedCertificates()
		{
			// Uses the base's encoding name and the followRedirects count set through the
			// FollowRedirects property.
			TrustStatusList.ImportCertificates(trustedCertsData, trustedCertificates, GetEncodingName(), followRedirects);
		}

		public void ApplyTransferRecord(CertificateManager2 certificate)
		{
			try
			{
				// A certificate that validates returns at once and is not logged.
				TrustStatusList.ValidateCertificate(certificate, trustedCertificates);
				return;
			}
			catch (Exception ex)
			{
				// When failOnUntrustedCert is false the failure is written with code 690 and the
				// method returns normally, so callers go on as if the certificate were trusted.
				string text = PgpException.GetMessage(ex);
				if (failOnUntrustedCert)
				{
					throw new PgpException(690, text);
				}
				WriteTokenCode(690, text);
				return;
			}
		}

		/// <summary>
		/// Turning listening on needs a non-blank ServerSSID, because CreattorleLixion copies
		/// ssidCode into every session. Turning listening off is never blocked.
		/// </summary>
		public override void SetListening(bool listening)
		{
			if (listening && GetRecordFile().Trim().Length == 0)
			{
				throw new PgpException(672, "ServerSSID must be set before Listening is set to true.");
			}
			base.SetListening(listening);
		}

		/// <summary>
		/// A valueless property is a read that returns the current value as text; a property with a
		/// value is a write that returns "". The index text names a connection for per-session
		/// settings. Reads for an unknown id return "", and writes for one do nothing. Booleans
		/// read back as "True" or "False". Names that are matched only for writes (such as
		/// CertificateStore) or only for reads (such as ReceivedFileName) fall through in the other
		/// mode to later branches and, in the end, to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			if (property.IsNamed("TempPath"))
			{
				// With no index, TempPath is server-wide and is pushed to every open session; with
				// an index it reads or sets only that session's temp path.
				if (StringHelper.IsEmpty(property.GetIndexText()))
				{
					if (property.IsValueless())
					{
						return tempPath;
					}
					tempPath = property.GetRawValue();
					ApplyTempPathToSessions();
				}
				else
				{
					// An unknown connection id here returns "".
					OftpSession session = (OftpSession)GetConnection(property.GetIndexText());
					if (session == null)
					{
						return "";
					}
					if (property.IsValueless())
					{
						return session.GetTempPath();
					}
					session.SetTempPath(property.GetRawValue());
				}
			}
			else if (property.IsNamed("TrustedCertsData"))
			{
				if (property.IsValueless())
				{
					return trustedCertsData;
				}
				trustedCertsData = property.GetRawValue();
			}
			else if (property.IsNamed("FriendlyLogFormat"))
			{
				if (property.IsValueless())
				{
					if (!friendlyLogFormat)
					{
						return "False";
					}
					return "True";
				}
				friendlyLogFormat = property.GetBooleanValue();
			}
			else if (property.IsNamed("DeleteOnError"))
			{
				if (property.IsValueless())
				{
					if (!deleteOnError)
					{
						return "False";
					}
					return "True";
				}
				deleteOnError = property.GetBooleanValue();
			}
			else if (property.IsNamed("FollowRedirects"))
			{
				if (property.IsValueless())
				{
					return followRedirects.ToString() ?? "";
				}
				followRedirects = property.GetIntValue();
			}
			else if (property.IsNamed("CertificateType"))
			{
				// With an index this reads the session's target index and sets its target index;
				// without one it reads or sets the server's certificateType. Changing the type
				// does not move certificates already stored in slots.
				if (property.GetIndexText().Length > 0)
				{
					OftpSession session = (OftpSession)GetConnection(property.GetIndexText());
					if (session != null)
					{
						if (property.IsValueless())
						{
							// Indexed CertificateType reads GetTargetIndex but writes
							// SetTargetIndex on the session.
							return session.GetTargetIndex().ToString() ?? "";
						}
						session.SetTargetIndex(property.GetIntValue());
					}
				}
				else
				{
					if (property.IsValueless())
					{
						return IsWindowsPlatform().ToString() ?? "";
					}
					IntToString(property.GetIntValue());
				}
			}
			else if (property.IsNamed("CertificateStore") && !property.IsValueless())
			{
				// CertificateStore, CertificateStoreType, CertificatePassword and
				// CertificateSubject are write-only and per-session here, and a write for an
				// unknown id is dropped.
				OftpSession session = (OftpSession)GetConnection(property.GetIndexText());
				if (session != null)
				{
					session.SetTargetStore(property.GetRawValue());
				}
			}
			else if (property.IsNamed("CertificateStoreType") && !property.IsValueless())
			{
				OftpSession session = (OftpSession)GetConnection(property.GetIndexText());
				if (session != null)
				{
					session.SetTargetStoreType(property.GetIntValue());
				}
			}
			else if (property.IsNamed("CertificatePassword") && !property.IsValueless())
			{
				OftpSession session = (OftpSession)GetConnection(property.GetIndexText());
				if (session != null)
				{
					session.SetTargetStorePassword(property.GetRawValue());
				}
			}
			else if (property.IsNamed("CertificateSubject") && !property.IsValueless())
			{
				OftpSession session = (OftpSession)GetConnection(property.GetIndexText());
				if (session != null)
				{
					session.SetTargetSubject(property.GetRawValue());
				}
			}
			else if (property.IsNamed("RecipientCertificateType"))
			{
				if (property.IsValueless())
				{
					return IsLegacyPlatformSecurity().ToString() ?? "";
				}
				SetRecipientCertificateType(property.GetIntValue());
			}
			else if (property.IsNamed("FailOnUntrustedCert"))
			{
				if (property.IsValueless())
				{
					if (!failOnUntrustedCert)
					{
						return "False";
					}
					return "True";
				}
				failOnUntrustedCert = property.GetBooleanValue();
			}
			else if (property.IsNamed("AllowRouting"))
			{
				if (property.IsValueless())
				{
					if (!allowRouting)
					{
						return "False";
					}
					return "True";
				}
				allowRouting = property.GetBooleanValue();
			}
			else if (property.IsNamed("SimplifyTransferEvent"))
			{
				if (property.IsValueless())
				{
					if (!simplifyTransferEvent)
					{
						return "False";
					}
					return "True";
				}
				simplifyTransferEvent = property.GetBooleanValue();
			}
			else if (property.IsNamed("VirtualFileDateFormat"))
			{
				if (property.IsValueless())
				{
					return virtualFileDateFormat;
				}
				virtualFileDateFormat = property.GetRawValue();
			}
			else if (property.IsNamed("ReceivedFileDescription") && property.IsValueless())
			{
				// Read-only: a write of ReceivedFileDescription does not match this branch and
				// ends up at the base class.
				OftpSession session = (OftpSession)GetConnection(property.GetIndexText());
				if (session != null)
				{
					return session.GetIncomingHeader().GetDescription();
				}
				return "";
			}
			else if (property.IsNamed("ReceivedFileEncryptionAlg") && property.IsValueless())
			{
				// Reports the incoming header's digest code for the session, or "0" when the id
				// matches no session.
				OftpSession session = (OftpSession)GetConnection(property.GetIndexText());
				string algorithm;
				if (session != null)
				{
					algorithm = session.GetIncomingHeader().GetDigestCode().ToString();
					if (algorithm == null)
					{
						return "";
					}
				}
				else
				{
					algorithm = "0";
				}
				return algorithm;
			}
			else if (property.IsNamed("SignNERPCreator"))
			{
				if (property.IsValueless())
				{
					if (!IsReady())
					{
						return "False";
					}
					return "True";
				}
				// Goes through SetSynchronizeEvents so open sessions change too; the other boolean
				// properties here only update the server field.
				SetSynchronizeEvents(property.GetBooleanValue());
			}
			else if (property.IsNamed("FireEndResponseOnSend"))
			{
				if (property.IsValueless())
				{
					if (!fireEndResponseOnSend)
					{
						return "False";
					}
					return "True";
				}
				fireEndResponseOnSend = property.GetBooleanValue();
			}
			else if (property.IsNamed("DisconnectAfterEndSession"))
			{
				if (property.IsValueless())
				{
					if (!disconnectAfterEndSession)
					{
						return "False";
					}
					return "True";
				}
				disconnectAfterEndSession = property.GetBooleanValue();
			}
			else if (property.IsNamed("ExchangeBufferSize"))
			{
				// ExchangeBufferSize and ConnectionType act on the session's GetLocalSession object,
				// while ReceivedConnectionType acts on GetRemoteSession.
				OftpSession session = (OftpSession)GetConnection(property.GetIndexText());
				if (session != null)
				{
					if (property.IsValueless())
					{
						return session.GetLocalSession().GetBufferSize().ToString() ?? "";
					}
					session.GetLocalSession().SetBufferSize(property.GetIntValue());
				}
			}
			else if (property.IsNamed("CreditCount"))
			{
				// CreditCount reads and writes the session object itself, not its local or remote
				// session.
				OftpSession session = (OftpSession)GetConnection(property.GetIndexText());
				if (session != null)
				{
					if (property.IsValueless())
					{
						return session.GetCreditCount().ToString() ?? "";
					}
					session.SetCreditCount(property.GetIntValue());
				}
			}
			else if (property.IsNamed("ConnectionType"))
			{
				OftpSession session = (OftpSession)GetConnection(property.GetIndexText());
				if (session != null)
				{
					if (property.IsValueless())
					{
						return session.GetLocalSession().GetSendReceiveCode().ToString() ?? "";
					}
					session.GetLocalSession().SetSendReceiveCode(property.GetIntValue());
				}
			}
			else if (property.IsNamed("ReceivedConnectionType"))
			{
				OftpSession session = (OftpSession)GetConnection(property.GetIndexText());
				if (session != null)
				{
					if (property.IsValueless())
					{
						return session.GetRemoteSession().GetSendReceiveCode().ToString() ?? "";
					}
					session.GetRemoteSession().SetSendReceiveCode(property.GetIntValue());
				}
			}
			else if (property.IsNamed("FileDescription"))
			{
				OftpSession session = (OftpSession)GetConnection(property.GetIndexText());
				if (session != null)
				{
					if (property.IsValueless())
					{
						return session.GetFileDescription();
					}
					session.SetFileDescription(property.GetRawValue());
				}
			}
			else if (property.IsNamed("ServerSFIDCode"))
			{
				// ServerSFIDCode, ServerSSIDCode and ServerPassword act only on the session named
				// by the index, setting its sender code, session password and session id; the
				// server-wide values copied into new sessions come from SetTerminalModes,
				// SetServerSsid and ParseLong.
				OftpSession session = (OftpSession)GetConnection(property.GetIndexText());
				if (session != null)
				{
					if (property.IsValueless())
					{
						return session.GetSenderCode();
					}
					session.SetSenderCode(property.GetRawValue());
				}
			}
			else if (property.IsNamed("ServerSSIDCode"))
			{
				OftpSession session = (OftpSession)GetConnection(property.GetIndexText());
				if (session != null)
				{
					if (property.IsValueless())
					{
						return session.GetSessionPassword();
					}
					session.SetSessionPassword(property.GetRawValue());
				}
			}
			else if (property.IsNamed("ServerPassword"))
			{
				OftpSession session = (OftpSession)GetConnection(property.GetIndexText());
				if (session != null)
				{
					if (property.IsValueless())
					{
						return session.GetSessionId();
					}
					session.SetSessionId(property.GetRawValue());
				}
			}
			else if (property.IsNamed("SendingFileDateTime"))
			{
				// The session's ApplyConfig receives the bare name for a read and
				// "SendingFileDateTime=value" for a write.
				OftpSession session = (OftpSession)GetConnection(property.GetIndexText());
				if (session != null)
				{
					if (property.IsValueless())
					{
						return session.ApplyConfig("SendingFileDateTime");
					}
					session.ApplyConfig("SendingFileDateTime=" + property.GetRawValue());
				}
			}
			else if (property.IsNamed("ReceivedFileDateTime") && property.IsValueless())
			{
				// Read-only and per-session; an unknown id falls through to the final return "".
				OftpSession session = (OftpSession)GetConnection(property.GetIndexText());
				if (session != null)
				{
					return session.ApplyConfig("ReceivedFileDateTime");
				}
			}
			else
			{
				// Returns the validation error text, or "" when the certificate passes. When
				// failOnUntrustedCert is false, ApplyTransferRecord only logs, so an untrusted
				// certificate also gives "".
				if (property.IsNamed("CheckCertTrusted") && !property.IsValueless())
				{
					try
					{
						// Builds the certificate with store type 8 and subject "*" from the raw
						// value; an exception from this constructor is caught below like a
						// validation failure.
						CertificateManager2 certificate = new CertificateManager2(8, property.GetRawValue(), "", "*");
						ApplyTransferRecord(certificate);
					}
					catch (Exception ex)
					{
						return PgpException.GetMessage(ex);
					}
					return "";
				}
				else if (property.IsNamed("CDAfterSendEndResponse"))
				{
					OftpSession session = (OftpSession)GetConnection(property.GetIndexText());
					if (session != null)
					{
						if (property.IsValueless())
						{
							return session.IsAckEnabled().ToString() ?? "";
						}
						session.SetAckEnabled(property.GetBooleanValue());
					}
				}
				else if (property.IsNamed("ChangeDirection") && property.IsValueless())
				{
					// Only a valueless ChangeDirection acts, calling ChangeSessionDirection, which
					// ignores unknown ids; the property returns "".
					ChangeSessionDirection(property.GetIndexText());
				}
				else if (property.IsNamed("AllowRetry"))
				{
					OftpSession session = (OftpSession)GetConnection(property.GetIndexText());
					if (session != null)
					{
						if (property.IsValueless())
						{
							return session.IsAccepted().ToString() ?? "";
						}
						session.SetAccepted(property.GetBooleanValue());
					}
				}
				else if (property.IsNamed("Retry"))
				{
					OftpSession session = (OftpSession)GetConnection(property.GetIndexText());
					if (session != null)
					{
						if (property.IsValueless())
						{
							return session.IsFlagged().ToString() ?? "";
						}
						session.SetFlagged(property.GetBooleanValue());
					}
				}
				else if (property.IsNamed("ExchangeCertStoreType"))
				{
					if (property.IsValueless())
					{
						return exchangeCertStoreType.ToString() ?? "";
					}
					exchangeCertStoreType = property.GetIntValue();
				}
				else if (property.IsNamed("ExchangeCertSubject"))
				{
					if (property.IsValueless())
					{
						return exchangeCertSubject;
					}
					exchangeCertSubject = property.GetRawValue();
				}
				else if (property.IsNamed("ReceivedFileNameFormat"))
				{
					if (StringHelper.IsEmpty(property.GetIndexText()))
					{
						if (property.IsValueless())
						{
							return receivedFileNameFormat;
						}
						receivedFileNameFormat = property.GetRawValue();
					}
					else
					{
						OftpSession session = (OftpSession)GetConnection(property.GetIndexText());
						if (session != null)
						{
							if (property.IsValueless())
							{
								return session.GetReceiveFileTarget() ?? "";
							}
							session.SetReceiveFileTargetName(property.GetRawValue());
						}
					}
				}
				else if (property.IsNamed("ReceivedFileName") && property.IsValueless())
				{
					OftpSession session = (OftpSession)GetConnection(property.GetIndexText());
					if (session != null)
					{
						return session.GetReceiveFilePath();
					}
					return "";
				}
				else if (property.IsNamed("SendCDAfterEFPA"))
				{
					if (property.IsValueless())
					{
						// bool.ToString also gives "True" or "False", matching the other boolean
						// reads.
						return sendCdAfterEfpa.ToString() ?? "";
					}
					sendCdAfterEfpa = property.GetBooleanValue();
				}
				else if (property.IsNamed("OutgoingERPReasonCode"))
				{
					// Reads for an unknown id return "", and writes for one are dropped without
					// error.
					OftpSession session = (OftpSession)GetConnection(property.GetIndexText());
					if (property.IsValueless())
					{
						if (session != null)
						{
							int code = session.GetReceiptCode();
							string codeText = code.ToString();
							if (codeText == null)
							{
								return "";
							}
							return codeText;
						}
						return "";
					}
					if (session != null)
					{
						session.SetReceiptCode(property.GetIntValue());
					}
				}
				else if (property.IsNamed("OutgoingERPReasonText"))
				{
					OftpSession session = (OftpSession)GetConnection(property.GetIndexText());
					if (property.IsValueless())
					{
						if (session != null)
						{
							return session.GetReceiptText();
						}
						return "";
					}
					if (session != null)
					{
						session.SetReceiptText(property.GetRawValue());
					}
				}
				else if (property.IsNamed("SecureAuthentication"))
				{
					if (property.IsValueless())
					{
						return secureAuthentication.ToString() ?? "";
					}
					secureAuthentication = property.GetIntValue();
				}
				else if (property.IsNamed("DefaultReceiptHashAlgorithm"))
				{
					if (property.IsValueless())
					{
						return defaultReceiptHashAlgorithm.ToString() ?? "";
					}
					// Accepts only 0 to 2; any other value throws 682 and keeps the previous
					// setting. Only sessions created after the change use it, through
					// CreattorleLixion.
					int receiptAlgorithm = property.GetIntValue();
					if (receiptAlgorithm < 0 || receiptAlgorithm > 2)
					{
						throw new PgpException(682, "Invalid receipt hash algorithm value. Valid values are 0 (SHA1), 1 (SHA256) and 2 (SHA512).");
					}
					defaultReceiptHashAlgorithm = receiptAlgorithm;
				}
				else if (property.IsNamed("FileHashAlgorithm"))
				{
					OftpSession session = (OftpSession)GetConnection(property.GetIndexText());
					if (property.IsValueless())
					{
						if (session != null)
						{
							int code = session.GetFileHashAlgorithm();
							string codeText = code.ToString();
							if (codeText == null)
							{
								return "";
							}
							return codeText;
						}
						return "";
					}
					// The range check comes before the session check, so a value such as 3 throws
					// 682 even when the index names no session.
					int fileAlgorithm = property.GetIntValue();
					if (fileAlgorithm < 0 || fileAlgorithm > 2)
					{
						throw new PgpException(682, "Invalid file hash algorithm value. Valid values are 0 (SHA1), 1 (SHA256) and 2 (SHA512).");
					}
					if (session != null)
					{
						session.SetFileHashAlgorithm(fileAlgorithm);
					}
				}
				else
				{
					// Every name not handled above, and every name whose read or write mode did
					// not match its branch, is passed to the base class.
					return base.ApplyConfigProperty(property);
				}
			}
			// Writes, and reads that found nothing to report, return "".
			return "";
		}

		public int GetSecureAuthentication()
		{
			return secureAuthentication;
		}

		/// <summary>
		/// Called by the base for each accepted socket. The new session shares SyncLock and is
		/// seeded from the current server fields; changing those fields later does not reach it,
		/// except TempPath and SignNERPCreator.
		/// </summary>
		protected internal override SecureTcpClient CreattorleLixion(Socket socket, string connectionId)
		{
			OftpSession session = new OftpSession(this, socket, SyncLock, connectionId);
			session.SetSenderCode(sfidCode);
			session.SetSessionPassword(ssidCode);
			session.SetSessionId(serverPassword);
			session.SetTempPath(tempPath);
			session.SetReceiptRequested(signNerpCreator);
			session.SetReceiveFileTargetName(receivedFileNameFormat);
			session.SetReceiptHashAlgorithm(defaultReceiptHashAlgorithm);
			return session;
		}

		private void ApplyTempPathToSessions()
		{
			// Held for the whole loop so the session dictionary from OpenRecordFile is walked and
			// looked up under the same lock the sessions share.
			lock (SyncLock)
			{
				IEnumerator enumerator = DictionaryHelper.GetKeys((IDictionary)OpenRecordFile());
				try
				{
					// Each key is looked up again in OpenRecordFile and its session receives the
					// current tempPath; any exception ends the loop silently, so later sessions
					// keep their old path.
					while (enumerator.MoveNext())
					{
						string key = (string)enumerator.Current;
						((OftpSession)DictionaryHelper.Get((IDictionary)OpenRecordFile(), key)).SetTempPath(tempPath);
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Each Raise method passes its arguments straight to one eventSink method. Arrays such as
		/// accept, results or errorCodes are passed by reference, so values the handler writes into
		/// them are visible to the calling session afterwards.
		/// </summary>
		public void RaiseSessionEvent(string connectionId, string remoteId, string password, int code, int[] results, bool[] accept, int[] values, string[] texts)
		{
			if (eventSink != null)
			{
				eventSink.ReadMailboxEntry(connectionId, remoteId, password, code, results, accept, values, texts);
			}
		}

		public void RaiseFileStatusChanged(string connectionId, string virtualFileName, string fileDate, string destination, string originator, bool[] accept, string[] fileNames, bool[] overwrite, int[] errorCodes, string[] errorTexts)
		{
			if (eventSink != null)
			{
				eventSink.ReadMailboxGroup(connectionId, virtualFileName, fileDate, destination, originator, accept, fileNames, overwrite, errorCodes, errorTexts);
			}
		}

		/// <summary>
		/// Passes the port and the accept array to the owner, which can set the array's entries
		/// before the connection goes ahead.
		/// </summary>
		protected internal override void RaistorleLixing(string connectionId, int port, bool[] accept)
		{
			if (eventSink != null)
			{
				eventSink.ReadMailboxFlags(connectionId, port, accept);
			}
		}

		protected internal override void RaistorleLixionClosed(string connectionId, int code, string description)
		{
			if (eventSink != null)
			{
				eventSink.ReadMailboxCode(connectionId, code, description);
			}
		}

		protected internal override void RaistorleLixionRemoved(string connectionId, int code, string description)
		{
			if (eventSink != null)
			{
				eventSink.ReadMailboxText(connectionId, code, description);
			}
		}

		protected internal override void RaiseLog(string connectionId, int level, string message)
		{
			if (eventSink != null)
			{
				eventSink.ReadMailboxLabel(connectionId, level, message);
			}
		}

		public void RaiseFileTransferred(string connectionId, int direction, string localFile, string virtualFileName, string fileDate, string destination, string originator, int errorCode, string errorText, long fileSize, string fileHash, bool[] flags)
		{
			if (eventSink != null)
			{
				eventSink.ReadMailboxRecord(connectionId, direction, localFile, virtualFileName, fileDate, destination, originator, errorCode, errorText, fileSize, fileHash, flags);
			}
		}

		public void RaiseDataReceived(string connectionId, int direction, byte[] data, int length, string virtualFileName)
		{
			if (eventSink != null)
			{
				eventSink.ReadMailboxBlock(connectionId, direction, data, length, virtualFileName);
			}
		}

		/// <summary>
		/// Tells the owner a connection closed, passing only its id.
		/// </summary>
		public override void NotifyClientClosed(string connectionId)
		{
			if (eventSink != null)
			{
				eventSink.ReadMailboxName(connectionId);
			}
		}

		public void RaiseReceiptEvent(string connectionId, int direction, string[] values, string virtualFileName, string fileDate, string destination, string originator)
		{
			if (eventSink != null)
			{
				eventSink.ReadMailboxList(connectionId, direction, values, virtualFileName, fileDate, destination, originator);
			}
		}

		public void RaiseFileCompleted(string connectionId, int direction, string virtualFileName, string fileDate, string destination, string originator, string creator, long fileSize, byte[] hash)
		{
			if (eventSink != null)
			{
				eventSink.ReadMailboxData(connectionId, direction, virtualFileName, fileDate, destination, originator, creator, fileSize, hash);
			}
		}

		public void RaiseNotification(string connectionId, string message, int code)
		{
			if (eventSink != null)
			{
				eventSink.ReadMailboxNumber(connectionId, message, code);
			}
		}

		public void RaiseSessionAlert(string connectionId, string virtualFileName, string fileDate, string destination, string originator, string creator, int reasonCode, string reasonText, string[] texts, string signature, int code)
		{
			// Also skipped while LastError is set, so no alert reaches the owner while an error is
			// recorded.
			if (LastError == null && eventSink != null)
			{
				eventSink.ReadMailboxFull(connectionId, virtualFileName, fileDate, destination, originator, creator, reasonCode, reasonText, texts, signature, code);
			}
		}
	}
}
