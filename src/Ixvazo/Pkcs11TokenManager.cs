/*
 * Drives a PKCS#11 library loaded at run time. InitializeLibrary resolves each C_ export into a
 * delegate and calls C_Initialize. After that, slots are listed, a session is opened and logged
 * into, token objects are found, and public keys are wrapped as CertificateManager2 entries in
 * keys. The entry at selectedKey feeds the sign, verify, encrypt, decrypt, wrap and unwrap calls,
 * which read inputData and write outputData. State lives in instance fields, so calls must run in
 * order: set the library path, choose a slot, log in, list or load keys, select one, then operate.
 * Discoveries and slot events go to the IOverloadedWriter given to the constructor, and a
 * background thread can poll for slot changes until teardown stops it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;

namespace Ixvazo;

internal sealed class Pkcs11TokenManager : ExpectSession
{
	/// <summary>
	/// Marks "no slot chosen". Login refuses to open a session while slotId equals it, and both
	/// IntToString (for negative input) and ResetSession put it back.
	/// </summary>
	private static readonly IntPtr InvalidSlotId = new IntPtr(-1);

	public const int CkrOk = 0;

	public const int AttrKeyLength = 8;

	public const int SignatureInvalid = 192;

	public const int SignatureLengthRange = 193;

	public const int UserAlreadyLoggedIn = 256;

	public const int AlreadyInitialized = 401;

	public const int FlagHardwareSlot = 1;

	public const int FlagRemovableDevice = 2;

	public const int FlagTokenPresent = 4;

	public const int AccessRead = 1;

	public const int AccessWrite = 2;

	public const int AccessExecute = 4;

	public const int ScopeNone = 0;

	public const int ScopePublic = 1;

	public const int ScopePrivate = 2;

	public const int KeyUsageSign = 1;

	public const int KeyUsageVerify = 2;

	public const int KeyUsageEncrypt = 3;

	public const int KeyUsageDecrypt = 4;

	public const int WrapModeNone = 0;

	public const int WrapModeSign = 1;

	public const int WrapModeBoth = 3;

	public const int MechanismRsaPkcs = 17;

	public const int MechanismRsaX509 = 128;

	public const int MechanismSha = 256;

	public const int AttrValueBytes = 258;

	public const int AttrPrivate = 260;

	public const int AttrToken = 261;

	public const int AttrModifiable = 262;

	public const int AttrEncrypt = 263;

	public const int AttrDecrypt = 264;

	public const int AttrSign = 266;

	public const int AttrModulus = 288;

	public const int AttrModulusBits = 289;

	public const int AttrPublicExponent = 290;

	public const int AttrValueLength = 353;

	public const int AttrExtractable = 354;

	public const int AttrCertificateValue = 384;

	public const int AttrCertificateIssuer = 385;

	public const int ClassData = 0;

	public const int ClassCertificate = 3;

	public const int KeyTypeRsa = 0;

	public const int KeyTypeDsa = 1;

	public const int KeyTypeEc = 2;

	public const int KeyTypeGeneric = 3;

	public const int KeyTypeAes = 4;

	public const int KeyTypeDes = 5;

	public const int KeyTypeTriple = 6;

	public const int KeyTypeGeneric2 = 7;

	public const int KeyTypeBlowfish = 8;

	public const int KeyTypeEcParams = 13;

	public const int KeyTypeEcPoint = 14;

	public const int OpSignInit = 64;

	public const int OpSign = 65;

	public const int OpVerifyInit = 66;

	public const int OpVerify = 67;

	public const int OpEncryptInit = 68;

	public const int OpEncrypt = 69;

	public const int OpDecryptInit = 70;

	public const int OpDecrypt = 71;

	public const int StatusUserNotLoggedIn = 257;

	public const int StatusUserPinNotInitialized = 258;

	public const int StatusRandomNoRng = 273;

	public const int StatusWrappedKeyInvalid = 289;

	public const int StatusWrappingKeyInvalid = 290;

	public const int StatusDomainParamsInvalid = 306;

	public const int StatusBufferTooSmall = 307;

	public const int StatusVendorDefined = 4161;

	public const int ResultSuccess = 0;

	public const int ErrorGeneral = 900;

	public const int ZeroValue = 0;

	public const int OneValue = 1;

	public const string UnknownValue = "Unknown";

	public const string PublicKeyLabel = "PublicKey";

	public const string PrivateKeyLabel = "PrivateKey";

	public const string SecretKeyLabel = "SecretKey";

	/// <summary>
	/// Each delegate field below stays null until InitializeLibrary binds it to the matching
	/// export. Calls through them rely on EnsureDllPath having passed, because a non-empty dllPath
	/// is only kept after a successful load.
	/// </summary>
	private InitializeFunc initializeFunc;

	private FinalizeFunc finalizeFunc;

	private GetSlotListFunc getSlotListFunc;

	private GetSlotInfoFunc getSlotInfoFunc;

	private OpenSessionFunc openSessionFunc;

	private CloseSessionFunc closeSessionFunc;

	private LoginFunc loginFunc;

	private LogoutFunc logoutFunc;

	private FindObjectsInitFunc findObjectsInitFunc;

	private FindObjectsFunc findObjectsFunc;

	private FindObjectsFinalFunc findObjectsFinalFunc;

	private GetAttributeValueFunc getAttributeValueFunc;

	private GetTokenInfoFunc getTokenInfoFunc;

	private SignInitFunc signInitFunc;

	private SignFunc signFunc;

	private VerifyInitFunc verifyInitFunc;

	private VerifyFunc verifyFunc;

	private EncryptInitFunc encryptInitFunc;

	private EncryptFunc encryptFunc;

	private DecryptInitFunc decryptInitFunc;

	private DecryptFunc decryptFunc;

	private SignEncryptUpdateFunc signEncryptUpdateFunc;

	private DecryptVerifyUpdateFunc decryptVerifyUpdateFunc;

	private GenerateKeyFunc generateKeyFunc;

	private GenerateKeyPairFunc generateKeyPairFunc;

	private WrapKeyFunc wrapKeyFunc;

	private UnwrapKeyFunc unwrapKeyFunc;

	private DestroyObjectFunc destroyObjectFunc;

	private WaitForSlotEventFunc waitForSlotEventFunc;

	/// <summary>
	/// An empty value means no library is loaded. InitializeLibrary clears it again when loading
	/// fails, so EnsureDllPath works as the "library ready" test for every session method.
	/// </summary>
	private string dllPath = "";

	/// <summary>
	/// The PIN from the last successful Login. Key entries are built with it and
	/// BuildCertificateInfo serializes the store with it. ResetSession clears it.
	/// </summary>
	private string userPin = "";

	/// <summary>
	/// Set only by Login, SetLoggedIn and the reset paths. Every crypto, generation and destroy
	/// call checks it before touching sessionHandle.
	/// </summary>
	private bool loggedIn;

	private IntPtr libraryHandle = IntPtr.Zero;

	/// <summary>
	/// Written by C_OpenSession in Login and passed as the session to every later native call.
	/// </summary>
	private IntPtr sessionHandle = IntPtr.Zero;

	private IntPtr slotId = InvalidSlotId;

	/// <summary>
	/// Passed to C_Login as the user type. In PKCS#11 the value 1 is CKU_USER.
	/// </summary>
	private IntPtr userType = new IntPtr(1L);

	/// <summary>
	/// The mechanism code that CreateMechanism places in every operation. It is set through
	/// SetState and reset to 1 by ResetSession.
	/// </summary>
	private int mechanismType = 1;

	/// <summary>
	/// Written as the ID attribute (258) of generated keys and key pairs. CreateKeyEntry also uses
	/// it to find the other half of a pair. It is set through the KeyId property.
	/// </summary>
	private byte[] keyId = SecurityProvider.EmptyBytes;

	/// <summary>
	/// Zero or less means unset. In that case GenerateKey sends an empty value-length attribute and
	/// GenerateKeyPair falls back to 1024 modulus bits.
	/// </summary>
	private int keyLength = -1;

	/// <summary>
	/// Copied as the mechanism parameter of every operation. When empty, the mechanism carries a
	/// null parameter with length 0.
	/// </summary>
	private byte[] algorithmParameter = SecurityProvider.EmptyBytes;

	/// <summary>
	/// The operand of every crypto call and the wrapped key bytes for UnwrapKey. Callers set it
	/// through SetInputData before calling.
	/// </summary>
	private byte[] inputData = SecurityProvider.EmptyBytes;

	/// <summary>
	/// Each operation resets this to empty before any native call, so a failed operation leaves it
	/// empty rather than holding an earlier result.
	/// </summary>
	private byte[] outputData = SecurityProvider.EmptyBytes;

	/// <summary>
	/// An index into keys, where -1 means none. Every crypto, wrap and unwrap call refuses to run
	/// while it is negative.
	/// </summary>
	private int selectedKey = -1;

	/// <summary>
	/// CertificateManager2 entries whose attribute tables carry PKCS11_PUBLIC_KEY_HANDLE and
	/// PKCS11_PRIVATE_KEY_HANDLE. The handle helpers read these by index.
	/// </summary>
	private ObjectList keys = new ObjectList();

	/// <summary>
	/// Ids of slots that hold a token. GetActiveThread refills it and ScanAllSlots walks it.
	/// </summary>
	private ObjectList slotIds = new ObjectList();

	/// <summary>
	/// Non-null exactly while monitoring runs, which is what IsReady reports.
	/// </summary>
	private Thread monitorThread;

	/// <summary>
	/// MonitorSlots reads this on each loop turn. SetMonitoring(false) raises it, joins the thread,
	/// then lowers it.
	/// </summary>
	private bool stopMonitor;

	/// <summary>
	/// Null when the constructor's first argument is not an IOverloadedWriter. In that case every
	/// notification method does nothing.
	/// </summary>
	private IOverloadedWriter callback;

	// The library is loaded through NativeLibrary, which works on every platform (kernel32's
	// LoadLibrary exists only on Windows).
	internal static IntPtr ApplyConfig(string libraryPath)
	{
		// A failed TryLoad yields IntPtr.Zero instead of an exception. InitializeLibrary turns
		// Zero into its "Failed to load library." error.
		IntPtr handle;
		return NativeLibrary.TryLoad(libraryPath, out handle) ? handle : IntPtr.Zero;
	}

	internal static bool FreeLibrary(IntPtr library)
	{
		// Returns true in every case, and neither caller in this class uses the result.
		NativeLibrary.Free(library);
		return true;
	}

	internal static IntPtr GetProcAddress(IntPtr library, string procName)
	{
		IntPtr address;
		// A missing export yields IntPtr.Zero. InitializeLibrary checks each lookup against Zero
		// and aborts on the first one it cannot find.
		return NativeLibrary.TryGetExport(library, procName, out address) ? address : IntPtr.Zero;
	}

	public Pkcs11TokenManager(object f, object n)
		: base(n)
	{
		// Any other first argument is ignored and leaves callback null, while n goes to the base
		// class unchanged.
		if (f is IOverloadedWriter)
		{
			callback = (IOverloadedWriter)f;
		}
	}

	public void SetDllPath(string f)
	{
		// Assigning a path reloads at once. InitializeLibrary first tears down the current
		// library, session and key state, so an empty path leaves nothing loaded.
		dllPath = f;
		InitializeLibrary();
	}

	public string GetSynchronizeEvents()
	{
		return dllPath;
	}

	public void IntToString(int f)
	{
		// Choosing a slot first resets the session-level fields: PIN, logged-in flag, key list,
		// selection and mechanism settings. A negative argument such as -5 becomes InvalidSlotId.
		ResetSession();
		slotId = ((f >= 0) ? new IntPtr(f) : InvalidSlotId);
	}

	public int IsWindowsPlatform()
	{
		// Returns -1 when no slot is chosen, since InvalidSlotId wraps -1.
		return (int)slotId;
	}

	public void SetInputData(byte[] f)
	{
		inputData = f;
	}

	public byte[] GetInputData()
	{
		return inputData;
	}

	public byte[] GetSyncLock()
	{
		// Returns the result of the last sign, encrypt, decrypt, combined or wrap call, or an
		// empty array after a failure or reset.
		return outputData;
	}

	public int GetSelectedKeyIndex()
	{
		return selectedKey;
	}

	public void SetSelectedKeyIndex(int f)
	{
		selectedKey = f;
	}

	public int IsPlatformSecurityEnabled()
	{
		return mechanismType;
	}

	public void SetState(int f)
	{
		mechanismType = f;
	}

	public bool GetConfiguration()
	{
		return loggedIn;
	}

	internal void SetLoggedIn(bool f)
	{
		loggedIn = f;
	}

	public void SetMonitoring(bool f)
	{
		// Only a change of state acts: starting while already running, or stopping while stopped,
		// does nothing.
		if (f != IsReady())
		{
			if (f)
			{
				monitorThread = new Thread(MonitorSlots);
				// A background thread, so a running monitor does not keep the process alive on
				// exit.
				monitorThread.IsBackground = true;
				monitorThread.Start();
			}
			else
			{
				// MonitorSlots checks the flag only between polls. Join therefore waits for the
				// current poll to end, which the non-blocking wait keeps short.
				stopMonitor = true;
				monitorThread.Join();
				// The flag is lowered only after Join, so a later start begins with a clear flag
				// and the old thread has already exited.
				stopMonitor = false;
				monitorThread = null;
			}
		}
	}

	public bool IsReady()
	{
		return monitorThread != null;
	}

	public ObjectList GetKeyList()
	{
		return keys;
	}

	/// <summary>
	/// Full teardown. The monitor thread is stopped first, then delegates are dropped, then the
	/// session is closed, C_Finalize is called, and finally the library is freed. The library must
	/// be freed last because closeSessionFunc and finalizeFunc point into it.
	/// </summary>
	public void IsLegacyPlatformSecurity()
	{
		// The monitor thread calls waitForSlotEventFunc and getSlotListFunc, so it is joined
		// before getSlotListFunc is cleared below and before C_Finalize and FreeLibrary run.
		SetMonitoring(false);
		// finalizeFunc is not cleared with the other delegates here, so it is still set for the
		// C_Finalize call further down.
		initializeFunc = null;
		getSlotListFunc = null;
		getSlotInfoFunc = null;
		openSessionFunc = null;
		closeSessionFunc = null;
		loginFunc = null;
		logoutFunc = null;
		findObjectsInitFunc = null;
		findObjectsFunc = null;
		findObjectsFinalFunc = null;
		getAttributeValueFunc = null;
		getTokenInfoFunc = null;
		signInitFunc = null;
		signFunc = null;
		verifyInitFunc = null;
		verifyFunc = null;
		encryptInitFunc = null;
		encryptFunc = null;
		decryptInitFunc = null;
		decryptFunc = null;
		signEncryptUpdateFunc = null;
		decryptVerifyUpdateFunc = null;
		generateKeyPairFunc = null;
		wrapKeyFunc = null;
		unwrapKeyFunc = null;
		destroyObjectFunc = null;
		loggedIn = false;
		slotId = InvalidSlotId;
		userType = new IntPtr(1L);
		keys.Clear();
		inputData = SecurityProvider.EmptyBytes;
		outputData = SecurityProvider.EmptyBytes;
		keyId = SecurityProvider.EmptyBytes;
		selectedKey = -1;
		if (sessionHandle != IntPtr.Zero && closeSessionFunc != null)
		{
			closeSessionFunc(sessionHandle);
		}
		sessionHandle = IntPtr.Zero;
		// When a library was loaded, finalizeFunc still holds C_Finalize here. It runs with a null
		// reserved argument before the library is freed.
		if (finalizeFunc != null)
		{
			finalizeFunc(IntPtr.Zero);
		}
		finalizeFunc = null;
		if (!(libraryHandle == IntPtr.Zero))
		{
			// Errors from freeing are swallowed, so teardown always completes and libraryHandle is
			// cleared.
			try
			{
				FreeLibrary(libraryHandle);
			}
			catch (Exception)
			{
			}
			libraryHandle = IntPtr.Zero;
		}
	}

	protected internal override string ApplyConfigProperty(ConfigProperty f)
	{
		// Each of the three local properties works the same way: a valueless property returns the
		// current setting, and one with a value stores it and returns "". For example, reading
		// KeyLength before any set returns "-1".
		if (f.IsNamed("AlgorithmParameter"))
		{
			if (f.IsValueless())
			{
				return StringHelper.ToHex(algorithmParameter);
			}
			algorithmParameter = StringHelper.HexToBytes(f.GetRawValue());
		}
		else if (f.IsNamed("KeyId"))
		{
			if (f.IsValueless())
			{
				return StringHelper.ToHex(keyId);
			}
			keyId = StringHelper.HexToBytes(f.GetRawValue());
		}
		else if (f.IsNamed("KeyLength"))
		{
			if (f.IsValueless())
			{
				// keyLength is an int, so ToString never yields null. The value read back is the
				// plain decimal number.
				return keyLength.ToString() ?? "";
			}
			keyLength = f.GetIntValue();
		}
		else
		{
			// Any other property name goes to the ExpectSession handler, and its result is
			// returned unchanged.
			return base.ApplyConfigProperty(f);
		}
		return "";
	}

	public void Login(string pin)
	{
		// Returning early when already logged in means a second Login keeps the existing session
		// and stored PIN, even when a different PIN is given.
		EnsureDllPath();
		if (loggedIn)
		{
			return;
		}
		// The slot must be chosen through IntToString first, because C_OpenSession needs a real
		// slot id.
		if (slotId == InvalidSlotId)
		{
			throw new PgpException(202, "Please set the slot id first");
		}
		// Flags 6 combine CKF_RW_SESSION (2) and CKF_SERIAL_SESSION (4), so later key generation
		// and destruction can write. No application pointer or notify callback is passed, and the
		// new handle lands in sessionHandle.
		int result = openSessionFunc(slotId, new IntPtr(6), IntPtr.Zero, null, ref sessionHandle);
		CheckResult(result, "C_OpenSession");
		// The PIN length passed is pin.Length, the count of .NET characters in the string.
		result = loginFunc(sessionHandle, userType, pin, new IntPtr(pin.Length));
		switch (result)
		{
		// By CheckResult's table, 0 is success and 256 is CKR_USER_ALREADY_LOGGED_IN. Both count
		// as logged in, so a login already active on the token is reused.
		case 0:
		case 256:
			loggedIn = true;
			userPin = pin;
			break;
		default:
			// Any other code makes CheckResult throw, so loggedIn stays false and the PIN is not
			// stored.
			CheckResult(result, "C_Login");
			loggedIn = true;
			userPin = pin;
			break;
		}
	}

	public void GetCharsetModeValue()
	{
		EnsureDllPath();
		if (!loggedIn)
		{
			throw new PgpException(202, "Please login first");
		}
		// C_Logout runs before C_CloseSession. A failure in either throws before the state below
		// is reset, leaving loggedIn true.
		int result = logoutFunc(sessionHandle);
		CheckResult(result, "C_Logout");
		result = closeSessionFunc(sessionHandle);
		CheckResult(result, "C_CloseSession");
		sessionHandle = IntPtr.Zero;
		// ResetSession also clears slotId, so the next Login needs IntToString to choose a slot
		// again.
		ResetSession();
	}

	public void GetActiveThread()
	{
		EnsureDllPath();
		// slotIds is emptied first, so after a failure part-way through it holds only the slots
		// handled so far.
		slotIds.Clear();
		IntPtr count = IntPtr.Zero;
		nint[] slotList = null;
		// The first C_GetSlotList call, with a null list and tokenPresent false, only reports how
		// many slots exist. That total sizes the array for the second call.
		int result = getSlotListFunc(false, null, ref count);
		CheckResult(result, "C_GetSlotList");
		int slotCount = (int)count;
		slotList = new nint[slotCount];
		// The second call asks only for slots holding a token and rewrites count with that number.
		// For example, three readers with tokens in two give count 3, then 2, and only the first
		// two array entries are used.
		result = getSlotListFunc(true, slotList, ref count);
		CheckResult(result, "C_GetSlotList");
		slotCount = (int)count;
		// Finding no slot with a token is treated as an error rather than an empty result.
		if (slotCount <= 0)
		{
			throw new PgpException(ErrorGeneral, "Cannot connect to token, verify a token is present.");
		}
		for (int i = 0; i < slotCount; i++)
		{
			IntPtr slotInfoPtr = IntPtr.Zero;
			try
			{
				// Each slot gets its own unmanaged buffer sized for SlotInfoStruct. The finally
				// frees it even when C_GetSlotInfo or the callback throws.
				slotInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SlotInfoStruct)));
				result = getSlotInfoFunc(new IntPtr(slotList[i]), slotInfoPtr);
				CheckResult(result, "C_GetSlotInfo");
				TokenInfoStruct tokenInfo;
				tokenInfo = default(TokenInfoStruct);
				// Token info is optional. A failure leaves the default struct with null byte
				// arrays, which the lines below turn into empty strings.
				try
				{
					tokenInfo = GetTokenInfo((int)slotList[i]);
				}
				catch (Exception)
				{
				}
				SlotInfoStruct slotInfo = (SlotInfoStruct)Marshal.PtrToStructure(slotInfoPtr, typeof(SlotInfoStruct));
				// The fixed-width byte fields are passed through ToText and TrimTrailing with a
				// space, because PKCS#11 pads these text fields with blanks.
				string desc = StringHelper.TrimTrailing(StringHelper.ToText(slotInfo.slotDescription), new char[1] { ' ' });
				string manufacturerId = StringHelper.TrimTrailing(StringHelper.ToText(slotInfo.slotManufacturerId), new char[1] { ' ' });
				long tokenFlags = (long)slotInfo.slotFlags;
				string tokenLabel = ((tokenInfo.label == null) ? "" : StringHelper.TrimTrailing(StringHelper.ToText(tokenInfo.label), new char[1] { ' ' }));
				string tokenModel = ((tokenInfo.model == null) ? "" : StringHelper.TrimTrailing(StringHelper.ToText(tokenInfo.model), new char[1] { ' ' }));
				string tokenSerial = ((tokenInfo.serialNumber == null) ? "" : StringHelper.TrimTrailing(StringHelper.ToText(tokenInfo.serialNumber), new char[1] { ' ' }));
				// hasToken is taken from bit value 2 of slotFlags.
				bool hasToken = (tokenFlags & 2) != 0;
				// Each slot is reported to the callback before its id is recorded, so a throwing
				// callback keeps that slot out of slotIds.
				OnCertificateFound((int)slotList[i], desc, manufacturerId, hasToken, tokenLabel, tokenModel, tokenSerial);
				slotIds.Add((int)slotList[i]);
			}
			finally
			{
				if (slotInfoPtr != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(slotInfoPtr);
				}
			}
		}
	}

	public void OpenRecordFile()
	{
		EnsureDllPath();
		if (!loggedIn)
		{
			throw new PgpException(202, "Please login first.");
		}
		// keys is cleared first, so entries from an earlier listing are gone. In what follows,
		// only public keys add entries, while secret keys are only reported.
		keys.Clear();
		AttributeStruct[] secretTemplate = null;
		AttributeStruct[] publicTemplate;
		try
		{
			// The template means object class = 4 and token object = true. The class value is
			// written as a CK_ULONG.
			AttributeStruct classAttribute = CreateAttribute(0, UlongBytes(4));
			AttributeStruct tokenAttribute = CreateAttribute(1, new byte[1] { 1 });
			secretTemplate = new AttributeStruct[2] { classAttribute, tokenAttribute };
			// FindObjects returns the handles of all token objects that match both template
			// attributes.
			ulong[] secretHandles = FindObjects(secretTemplate);
			// The attribute types read are CKA_CLASS (0), CKA_KEY_TYPE (256), CKA_ID (258) and
			// CKA_LABEL (3). values[i] follows this order. CKA_VALUE (17) is read on its own,
			// since a sensitive key does not reveal it.
			int[] secretAttributeTypes = new int[4] { 0, 256, 258, 3 };
			for (int j = 0; j < secretHandles.Length; j++)
			{
				AttributeStruct[] values = null;
				try
				{
					values = GetAttributeValues(secretHandles[j], secretAttributeTypes);
					// ReadInt32 takes the first four bytes of the pointer-sized CK_ULONG key type,
					// which hold the whole value on a little-endian machine.
					int keyType = Marshal.ReadInt32(values[1].attributeValue);
					byte[] id = new byte[values[2].attributeValueLength];
					Marshal.Copy(values[2].attributeValue, id, 0, id.Length);
					byte[] label = new byte[values[3].attributeValueLength];
					Marshal.Copy(values[3].attributeValue, label, 0, label.Length);
					// The value stays empty when reading CKA_VALUE fails, for example for a
					// sensitive key. Its buffers are freed either way.
					byte[] value = SecurityProvider.EmptyBytes;
					AttributeStruct[] valueAttributes = null;
					try
					{
						valueAttributes = GetAttributeValues(secretHandles[j], new int[1] { 17 });
						value = new byte[valueAttributes[0].attributeValueLength];
						Marshal.Copy(valueAttributes[0].attributeValue, value, 0, value.Length);
					}
					catch (Exception)
					{
						value = SecurityProvider.EmptyBytes;
					}
					finally
					{
						if (valueAttributes != null)
						{
							FreeAttributes(valueAttributes);
						}
					}
					// Secret keys reach the callback with index -1 because they get no entry in
					// keys.
					NotifyKeyFound(id, StringHelper.ToText(label), value, SecretKeyLabel, keyType, -1);
				}
				finally
				{
					if (values != null)
					{
						FreeAttributes(values);
					}
				}
			}
		}
		finally
		{
			if (secretTemplate != null)
			{
				FreeAttributes(secretTemplate);
			}
		}
		publicTemplate = null;
		try
		{
			// This second pass searches token objects of class 2, the public keys.
			AttributeStruct publicClassAttribute = CreateAttribute(0, UlongBytes(2));
			AttributeStruct publicTokenAttribute = CreateAttribute(1, new byte[1] { 1 });
			publicTemplate = new AttributeStruct[2] { publicClassAttribute, publicTokenAttribute };
			ulong[] publicHandles = FindObjects(publicTemplate);
			int[] publicAttributeTypes = new int[4] { 0, 256, 258, 3 };
			for (int k = 0; k < publicHandles.Length; k++)
			{
				AttributeStruct[] values = null;
				try
				{
					values = GetAttributeValues(publicHandles[k], publicAttributeTypes);
					// Public keys with an empty ID are skipped, because the ID links a public key
					// to its private key and certificate.
					if (values[2].attributeValueLength <= 0)
					{
						continue;
					}
					int keyType = Marshal.ReadInt32(values[1].attributeValue);
					byte[] id = new byte[values[2].attributeValueLength];
					Marshal.Copy(values[2].attributeValue, id, 0, id.Length);
					byte[] label = new byte[values[3].attributeValueLength];
					Marshal.Copy(values[3].attributeValue, label, 0, label.Length);
					string certName = StringHelper.ToText(label);
					// GetKeyPem prefers a certificate with the same ID and falls back to the
					// public key's own PEM. VerifyAndLoadCertificate later recomputes it the same
					// way and compares.
					string text = GetKeyPem(id);
					Hashtable table = new Hashtable();
					DictionaryHelper.SetValue(table, "PKCS11_PUBLIC_KEY_PEM", text);
					DictionaryHelper.SetValue(table, "PKCS11_CERT_NAME", certName);
					DictionaryHelper.SetValue(table, "PKCS11_KEY_ID", id);
					// The private handle is looked up by the same ID. It is 0 when the token has
					// no matching private key, and Sign and Decrypt then refuse that entry.
					DictionaryHelper.SetValue(table, "PKCS11_PRIVATE_KEY_HANDLE", FindKeyHandle(id, true));
					DictionaryHelper.SetValue(table, "PKCS11_PUBLIC_KEY_HANDLE", publicHandles[k]);
					// BuildCertificateInfo adds the library path, slot and token details to the
					// table and serializes it with userPin before the entry is created.
					CertificateManager2 key = new CertificateManager2(20, BuildCertificateInfo(table), userPin, "*");
					keys.Add(key);
					// The index sent is keys.Count - 1, the position of the entry just added. For
					// example, it is 0 for the first public key found.
					NotifyKeyFound(id, certName, StringHelper.FromHexString(text), "PublicKey", keyType, keys.Count - 1);
				}
				finally
				{
					if (values != null)
					{
						FreeAttributes(values);
					}
				}
			}
		}
		finally
		{
			if (publicTemplate != null)
			{
				FreeAttributes(publicTemplate);
			}
		}
	}

	public void ScanAllSlots(string f, string pin)
	{
		// A full teardown runs first so no earlier session or key state carries over. SetDllPath
		// then loads the library afresh.
		IsLegacyPlatformSecurity();
		// allKeys collects entries across all slots, because each IntToString and each logout
		// below clears keys.
		ObjectList allKeys = new ObjectList();
		SetDllPath(f);
		GetActiveThread();
		for (int i = 0; i < slotIds.GetCount(); i++)
		{
			// A failure on one slot, such as a wrong PIN or a locked token, is swallowed and the
			// loop moves on. Entries gathered from earlier slots are kept.
			try
			{
				IntToString((int)slotIds.Get(i));
				Login(pin);
				OpenRecordFile();
				allKeys.AddAll(keys);
			}
			catch (Exception)
			{
			}
			finally
			{
				// Logout runs only when login succeeded, and its errors are swallowed too, so one
				// slot cannot stop the scan.
				if (GetConfiguration())
				{
					try
					{
						GetCharsetModeValue();
					}
					catch (Exception)
					{
					}
				}
			}
		}
		// keys now holds the entries of every slot in slot order. selectedKey stays -1 because
		// each IntToString reset it.
		keys = allKeys;
	}

	public string BuildCertificateInfo(Hashtable f)
	{
		// The table is changed in place as well as serialized, so callers see the added keys
		// afterward. The slot id is stored as an int.
		DictionaryHelper.SetValue(f, "PKCS11_DLL_PATH", dllPath);
		DictionaryHelper.SetValue(f, "PKCS11_SLOT_ID", (int)slotId);
		IntPtr slotInfoPtr = IntPtr.Zero;
		try
		{
			slotInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SlotInfoStruct)));
			CheckResult(getSlotInfoFunc(slotId, slotInfoPtr), "C_GetSlotInfo");
			SlotInfoStruct slotInfo = (SlotInfoStruct)Marshal.PtrToStructure(slotInfoPtr, typeof(SlotInfoStruct));
			TokenInfoStruct tokenInfo;
			tokenInfo = default(TokenInfoStruct);
			// Token info is optional. On failure the four token fields are stored as null instead
			// of byte arrays.
			try
			{
				tokenInfo = GetTokenInfo((int)slotId);
			}
			catch (Exception)
			{
			}
			// The fixed-width byte arrays are stored untrimmed, so VerifyAndLoadCertificate can
			// compare them byte for byte with the live slot.
			DictionaryHelper.SetValue(f, "PKCS11_SLOT_DESC", slotInfo.slotDescription);
			DictionaryHelper.SetValue(f, "PKCS11_MANUFACTURER_ID", slotInfo.slotManufacturerId);
			// Each version is stored as two bytes, major then minor.
			DictionaryHelper.SetValue(f, "PKCS11_HARDWARE_VERSION", new byte[2] { slotInfo.slotHardwareVersion.major[0], slotInfo.slotHardwareVersion.minor[0] });
			DictionaryHelper.SetValue(f, "PKCS11_FIRMWARE_VERSION", new byte[2] { slotInfo.slotFirmwareVersion.major[0], slotInfo.slotFirmwareVersion.minor[0] });
			DictionaryHelper.SetValue(f, "PKCS11_TOKEN_LABEL", tokenInfo.label);
			DictionaryHelper.SetValue(f, "PKCS11_TOKEN_MANUFACTURER_ID", tokenInfo.manufacturerId);
			DictionaryHelper.SetValue(f, "PKCS11_TOKEN_MODEL", tokenInfo.model);
			DictionaryHelper.SetValue(f, "PKCS11_SERIAL_NUMBER", tokenInfo.serialNumber);
		}
		finally
		{
			if (slotInfoPtr != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(slotInfoPtr);
			}
		}
		Pkcs11Store store = new Pkcs11Store();
		store.Attributes = f;
		// The serialized text is what CertificateManager2 receives as its store data. It depends
		// on userPin at the time of this call.
		return store.Serialize(userPin);
	}

	public void VerifyAndLoadCertificate(Hashtable f, string pin)
	{
		IntPtr slotInfoPtr = IntPtr.Zero;
		try
		{
			// Reloading from the stored path tears down any current state. The stored slot is then
			// chosen and the given PIN used to log in.
			SetDllPath((string)DictionaryHelper.Get(f, "PKCS11_DLL_PATH"));
			IntToString((int)DictionaryHelper.Get(f, "PKCS11_SLOT_ID"));
			Login(pin);
			slotInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SlotInfoStruct)));
			CheckResult(getSlotInfoFunc(slotId, slotInfoPtr), "C_GetSlotInfo");
			SlotInfoStruct slotInfo = (SlotInfoStruct)Marshal.PtrToStructure(slotInfoPtr, typeof(SlotInfoStruct));
			TokenInfoStruct tokenInfo;
			tokenInfo = default(TokenInfoStruct);
			try
			{
				tokenInfo = GetTokenInfo((int)slotId);
			}
			catch (Exception)
			{
			}
			// The stored slot description, manufacturer and versions must all equal the live
			// slot's bytes. A store made on another reader is therefore rejected.
			if (!StringHelper.BytesEqual(slotInfo.slotDescription, (byte[])DictionaryHelper.Get(f, "PKCS11_SLOT_DESC")) || !StringHelper.BytesEqual(slotInfo.slotManufacturerId, (byte[])DictionaryHelper.Get(f, "PKCS11_MANUFACTURER_ID")) || !StringHelper.BytesEqual(new byte[2] { slotInfo.slotHardwareVersion.major[0], slotInfo.slotHardwareVersion.minor[0] }, (byte[])DictionaryHelper.Get(f, "PKCS11_HARDWARE_VERSION")) || !StringHelper.BytesEqual(new byte[2] { slotInfo.slotFirmwareVersion.major[0], slotInfo.slotFirmwareVersion.minor[0] }, (byte[])DictionaryHelper.Get(f, "PKCS11_FIRMWARE_VERSION")))
			{
				throw new PgpException(202, "Slot is not consistent");
			}
			// The token label, manufacturer, model and serial number must match as well, so a
			// different token in the same slot is rejected.
			if (!StringHelper.BytesEqual(tokenInfo.label, (byte[])DictionaryHelper.Get(f, "PKCS11_TOKEN_LABEL")) || !StringHelper.BytesEqual(tokenInfo.manufacturerId, (byte[])DictionaryHelper.Get(f, "PKCS11_TOKEN_MANUFACTURER_ID")) || !StringHelper.BytesEqual(tokenInfo.model, (byte[])DictionaryHelper.Get(f, "PKCS11_TOKEN_MODEL")) || !StringHelper.BytesEqual(tokenInfo.serialNumber, (byte[])DictionaryHelper.Get(f, "PKCS11_SERIAL_NUMBER")))
			{
				throw new PgpException(202, "Token is not consistent");
			}
			byte[] id = (byte[])DictionaryHelper.Get(f, "PKCS11_KEY_ID");
			string storedPem = (string)DictionaryHelper.Get(f, "PKCS11_PUBLIC_KEY_PEM");
			// The PEM recomputed from the token must equal the stored one, which ties the store to
			// the same key material and not just the same ID.
			string text = GetKeyPem(id);
			if (!storedPem.Equals(text))
			{
				throw new PgpException(202, "Invalid PKCS#11 certificate store");
			}
			selectedKey = -1;
			// FindKeyHandles fills index 0 with the public handle and index 1 with the private
			// one, using 0 for a missing half. An entry is built only when a public key exists.
			ulong[] handles = new ulong[2];
			FindKeyHandles(id, handles);
			if (handles[0] > 0)
			{
				keys.Clear();
				DictionaryHelper.SetValue(f, "PKCS11_PUBLIC_KEY_HANDLE", handles[0]);
				DictionaryHelper.SetValue(f, "PKCS11_PRIVATE_KEY_HANDLE", handles[1]);
				// The rebuilt entry becomes the only one in keys and is selected at index 0, ready
				// for a crypto call.
				CertificateManager2 value = new CertificateManager2(20, BuildCertificateInfo(f), pin, "*");
				keys.Add(value);
				selectedKey = 0;
			}
			if (selectedKey < 0)
			{
				throw new PgpException(202, "No matched found");
			}
		}
		catch (Exception ex)
		{
			// Every failure, including the consistency checks above, is rethrown as one
			// PgpException with code 202 and the inner message appended. The finally still frees
			// the slot info buffer.
			throw new PgpException(202, "Failed to load certificate: " + PgpException.GetMessage(ex));
		}
		finally
		{
			if (slotInfoPtr != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(slotInfoPtr);
			}
		}
	}

	public void LoadCertificate(CertificateManager2 f)
	{
		// Only entries for which IsSpecialStore is true are accepted. The entry's attribute table
		// and store password then drive VerifyAndLoadCertificate.
		if (!f.IsSpecialStore())
		{
			throw new PgpException(202, "Cannot load a non-PKCS#11 certificate");
		}
		VerifyAndLoadCertificate(f.GetAttributes(), f.GetStorePassword());
	}

	public void Sign()
	{
		EnsureDllPath();
		if (!loggedIn)
		{
			throw new PgpException(202, "Please login first.");
		}
		if (selectedKey < 0)
		{
			throw new PgpException(202, "No key is selected for the sign operation");
		}
		outputData = SecurityProvider.EmptyBytes;
		// This is the private handle of the selected entry. An index past the list or a handle of
		// 0 throws before any native call.
		IntPtr keyHandle = new IntPtr((long)GetPrivateKeyHandle(selectedKey));
		MechanismStruct mechanism;
		mechanism = default(MechanismStruct);
		IntPtr mechanismPtr = IntPtr.Zero;
		IntPtr buffer = IntPtr.Zero;
		try
		{
			// The mechanism is built from mechanismType and algorithmParameter, then copied into
			// unmanaged memory because C_SignInit takes a pointer to it.
			mechanism = CreateMechanism(mechanismType, algorithmParameter);
			mechanismPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MechanismStruct)));
			Marshal.StructureToPtr(mechanism, mechanismPtr, fDeleteOld: false);
			int result = signInitFunc(sessionHandle, mechanismPtr, keyHandle);
			CheckResult(result, "C_SignInit");
			IntPtr length = IntPtr.Zero;
			// The first call passes a null output, so the library reports only the signature
			// length, for example 256 bytes for a 2048-bit RSA key. A buffer of that size is then
			// filled by the second call.
			result = signFunc(sessionHandle, inputData, new IntPtr(inputData.Length), IntPtr.Zero, ref length);
			CheckResult(result, "C_Sign");
			buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(byte)) * (int)length);
			result = signFunc(sessionHandle, inputData, new IntPtr(inputData.Length), buffer, ref length);
			CheckResult(result, "C_Sign");
			// outputData is sized from the length written by the second call, which may be smaller
			// than the first estimate.
			outputData = new byte[(int)length];
			Marshal.Copy(buffer, outputData, 0, (int)length);
		}
		finally
		{
			// StructureToPtr copied only the parameter pointer into mechanismPtr. Freeing
			// mechanism.parameter once here therefore releases the buffer both copies refer to.
			if (mechanism.parameter != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(mechanism.parameter);
			}
			if (mechanismPtr != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(mechanismPtr);
			}
			if (buffer != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(buffer);
			}
		}
	}

	public void Verify(byte[] f)
	{
		EnsureDllPath();
		if (!loggedIn)
		{
			throw new PgpException(202, "Please login first.");
		}
		if (selectedKey < 0)
		{
			throw new PgpException(202, "No key is selected for the verify operation");
		}
		outputData = SecurityProvider.EmptyBytes;
		// Verification uses the public handle of the selected entry. Success means only that no
		// exception was thrown, since outputData stays empty.
		IntPtr keyHandle = new IntPtr((long)GetPublicKeyHandle(selectedKey));
		MechanismStruct mechanism;
		mechanism = default(MechanismStruct);
		IntPtr mechanismPtr = IntPtr.Zero;
		try
		{
			mechanism = CreateMechanism(mechanismType, algorithmParameter);
			mechanismPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MechanismStruct)));
			Marshal.StructureToPtr(mechanism, mechanismPtr, fDeleteOld: false);
			int result = verifyInitFunc(sessionHandle, mechanismPtr, keyHandle);
			CheckResult(result, "C_VerifyInit");
			// The signature goes straight from the managed array f, with its length passed beside
			// it.
			result = verifyFunc(sessionHandle, inputData, new IntPtr(inputData.Length), f, new IntPtr(f.Length));
			switch (result)
			{
			// By CheckResult's table, 192 and 193 are CKR_SIGNATURE_INVALID and
			// CKR_SIGNATURE_LEN_RANGE. Both become one "invalid signature" error with
			// ErrorGeneral, while other non-zero codes go through CheckResult.
			case 192:
			case 193:
				throw new PgpException(ErrorGeneral, "The supplied signature is invalid.");
			default:
				CheckResult(result, "C_Verify");
				break;
			}
		}
		finally
		{
			if (mechanism.parameter != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(mechanism.parameter);
			}
			if (mechanismPtr != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(mechanismPtr);
			}
		}
	}

	public void Encrypt()
	{
		EnsureDllPath();
		if (!loggedIn)
		{
			throw new PgpException(202, "Please login first.");
		}
		if (selectedKey < 0)
		{
			throw new PgpException(202, "No key is selected for the encrypt operation");
		}
		outputData = SecurityProvider.EmptyBytes;
		// Encryption uses the public handle of the selected entry.
		IntPtr keyHandle = new IntPtr((long)GetPublicKeyHandle(selectedKey));
		MechanismStruct mechanism;
		mechanism = default(MechanismStruct);
		IntPtr mechanismPtr = IntPtr.Zero;
		IntPtr buffer = IntPtr.Zero;
		try
		{
			mechanism = CreateMechanism(mechanismType, algorithmParameter);
			mechanismPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MechanismStruct)));
			Marshal.StructureToPtr(mechanism, mechanismPtr, fDeleteOld: false);
			int result = encryptInitFunc(sessionHandle, mechanismPtr, keyHandle);
			CheckResult(result, "C_EncryptInit");
			IntPtr length = IntPtr.Zero;
			// This is the same two-call pattern as Sign: a null output asks for the ciphertext
			// length, then the allocated buffer is filled.
			result = encryptFunc(sessionHandle, inputData, new IntPtr(inputData.Length), IntPtr.Zero, ref length);
			CheckResult(result, "C_Encrypt");
			buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(byte)) * (int)length);
			result = encryptFunc(sessionHandle, inputData, new IntPtr(inputData.Length), buffer, ref length);
			CheckResult(result, "C_Encrypt");
			outputData = new byte[(int)length];
			Marshal.Copy(buffer, outputData, 0, outputData.Length);
		}
		finally
		{
			if (mechanism.parameter != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(mechanism.parameter);
			}
			if (mechanismPtr != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(mechanismPtr);
			}
			if (buffer != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(buffer);
			}
		}
	}

	public void Decrypt()
	{
		EnsureDllPath();
		if (!loggedIn)
		{
			throw new PgpException(202, "Please login first.");
		}
		if (selectedKey < 0)
		{
			throw new PgpException(202, "No key is selected for the decrypt operation");
		}
		outputData = SecurityProvider.EmptyBytes;
		// Decryption uses the private handle of the selected entry, and an entry without one
		// throws here.
		IntPtr keyHandle = new IntPtr((long)GetPrivateKeyHandle(selectedKey));
		MechanismStruct mechanism;
		mechanism = default(MechanismStruct);
		IntPtr mechanismPtr = IntPtr.Zero;
		IntPtr buffer = IntPtr.Zero;
		try
		{
			mechanism = CreateMechanism(mechanismType, algorithmParameter);
			mechanismPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MechanismStruct)));
			Marshal.StructureToPtr(mechanism, mechanismPtr, fDeleteOld: false);
			int result = decryptInitFunc(sessionHandle, mechanismPtr, keyHandle);
			CheckResult(result, "C_DecryptInit");
			IntPtr length = IntPtr.Zero;
			// The first call only reports how many plaintext bytes to expect. The second call may
			// report fewer, and outputData uses that final count.
			result = decryptFunc(sessionHandle, inputData, new IntPtr(inputData.Length), IntPtr.Zero, ref length);
			CheckResult(result, "C_Decrypt");
			buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(byte)) * (int)length);
			result = decryptFunc(sessionHandle, inputData, new IntPtr(inputData.Length), buffer, ref length);
			CheckResult(result, "C_Decrypt");
			outputData = new byte[(int)length];
			Marshal.Copy(buffer, outputData, 0, outputData.Length);
		}
		finally
		{
			if (mechanism.parameter != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(mechanism.parameter);
			}
			if (mechanismPtr != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(mechanismPtr);
			}
			if (buffer != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(buffer);
			}
		}
	}

	/// <summary>
	/// Both inits receive the same mechanism; signing uses the private key handle and encryption
	/// the public key handle. The output of C_SignEncryptUpdate is the whole result, and no final
	/// call follows.
	/// </summary>
	public void SignAndEncrypt()
	{
		EnsureDllPath();
		if (!loggedIn)
		{
			throw new PgpException(202, "Please login first.");
		}
		if (selectedKey < 0)
		{
			throw new PgpException(202, "No key is selected for the sign and encrypt operation");
		}
		outputData = SecurityProvider.EmptyBytes;
		// Encryption uses this public handle, while the sign init below uses the private handle,
		// so the entry needs both halves.
		IntPtr keyHandle = new IntPtr((long)GetPublicKeyHandle(selectedKey));
		MechanismStruct mechanism;
		mechanism = default(MechanismStruct);
		IntPtr mechanismPtr = IntPtr.Zero;
		IntPtr buffer = IntPtr.Zero;
		try
		{
			mechanism = CreateMechanism(mechanismType, algorithmParameter);
			mechanismPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MechanismStruct)));
			Marshal.StructureToPtr(mechanism, mechanismPtr, fDeleteOld: false);
			// The same unmanaged mechanism pointer serves both inits, so signing and encryption
			// share one mechanism type and parameter.
			int result = signInitFunc(sessionHandle, mechanismPtr, new IntPtr((long)GetPrivateKeyHandle(selectedKey)));
			CheckResult(result, "C_SignInit");
			result = encryptInitFunc(sessionHandle, mechanismPtr, keyHandle);
			CheckResult(result, "C_EncryptInit");
			IntPtr length = IntPtr.Zero;
			// This is the length query of the two-call pattern. The filled buffer from the second
			// call becomes outputData.
			result = signEncryptUpdateFunc(sessionHandle, inputData, new IntPtr(inputData.Length), IntPtr.Zero, ref length);
			CheckResult(result, "C_SignEncryptUpdate");
			buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(byte)) * (int)length);
			result = signEncryptUpdateFunc(sessionHandle, inputData, new IntPtr(inputData.Length), buffer, ref length);
			CheckResult(result, "C_SignEncryptUpdate");
			outputData = new byte[(int)length];
			Marshal.Copy(buffer, outputData, 0, outputData.Length);
		}
		finally
		{
			if (mechanism.parameter != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(mechanism.parameter);
			}
			if (mechanismPtr != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(mechanismPtr);
			}
			if (buffer != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(buffer);
			}
		}
	}

	/// <summary>
	/// Decrypt and verify init share one mechanism; decryption uses the private key handle and
	/// verification the public key handle. The output comes from a single C_DecryptVerifyUpdate
	/// call.
	/// </summary>
	public void DecryptAndVerify()
	{
		EnsureDllPath();
		if (!loggedIn)
		{
			throw new PgpException(202, "Please login first.");
		}
		if (selectedKey < 0)
		{
			throw new PgpException(202, "No key is selected for the decrypt and verify operation");
		}
		outputData = SecurityProvider.EmptyBytes;
		// Decryption uses this private handle, and the verify init uses the public handle, so both
		// halves must be present.
		IntPtr keyHandle = new IntPtr((long)GetPrivateKeyHandle(selectedKey));
		MechanismStruct mechanism;
		mechanism = default(MechanismStruct);
		IntPtr mechanismPtr = IntPtr.Zero;
		IntPtr buffer = IntPtr.Zero;
		try
		{
			mechanism = CreateMechanism(mechanismType, algorithmParameter);
			mechanismPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MechanismStruct)));
			Marshal.StructureToPtr(mechanism, mechanismPtr, fDeleteOld: false);
			int result = decryptInitFunc(sessionHandle, mechanismPtr, keyHandle);
			CheckResult(result, "C_DecryptInit");
			// The verify init reuses the decrypt init's mechanism pointer.
			result = verifyInitFunc(sessionHandle, mechanismPtr, new IntPtr((long)GetPublicKeyHandle(selectedKey)));
			CheckResult(result, "C_VerifyInit");
			IntPtr length = IntPtr.Zero;
			result = decryptVerifyUpdateFunc(sessionHandle, inputData, new IntPtr(inputData.Length), IntPtr.Zero, ref length);
			CheckResult(result, "C_DecryptVerifyUpdate");
			buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(byte)) * (int)length);
			result = decryptVerifyUpdateFunc(sessionHandle, inputData, new IntPtr(inputData.Length), buffer, ref length);
			CheckResult(result, "C_DecryptVerifyUpdate");
			outputData = new byte[(int)length];
			Marshal.Copy(buffer, outputData, 0, outputData.Length);
		}
		finally
		{
			if (mechanism.parameter != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(mechanism.parameter);
			}
			if (mechanismPtr != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(mechanismPtr);
			}
			if (buffer != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(buffer);
			}
		}
	}

	public void GenerateKey()
	{
		EnsureDllPath();
		if (!loggedIn)
		{
			throw new PgpException(202, "Please login first.");
		}
		IntPtr keyHandle = IntPtr.Zero;
		MechanismStruct mechanism;
		mechanism = default(MechanismStruct);
		IntPtr mechanismPtr = IntPtr.Zero;
		IntPtr templatePtr = IntPtr.Zero;
		AttributeStruct[] template = null;
		try
		{
			mechanism = CreateMechanism(mechanismType, algorithmParameter);
			mechanismPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MechanismStruct)));
			Marshal.StructureToPtr(mechanism, mechanismPtr, fDeleteOld: false);
			// The template starts with class 4 (secret key), the token flag and the ID from keyId.
			// It continues with one-byte true values for this class's attribute constants, and the
			// array order is the order sent.
			AttributeStruct classAttribute = CreateAttribute(0, UlongBytes(4));
			AttributeStruct idAttribute = CreateAttribute(258, keyId);
			AttributeStruct tokenAttribute = CreateAttribute(1, new byte[1] { 1 });
			AttributeStruct decryptAttribute = CreateAttribute(AttrDecrypt, new byte[1] { 1 });
			AttributeStruct signAttribute = CreateAttribute(AttrSign, new byte[1] { 1 });
			AttributeStruct privateAttribute = CreateAttribute(AttrPrivate, new byte[1] { 1 });
			AttributeStruct tokenFlagAttribute = CreateAttribute(AttrToken, new byte[1] { 1 });
			AttributeStruct modifiableAttribute = CreateAttribute(AttrModifiable, new byte[1] { 1 });
			AttributeStruct encryptAttribute = CreateAttribute(AttrEncrypt, new byte[1] { 1 });
			AttributeStruct extractableAttribute = CreateAttribute(AttrExtractable, new byte[1] { 1 });
			// When keyLength is not positive, this attribute carries a null pointer and length 0.
			// Otherwise a keyLength of 32 becomes a pointer-sized CK_ULONG holding 32.
			AttributeStruct valueLengthAttribute = CreateAttribute(AttrValueLength, (keyLength > 0) ? UlongBytes(keyLength) : SecurityProvider.EmptyBytes);
			template = new AttributeStruct[11] { classAttribute, tokenAttribute, idAttribute, decryptAttribute, signAttribute, privateAttribute, tokenFlagAttribute, modifiableAttribute, encryptAttribute, extractableAttribute, valueLengthAttribute };
			// templatePtr holds copies of the structs only. The value buffers stay owned by
			// template and are released by FreeAttributes, while the array block itself goes
			// through FreeHGlobal.
			templatePtr = MarshalAttributes(template);
			int result = generateKeyFunc(sessionHandle, mechanismPtr, templatePtr, new IntPtr(template.Length), ref keyHandle);
			CheckResult(result, "C_GenerateKey");
		}
		finally
		{
			if (mechanism.parameter != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(mechanism.parameter);
			}
			if (mechanismPtr != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(mechanismPtr);
			}
			if (templatePtr != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(templatePtr);
			}
			if (template != null)
			{
				FreeAttributes(template);
			}
		}
	}

	public void GenerateKeyPair()
	{
		EnsureDllPath();
		if (!loggedIn)
		{
			throw new PgpException(202, "Please login first.");
		}
		MechanismStruct mechanism;
		mechanism = default(MechanismStruct);
		AttributeStruct[] privateTemplate = null;
		AttributeStruct[] publicTemplate = null;
		IntPtr privateKeyHandle = IntPtr.Zero;
		IntPtr publicKeyHandle = IntPtr.Zero;
		IntPtr privateTemplatePtr = IntPtr.Zero;
		IntPtr publicTemplatePtr = IntPtr.Zero;
		IntPtr mechanismPtr = IntPtr.Zero;
		try
		{
			mechanism = CreateMechanism(mechanismType, algorithmParameter);
			mechanismPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MechanismStruct)));
			Marshal.StructureToPtr(mechanism, mechanismPtr, fDeleteOld: false);
			// The public template has class 2, the token flag, the modulus-bits attribute (289)
			// from keyLength or 1024, and the same ID as the private template.
			publicTemplate = new AttributeStruct[7]
			{
				CreateAttribute(0, UlongBytes(2)),
				CreateAttribute(1, new byte[1] { 1 }),
				CreateAttribute(AttrPrivate, new byte[1] { 1 }),
				CreateAttribute(AttrSign, new byte[1] { 1 }),
				CreateAttribute(AttrModifiable, new byte[1] { 1 }),
				CreateAttribute(289, UlongBytes((keyLength > 0) ? keyLength : 1024)),
				CreateAttribute(258, keyId)
			};
			publicTemplatePtr = MarshalAttributes(publicTemplate);
			// The private template has class 3 and shares keyId as its ID, so FindKeyHandle can
			// pair the halves later.
			privateTemplate = new AttributeStruct[7]
			{
				CreateAttribute(0, UlongBytes(3)),
				CreateAttribute(1, new byte[1] { 1 }),
				CreateAttribute(AttrToken, new byte[1] { 1 }),
				CreateAttribute(AttrEncrypt, new byte[1] { 1 }),
				CreateAttribute(AttrDecrypt, new byte[1] { 1 }),
				CreateAttribute(AttrExtractable, new byte[1] { 1 }),
				CreateAttribute(258, keyId)
			};
			privateTemplatePtr = MarshalAttributes(privateTemplate);
			// The library writes both new handles by reference.
			int result = generateKeyPairFunc(sessionHandle, mechanismPtr, publicTemplatePtr, new IntPtr(publicTemplate.Length), privateTemplatePtr, new IntPtr(privateTemplate.Length), ref publicKeyHandle, ref privateKeyHandle);
			CheckResult(result, "C_GenerateKeyPair");
			// The entry is built from the public handle. CreateKeyEntry then finds the private
			// half by searching for keyId.
			keys.Add(CreateKeyEntry((ulong)(long)publicKeyHandle));
		}
		finally
		{
			if (mechanism.parameter != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(mechanism.parameter);
			}
			if (mechanismPtr != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(mechanismPtr);
			}
			if (privateTemplatePtr != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(privateTemplatePtr);
			}
			if (publicTemplatePtr != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(publicTemplatePtr);
			}
			if (publicTemplate != null)
			{
				FreeAttributes(publicTemplate);
			}
			if (privateTemplate != null)
			{
				FreeAttributes(privateTemplate);
			}
		}
	}

	public void WrapKey(int f)
	{
		EnsureDllPath();
		if (!loggedIn)
		{
			throw new PgpException(202, "Please login first.");
		}
		if (selectedKey < 0)
		{
			throw new PgpException(202, "No key is selected for the wrap key operation");
		}
		outputData = SecurityProvider.EmptyBytes;
		MechanismStruct mechanism;
		mechanism = default(MechanismStruct);
		IntPtr mechanismPtr = IntPtr.Zero;
		IntPtr buffer = IntPtr.Zero;
		// The wrapping key is the selected entry's private handle, or its public handle when that
		// is 0, and entry f is chosen the same way. Both are resolved before the try, so a bad
		// index throws before any unmanaged memory is taken.
		long hWrappingKey = (long)GetKeyHandle(selectedKey);
		long hKey = (long)GetKeyHandle(f);
		try
		{
			mechanism = CreateMechanism(mechanismType, algorithmParameter);
			mechanismPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MechanismStruct)));
			Marshal.StructureToPtr(mechanism, mechanismPtr, fDeleteOld: false);
			IntPtr pulWrappedKeyLen = IntPtr.Zero;
			// A null output first asks for the wrapped length. The second call fills a buffer of
			// that size, and the bytes become outputData.
			int result = wrapKeyFunc(sessionHandle, mechanismPtr, new IntPtr(hWrappingKey), new IntPtr(hKey), IntPtr.Zero, ref pulWrappedKeyLen);
			CheckResult(result, "C_WrapKey");
			buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(byte)) * (int)pulWrappedKeyLen);
			result = wrapKeyFunc(sessionHandle, mechanismPtr, new IntPtr(hWrappingKey), new IntPtr(hKey), buffer, ref pulWrappedKeyLen);
			CheckResult(result, "C_WrapKey");
			outputData = new byte[(int)pulWrappedKeyLen];
			Marshal.Copy(buffer, outputData, 0, outputData.Length);
		}
		finally
		{
			if (mechanism.parameter != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(mechanism.parameter);
			}
			if (mechanismPtr != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(mechanismPtr);
			}
			if (buffer != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(buffer);
			}
		}
	}

	public void UnwrapKey(int keyClass, int keyType)
	{
		EnsureDllPath();
		if (!loggedIn)
		{
			throw new PgpException(202, "Please login first.");
		}
		if (selectedKey < 0)
		{
			throw new PgpException(202, "No key is selected for the unwrap key operation");
		}
		MechanismStruct mechanism;
		mechanism = default(MechanismStruct);
		IntPtr mechanismPtr = IntPtr.Zero;
		IntPtr templatePtr = IntPtr.Zero;
		IntPtr wrappedKeyPtr = IntPtr.Zero;
		AttributeStruct[] templates = null;
		long hUnwrappingKey = (long)GetKeyHandle(selectedKey);
		try
		{
			mechanism = CreateMechanism(mechanismType, algorithmParameter);
			mechanismPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MechanismStruct)));
			Marshal.StructureToPtr(mechanism, mechanismPtr, fDeleteOld: false);
			// The wrapped bytes come from inputData and are copied into unmanaged memory for
			// C_UnwrapKey.
			wrappedKeyPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(byte)) * inputData.Length);
			Marshal.Copy(inputData, 0, wrappedKeyPtr, inputData.Length);
			// The template gives the new key's class and key type from the arguments, each as a
			// pointer-sized CK_ULONG.
			templates = new AttributeStruct[2]
			{
				CreateAttribute(0, UlongBytes(keyClass)),
				CreateAttribute(256, UlongBytes(keyType))
			};
			templatePtr = MarshalAttributes(templates);
			IntPtr phKey = IntPtr.Zero;
			int result = unwrapKeyFunc(sessionHandle, mechanismPtr, new IntPtr(hUnwrappingKey), wrappedKeyPtr, new IntPtr(inputData.Length), templatePtr, new IntPtr(templates.Length), ref phKey);
			CheckResult(result, "C_UnwrapKey");
			// The new handle becomes an entry through CreateKeyEntry, and keys.Count - 1 is its
			// index afterward.
			keys.Add(CreateKeyEntry((ulong)(long)phKey));
		}
		finally
		{
			if (mechanism.parameter != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(mechanism.parameter);
			}
			if (mechanismPtr != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(mechanismPtr);
			}
			if (templatePtr != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(templatePtr);
			}
			if (wrappedKeyPtr != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(wrappedKeyPtr);
			}
			if (templates != null)
			{
				FreeAttributes(templates);
			}
		}
	}

	public void DeleteKey(int f)
	{
		// The index must fall within keys. The public handle is destroyed first, then the private
		// one, and each only when non-zero.
		if (f < 0 || f >= keys.Count)
		{
			throw new PgpException(202, "Invalid key index");
		}
		CertificateManager2 certificate = (CertificateManager2)keys.Get(f);
		ulong value = (ulong)DictionaryHelper.Get(certificate.GetAttributes(), "PKCS11_PUBLIC_KEY_HANDLE");
		if (value > 0)
		{
			DestroyObject((long)value);
		}
		value = (ulong)DictionaryHelper.Get(certificate.GetAttributes(), "PKCS11_PRIVATE_KEY_HANDLE");
		if (value > 0)
		{
			DestroyObject((long)value);
		}
	}

	public void DeleteCertificate(int f)
	{
		if (f < 0 || f >= keys.Count)
		{
			throw new PgpException(202, "Invalid certificate index");
		}
		// Only the entry's public handle is destroyed, and a handle of 0 is skipped.
		ulong value = (ulong)DictionaryHelper.Get(((CertificateManager2)keys.Get(f)).GetAttributes(), "PKCS11_PUBLIC_KEY_HANDLE");
		if (value > 0)
		{
			DestroyObject((long)value);
		}
	}

	private void DestroyObject(long f)
	{
		// Destruction needs a loaded library and an active login, because it runs in
		// sessionHandle.
		EnsureDllPath();
		if (!loggedIn)
		{
			throw new PgpException(202, "Please login first.");
		}
		int result = destroyObjectFunc(sessionHandle, new IntPtr(f));
		CheckResult(result, "C_DesktopObject");
	}

	public void OnCertificateFound(int f, string description, string manufacturerId, bool hasToken, string tokenLabel, string tokenModel, string tokenSerial)
	{
		// Slot details go to the callback when there is one, and otherwise nothing happens.
		callback?.Write(f, description, manufacturerId, hasToken, tokenLabel, tokenModel, tokenSerial);
	}

	public void OnSlotChanged(int f, int state)
	{
		// MonitorSlots sends state 0 when the event slot still holds a token and 1 when it does
		// not.
		callback?.WriteCodes(f, state);
	}

	public override void WriteTokenCode(int code, string text)
	{
		// Overrides the base hook, so codes raised by ExpectSession also reach the callback.
		callback?.Write(code, text);
	}

	public void NotifyKeyFound(byte[] id, string label, byte[] value, string keyKind, int keyType, int index)
	{
		callback?.Write(id, label, value, keyKind, keyType, index);
	}

	private TokenInfoStruct GetTokenInfo(int f)
	{
		TokenInfoStruct result;
		result = default(TokenInfoStruct);
		IntPtr tokenInfoPtr = IntPtr.Zero;
		try
		{
			// The buffer is sized for TokenInfoStruct and freed in the finally. When
			// C_GetTokenInfo fails, CheckResult throws before the struct is read.
			tokenInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TokenInfoStruct)));
			int status = getTokenInfoFunc(new IntPtr(f), tokenInfoPtr);
			CheckResult(status, "C_GetTokenInfo");
			result = (TokenInfoStruct)Marshal.PtrToStructure(tokenInfoPtr, typeof(TokenInfoStruct));
		}
		finally
		{
			if (tokenInfoPtr != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(tokenInfoPtr);
			}
		}
		return result;
	}

	public override void DisposeManaged(bool f)
	{
		// Only disposal with f true runs the full teardown, while f false does nothing here.
		if (f)
		{
			IsLegacyPlatformSecurity();
		}
	}

	private void MonitorSlots()
	{
		// The wait call writes the id of the slot where the event happened.
		nint slot = 0;
		while (!stopMonitor)
		{
			// Flags 1 is CKF_DONT_BLOCK, so the wait returns at once. Code 8, CKR_NO_EVENT in
			// CheckResult's table, leads to a 200 ms sleep, so an idle monitor polls about five
			// times a second.
			int result = waitForSlotEventFunc(new IntPtr(1L), ref slot, IntPtr.Zero);
			if (result == 8)
			{
				Thread.Sleep(200);
				continue;
			}
			// Any other error is retried at once, without a sleep.
			if (result != 0)
			{
				continue;
			}
			IntPtr count = IntPtr.Zero;
			// After an event, the slot list is read with the same two calls as GetActiveThread:
			// first a count of all slots, then only the slots with a token present.
			getSlotListFunc(false, null, ref count);
			// When the library reports no slots at all, no notification is sent.
			if (!(count == IntPtr.Zero))
			{
				nint[] slotList = new nint[(int)count];
				getSlotListFunc(true, slotList, ref count);
				bool present = false;
				for (int i = 0; i < (int)count; i++)
				{
					if (slotList[i] == slot)
					{
						present = true;
						break;
					}
				}
				// For example, when a token is pulled from slot 2, the present list lacks 2, so
				// OnSlotChanged(2, 1) runs. Reinserting it later sends state 0.
				OnSlotChanged((int)slot, present ? 0 : 1);
			}
		}
	}

	private void InitializeLibrary()
	{
		// Every reload starts from a full teardown, so the old library is finalized and freed
		// before the new one loads.
		IsLegacyPlatformSecurity();
		// An empty path loads nothing and raises no error. Later calls then fail in EnsureDllPath.
		if (StringHelper.IsEmpty(dllPath))
		{
			return;
		}
		try
		{
			libraryHandle = ApplyConfig(dllPath);
			if (libraryHandle == IntPtr.Zero)
			{
				throw new PgpException(0, "Failed to load library.");
			}
			// Each export is looked up by its PKCS#11 name, and the first one missing aborts the
			// load with code 202.
			IntPtr function = GetProcAddress(libraryHandle, "C_Initialize");
			if (function == IntPtr.Zero)
			{
				throw new PgpException(202, "Invalid library: Cannot load C_Initialize function.");
			}
			initializeFunc = (InitializeFunc)Marshal.GetDelegateForFunctionPointer(function, typeof(InitializeFunc));
			function = GetProcAddress(libraryHandle, "C_Finalize");
			if (function == IntPtr.Zero)
			{
				throw new PgpException(202, "Invalid library: Cannot load C_Finalize function.");
			}
			finalizeFunc = (FinalizeFunc)Marshal.GetDelegateForFunctionPointer(function, typeof(FinalizeFunc));
			function = GetProcAddress(libraryHandle, "C_GetSlotList");
			if (function == IntPtr.Zero)
			{
				throw new PgpException(202, "Invalid library: Cannot load C_GetSlotList function.");
			}
			getSlotListFunc = (GetSlotListFunc)Marshal.GetDelegateForFunctionPointer(function, typeof(GetSlotListFunc));
			function = GetProcAddress(libraryHandle, "C_GetSlotInfo");
			if (function == IntPtr.Zero)
			{
				throw new PgpException(202, "Invalid library: Cannot load C_GetSlotInfo function.");
			}
			getSlotInfoFunc = (GetSlotInfoFunc)Marshal.GetDelegateForFunctionPointer(function, typeof(GetSlotInfoFunc));
			function = GetProcAddress(libraryHandle, "C_OpenSession");
			if (function == IntPtr.Zero)
			{
				throw new PgpException(202, "Invalid library: Cannot load C_OpenSession function.");
			}
			openSessionFunc = (OpenSessionFunc)Marshal.GetDelegateForFunctionPointer(function, typeof(OpenSessionFunc));
			function = GetProcAddress(libraryHandle, "C_CloseSession");
			if (function == IntPtr.Zero)
			{
				throw new PgpException(202, "Invalid library: Cannot load C_CloseSession function.");
			}
			closeSessionFunc = (CloseSessionFunc)Marshal.GetDelegateForFunctionPointer(function, typeof(CloseSessionFunc));
			function = GetProcAddress(libraryHandle, "C_Login");
			if (function == IntPtr.Zero)
			{
				throw new PgpException(202, "Invalid library: Cannot load C_Login function.");
			}
			loginFunc = (LoginFunc)Marshal.GetDelegateForFunctionPointer(function, typeof(LoginFunc));
			function = GetProcAddress(libraryHandle, "C_Logout");
			if (function == IntPtr.Zero)
			{
				throw new PgpException(202, "Invalid library: Cannot load C_Logout function.");
			}
			logoutFunc = (LogoutFunc)Marshal.GetDelegateForFunctionPointer(function, typeof(LogoutFunc));
			function = GetProcAddress(libraryHandle, "C_FindObjectsInit");
			if (function == IntPtr.Zero)
			{
				throw new PgpException(202, "Invalid library: Cannot load C_FindObjectsInit function.");
			}
			findObjectsInitFunc = (FindObjectsInitFunc)Marshal.GetDelegateForFunctionPointer(function, typeof(FindObjectsInitFunc));
			function = GetProcAddress(libraryHandle, "C_FindObjects");
			if (function == IntPtr.Zero)
			{
				throw new PgpException(202, "Invalid library: Cannot load C_FindObjects function.");
			}
			findObjectsFunc = (FindObjectsFunc)Marshal.GetDelegateForFunctionPointer(function, typeof(FindObjectsFunc));
			function = GetProcAddress(libraryHandle, "C_FindObjectsFinal");
			if (function == IntPtr.Zero)
			{
				throw new PgpException(202, "Invalid library: Cannot load C_FindObjectsFinal function.");
			}
			findObjectsFinalFunc = (FindObjectsFinalFunc)Marshal.GetDelegateForFunctionPointer(function, typeof(FindObjectsFinalFunc));
			function = GetProcAddress(libraryHandle, "C_GetAttributeValue");
			if (function == IntPtr.Zero)
			{
				throw new PgpException(202, "Invalid library: Cannot load C_GetAttributeValue function.");
			}
			getAttributeValueFunc = (GetAttributeValueFunc)Marshal.GetDelegateForFunctionPointer(function, typeof(GetAttributeValueFunc));
			function = GetProcAddress(libraryHandle, "C_GetTokenInfo");
			if (function == IntPtr.Zero)
			{
				throw new PgpException(202, "Invalid library: Cannot load C_GetTokenInfo function.");
			}
			getTokenInfoFunc = (GetTokenInfoFunc)Marshal.GetDelegateForFunctionPointer(function, typeof(GetTokenInfoFunc));
			function = GetProcAddress(libraryHandle, "C_SignInit");
			if (function == IntPtr.Zero)
			{
				throw new PgpException(202, "Invalid library: Cannot load C_SignInit function.");
			}
			signInitFunc = (SignInitFunc)Marshal.GetDelegateForFunctionPointer(function, typeof(SignInitFunc));
			function = GetProcAddress(libraryHandle, "C_Sign");
			if (function == IntPtr.Zero)
			{
				throw new PgpException(202, "Invalid library: Cannot load C_Sign function.");
			}
			signFunc = (SignFunc)Marshal.GetDelegateForFunctionPointer(function, typeof(SignFunc));
			function = GetProcAddress(libraryHandle, "C_VerifyInit");
			if (function == IntPtr.Zero)
			{
				throw new PgpException(202, "Invalid library: Cannot load C_VerifyInit function.");
			}
			verifyInitFunc = (VerifyInitFunc)Marshal.GetDelegateForFunctionPointer(function, typeof(VerifyInitFunc));
			function = GetProcAddress(libraryHandle, "C_Verify");
			if (function == IntPtr.Zero)
			{
				throw new PgpException(202, "Invalid library: Cannot load C_Verify function.");
			}
			verifyFunc = (VerifyFunc)Marshal.GetDelegateForFunctionPointer(function, typeof(VerifyFunc));
			function = GetProcAddress(libraryHandle, "C_EncryptInit");
			if (function == IntPtr.Zero)
			{
				throw new PgpException(202, "Invalid library: Cannot load C_EncryptInit function.");
			}
			encryptInitFunc = (EncryptInitFunc)Marshal.GetDelegateForFunctionPointer(function, typeof(EncryptInitFunc));
			function = GetProcAddress(libraryHandle, "C_Encrypt");
			if (function == IntPtr.Zero)
			{
				throw new PgpException(202, "Invalid library: Cannot load C_Encrypt function.");
			}
			encryptFunc = (EncryptFunc)Marshal.GetDelegateForFunctionPointer(function, typeof(EncryptFunc));
			function = GetProcAddress(libraryHandle, "C_DecryptInit");
			if (function == IntPtr.Zero)
			{
				throw new PgpException(202, "Invalid library: Cannot load C_DecryptInit function.");
			}
			decryptInitFunc = (DecryptInitFunc)Marshal.GetDelegateForFunctionPointer(function, typeof(DecryptInitFunc));
			function = GetProcAddress(libraryHandle, "C_Decrypt");
			if (function == IntPtr.Zero)
			{
				throw new PgpException(202, "Invalid library: Cannot load C_Decrypt function.");
			}
			decryptFunc = (DecryptFunc)Marshal.GetDelegateForFunctionPointer(function, typeof(DecryptFunc));
			function = GetProcAddress(libraryHandle, "C_SignEncryptUpdate");
			if (function == IntPtr.Zero)
			{
				throw new PgpException(202, "Invalid library: Cannot load C_SignEncryptUpdate function.");
			}
			signEncryptUpdateFunc = (SignEncryptUpdateFunc)Marshal.GetDelegateForFunctionPointer(function, typeof(SignEncryptUpdateFunc));
			function = GetProcAddress(libraryHandle, "C_DecryptVerifyUpdate");
			if (function == IntPtr.Zero)
			{
				throw new PgpException(202, "Invalid library: Cannot load C_DecryptVerifyUpdate function.");
			}
			decryptVerifyUpdateFunc = (DecryptVerifyUpdateFunc)Marshal.GetDelegateForFunctionPointer(function, typeof(DecryptVerifyUpdateFunc));
			function = GetProcAddress(libraryHandle, "C_GenerateKey");
			if (function == IntPtr.Zero)
			{
				throw new PgpException(202, "Invalid library: Cannot load C_GenerateKey function.");
			}
			generateKeyFunc = (GenerateKeyFunc)Marshal.GetDelegateForFunctionPointer(function, typeof(GenerateKeyFunc));
			function = GetProcAddress(libraryHandle, "C_GenerateKeyPair");
			if (function == IntPtr.Zero)
			{
				throw new PgpException(202, "Invalid library: Cannot load C_GenerateKeyPair function.");
			}
			generateKeyPairFunc = (GenerateKeyPairFunc)Marshal.GetDelegateForFunctionPointer(function, typeof(GenerateKeyPairFunc));
			function = GetProcAddress(libraryHandle, "C_WrapKey");
			if (function == IntPtr.Zero)
			{
				throw new PgpException(202, "Invalid library: Cannot load C_WrapKey function.");
			}
			wrapKeyFunc = (WrapKeyFunc)Marshal.GetDelegateForFunctionPointer(function, typeof(WrapKeyFunc));
			function = GetProcAddress(libraryHandle, "C_UnwrapKey");
			if (function == IntPtr.Zero)
			{
				throw new PgpException(202, "Invalid library: Cannot load C_UnwrapKey function.");
			}
			unwrapKeyFunc = (UnwrapKeyFunc)Marshal.GetDelegateForFunctionPointer(function, typeof(UnwrapKeyFunc));
			function = GetProcAddress(libraryHandle, "C_DestroyObject");
			if (function == IntPtr.Zero)
			{
				throw new PgpException(202, "Invalid library: Cannot load C_DestroyObject function.");
			}
			destroyObjectFunc = (DestroyObjectFunc)Marshal.GetDelegateForFunctionPointer(function, typeof(DestroyObjectFunc));
			function = GetProcAddress(libraryHandle, "C_WaitForSlotEvent");
			if (function == IntPtr.Zero)
			{
				throw new PgpException(202, "Invalid library: Cannot load C_WaitForSlotEvent function.");
			}
			waitForSlotEventFunc = (WaitForSlotEventFunc)Marshal.GetDelegateForFunctionPointer(function, typeof(WaitForSlotEventFunc));
			// C_Initialize runs with null arguments. Code 401, CKR_CRYPTOKI_ALREADY_INITIALIZED in
			// CheckResult's table, also counts as success, since the library may already be
			// initialized in this process.
			int result = initializeFunc(IntPtr.Zero);
			switch (result)
			{
			case 0:
			case 401:
				break;
			default:
				throw new PgpException(ErrorGeneral, "Failed to initialize the PKCS#11 library, ErrroCode: " + result);
			}
		}
		catch (Exception ex)
		{
			// On any failure dllPath is cleared so EnsureDllPath rejects later calls, the library
			// is freed, and the cause is wrapped in a PgpException.
			dllPath = "";
			if (libraryHandle != IntPtr.Zero)
			{
				FreeLibrary(libraryHandle);
				libraryHandle = IntPtr.Zero;
			}
			throw new PgpException(ex);
		}
	}

	private void EnsureDllPath()
	{
		// This guard runs first in every method that uses a session or delegate. An empty path
		// means no library is loaded.
		if (StringHelper.IsEmpty(dllPath))
		{
			throw new PgpException(202, "Please set DllPath first.");
		}
	}

	private void CheckResult(int f, string n)
	{
		// The message prefix carries the calling function's name. Code 0 returns, and every other
		// code throws ErrorGeneral. For example, f = 160 from C_Login gives "Failed to call
		// function C_Login: CKR_PIN_INCORRECT(0x000000A0)".
		string message = "Failed to call function " + n + ": ";
		switch (f)
		{
		case 0:
			return;
		case 1:
			message += "CKR_CANCEL(0x00000001)";
			break;
		case 2:
			message += "CKR_HOST_MEMORY(0x00000002)";
			break;
		case 3:
			message += "CKR_SLOT_ID_INVALID(0x00000003)";
			break;
		case 5:
			message += "CKR_GENERAL_ERROR(0x00000005)";
			break;
		case 6:
			message += "CKR_FUNCTION_FAILED(0x00000006)";
			break;
		case 7:
			message += "CKR_ARGUMENTS_BAD(0x00000007)";
			break;
		case 8:
			message += "CKR_NO_EVENT(0x00000008)";
			break;
		case 9:
			message += "CKR_NEED_TO_CREATE_THREADS(0x00000009)";
			break;
		case 10:
			message += "CKR_CANT_LOCK(0x0000000A)";
			break;
		case 16:
			message += "CKR_ATTRIBUTE_READ_ONLY(0x00000010)";
			break;
		case 17:
			message += "CKR_ATTRIBUTE_SENSITIVE(0x00000011)";
			break;
		case 18:
			message += "CKR_ATTRIBUTE_TYPE_INVALID(0x00000012)";
			break;
		case 19:
			message += "CKR_ATTRIBUTE_VALUE_INVALID(0x00000013)";
			break;
		case 32:
			message += "CKR_DATA_INVALID(0x00000020)";
			break;
		case 33:
			message += "CKR_DATA_LEN_RANGE(0x00000021)";
			break;
		case 48:
			message += "CKR_DEVICE_ERROR(0x00000030)";
			break;
		case 49:
			message += "CKR_DEVICE_MEMORY(0x00000031)";
			break;
		case 50:
			message += "CKR_DEVICE_REMOVED(0x00000032)";
			break;
		case 64:
			message += "CKR_ENCRYPTED_DATA_INVALID(0x00000040)";
			break;
		case 65:
			message += "CKR_ENCRYPTED_DATA_LEN_RANGE(0x00000041)";
			break;
		case 80:
			message += "CKR_FUNCTION_CANCELED(0x00000050)";
			break;
		case 81:
			message += "CKR_FUNCTION_NOT_PARALLEL(0x00000051)";
			break;
		case 84:
			message += "CKR_FUNCTION_NOT_SUPPORTED(0x00000054)";
			break;
		case 96:
			message += "CKR_KEY_HANDLE_INVALID(0x00000060)";
			break;
		case 98:
			message += "CKR_KEY_SIZE_RANGE(0x00000062)";
			break;
		case 99:
			message += "CKR_KEY_TYPE_INCONSISTENT(0x00000063)";
			break;
		case 100:
			message += "CKR_KEY_NOT_NEEDED(0x00000064)";
			break;
		case 101:
			message += "CKR_KEY_CHANGED(0x00000065)";
			break;
		case 102:
			message += "CKR_KEY_NEEDED(0x00000066)";
			break;
		case 103:
			message += "CKR_KEY_INDIGESTIBLE(0x00000067)";
			break;
		case 104:
			message += "CKR_KEY_FUNCTION_NOT_PERMITTED(0x00000068)";
			break;
		case 105:
			message += "CKR_KEY_NOT_WRAPPABLE(0x00000069)";
			break;
		case 106:
			message += "CKR_KEY_UNEXTRACTABLE(0x0000006A)";
			break;
		case 112:
			message += "CKR_MECHANISM_INVALID(0x00000070)";
			break;
		case 113:
			message += "CKR_MECHANISM_PARAM_INVALID(0x00000071)";
			break;
		case 130:
			message += "CKR_OBJECT_HANDLE_INVALID(0x00000082)";
			break;
		case 144:
			message += "CKR_OPERATION_ACTIVE(0x00000090)";
			break;
		case 145:
			message += "CKR_OPERATION_NOT_INITIALIZED(0x00000091)";
			break;
		case 160:
			message += "CKR_PIN_INCORRECT(0x000000A0)";
			break;
		case 161:
			message += "CKR_PIN_INVALID(0x000000A1)";
			break;
		case 162:
			message += "CKR_PIN_LEN_RANGE(0x000000A2)";
			break;
		case 163:
			message += "CKR_PIN_EXPIRED(0x000000A3)";
			break;
		case 164:
			message += "CKR_PIN_LOCKED(0x000000A4)";
			break;
		case 176:
			message += "CKR_SESSION_CLOSED(0x000000B0)";
			break;
		case 177:
			message += "CKR_SESSION_COUNT(0x000000B1)";
			break;
		case 179:
			message += "CKR_SESSION_HANDLE_INVALID(0x000000B3)";
			break;
		case 180:
			message += "CKR_SESSION_PARALLEL_NOT_SUPPORTED(0x000000B4)";
			break;
		case 181:
			message += "CKR_SESSION_READ_ONLY(0x000000B5)";
			break;
		case 182:
			message += "CKR_SESSION_EXISTS(0x000000B6)";
			break;
		case 183:
			message += "CKR_SESSION_READ_ONLY_EXISTS(0x000000B7)";
			break;
		case 184:
			message += "CKR_SESSION_READ_WRITE_SO_EXISTS(0x000000B8)";
			break;
		case 192:
			message += "CKR_SIGNATURE_INVALID(0x000000C0)";
			break;
		case 193:
			message += "CKR_SIGNATURE_LEN_RANGE(0x000000C1)";
			break;
		case 208:
			message += "CKR_TEMPLATE_INCOMPLETE(0x000000D0)";
			break;
		case 209:
			message += "CKR_TEMPLATE_INCONSISTENT(0x000000D1)";
			break;
		case 224:
			message += "CKR_TOKEN_NOT_PRESENT(0x000000E0)";
			break;
		case 225:
			message += "CKR_TOKEN_NOT_RECOGNIZED(0x000000E1)";
			break;
		case 226:
			message += "CKR_TOKEN_WRITE_PROTECTED(0x000000E2)";
			break;
		case 240:
			message += "CKR_UNWRAPPING_KEY_HANDLE_INVALID(0x000000F0)";
			break;
		case 241:
			message += "CKR_UNWRAPPING_KEY_SIZE_RANGE(0x000000F1)";
			break;
		case 242:
			message += "CKR_UNWRAPPING_KEY_TYPE_INCONSISTENT(0x000000F2)";
			break;
		case 256:
			message += "CKR_USER_ALREADY_LOGGED_IN(0x00000100)";
			break;
		case 257:
			message += "CKR_USER_NOT_LOGGED_IN(0x00000101)";
			break;
		case 258:
			message += "CKR_USER_PIN_NOT_INITIALIZED(0x00000102)";
			break;
		case 259:
			message += "CKR_USER_TYPE_INVALID(0x00000103)";
			break;
		case 260:
			message += "CKR_USER_ANOTHER_ALREADY_LOGGED_IN(0x00000104)";
			break;
		case 261:
			message += "CKR_USER_TOO_MANY_TYPES(0x00000105)";
			break;
		case 272:
			message += "CKR_WRAPPED_KEY_INVALID(0x00000110)";
			break;
		case 274:
			message += "CKR_WRAPPED_KEY_LEN_RANGE(0x00000112)";
			break;
		case 275:
			message += "CKR_WRAPPING_KEY_HANDLE_INVALID(0x00000113)";
			break;
		case 276:
			message += "CKR_WRAPPING_KEY_SIZE_RANGE(0x00000114)";
			break;
		case 277:
			message += "CKR_WRAPPING_KEY_TYPE_INCONSISTENT(0x00000115)";
			break;
		case 288:
			message += "CKR_RANDOM_SEED_NOT_SUPPORTED(0x00000120)";
			break;
		case 289:
			message += "CKR_RANDOM_NO_RNG(0x00000121)";
			break;
		case 304:
			message += "CKR_DOMAIN_PARAMS_INVALID(0x00000130)";
			break;
		case 336:
			message += "CKR_BUFFER_TOO_SMALL(0x00000150)";
			break;
		case 352:
			message += "CKR_SAVED_STATE_INVALID(0x00000160)";
			break;
		case 368:
			message += "CKR_INFORMATION_SENSITIVE(0x00000170)";
			break;
		case 384:
			message += "CKR_STATE_UNSAVEABLE(0x00000180)";
			break;
		case 400:
			message += "CKR_CRYPTOKI_NOT_INITIALIZED(0x00000190)";
			break;
		case 401:
			message += "CKR_CRYPTOKI_ALREADY_INITIALIZED(0x00000191)";
			break;
		case 416:
			message += "CKR_MUTEX_BAD(0x000001A0)";
			break;
		case 417:
			message += "CKR_MUTEX_NOT_LOCKED(0x000001A1)";
			break;
		case 432:
			message += "CKR_NEW_PIN_MODE(0x000001B0)";
			break;
		case 433:
			message += "CKR_NEXT_OTP(0x000001B1)";
			break;
		case 512:
			message += "CKR_FUNCTION_REJECTED(0x00000200)";
			break;
		default:
			// Codes not in the table are printed as eight hex digits. For example, 513 becomes
			// "CKR_VENDOR_DEFINED(0x00000201)".
			message = message + "CKR_VENDOR_DEFINED(0x" + f.ToString("X8") + ")";
			break;
		}
		throw new PgpException(ErrorGeneral, message);
	}

	private void ResetSession()
	{
		// Clears the per-session fields only. The library handle, the session handle and the
		// delegates are left as they are.
		userPin = "";
		loggedIn = false;
		selectedKey = -1;
		slotId = InvalidSlotId;
		mechanismType = 1;
		keyId = SecurityProvider.EmptyBytes;
		keyLength = -1;
		algorithmParameter = SecurityProvider.EmptyBytes;
		inputData = SecurityProvider.EmptyBytes;
		outputData = SecurityProvider.EmptyBytes;
		keys.Clear();
	}

	/// <summary>A CK_ULONG attribute value (class, key type, length), as wide as a pointer.</summary>
	private static byte[] UlongBytes(int f)
	{
		// For example, 4 becomes eight bytes 04 00 00 00 00 00 00 00 in a 64-bit little-endian
		// process, and four bytes in a 32-bit one.
		return (IntPtr.Size == 8) ? BitConverter.GetBytes((long)f) : BitConverter.GetBytes(f);
	}

	private AttributeStruct CreateAttribute(int f, byte[] n)
	{
		AttributeStruct result;
		result = default(AttributeStruct);
		result.attributeType = f;
		// A null or empty value gives a zero pointer and length 0, which GetAttributeValues uses
		// to ask for lengths. Otherwise the bytes are copied into a new unmanaged buffer that the
		// caller must release with FreeAttributes.
		if (n != null && n.Length != 0)
		{
			result.attributeValueLength = n.Length;
			result.attributeValue = Marshal.AllocHGlobal(n.Length);
			Marshal.Copy(n, 0, result.attributeValue, n.Length);
		}
		else
		{
			result.attributeValueLength = 0;
			result.attributeValue = IntPtr.Zero;
		}
		return result;
	}

	private IntPtr MarshalAttributes(AttributeStruct[] f)
	{
		// The caller owns the returned block and frees it with FreeHGlobal. The value buffers are
		// not copied, only their pointers.
		IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AttributeStruct)) * f.Length);
		long address = buffer.ToInt64();
		for (int i = 0; i < f.Length; i++)
		{
			// Element i starts at base + i × size. On a 64-bit process the size is 8 + 8 + 8 = 24
			// bytes, so element 2 starts at base + 48.
			IntPtr ptr = new IntPtr(address + i * Marshal.SizeOf(typeof(AttributeStruct)));
			Marshal.StructureToPtr(f[i], ptr, fDeleteOld: false);
		}
		return buffer;
	}

	private void FreeAttributes(AttributeStruct[] f)
	{
		for (int i = 0; i < f.Length; i++)
		{
			// Zeroing each pointer in the array means a second call on the same array skips
			// buffers already freed.
			if (f[i].attributeValue != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(f[i].attributeValue);
			}
			f[i].attributeValue = IntPtr.Zero;
		}
	}

	private AttributeStruct[] ReadAttributes(IntPtr pBuffer, int count)
	{
		// Reads the structs back after a native call, to pick up the lengths and pointers the
		// library wrote into them.
		AttributeStruct[] attributes = new AttributeStruct[count];
		long address = pBuffer.ToInt64();
		for (int i = 0; i < count; i++)
		{
			IntPtr ptr = new IntPtr(address + i * Marshal.SizeOf(typeof(AttributeStruct)));
			attributes[i] = (AttributeStruct)Marshal.PtrToStructure(ptr, typeof(AttributeStruct));
		}
		return attributes;
	}

	private AttributeStruct[] GetAttributeValues(ulong f, int[] attributeTypes)
	{
		IntPtr templatePtr = IntPtr.Zero;
		AttributeStruct[] template = null;
		try
		{
			// The first pass sends every attribute with a null value pointer, so the library
			// writes only each attribute's required length.
			template = new AttributeStruct[attributeTypes.Length];
			for (int i = 0; i < template.Length; i++)
			{
				template[i] = CreateAttribute(attributeTypes[i], null);
			}
			IntPtr objectHandle = new IntPtr((long)f);
			IntPtr count = new IntPtr(template.Length);
			templatePtr = MarshalAttributes(template);
			int result = getAttributeValueFunc(sessionHandle, objectHandle, templatePtr, count);
			CheckResult(result, "C_GetAttributeValue");
			AttributeStruct[] sizes = ReadAttributes(templatePtr, template.Length);
			for (int j = 0; j < template.Length; j++)
			{
				template[j].attributeValueLength = sizes[j].attributeValueLength;
				// Each buffer is sized exactly to the reported length. For example, a 20-byte ID
				// gets a 20-byte buffer.
				template[j].attributeValue = Marshal.AllocHGlobal(template[j].attributeValueLength);
			}
			// The old marshaled array is freed and rebuilt because the structs now carry the new
			// buffer pointers, which the second call fills.
			Marshal.FreeHGlobal(templatePtr);
			templatePtr = IntPtr.Zero;
			templatePtr = MarshalAttributes(template);
			result = getAttributeValueFunc(sessionHandle, objectHandle, templatePtr, count);
			CheckResult(result, "C_GetAttributeValue");
			// The returned array points at the buffers allocated above, so the caller must call
			// FreeAttributes on the result once.
			return ReadAttributes(templatePtr, template.Length);
		}
		finally
		{
			if (templatePtr != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(templatePtr);
				templatePtr = IntPtr.Zero;
			}
		}
	}

	private MechanismStruct CreateMechanism(int f, byte[] n)
	{
		MechanismStruct result;
		result = default(MechanismStruct);
		// The mechanism type is widened to pointer size. Callers free parameter in their finally
		// blocks.
		result.mechanismType = new IntPtr(f);
		if (n != null && n.Length != 0)
		{
			result.parameter = Marshal.AllocHGlobal(n.Length);
			Marshal.Copy(n, 0, result.parameter, n.Length);
			result.parameterLength = new IntPtr(n.Length);
		}
		else
		{
			result.parameter = IntPtr.Zero;
			result.parameterLength = IntPtr.Zero;
		}
		return result;
	}

	private ulong[] FindObjects(AttributeStruct[] f)
	{
		List<ulong> list = new List<ulong>();
		int result = 0;
		IntPtr templatePtr = IntPtr.Zero;
		try
		{
			// The marshaled template is freed right after C_FindObjectsInit, while its value
			// buffers remain the caller's to free.
			templatePtr = MarshalAttributes(f);
			result = findObjectsInitFunc(sessionHandle, templatePtr, new IntPtr(f.Length));
			CheckResult(result, "C_FindObjectsInit");
		}
		finally
		{
			if (templatePtr != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(templatePtr);
				templatePtr = IntPtr.Zero;
			}
		}
		// Handles are fetched one per call, and the loop stops at the first non-zero code or when
		// fewer than one is returned. For example, three matches take four calls, with the last
		// returning found = 0.
		IntPtr[] objects = new IntPtr[1] { IntPtr.Zero };
		IntPtr found = IntPtr.Zero;
		IntPtr maxCount = new IntPtr(1L);
		while (true)
		{
			result = findObjectsFunc(sessionHandle, objects, maxCount, ref found);
			if (result != 0 || (long)found != 1)
			{
				break;
			}
			list.Add((ulong)(long)objects[0]);
		}
		// C_FindObjectsFinal runs after every successful init, even when the loop ended on an
		// error, so the search is closed before the next FindObjects.
		result = findObjectsFinalFunc(sessionHandle);
		CheckResult(result, "C_FindObjectsFinal");
		return list.ToArray();
	}

	private string GetCertificatePem(byte[] f)
	{
		string text = "";
		AttributeStruct[] template = null;
		try
		{
			// The search looks for class 1 (certificate) token objects with the given ID. The
			// first match's CKA_VALUE (17) holds the DER bytes that are PEM-encoded under the
			// CERTIFICATE label.
			AttributeStruct classAttribute = CreateAttribute(0, UlongBytes(1));
			AttributeStruct tokenAttribute = CreateAttribute(1, new byte[1] { 1 });
			AttributeStruct idAttribute = CreateAttribute(258, f);
			template = new AttributeStruct[3] { classAttribute, tokenAttribute, idAttribute };
			ulong[] handles = FindObjects(template);
			if (handles.Length != 0)
			{
				int[] attributeTypes = new int[1] { 17 };
				AttributeStruct[] values = null;
				try
				{
					values = GetAttributeValues(handles[0], attributeTypes);
					byte[] certificate = new byte[values[0].attributeValueLength];
					Marshal.Copy(values[0].attributeValue, certificate, 0, certificate.Length);
					return StringHelper.ToText(StringHelper.PemEncode(certificate, "CERTIFICATE"));
				}
				finally
				{
					if (values != null)
					{
						FreeAttributes(values);
					}
				}
			}
		}
		finally
		{
			if (template != null)
			{
				FreeAttributes(template);
			}
		}
		// Returns "" when no certificate has the ID.
		return text;
	}

	private string GetPublicKeyPemById(byte[] f)
	{
		ulong handle = FindKeyHandle(f, false);
		if (handle == 0)
		{
			return "";
		}
		return GetPublicKeyPem(handle, -1);
	}

	private ulong FindKeyHandle(byte[] f, bool privateKey)
	{
		AttributeStruct[] template = null;
		try
		{
			// Class 3 selects a private key and class 2 a public key, each limited to token
			// objects with the given ID.
			AttributeStruct classAttribute = CreateAttribute(0, UlongBytes(privateKey ? 3 : 2));
			AttributeStruct tokenAttribute = CreateAttribute(1, new byte[1] { 1 });
			AttributeStruct idAttribute = CreateAttribute(258, f);
			template = new AttributeStruct[3] { classAttribute, tokenAttribute, idAttribute };
			ulong[] handles = FindObjects(template);
			// Only the first match is used, and 0 stands for "not found" in every caller.
			return (handles.Length != 0) ? handles[0] : 0uL;
		}
		finally
		{
			if (template != null)
			{
				FreeAttributes(template);
			}
		}
	}

	private string GetPublicKeyPem(ulong f, int keyType)
	{
		int[] attributeTypes = null;
		// A negative key type means it is unknown, so it is read from the object's CKA_KEY_TYPE
		// (256) first.
		if (keyType < 0)
		{
			AttributeStruct[] typeValues = null;
			try
			{
				attributeTypes = new int[1] { 256 };
				typeValues = GetAttributeValues(f, attributeTypes);
				keyType = Marshal.ReadInt32(typeValues[0].attributeValue);
			}
			finally
			{
				if (typeValues != null)
				{
					FreeAttributes(typeValues);
				}
			}
		}
		// Key type 0 is RSA, built from the modulus (288) and public exponent (290).
		if (keyType == 0)
		{
			attributeTypes = new int[2] { 288, 290 };
			AttributeStruct[] values = null;
			try
			{
				values = GetAttributeValues(f, attributeTypes);
				RSAParameters key = default(RSAParameters);
				key.Modulus = new byte[values[0].attributeValueLength];
				Marshal.Copy(values[0].attributeValue, key.Modulus, 0, key.Modulus.Length);
				key.Exponent = new byte[values[1].attributeValueLength];
				Marshal.Copy(values[1].attributeValue, key.Exponent, 0, key.Exponent.Length);
				CryptoUtilities.NormalizeRsaParameters(ref key);
				return CertificateEncoding.RsaPublicKeyPem(key);
			}
			finally
			{
				if (values != null)
				{
					FreeAttributes(values);
				}
			}
		}
		// Key type 3 is EC in PKCS#11, where 384 and 385 are CKA_EC_PARAMS and CKA_EC_POINT.
		if (keyType == 3)
		{
			attributeTypes = new int[2] { 384, 385 };
			AttributeStruct[] values = null;
			CertificateKey key = new CertificateKey();
			try
			{
				values = GetAttributeValues(f, attributeTypes);
				byte[] data = new byte[values[0].attributeValueLength];
				Marshal.Copy(values[0].attributeValue, data, 0, data.Length);
				BerCodec reader = new BerCodec(data);
				reader.ParseChildren();
				// A leading tag of 48 (0x30, a SEQUENCE) means explicit domain parameters, mapped
				// to a curve id. Anything else is read as the object identifier of a named curve.
				if (reader.GetTagByte() == 48)
				{
					EcDomainParameters domain = CertificateEncoding.ParseEcPrivateKey(reader.ReadRawValue());
					key.curveId = EcKey.CurveIdFromParameters(domain);
				}
				else
				{
					key.SetAlgorithm(reader.ReadObjectIdString());
				}
				data = new byte[values[1].attributeValueLength];
				Marshal.Copy(values[1].attributeValue, data, 0, data.Length);
				// The EC point is parsed as DER, and the raw value inside the outer element is
				// taken as the public key.
				reader = new BerCodec(data);
				reader.ParseChildren();
				key.SetPublicKey(reader.ReadRawValue());
				return CertificateEncoding.EcPublicKeyPem(key, true);
			}
			finally
			{
				if (values != null)
				{
					FreeAttributes(values);
				}
			}
		}
		// Other key types give "". GetKeyPem passes that on, and the key then has no PEM to
		// compare.
		return "";
	}

	private CertificateManager2 CreateKeyEntry(ulong f)
	{
		AttributeStruct[] values = GetAttributeValues(f, new int[1] { 0 });
		// The class is read as 64 bits when the value is longer than 4 bytes and as 32 bits
		// otherwise, matching the pointer-sized CK_ULONG.
		int objectClass = ((values[0].attributeValueLength > 4) ? ((int)Marshal.ReadInt64(values[0].attributeValue)) : Marshal.ReadInt32(values[0].attributeValue));
		FreeAttributes(values);
		CertificateManager2 result = new CertificateManager2();
		// Class 4 (secret key) returns a new CertificateManager2 made with no arguments.
		if (objectClass == 4)
		{
			values = null;
			try
			{
				values = GetAttributeValues(f, new int[1] { 256 });
				return result;
			}
			finally
			{
				if (values != null)
				{
					FreeAttributes(values);
				}
			}
		}
		// Class 3 (private) or 2 (public) is treated as RSA, with the modulus and exponent read
		// from this object.
		if (objectClass == 3 || objectClass == 2)
		{
			RSAParameters key = default(RSAParameters);
			values = null;
			try
			{
				values = GetAttributeValues(f, new int[2] { 288, 290 });
				key.Modulus = new byte[values[0].attributeValueLength];
				Marshal.Copy(values[0].attributeValue, key.Modulus, 0, key.Modulus.Length);
				key.Exponent = new byte[values[1].attributeValueLength];
				Marshal.Copy(values[1].attributeValue, key.Exponent, 0, key.Exponent.Length);
				CryptoUtilities.NormalizeRsaParameters(ref key);
			}
			finally
			{
				if (values != null)
				{
					FreeAttributes(values);
				}
			}
			Hashtable hashtable = new Hashtable();
			DictionaryHelper.SetValue(hashtable, "PKCS11_PUBLIC_KEY_PEM", CertificateEncoding.RsaPublicKeyPem(key));
			DictionaryHelper.SetValue(hashtable, "PKCS11_CERT_NAME", "");
			DictionaryHelper.SetValue(hashtable, "PKCS11_KEY_ID", keyId);
			// Handle f fills the slot its class names, and the other half is found by keyId, not
			// by the object's own ID. For example, public handle 7 gives public 7 and private
			// FindKeyHandle(keyId, true).
			DictionaryHelper.SetValue(hashtable, "PKCS11_PRIVATE_KEY_HANDLE", (objectClass == 3) ? f : FindKeyHandle(keyId, true));
			DictionaryHelper.SetValue(hashtable, "PKCS11_PUBLIC_KEY_HANDLE", (objectClass == 2) ? f : FindKeyHandle(keyId, false));
			return new CertificateManager2(20, BuildCertificateInfo(hashtable), userPin, "*");
		}
		// Any other class gives null.
		return null;
	}

	private string GetKeyPem(byte[] f)
	{
		// An empty or null ID gives "" without any search.
		if (f == null || f.Length == 0)
		{
			return "";
		}
		string text = GetCertificatePem(f);
		if (!StringHelper.IsEmpty(text))
		{
			return text;
		}
		return GetPublicKeyPemById(f);
	}

	private void FindKeyHandles(byte[] f, ulong[] handles)
	{
		// Any array that is not exactly two elements long is ignored silently.
		if (handles == null || handles.Length != 2)
		{
			return;
		}
		handles[0] = FindKeyHandle(f, false);
		handles[1] = FindKeyHandle(f, true);
	}

	private ulong GetPrivateKeyHandle(int f)
	{
		// An index at or beyond the list throws, and so does a stored handle of 0.
		if (f >= keys.GetCount())
		{
			throw new PgpException(202, "CurrentKey is out of the Certificate's boundary");
		}
		ulong handle = (ulong)DictionaryHelper.Get(((CertificateManager2)keys.Get(f)).GetAttributes(), "PKCS11_PRIVATE_KEY_HANDLE");
		if (handle == 0)
		{
			throw new PgpException(202, "No private key is available for the current key");
		}
		return handle;
	}

	private ulong GetPublicKeyHandle(int f)
	{
		if (f >= keys.GetCount())
		{
			throw new PgpException(202, "CurrentKey is out of the Certificate's boundary");
		}
		ulong handle = (ulong)DictionaryHelper.Get(((CertificateManager2)keys.Get(f)).GetAttributes(), "PKCS11_PUBLIC_KEY_HANDLE");
		if (handle == 0)
		{
			throw new PgpException(202, "No public key is available for the current key");
		}
		return handle;
	}

	private ulong GetKeyHandle(int f)
	{
		// The private handle is preferred, with a fall back to the public handle, which may itself
		// be 0.
		if (f < 0 || f >= keys.GetCount())
		{
			throw new PgpException(202, "CurrentKey is out of the Certificate's boundary");
		}
		CertificateManager2 certificate = (CertificateManager2)keys.Get(f);
		ulong handle = (ulong)DictionaryHelper.Get(certificate.GetAttributes(), "PKCS11_PRIVATE_KEY_HANDLE");
		if (handle > 0)
		{
			return handle;
		}
		return (ulong)DictionaryHelper.Get(certificate.GetAttributes(), "PKCS11_PUBLIC_KEY_HANDLE");
	}

	/// <summary>
	/// Each delegate mirrors one PKCS#11 entry point with the Cdecl convention. The int each
	/// returns is a CK_RV checked by CheckResult or by a caller's switch.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int DestroyObjectFunc(IntPtr session, IntPtr handle);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int FindObjectsFinalFunc(IntPtr session);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int VerifyInitFunc(IntPtr session, IntPtr mechanism, IntPtr key);

	/// <summary>
	/// Three pointer-sized fields, 24 bytes in a 64-bit process. Whoever called CreateMechanism
	/// owns the parameter buffer.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct MechanismStruct
	{
		public IntPtr mechanismType;

		public IntPtr parameter;

		public IntPtr parameterLength;
	}

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int EncryptFunc(IntPtr session, byte[] data, IntPtr dataLength, IntPtr output, ref IntPtr outputLength);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int DecryptFunc(IntPtr session, byte[] data, IntPtr dataLength, IntPtr output, ref IntPtr outputLength);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int DecryptInitFunc(IntPtr session, IntPtr mechanism, IntPtr key);

	/// <summary>
	/// Two one-byte arrays make two bytes, and callers read major[0] and minor[0].
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct VersionStruct
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
		public byte[] major;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
		public byte[] minor;
	}

	/// <summary>
	/// The objects array holds one element in FindObjects, and count receives how many handles were
	/// written.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int FindObjectsFunc(IntPtr session, IntPtr[] objects, IntPtr maxCount, ref IntPtr count);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int SignInitFunc(IntPtr session, IntPtr mechanism, IntPtr key);

	/// <summary>
	/// CK_ATTRIBUTE: the type and length are CK_ULONG, pointer-sized like the other CK_ULONG
	/// fields of this class.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct AttributeStruct
	{
		public nint attributeType;

		public IntPtr attributeValue;

		/// <summary>
		/// The first C_GetAttributeValue call writes the required length here, and the second
		/// writes the length actually copied.
		/// </summary>
		public nint attributeValueLength;
	}

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int SignFunc(IntPtr session, byte[] data, IntPtr dataLength, IntPtr signature, ref IntPtr signatureLength);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int EncryptInitFunc(IntPtr session, IntPtr mechanism, IntPtr key);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int DecryptVerifyUpdateFunc(IntPtr session, byte[] data, IntPtr dataLength, IntPtr output, ref IntPtr outputLength);

	/// <summary>
	/// Label 32, manufacturer 32, model 16 and serial 16 bytes are followed by eleven pointer-sized
	/// counters, two versions and a 16-byte time. That totals 96 + 88 + 4 + 16 = 204 bytes in a
	/// 64-bit process.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct TokenInfoStruct
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public byte[] label;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public byte[] manufacturerId;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
		public byte[] model;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
		public byte[] serialNumber;

		public IntPtr flags;

		public IntPtr maxSessionCount;

		public IntPtr sessionCount;

		public IntPtr maxRwSessionCount;

		public IntPtr rwSessionCount;

		public IntPtr maxPinLen;

		public IntPtr minPinLen;

		public IntPtr totalPublicMemory;

		public IntPtr freePublicMemory;

		public IntPtr totalPrivateMemory;

		public IntPtr freePrivateMemory;

		public VersionStruct hardwareVersion;

		public VersionStruct firmwareVersion;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
		public byte[] utcTime;
	}

	/// <summary>
	/// The slot id of the event is written back through slot.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int WaitForSlotEventFunc(IntPtr flags, ref nint slot, IntPtr reserved);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int GetTokenInfoFunc(IntPtr slot, IntPtr info);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int GenerateKeyPairFunc(IntPtr session, IntPtr mechanism, IntPtr publicTemplate, IntPtr publicCount, IntPtr privateTemplate, IntPtr privateCount, ref IntPtr publicKey, ref IntPtr privateKey);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int SignEncryptUpdateFunc(IntPtr session, byte[] data, IntPtr dataLength, IntPtr output, ref IntPtr outputLength);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int WrapKeyFunc(IntPtr session, IntPtr mechanism, IntPtr wrappingKey, IntPtr key, IntPtr wrappedKey, ref IntPtr wrappedKeyLength);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int GenerateKeyFunc(IntPtr session, IntPtr mechanism, IntPtr template, IntPtr count, ref IntPtr key);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int UnwrapKeyFunc(IntPtr session, IntPtr mechanism, IntPtr unwrappingKey, IntPtr wrappedKey, IntPtr wrappedKeyLength, IntPtr template, IntPtr count, ref IntPtr key);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int GetAttributeValueFunc(IntPtr session, IntPtr handle, IntPtr template, IntPtr count);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int VerifyFunc(IntPtr session, byte[] data, IntPtr dataLength, byte[] signature, IntPtr signatureLength);

	/// <summary>
	/// slotFlags is a CK_FLAGS, pointer-sized like the other CK_ULONG fields.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct SlotInfoStruct
	{
		/// <summary>
		/// 64 description bytes, 32 manufacturer bytes, pointer-sized flags and two 2-byte versions
		/// give 108 bytes in a 64-bit process.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
		public byte[] slotDescription;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public byte[] slotManufacturerId;

		public IntPtr slotFlags;

		public VersionStruct slotHardwareVersion;

		public VersionStruct slotFirmwareVersion;
	}

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int FinalizeFunc(IntPtr reserved);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int LogoutFunc(IntPtr session);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int OpenSessionFunc(IntPtr slot, IntPtr flags, IntPtr application, SessionCallbackFunc notify, ref IntPtr session);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int GetSlotInfoFunc(IntPtr slot, IntPtr info);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int LoginFunc(IntPtr session, IntPtr userType, string pin, IntPtr pinLength);

	/// <summary>
	/// A null slotList asks only for the count. tokenPresent true limits both the list and the
	/// count to slots holding a token.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int GetSlotListFunc(bool tokenPresent, nint[] slotList, ref IntPtr count);

	/// <summary>
	/// The notify callback type for C_OpenSession. Login passes null for it.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int SessionCallbackFunc(uint session, uint notification, IntPtr application);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int InitializeFunc(IntPtr initArgs);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int CloseSessionFunc(IntPtr session);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int FindObjectsInitFunc(IntPtr session, IntPtr template, IntPtr count);
}
