/*
 * Drives a PKCS#11 library loaded at run time: f(string) loads the DLL, binds its C_ entry points
 * to cdecl delegates and initializes it, and the slot, session, key and crypto methods call
 * through those delegates. They share the session, selected slot, logged-in flag, mechanism, input
 * and output buffers and the keys list indexed by currentKey. Calls therefore go in order: load,
 * select a slot with v, log in with g, list keys with Ap or restore one with f(Hashtable, string),
 * pick a key, then sign, verify, encrypt, decrypt, wrap or unwrap. Most native buffers are freed
 * in finally blocks. Slot events and found keys go to an optional iDB listener.
 */
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace talvoria
{
    /// <summary>
    /// Sealed iGH subtype whose base receives the constructor's second argument. QZ, FG and kt are
    /// the overrides: QZ exposes three extra named properties, FG forwards to the listener, and
    /// kt(true) calls w().
    /// </summary>
    internal sealed class iDH : iGH
    {
        #region PKCS11 constants

        /// <summary>
        /// Public named values. Inside this class, S, Yi, jg, jv, jQ, ji, ja, jk, jj, jY, jh, jU
        /// and jl are used as attribute types when templates are built or attributes are read;
        /// elsewhere the same kinds of numbers appear as literals. Of the four strings at the end,
        /// eyl and A equal the literals "SecretKey" and "PublicKey" that Ap passes to the listener.
        /// </summary>
        public const int k = 0;
        public const int j = 8;
        public const int exq = 192;
        public const int exr = 193;
        public const int U = 256;
        public const int l = 401;
        public const int exs = 1;
        public const int P = 2;
        public const int ext = 4;
        public const int i = 1;
        public const int exu = 2;
        public const int exv = 4;
        public const int Q = 0;
        public const int exw = 1;
        public const int m = 2;
        public const int F = 1;
        public const int t = 2;
        public const int exx = 3;
        public const int W = 4;
        public const int O = 0;
        public const int x = 1;
        public const int exy = 3;
        public const int S = 17;
        public const int r = 128;
        public const int exz = 256;
        public const int eya = 258;
        public const int jk = 260;
        public const int jj = 261;
        public const int jY = 262;
        public const int jh = 263;
        public const int jU = 264;
        public const int jl = 266;
        public const int jg = 288;
        public const int jP = 289;
        public const int je = 290;
        public const int ji = 353;
        public const int ja = 354;
        public const int jv = 384;
        public const int jQ = 385;
        public const int jc = 0;
        public const int jm = 3;
        public const int jF = 0;
        public const int jt = 1;
        public const int jB = 2;
        public const int jW = 3;
        public const int jO = 4;
        public const int jx = 5;
        public const int jn = 6;
        public const int jS = 7;
        public const int jr = 8;
        public const int jD = 13;
        public const int jz = 14;
        public const int Yk = 64;
        public const int eyb = 65;
        public const int eyc = 66;
        public const int eyd = 67;
        public const int eye = 68;
        public const int Yl = 69;
        public const int eyf = 70;
        public const int YP = 71;
        public const int Ye = 257;
        public const int Yi = 258;
        public const int Ya = 273;
        public const int Yv = 289;
        public const int YQ = 290;
        public const int eyg = 306;
        public const int Ym = 307;
        public const int YF = 4161;
        public const int Yt = 0;
        public const int eyh = 900;
        public const int eyi = 0;
        public const int eyj = 1;
        public const string eyk = "Unknown";
        public const string A = "PublicKey";
        public const string G = "PrivateKey";
        public const string eyl = "SecretKey";

        #endregion

        #region Class Vars

        // delegates for loading native functions.

        private InitializeDelegate initializeFunc;
        private FinalizeDelegate finalizeFunc;
        private GetSlotListDelegate getSlotListFunc;
        private GetSlotInfoDelegate getSlotInfoFunc;
        private OpenSessionDelegate openSessionFunc;
        private CloseSessionDelegate closeSessionFunc;
        private LoginDelegate loginFunc;
        private LogoutDelegate logoutFunc;
        private FindObjectsInitDelegate findObjectsInitFunc;
        private FindObjectsDelegate findObjectsFunc;
        private FindObjectsFinalDelegate findObjectsFinalFunc;
        private GetAttributeValueDelegate getAttributeValueFunc;
        private GetTokenInfoDelegate getTokenInfoFunc;
        private SignInitDelegate signInitFunc;
        private SignDelegate signFunc;
        private VerifyInitDelegate verifyInitFunc;
        private VerifyDelegate verifyFunc;
        private EncryptInitDelegate encryptInitFunc;
        private EncryptDelegate encryptFunc;
        private DecryptInitDelegate decryptInitFunc;
        private DecryptDelegate decryptFunc;
        private SignEncryptUpdateDelegate signEncryptUpdateFunc;
        private DecryptVerifyUpdateDelegate decryptVerifyUpdateFunc;
        private GenerateKeyDelegate generateKeyFunc;
        private GenerateKeyPairDelegate generateKeyPairFunc;
        private WrapKeyDelegate wrapKeyFunc;
        private UnwrapKeyDelegate unwrapKeyFunc;
        private DestroyObjectDelegate destroyObjectFunc;
        private WaitForSlotEventDelegate waitForSlotEventFunc;

        /// <summary>
        /// Set only after a successful C_Login in g, or directly through q, and cleared by
        /// ResetState and w(). Ap, Ae, B, An, Ac, Ah, AX, AL, As, z(int), n(int, int) and
        /// DestroyObject all refuse to run while it is false.
        /// </summary>
        private bool loggedIn = false;
        /// <summary>
        /// Holds the slot-watching thread while it runs. L() reports watching by testing this field
        /// for null, so w(bool) must set it back to null after Join.
        /// </summary>
        private Thread eventThread = null;
        /// <summary>
        /// Polled by WatchSlotEvents at the top of each loop pass. w(false) sets it, waits for the
        /// thread, then clears it again so a later start is not stopped at once.
        /// </summary>
        private bool stopEventThread = false;

        /// <summary>
        /// Optional receiver for slot, event, key and base-class callbacks. It stays null unless
        /// the constructor's first argument is an iDB, and each forwarding method then does
        /// nothing.
        /// </summary>
        private iDB listener = null;

        #endregion

        /// <summary>
        /// Passes ab to the iGH base and keeps aa as the listener only when aa is an iDB. Any other
        /// object, including null, leaves the listener unset without raising an error.
        /// </summary>
        public iDH(Object aa, Object ab)
              : base(ab)
        {
            if (aa is iDB)
            {
                listener = (iDB)aa;
            }
        }
        
        #region Privates

        /// <summary>
        /// LoadLibrary, FreeLibrary and GetProcAddress are the only way this class reaches the
        /// native module. LoadLibraryFunctions loads the module by path and resolves each entry
        /// point by its exported C_ name.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        internal static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        /// <summary>
        /// Sentinel meaning no slot is selected. v maps any negative argument to it, ResetState and
        /// w() restore it, and g refuses to open a session while it is set. p() casts it back, so
        /// an unset slot reads as -1.
        /// </summary>
        static readonly IntPtr InvalidSlotId = new IntPtr(-1);

        /// <summary>
        /// Each native function here is declared cdecl and returns the library's int result code,
        /// which callers pass to Checkerr. Handles, counts and lengths use IntPtr, so their width
        /// follows the process: 4 bytes in a 32-bit process and 8 in a 64-bit one.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int InitializeDelegate(IntPtr reserved);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GetSlotInfoDelegate(IntPtr slotId, IntPtr pInfo);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int FinalizeDelegate(IntPtr reserved);

        /// <summary>
        /// Called twice in a row. The first call passes a null array and learns the count through
        /// count; the second passes an array of that size and has it filled. AJ and WatchSlotEvents
        /// both use this pattern.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GetSlotListDelegate(bool tokenPresent, uint[] slots, ref IntPtr count);

        /// <summary>
        /// Type of the notification callback taken by C_OpenSession. g passes null for it, so no
        /// callback is registered.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int NotifyDelegate(uint session, uint eventType, IntPtr application);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int LogoutDelegate(IntPtr session);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DecryptVerifyUpdateDelegate(IntPtr session, byte[] encryptedData, IntPtr encDataLen, IntPtr data, ref IntPtr dataLen);

        /// <summary>
        /// Sign, Encrypt, Decrypt and the two dual updates share one shape. Passing IntPtr.Zero as
        /// the output asks only for the needed length in the ref argument; a second call with a
        /// buffer of that size receives the data and the actual length.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int SignDelegate(IntPtr session, byte[] data, IntPtr dataLen, IntPtr signature, ref IntPtr sigLen);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int CloseSessionDelegate(IntPtr session);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DecryptInitDelegate(IntPtr session, IntPtr mech, IntPtr key);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int EncryptInitDelegate(IntPtr session, IntPtr mech, IntPtr key);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int VerifyInitDelegate(IntPtr session, IntPtr mech, IntPtr key);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int FindObjectsFinalDelegate(IntPtr session);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int EncryptDelegate(IntPtr session, byte[] indata, IntPtr inLen, IntPtr outdata, ref IntPtr outLen);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int UnwrapKeyDelegate(IntPtr session, IntPtr pMechanism, IntPtr hUnwrappingKey, IntPtr pWrappedKey, IntPtr ulWrappedKeyLen, IntPtr pTemplate, IntPtr ulAttributeCount, ref IntPtr phKey);

        /// <summary>
        /// The PIN is marshalled as a string, and its length is passed separately as the character
        /// count of the managed string.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int LoginDelegate(IntPtr session, IntPtr userType, string pin, IntPtr pinLen);

        /// <summary>
        /// The session handle is written through the ref argument into the session field, which
        /// every later session call reuses.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int OpenSessionDelegate(IntPtr slotId, IntPtr flags, IntPtr application, NotifyDelegate notify, ref IntPtr session);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int SignEncryptUpdateDelegate(IntPtr session, byte[] data, IntPtr dataLen, IntPtr encryptedData, ref IntPtr encDataLen);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int FindObjectsInitDelegate(IntPtr session, IntPtr attr, IntPtr attrCnt);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DecryptDelegate(IntPtr session, byte[] encryptedData, IntPtr encDataLen, IntPtr data, ref IntPtr dataLen);

        /// <summary>
        /// Takes a caller-supplied array and its capacity and reports through count how many
        /// handles it wrote. InitKeyObjs uses a capacity of one.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int FindObjectsDelegate(IntPtr session, IntPtr[] pObj, IntPtr len, ref IntPtr count);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DestroyObjectDelegate(IntPtr session, IntPtr hObject);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GenerateKeyDelegate(IntPtr session, IntPtr pMechanism, IntPtr pTemplate, IntPtr lTemplate, ref IntPtr phObject);

        /// <summary>
        /// WatchSlotEvents calls this with flags 1. It treats result 8, which Checkerr names
        /// CKR_NO_EVENT, as "nothing yet", so the watcher polls instead of waiting inside the call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int WaitForSlotEventDelegate(IntPtr flags, ref uint slot, IntPtr reserved);

        /// <summary>
        /// Unlike the other data calls, the signature goes in as a managed array and nothing comes
        /// back except the result code.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int VerifyDelegate(IntPtr session, byte[] data, IntPtr dataLen, byte[] signature, IntPtr sigLen);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int SignInitDelegate(IntPtr session, IntPtr mech, IntPtr key);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GetTokenInfoDelegate(IntPtr slotId, IntPtr pInfo);

        /// <summary>
        /// Works in place: the library writes values or lengths into the CK_ATTRIBUTE array at
        /// pTemplate, and GetKeyObjAttributes then reads them back with GetAttributes.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GetAttributeValueDelegate(IntPtr session, IntPtr hObject, IntPtr pTemplate, IntPtr count);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GenerateKeyPairDelegate(IntPtr session, IntPtr pMechanism, IntPtr public_key_template, IntPtr ulPublicKeyAttributeCount, IntPtr pPrivateKeyTemplate, IntPtr ulPrivateKeyAttributeCount, ref IntPtr phPublicKey, ref IntPtr phPrivateKey);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int WrapKeyDelegate(IntPtr session, IntPtr pMechanism, IntPtr hWrappingKey, IntPtr hKey, IntPtr pWrappedKey, ref IntPtr pulWrappedKeyLen);

        /// <summary>
        /// dllPath is both the path of the loaded module and the value CheckDllPath tests. pin is
        /// the PIN from the last successful g; it is kept so that entries built by Ap and
        /// InitKeyObj, and the text from T(Hashtable), can be produced with it.
        /// </summary>
        private string dllPath = "";
        private string pin = "";

        /// <summary>
        /// Zero means no module and no session. w() and LoadLibraryFunctions reset libraryHandle;
        /// z() and w() reset session.
        /// </summary>
        private IntPtr libraryHandle = IntPtr.Zero;
        private IntPtr session = IntPtr.Zero;

        private IntPtr slotID = InvalidSlotId;
        /// <summary>
        /// Passed to C_Login as the user type. It starts at 1, w() resets it to 1, and nothing else
        /// in this class changes it.
        /// </summary>
        private IntPtr userType = new IntPtr(1);
        /// <summary>
        /// Mechanism number passed through InitMechanism by every crypto, generate, wrap and unwrap
        /// call. It defaults to 1, and ResetState restores that value.
        /// </summary>
        private int mechanism = 1;
        /// <summary>
        /// keyId is written into the Yi attribute of generated keys and is used by InitKeyObj to
        /// find the other half of a pair. algorithmParameter becomes the mechanism parameter.
        /// </summary>
        private byte[] keyId = RHH.kzw;
        /// <summary>
        /// keyLength at or below zero means unset. In that case AL passes RHH.kzw as the ji
        /// attribute value, and As uses 1024 for attribute 289.
        /// </summary>
        private int keyLength = -1;
        private byte[] algorithmParameter = RHH.kzw;
        /// <summary>
        /// inputData is the operand of the next operation and outputData its result. Each operation
        /// that passes its login and key checks resets outputData to RHH.kzw first, so a failed
        /// native call does not leave the previous result behind.
        /// </summary>
        private byte[] inputData = RHH.kzw;
        private byte[] outputData = RHH.kzw;

        /// <summary>
        /// Index into keys of the selected entry, or -1 for none. The crypto and wrap methods throw
        /// while it is negative, and they look up the entry's handles through GetPrivateKeyHandle,
        /// GetPublicKeyHandle or GetKeyHandle.
        /// </summary>
        private int currentKey = -1;

        /// <summary>
        /// keys holds iTs entries whose serialized table carries object handles. Ap and
        /// f(Hashtable, string) rebuild it, As and n append to it, and ResetState and w() clear it.
        /// slots holds the slot ids collected by AJ, which D walks.
        /// </summary>
        private RCi keys = new RCi();
        private RCi slots = new RCi();

        #region PKCS #11 Structures

        /// <summary>
        /// Each version part is declared as a one-byte fixed array, so one struct holds two bytes.
        /// T and f(Hashtable, string) read element 0 of each part.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct CK_VERSION
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] major;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] minor;
        }

        /// <summary>
        /// Pack = 1 lays the fields out with no padding between them. AJ turns the description and
        /// manufacturer into text and tests the value 2 in flags as the removable-device flag; T
        /// and f(Hashtable, string) store or compare the raw arrays and versions.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct CK_SLOT_INFO
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] slotDescription;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] manufacturerID;
            public Int32 flags;
            public CK_VERSION hardwareVersion;
            public CK_VERSION firmwareVersion;
        }

        /// <summary>
        /// Only label, manufacturerID, model and serialNumber are read from this struct. When
        /// GetTokenInfo fails, its callers keep a default instance whose arrays are null, and AJ
        /// checks for that before converting them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct CK_TOKEN_INFO
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] label;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] manufacturerID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] model;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] serialNumber;
            public IntPtr ulMaxSessionCount;
            public IntPtr ulSessionCount;
            public IntPtr ulMaxRwSessionCount;
            public IntPtr ulRwSessionCount;
            public IntPtr ulMaxPinLen;
            public IntPtr ulMinPinLen;
            public IntPtr ulTotalPublicMemory;
            public IntPtr ulFreePublicMemory;
            public IntPtr ulTotalPrivateMemory;
            public IntPtr ulFreePrivateMemory;
            public CK_VERSION hardwareVersion;
            public CK_VERSION firmwareVersion;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] utcTime;
        }

        /// <summary>
        /// Built by InitMechanism. pParameter points to memory that the calling method frees
        /// itself, because StructureToPtr copies only the pointer value into mechPtr.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct CK_MECHANISM
        {
            public IntPtr mechanism;
            public IntPtr pParameter;
            public IntPtr ulParameterLen;
        }

        /// <summary>
        /// With Pack = 1 the struct takes 4 + pointer size + 4 bytes, which is 16 in a 64-bit
        /// process. AllocAttributesHeap and GetAttributes step through native arrays by
        /// Marshal.SizeOf of this type, so their stride matches only while this layout matches the
        /// library's.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct CK_ATTRIBUTE
        {
            public int attribute;
            public IntPtr pValue;
            public int ulValueLen;
        }

        #endregion

        #endregion

        #region Methods
        /// <summary>
        /// Setting the path first tears down any previous module, session and keys through
        /// LoadLibraryFunctions, then loads aa unless RHz.Lx(aa) is true. If loading fails, dllPath
        /// is cleared again before the error is rethrown.
        /// </summary>
        public void f(string aa)
        {
            dllPath = aa;
            LoadLibraryFunctions();
        }

        public string J()
        {
            return dllPath;
        }

        /// <summary>
        /// Changing the slot first runs ResetState, which drops the login flag, key list, selected
        /// key, mechanism settings and buffers, so a new slot always starts out logged out.
        /// Example: v(-5) leaves slotID at InvalidSlotId and p() then returns -1, while v(3)
        /// selects slot 3.
        /// </summary>
        public void v(int aa)
        {
            ResetState();
            slotID = aa < 0 ? InvalidSlotId : new IntPtr(aa);
        }

        public int p()
        {
            return (int)slotID;
        }

        /// <summary>
        /// Stores the reference to aa. Operations read it only when they run, so changing the
        /// array's contents afterward changes what gets processed.
        /// </summary>
        public void n(byte[] aa)
        {
            inputData = aa;
        }

        public byte[] e()
        {
            return inputData;
        }

        /// <summary>
        /// Result of the last sign, encrypt, decrypt, dual update or wrap. Verify resets it to
        /// RHH.kzw, and key generation and unwrap do not touch it.
        /// </summary>
        public byte[] n()
        {
            return outputData;
        }

        public int c()
        {
            return currentKey;
        }

        /// <summary>
        /// No range check is made here. A bad index is caught only when an operation looks up the
        /// entry's handles, and a negative index makes those operations refuse to run.
        /// </summary>
        public void J(int aa)
        {
            currentKey = aa;
        }

        public int h()
        {
            return mechanism;
        }

        /// <summary>
        /// The mechanism number is passed to the library unchecked by every later operation.
        /// </summary>
        public void L(int aa)
        {
            mechanism = aa;
        }

        public bool X()
        {
            return loggedIn;
        }

        /// <summary>
        /// Sets the login flag directly; no native call is made.
        /// </summary>
        internal void q(bool aa)
        {
            loggedIn = aa;
        }

        /// <summary>
        /// Starting creates a background thread, which does not keep the process alive. Stopping
        /// signals WatchSlotEvents, blocks in Join until its loop ends, and then clears both
        /// fields. Asking for the state already in effect returns at once, so repeated starts never
        /// create a second thread.
        /// </summary>
        public void w(bool aa)
        {
            if (aa == L())
            {
                return;
            }
            if (aa)
            {
                eventThread = new Thread(new ThreadStart(WatchSlotEvents));
                eventThread.IsBackground = true;
                eventThread.Start();
            }
            else
            {
                stopEventThread = true;
                eventThread.Join();
                stopEventThread = false;
                eventThread = null;
            }
        }

        /// <summary>
        /// True exactly while eventThread is set, from w(true) until the end of w(false).
        /// </summary>
        public bool L()
        {
            return eventThread != null;
        }

        /// <summary>
        /// Returns the field's current object. Ap clears and refills that same object, whereas D
        /// replaces the field with a new RCi, so a reference taken before D stops reflecting keys.
        /// </summary>
        public RCi s()
        {
            return keys;
        }

        /// <summary>
        /// Tears down everything tied to the loaded library. The event thread is stopped first,
        /// because the watcher calls into the library through the delegates cleared here. Session
        /// and key state are then cleared before C_Finalize and FreeLibrary.
        /// </summary>
        public void w()
        {
            w(false);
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
            // Besides the login flag, this also restores userType. Compared with ResetState, this
            // teardown leaves pin, mechanism, keyLength and algorithmParameter as they were.
            loggedIn = false;
            slotID = InvalidSlotId;
            userType = new IntPtr(1);
            keys.Clear();
            inputData = RHH.kzw;
            outputData = RHH.kzw;
            keyId = RHH.kzw;
            currentKey = -1;
            if ((session != IntPtr.Zero) && (closeSessionFunc != null))
            {
                closeSessionFunc(session);
            }
            session = IntPtr.Zero;
            // C_Finalize receives a null reserved pointer whenever the module was bound. The
            // delegate is then dropped, so a second w() skips the call.
            if (finalizeFunc != null)
            {
                finalizeFunc(IntPtr.Zero);
            }
            finalizeFunc = null;
            if (libraryHandle != IntPtr.Zero)
            {
                // Exceptions from FreeLibrary are swallowed, so the handle is still reset and a
                // later load starts from zero.
                try
                {
                    FreeLibrary(libraryHandle);
                }
                catch (Exception)
                { }
            }
            libraryHandle = IntPtr.Zero;
        }

        /// <summary>
        /// Handles three named properties before deferring to the base. When aa.T() is true, the
        /// current value is returned as text: byte arrays through RHz.Hg and the length through
        /// ToString. Otherwise the value from aa is converted, stored, and "" is returned. Any
        /// other name goes to base.QZ unchanged.
        /// </summary>
        protected internal override string QZ(RHB aa)
        {
            if (aa.w("AlgorithmParameter"))
            {
                if (aa.T())
                {
                    return RHz.Hg(algorithmParameter);
                }
                algorithmParameter = RHz.HC(aa.e());
            }
            else if (aa.w("KeyId"))
            {
                if (aa.T())
                {
                    return RHz.Hg(keyId);
                }
                keyId = RHz.HC(aa.e());
            }
            else if (aa.w("KeyLength"))
            {
                if (aa.T())
                {
                    return keyLength.ToString()??"";
                }
                // A stored length of zero or less is treated as unset by AL and As.
                keyLength = aa.D();
            }
            else
            {
                return base.QZ(aa);
            }
            return "";
        }
        #endregion

        #region Slot functions

        /// <summary>
        /// Logs in to the selected slot. If the class is already logged in it returns at once and
        /// aa is ignored. Otherwise it requires a slot, opens a session into the session field, and
        /// calls C_Login; the PIN is kept only after the login is accepted.
        /// </summary>
        public void g(string aa)
        {
            CheckDllPath();
            if (loggedIn)
            {
                return;
            }
            if (slotID == InvalidSlotId)
            {
                throw new RBi(202, "Please set the slot id first");
            }
            // flags is the literal 6 and no notify callback is passed. A failure throws through
            // Checkerr before any login is attempted.
            int ab = openSessionFunc(slotID, new IntPtr(6), IntPtr.Zero, null, ref session);
            Checkerr(ab, "C_OpenSession");

            // Result 256, which Checkerr names CKR_USER_ALREADY_LOGGED_IN, is accepted like
            // success, so a token that reports an existing login still lets the class proceed.
            // Every other nonzero result throws.
            ab = loginFunc(session, userType, aa, new IntPtr(aa.Length));
            switch (ab)
            {
                case 0:
                case 256:
                    break;
                default:
                    this.Checkerr(ab, "C_Login");
                    break;
            }
            loggedIn = true;
            pin = aa;
        }

        /// <summary>
        /// Logs out and then closes the session, in that order, and ResetState clears the slot,
        /// keys and settings. A failed C_Logout throws before the close, which leaves session and
        /// the login flag as they were.
        /// </summary>
        public void z()
        {
            CheckDllPath();
            if (!loggedIn)
            {
                throw new RBi(202, "Please login first");
            }
            int ab;
            ab = logoutFunc(session);
            Checkerr(ab, "C_Logout");

            ab = closeSessionFunc(session);
            Checkerr(ab, "C_CloseSession");

            session = IntPtr.Zero;

            ResetState();
        }

        /// <summary>
        /// Rebuilds slots and reports each slot that holds a token to the listener. The first
        /// C_GetSlotList call counts all slots; the second fills only the slots with a token
        /// present into an array of that size, so the second count can be smaller. Zero present
        /// slots throws error 900. Example: with 3 slots and tokens in 1 and 4, the counts are 3
        /// then 2, and only slotList[0] and slotList[1] are processed.
        /// </summary>
        public void AJ()
        {
            CheckDllPath();
            slots.Clear();

            int count = 0;
            uint[] slotList = null;
            IntPtr countPtr = IntPtr.Zero;
            int erro = getSlotListFunc(false, null, ref countPtr);
            Checkerr(erro, "C_GetSlotList");
            count = (int)countPtr;
            slotList = new uint[count];
            erro = getSlotListFunc(true, slotList, ref countPtr);
            Checkerr(erro, "C_GetSlotList");
            count = (int)countPtr;
            if (count <= 0)
            {
                throw new RBi(900, "Cannot connect to token, verify a token is present.");
            }
            for (int i = 0; i < count; i++)
            {
                IntPtr slotInfoPtr = IntPtr.Zero;
                try
                {
                    // Slot info is read into native memory sized for CK_SLOT_INFO, which the
                    // finally frees even when C_GetSlotInfo throws.
                    slotInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CK_SLOT_INFO)));
                    erro = getSlotInfoFunc(new IntPtr((long)slotList[i]), slotInfoPtr);
                    Checkerr(erro, "C_GetSlotInfo");

                    CK_TOKEN_INFO tokenInfo = default(CK_TOKEN_INFO);
                    // Token info is optional. A failure leaves the default struct with null
                    // arrays, and the label, model and serial number are then reported as empty
                    // strings.
                    try
                    {
                        tokenInfo = GetTokenInfo((int)slotList[i]);
                    }
                    catch (Exception)
                    { }

                    // PtrToStructure copies the native bytes into a managed struct, so slotInfo
                    // stays valid after the finally frees the buffer.
                    CK_SLOT_INFO slotInfo = (CK_SLOT_INFO)Marshal.PtrToStructure(slotInfoPtr, typeof(CK_SLOT_INFO));
                    // Each fixed-width byte field is turned into text with RHz.HD and then passed
                    // through RHz.Ic with a space character before it reaches the listener.
                    string description = RHz.Ic(RHz.HD(slotInfo.slotDescription), new char[1] { ' ' });
                    string manufacturer = RHz.Ic(RHz.HD(slotInfo.manufacturerID), new char[1] { ' ' });
                    long flags = slotInfo.flags;
                    string label = tokenInfo.label == null ? "" : RHz.Ic(RHz.HD(tokenInfo.label), new char[1] { ' ' });
                    string model = tokenInfo.model == null ? "" : RHz.Ic(RHz.HD(tokenInfo.model), new char[1] { ' ' });
                    string serialNumber = tokenInfo.serialNumber == null ? "" : RHz.Ic(RHz.HD(tokenInfo.serialNumber), new char[1] { ' ' });
                    bool removableDevice = (flags & 2L) != 0L;
                    a((int)slotList[i], description, manufacturer, removableDevice, label, model, serialNumber);

                    // A slot is added to slots only after it was read and reported. An exception
                    // inside the loop ends AJ and keeps the slots collected so far.
                    slots.Add((object)(int)slotList[i]);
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
        #endregion

        #region Key objects functions
        /// <summary>
        /// Rebuilds keys from the token in two passes. Secret keys are only reported to the
        /// listener, with index -1 and their value when it can be read. Public keys with a
        /// non-empty id become iTs entries in keys; each carries the public handle, the private
        /// handle found by the same id, and the PEM from GetPublicKeyOrCertificate, and is reported
        /// with its index in keys.
        /// </summary>
        public void Ap()
        {
            CheckDllPath();
            if (!loggedIn)
            {
                throw new RBi(202, "Please login first.");
            }
            keys.Clear();
            CK_ATTRIBUTE[] searchTemplate = null;
            try
            {
                // Find secret keys
                CK_ATTRIBUTE classAttribute = InitAttribute(0, BitConverter.GetBytes(4));
                // Both search attributes hold native copies of their values, which the outer
                // finally frees through FreeAttributes once the search is done.
                CK_ATTRIBUTE tokenAttribute = InitAttribute(1, new byte[] { 1 });
                searchTemplate = new CK_ATTRIBUTE[2] { classAttribute, tokenAttribute };
                ulong[] handles = InitKeyObjs(searchTemplate);
                // The attribute order here fixes the indexes below: 1 is the key type, 2 the id and
                // 3 the label. The value is read on its own, since a sensitive key does not reveal it.
                int[] types = new int[4] { 0, 256, Yi, 3 };
                // Each handle's attribute buffers are freed in the inner finally. An exception
                // from one key still ends Ap, but that key's buffers are released first.
                for (int i = 0; i < handles.Length; i++)
                {
                    CK_ATTRIBUTE[] attributes = null;
                    try
                    {
                        attributes = GetKeyObjAttributes(handles[i], types);
                        // The key type is read as a 32-bit value from the start of its buffer.
                        int keyType = Marshal.ReadInt32(attributes[1].pValue);
                        byte[] id = new byte[attributes[2].ulValueLen];
                        Marshal.Copy(attributes[2].pValue, id, 0, attributes[2].ulValueLen);
                        byte[] label = new byte[attributes[3].ulValueLen];
                        Marshal.Copy(attributes[3].pValue, label, 0, attributes[3].ulValueLen);
                        byte[] value = RHH.kzw;
                        CK_ATTRIBUTE[] valueAttributes = null;
                        try
                        {
                            // Reading the value in its own call keeps a refusal from the token
                            // inside this try. Any exception yields RHH.kzw as the value, and the
                            // key is still reported.
                            valueAttributes = GetKeyObjAttributes(handles[i], new int[1] { S });
                            value = new byte[valueAttributes[0].ulValueLen];
                            Marshal.Copy(valueAttributes[0].pValue, value, 0, value.Length);
                        }
                        catch (Exception)
                        {
                            value = RHH.kzw;
                        }
                        finally
                        {
                            if (valueAttributes != null)
                            {
                                FreeAttributes(valueAttributes);
                            }
                        }
                        // Secret keys get index -1 because no entry is added to keys for them.
                        c(id, RHz.HD(label), value, "SecretKey", keyType, -1);
                    }
                    finally
                    {
                        if (attributes != null)
                        {
                            FreeAttributes(attributes);
                        }
                    }
                }
            }
            finally
            {
                if (searchTemplate != null)
                {
                    FreeAttributes(searchTemplate);
                }
            }
            // Cleared before the second search so that the finally below frees only the public-key
            // template.
            searchTemplate = null;
            try
            {
                // Find public keys
                CK_ATTRIBUTE classAttribute = InitAttribute(0, BitConverter.GetBytes(2));
                CK_ATTRIBUTE tokenAttribute = InitAttribute(1, new byte[] { 1 });
                searchTemplate = new CK_ATTRIBUTE[2] { classAttribute, tokenAttribute };
                ulong[] handles = InitKeyObjs(searchTemplate);
                int[] types = new int[4] { 0, 256, Yi, 3 };
                for (int i = 0; i < handles.Length; i++)
                {
                    CK_ATTRIBUTE[] attributes = null;
                    try
                    {
                        attributes = GetKeyObjAttributes(handles[i], types);
                        // Entries with an empty id are skipped. The id is what FindKeyHandle and
                        // GetPublicKeyOrCertificate search by, so nothing could be paired with
                        // such an entry.
                        if (attributes[2].ulValueLen <= 0)
                        {
                            continue;
                        }
                        int keyType = Marshal.ReadInt32(attributes[1].pValue);
                        byte[] id = new byte[attributes[2].ulValueLen];
                        Marshal.Copy(attributes[2].pValue, id, 0, attributes[2].ulValueLen);
                        byte[] label = new byte[attributes[3].ulValueLen];
                        Marshal.Copy(attributes[3].pValue, label, 0, attributes[3].ulValueLen);
                        string certName = RHz.HD(label);
                        // A certificate with the same id takes precedence over the key's own PEM;
                        // see GetPublicKeyOrCertificate.
                        string publicKeyPem = GetPublicKeyOrCertificate(id);
                        Hashtable hashtable = new Hashtable();
                        RBR.D(hashtable, "PKCS11_PUBLIC_KEY_PEM", publicKeyPem);
                        RBR.D(hashtable, "PKCS11_CERT_NAME", certName);
                        RBR.D(hashtable, "PKCS11_KEY_ID", id);
                        // The private handle is looked up by the shared id and is 0 when nothing
                        // matches; GetPrivateKeyHandle later throws for that 0.
                        RBR.D(hashtable, "PKCS11_PRIVATE_KEY_HANDLE", (object)FindKeyHandle(id, true));
                        RBR.D(hashtable, "PKCS11_PUBLIC_KEY_HANDLE", (object)handles[i]);
                        // T(hashtable) adds the library path, slot id and slot and token details
                        // before serializing. This lets f(Hashtable, string) check the entry
                        // against the token when it is reopened.
                        iTs keyObj = new iTs(20, T(hashtable), pin, "*");
                        keys.Add((object)keyObj);
                        // keys.Count - 1 is the index of the entry just added, which is the value
                        // J(int) expects for selecting it.
                        c(id, certName, RHz.Ho(publicKeyPem), "PublicKey", keyType, keys.Count - 1);
                    }
                    finally
                    {
                        if (attributes != null)
                        {
                            FreeAttributes(attributes);
                        }
                    }
                }
            }
            finally
            {
                if (searchTemplate != null)
                {
                    FreeAttributes(searchTemplate);
                }
            }
        }
        /// <summary>
        /// Collects public-key entries from every slot found by AJ. It tears down, reloads the
        /// library at aa and enumerates slots; for each slot it selects it, logs in with PIN ab,
        /// lists keys, and passes them to allKeys.p. A slot that fails at any step is skipped
        /// silently, while errors from loading or AJ propagate. Afterwards keys is replaced by
        /// allKeys.
        /// </summary>
        public void D(string aa, string ab)
        {
            w();
            RCi allKeys = new RCi();
            f(aa);
            AJ();
            for (int i = 0; i < slots.T(); i++)
            {
                try
                {
                    // v clears keys through ResetState, so each slot's listing starts empty.
                    v((int)slots.s(i));
                    g(ab);
                    Ap();
                    allKeys.p(keys);
                    continue;
                }
                catch (Exception)
                {
                    continue;
                }
                finally
                {
                    // z() runs ResetState, which clears keys after they were passed to allKeys.p.
                    // Errors from logging out are ignored so that the next slot is still tried.
                    if (X())
                    {
                        try
                        {
                            z();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            keys = allKeys;
        }

        /// <summary>
        /// Adds the library path, slot id, raw slot description and manufacturer, both versions as
        /// two-byte arrays, and the token label, manufacturer, model and serial number to aa
        /// through RBR.D. It then returns the text from s(pin) of an iTf whose E is aa.
        /// f(Hashtable, string) reads the same keys back to check a stored entry against the token;
        /// token fields are passed as null when token info cannot be read.
        /// </summary>
        public string T(Hashtable aa)
        {
            RBR.D(aa, "PKCS11_DLL_PATH", dllPath);
            RBR.D(aa, "PKCS11_SLOT_ID", (object)(int)slotID);
            IntPtr hglobal = IntPtr.Zero;
            try
            {
                hglobal = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CK_SLOT_INFO)));
                Checkerr(getSlotInfoFunc(slotID, hglobal), "C_GetSlotInfo");

                CK_SLOT_INFO slotInfo = (CK_SLOT_INFO)Marshal.PtrToStructure(hglobal, typeof(CK_SLOT_INFO));
                CK_TOKEN_INFO tokenInfo = default(CK_TOKEN_INFO);
                try
                {
                    tokenInfo = GetTokenInfo((int)slotID);
                }
                catch (Exception)
                { }

                RBR.D(aa, "PKCS11_SLOT_DESC", slotInfo.slotDescription);
                RBR.D(aa, "PKCS11_MANUFACTURER_ID", slotInfo.manufacturerID);
                // A version becomes a two-byte array, major then minor; for example, hardware 2.1
                // gives {2, 1}. f(Hashtable, string) builds its comparison arrays the same way.
                RBR.D(aa, "PKCS11_HARDWARE_VERSION", new byte[2]
                {
                    slotInfo.hardwareVersion.major[0],
                    slotInfo.hardwareVersion.minor[0]
                });
                RBR.D(aa, "PKCS11_FIRMWARE_VERSION", new byte[2]
                {
                    slotInfo.firmwareVersion.major[0],
                    slotInfo.firmwareVersion.minor[0]
                });
                RBR.D(aa, "PKCS11_TOKEN_LABEL", tokenInfo.label);
                RBR.D(aa, "PKCS11_TOKEN_MANUFACTURER_ID", tokenInfo.manufacturerID);
                RBR.D(aa, "PKCS11_TOKEN_MODEL", tokenInfo.model);
                RBR.D(aa, "PKCS11_SERIAL_NUMBER", tokenInfo.serialNumber);
            }
            finally
            {
                if (hglobal != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(hglobal);
                }
            }

            return new iTf
            {
                E = aa
            }.s(pin);
        }

        /// <summary>
        /// Reopens a key stored by T. It loads the library and slot named in aa, logs in with PIN
        /// ab, and requires the slot info, then the token info, then the certificate or PEM for the
        /// stored id to equal the stored values. Only then are the handles looked up again by id,
        /// keys replaced by one entry, and currentKey set to 0. Every failure leaves through the
        /// catch as error 202.
        /// </summary>
        public void f(Hashtable aa, string ab)
        {
            IntPtr hglobal = IntPtr.Zero;
            try
            {
                // The casts expect a string path and an int slot id, as written by T. A value of
                // another type throws InvalidCastException, which the catch below rewraps.
                f((string)RBR.K((IDictionary)aa, (object)"PKCS11_DLL_PATH"));
                v((int)RBR.K((IDictionary)aa, (object)"PKCS11_SLOT_ID"));
                g(ab);
                hglobal = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CK_SLOT_INFO)));

                Checkerr(getSlotInfoFunc(slotID, hglobal), "C_GetSlotInfo");

                CK_SLOT_INFO slotInfo = (CK_SLOT_INFO)Marshal.PtrToStructure(hglobal, typeof(CK_SLOT_INFO));
                CK_TOKEN_INFO tokenInfo = default(CK_TOKEN_INFO);
                try
                {
                    tokenInfo = GetTokenInfo((int)slotID);
                }
                catch (Exception)
                { }

                // Slot description, manufacturer and both versions are compared against the stored
                // arrays with RHz.Iw. A mismatch here leads to "Slot is not consistent" below.
                if (RHz.Iw(slotInfo.slotDescription, (byte[])RBR.K((IDictionary)aa, (object)"PKCS11_SLOT_DESC")) && RHz.Iw(slotInfo.manufacturerID, (byte[])RBR.K((IDictionary)aa, (object)"PKCS11_MANUFACTURER_ID")) && RHz.Iw(new byte[2]
                {
                    slotInfo.hardwareVersion.major[0],
                    slotInfo.hardwareVersion.minor[0]
                }, (byte[])RBR.K((IDictionary)aa, (object)"PKCS11_HARDWARE_VERSION")) && RHz.Iw(new byte[2]
                {
                    slotInfo.firmwareVersion.major[0],
                    slotInfo.firmwareVersion.minor[0]
                }, (byte[])RBR.K((IDictionary)aa, (object)"PKCS11_FIRMWARE_VERSION")))
                {
                    // Token fields are compared the same way. They come from GetTokenInfo and are
                    // null if that call failed.
                    if (RHz.Iw(tokenInfo.label, (byte[])RBR.K((IDictionary)aa, (object)"PKCS11_TOKEN_LABEL")) && RHz.Iw(tokenInfo.manufacturerID, (byte[])RBR.K((IDictionary)aa, (object)"PKCS11_TOKEN_MANUFACTURER_ID")) && RHz.Iw(tokenInfo.model, (byte[])RBR.K((IDictionary)aa, (object)"PKCS11_TOKEN_MODEL")) && RHz.Iw(tokenInfo.serialNumber, (byte[])RBR.K((IDictionary)aa, (object)"PKCS11_SERIAL_NUMBER")))
                    {
                        byte[] id = (byte[])RBR.K((IDictionary)aa, (object)"PKCS11_KEY_ID");
                        string storedPem = (string)RBR.K((IDictionary)aa, (object)"PKCS11_PUBLIC_KEY_PEM");
                        string currentPem = GetPublicKeyOrCertificate(id);
                        // The stored PEM must equal the one derived now from the same id, so a
                        // different key or certificate placed on the token under that id is
                        // rejected.
                        if (!storedPem.Equals(currentPem))
                        {
                            throw new RBi(202, "Invalid PKCS#11 certificate store");
                        }
                        currentKey = -1;
                        ulong[] handles = new ulong[2];
                        // handles[0] receives the public handle and handles[1] the private handle;
                        // each is 0 when no object with the id is found.
                        FindKeyHandles(id, handles);
                        if (handles[0] > 0)
                        {
                            keys.Clear();
                            // The fresh handles overwrite those in aa before the table is
                            // serialized again, so the new entry carries the handles just found.
                            RBR.D(aa, "PKCS11_PUBLIC_KEY_HANDLE", (object)handles[0]);
                            RBR.D(aa, "PKCS11_PRIVATE_KEY_HANDLE", (object)handles[1]);
                            iTs keyObj = new iTs(20, T(aa), ab, "*");
                            keys.Add((object)keyObj);
                            currentKey = 0;
                        }
                        // currentKey is still -1 when no public key matched, which this reports.
                        if (currentKey < 0)
                        {
                            throw new RBi(202, "No matched found");
                        }
                        return;
                    }
                    throw new RBi(202, "Token is not consistent");
                }
                throw new RBi(202, "Slot is not consistent");
            }
            catch (Exception ex2)
            {
                throw new RBi(202, "Failed to load certificate: " + RBi.U(ex2));
            }
            finally
            {
                if (hglobal != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(hglobal);
                }
            }
        }

        /// <summary>
        /// Accepts only entries for which aa.vi() is true. aa.J() and aa.U() supply the table and
        /// PIN for the two-argument f, the only overload that takes two arguments.
        /// </summary>
        public void a(iTs aa)
        {
            if (!aa.vi())
            {
                throw new RBi(202, "Cannot load a non-PKCS#11 certificate");
            }
            f(aa.J(), aa.U());
        }

        /// <summary>
        /// Signs inputData with the private key of the selected entry, using the current mechanism
        /// and parameter, and leaves the signature in outputData. The first C_Sign call passes no
        /// buffer to learn the length; the second fills a native buffer of that size and may report
        /// a lower length, and only that many bytes are copied. Example: a first reply of 256
        /// allocates 256 bytes, and a second reply of 256 yields a 256-byte signature.
        /// </summary>
        public void Ae()
        {
            CheckDllPath();
            if (!loggedIn)
            {
                throw new RBi(202, "Please login first.");
            }
            if (currentKey < 0)
            {
                throw new RBi(202, "No key is selected for the sign operation");
            }
            outputData = RHH.kzw;
            // The handle is resolved before the try, so an entry without a private key throws
            // before any native memory is allocated.
            IntPtr keyHandle = new IntPtr((long)GetPrivateKeyHandle(currentKey));
            CK_MECHANISM mech = default(CK_MECHANISM);
            IntPtr mechPtr = IntPtr.Zero;
            IntPtr outPtr = IntPtr.Zero;
            try
            {
                mech = InitMechanism(mechanism, algorithmParameter);
                mechPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CK_MECHANISM)));
                // fDeleteOld is false because mechPtr is fresh memory with no earlier structure to
                // release.
                Marshal.StructureToPtr(mech, mechPtr, fDeleteOld: false);
                int erro = signInitFunc(session, mechPtr, keyHandle);
                Checkerr(erro, "C_SignInit");

                IntPtr outLen = IntPtr.Zero;
                erro = signFunc(session, inputData, new IntPtr(inputData.Length), IntPtr.Zero, ref outLen);
                Checkerr(erro, "C_Sign");
                outPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(byte)) * (int)outLen);
                erro = signFunc(session, inputData, new IntPtr(inputData.Length), outPtr, ref outLen);
                Checkerr(erro, "C_Sign");

                outputData = new byte[(int)outLen];
                Marshal.Copy(outPtr, outputData, 0, (int)outLen);
            }
            finally
            {
                // pParameter is freed separately from mechPtr because InitMechanism allocated it
                // on its own and the copy in mechPtr only points to it.
                if (mech.pParameter != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mech.pParameter);
                }
                if (mechPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mechPtr);
                }
                if (outPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(outPtr);
                }
            }
        }

        /// <summary>
        /// Verifies signature aa over inputData with the public key of the selected entry; success
        /// means no exception was thrown. A null aa throws NullReferenceException at aa.Length,
        /// after C_VerifyInit has already run.
        /// </summary>
        public void B(byte[] aa)
        {
            CheckDllPath();
            if (!loggedIn)
            {
                throw new RBi(202, "Please login first.");
            }
            if (currentKey < 0)
            {
                throw new RBi(202, "No key is selected for the verify operation");
            }
            outputData = RHH.kzw;
            IntPtr keyHandle = new IntPtr((long)GetPublicKeyHandle(currentKey));
            CK_MECHANISM mech = default(CK_MECHANISM);
            IntPtr mechPtr = IntPtr.Zero;
            try
            {
                mech = InitMechanism(mechanism, algorithmParameter);
                mechPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CK_MECHANISM)));
                Marshal.StructureToPtr(mech, mechPtr, fDeleteOld: false);
                int erro = verifyInitFunc(session, mechPtr, keyHandle);
                Checkerr(erro, "C_VerifyInit");

                // The result is checked here rather than directly through Checkerr. Codes 192 and
                // 193, which Checkerr names CKR_SIGNATURE_INVALID and CKR_SIGNATURE_LEN_RANGE, get
                // their own error 900 message, and all other codes still go to Checkerr.
                erro = verifyFunc(session, inputData, new IntPtr(inputData.Length), aa, new IntPtr(aa.Length));
                if (erro == 192 || erro == 193)
                {
                    throw new RBi(900, "The supplied signature is invalid.");
                }
                Checkerr(erro, "C_Verify");
            }
            finally
            {
                if (mech.pParameter != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mech.pParameter);
                }
                if (mechPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mechPtr);
                }
            }
        }

        /// <summary>
        /// Encrypts inputData with the public key of the selected entry into outputData, using the
        /// same two-call length query as Ae.
        /// </summary>
        public void An()
        {
            CheckDllPath();
            if (!loggedIn)
            {
                throw new RBi(202, "Please login first.");
            }
            if (currentKey < 0)
            {
                throw new RBi(202, "No key is selected for the encrypt operation");
            }
            outputData = RHH.kzw;
            IntPtr keyHandle = new IntPtr((long)GetPublicKeyHandle(currentKey));
            CK_MECHANISM mech = default(CK_MECHANISM);
            IntPtr mechPtr = IntPtr.Zero;
            IntPtr outPtr = IntPtr.Zero;
            try
            {
                mech = InitMechanism(mechanism, algorithmParameter);
                mechPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CK_MECHANISM)));
                Marshal.StructureToPtr(mech, mechPtr, fDeleteOld: false);
                int erro = encryptInitFunc(session, mechPtr, keyHandle);
                Checkerr(erro, "C_EncryptInit");

                IntPtr outLen = IntPtr.Zero;
                erro = encryptFunc(session, inputData, new IntPtr(inputData.Length), IntPtr.Zero, ref outLen);
                Checkerr(erro, "C_Encrypt");
                outPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(byte)) * (int)outLen);
                erro = encryptFunc(session, inputData, new IntPtr(inputData.Length), outPtr, ref outLen);
                Checkerr(erro, "C_Encrypt");

                outputData = new byte[(int)outLen];
                Marshal.Copy(outPtr, outputData, 0, outputData.Length);
            }
            finally
            {
                if (mech.pParameter != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mech.pParameter);
                }
                if (mechPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mechPtr);
                }
                if (outPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(outPtr);
                }
            }
        }

        /// <summary>
        /// Decrypts inputData with the private key of the selected entry into outputData. The first
        /// C_Decrypt call only sizes the buffer; the second fills it and reports the actual
        /// plaintext length, which may be smaller, and only that length is copied.
        /// </summary>
        public void Ac()
        {
            CheckDllPath();
            if (!loggedIn)
            {
                throw new RBi(202, "Please login first.");
            }
            if (currentKey < 0)
            {
                throw new RBi(202, "No key is selected for the decrypt operation");
            }
            outputData = RHH.kzw;
            IntPtr keyHandle = new IntPtr((long)GetPrivateKeyHandle(currentKey));
            CK_MECHANISM mech = default(CK_MECHANISM);
            IntPtr mechPtr = IntPtr.Zero;
            IntPtr outPtr = IntPtr.Zero;
            try
            {
                mech = InitMechanism(mechanism, algorithmParameter);
                mechPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CK_MECHANISM)));
                Marshal.StructureToPtr(mech, mechPtr, fDeleteOld: false);
                int erro = decryptInitFunc(session, mechPtr, keyHandle);
                Checkerr(erro, "C_DecryptInit");

                IntPtr outLen = IntPtr.Zero;
                erro = decryptFunc(session, inputData, new IntPtr(inputData.Length), IntPtr.Zero, ref outLen);
                Checkerr(erro, "C_Decrypt");
                outPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(byte)) * (int)outLen);
                erro = decryptFunc(session, inputData, new IntPtr(inputData.Length), outPtr, ref outLen);
                Checkerr(erro, "C_Decrypt");

                outputData = new byte[(int)outLen];
                Marshal.Copy(outPtr, outputData, 0, outputData.Length);
            }
            finally
            {
                if (mech.pParameter != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mech.pParameter);
                }
                if (mechPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mechPtr);
                }
                if (outPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(outPtr);
                }
            }
        }

        /// <summary>
        /// Runs a dual sign-and-encrypt update with one mechanism, signing with the private key
        /// handle and encrypting with the public key handle. Both operations must be initialized
        /// before C_SignEncryptUpdate. Only
        /// the update output is returned; no final sign or encrypt call is made.
        /// </summary>
        public void Ah()
        {
            CheckDllPath();
            if (!loggedIn)
            {
                throw new RBi(202, "Please login first.");
            }
            if (currentKey < 0)
            {
                throw new RBi(202, "No key is selected for the sign and encrypt operation");
            }
            outputData = RHH.kzw;
            // keyHandle is the public handle for C_EncryptInit. The private handle for C_SignInit
            // is looked up inline, and either lookup throws when its handle is 0.
            IntPtr keyHandle = new IntPtr((long)GetPublicKeyHandle(currentKey));
            CK_MECHANISM mech = default(CK_MECHANISM);
            IntPtr mechPtr = IntPtr.Zero;
            IntPtr outPtr = IntPtr.Zero;
            try
            {
                mech = InitMechanism(mechanism, algorithmParameter);
                mechPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CK_MECHANISM)));
                Marshal.StructureToPtr(mech, mechPtr, fDeleteOld: false);
                int erro = signInitFunc(session, mechPtr, new IntPtr((long)GetPrivateKeyHandle(currentKey)));
                Checkerr(erro, "C_SignInit");
                erro = encryptInitFunc(session, mechPtr, keyHandle);
                Checkerr(erro, "C_EncryptInit");

                IntPtr outLen = IntPtr.Zero;
                // The buffer is sized by the length from the first update call, and the length
                // from the second call decides how many bytes are copied.
                erro = signEncryptUpdateFunc(session, inputData, new IntPtr(inputData.Length), IntPtr.Zero, ref outLen);
                Checkerr(erro, "C_SignEncryptUpdate");
                outPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(byte)) * (int)outLen);
                erro = signEncryptUpdateFunc(session, inputData, new IntPtr(inputData.Length), outPtr, ref outLen);
                Checkerr(erro, "C_SignEncryptUpdate");

                outputData = new byte[(int)outLen];
                Marshal.Copy(outPtr, outputData, 0, outputData.Length);
            }
            finally
            {
                if (mech.pParameter != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mech.pParameter);
                }
                if (mechPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mechPtr);
                }
                if (outPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(outPtr);
                }
            }
        }

        /// <summary>
        /// Runs a dual decrypt-and-verify update with one mechanism, decrypting with the private key
        /// handle and verifying with the public key handle. Only the update output is returned; no
        /// final call is made.
        /// </summary>
        public void AX()
        {
            CheckDllPath();
            if (!loggedIn)
            {
                throw new RBi(202, "Please login first.");
            }
            if (currentKey < 0)
            {
                throw new RBi(202, "No key is selected for the decrypt and verify operation");
            }
            outputData = RHH.kzw;
            // keyHandle is the private handle for C_DecryptInit. Decrypt is initialized before
            // verify, and the public handle for C_VerifyInit is looked up inline.
            IntPtr keyHandle = new IntPtr((long)GetPrivateKeyHandle(currentKey));
            CK_MECHANISM mech = default(CK_MECHANISM);
            IntPtr mechPtr = IntPtr.Zero;
            IntPtr outPtr = IntPtr.Zero;
            try
            {
                mech = InitMechanism(mechanism, algorithmParameter);
                mechPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CK_MECHANISM)));
                Marshal.StructureToPtr(mech, mechPtr, fDeleteOld: false);
                int erro = decryptInitFunc(session, mechPtr, keyHandle);
                Checkerr(erro, "C_DecryptInit");
                erro = verifyInitFunc(session, mechPtr, new IntPtr((long)GetPublicKeyHandle(currentKey)));
                Checkerr(erro, "C_VerifyInit");

                IntPtr outLen = IntPtr.Zero;
                // As in the other two-call operations, the first update only reports the length
                // and the second writes into a buffer of that size.
                erro = decryptVerifyUpdateFunc(session, inputData, new IntPtr(inputData.Length), IntPtr.Zero, ref outLen);
                Checkerr(erro, "C_DecryptVerifyUpdate");
                outPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(byte)) * (int)outLen);
                erro = decryptVerifyUpdateFunc(session, inputData, new IntPtr(inputData.Length), outPtr, ref outLen);
                Checkerr(erro, "C_DecryptVerifyUpdate");

                outputData = new byte[(int)outLen];
                Marshal.Copy(outPtr, outputData, 0, outputData.Length);
            }
            finally
            {
                if (mech.pParameter != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mech.pParameter);
                }
                if (mechPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mechPtr);
                }
                if (outPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(outPtr);
                }
            }
        }
        #endregion

        #region Advanced functions
        /// <summary>
        /// Generates a secret key on the token with the current mechanism, parameter, keyId and
        /// keyLength. The template uses the class value 4 that Ap searches as secret keys, sets
        /// eight one-byte attributes to 1 (token and those named sign, verify, encrypt, decrypt,
        /// wrap, unwrap and extractable), and adds a value length from keyLength. The new handle is
        /// kept only in keyHandle and nothing is added to keys, so Ap must run again to list it.
        /// </summary>
        public void AL()
        {
            CheckDllPath();
            if (!loggedIn)
            {
                throw new RBi(202, "Please login first.");
            }

            IntPtr keyHandle = IntPtr.Zero;
            CK_MECHANISM mech = default(CK_MECHANISM);
            IntPtr mechPtr = IntPtr.Zero;
            IntPtr templatePtr = IntPtr.Zero;
            CK_ATTRIBUTE[] template = null;
            try
            {
                mech = InitMechanism(mechanism, algorithmParameter);
                mechPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CK_MECHANISM)));
                Marshal.StructureToPtr(mech, mechPtr, fDeleteOld: false);
                // BitConverter.GetBytes(4) yields four bytes, {4, 0, 0, 0} on a little-endian
                // host, so the class value is written as a 32-bit integer.
                CK_ATTRIBUTE classAttribute = InitAttribute(0, BitConverter.GetBytes(4));
                CK_ATTRIBUTE idAttribute = InitAttribute(Yi, keyId);
                CK_ATTRIBUTE tokenAttribute = InitAttribute(1, new byte[1] { 1 });
                CK_ATTRIBUTE signAttribute = InitAttribute(jU, new byte[1] { 1 });
                CK_ATTRIBUTE verifyAttribute = InitAttribute(jl, new byte[1] { 1 });
                CK_ATTRIBUTE encryptAttribute = InitAttribute(jk, new byte[1] { 1 });
                CK_ATTRIBUTE decryptAttribute = InitAttribute(jj, new byte[1] { 1 });
                CK_ATTRIBUTE wrapAttribute = InitAttribute(jY, new byte[1] { 1 });
                CK_ATTRIBUTE unwrapAttribute = InitAttribute(jh, new byte[1] { 1 });
                CK_ATTRIBUTE extractableAttribute = InitAttribute(ja, new byte[1] { 1 });
                // With keyLength 32 the value is {32, 0, 0, 0}. Otherwise the attribute gets
                // RHH.kzw, and InitAttribute gives it a null pointer and zero length if that array
                // is null or empty.
                CK_ATTRIBUTE valueLenAttribute = InitAttribute(ji, keyLength > 0 ? BitConverter.GetBytes(keyLength) : RHH.kzw);
                template = new CK_ATTRIBUTE[11] { classAttribute, tokenAttribute, idAttribute, signAttribute, verifyAttribute, encryptAttribute, decryptAttribute, wrapAttribute, unwrapAttribute, extractableAttribute, valueLenAttribute };
                // AllocAttributesHeap copies only the struct headers. The value buffers stay owned
                // by template and are released by FreeAttributes in the finally, separately from
                // templatePtr.
                templatePtr = AllocAttributesHeap(template);

                int erro = generateKeyFunc(session, mechPtr, templatePtr, new IntPtr(template.Length), ref keyHandle);
                Checkerr(erro, "C_GenerateKey");
            }
            finally
            {
                if (mech.pParameter != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mech.pParameter);
                }
                if (mechPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mechPtr);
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

        /// <summary>
        /// Generates a key pair with keyId in both templates, then appends an entry built by
        /// InitKeyObj from the public handle. The public template asks for class 2, with attribute
        /// 289 set to keyLength, or to 1024 when unset (keyLength 0 gives {0, 4, 0, 0}); the
        /// private template asks for class 3. Because both halves carry keyId, InitKeyObj can find
        /// the private handle by that id.
        /// </summary>
        public void As()
        {
            CheckDllPath();
            if (!loggedIn)
            {
                throw new RBi(202, "Please login first.");
            }

            CK_MECHANISM mech = default(CK_MECHANISM);
            CK_ATTRIBUTE[] privateTemplate = null;
            CK_ATTRIBUTE[] publicTemplate = null;
            IntPtr privateKeyHandle = IntPtr.Zero;
            IntPtr publicKeyHandle = IntPtr.Zero;
            IntPtr privateTemplatePtr = IntPtr.Zero;
            IntPtr publicTemplatePtr = IntPtr.Zero;
            IntPtr mechPtr = IntPtr.Zero;
            try
            {
                mech = InitMechanism(mechanism, algorithmParameter);
                mechPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CK_MECHANISM)));
                Marshal.StructureToPtr(mech, mechPtr, fDeleteOld: false);
                publicTemplate = new CK_ATTRIBUTE[7]
                {
                    InitAttribute(0, BitConverter.GetBytes(2)),
                    InitAttribute(1, new byte[1] { 1 }),
                    InitAttribute(jk, new byte[1] { 1 }),
                    InitAttribute(jl, new byte[1] { 1 }),
                    InitAttribute(jY, new byte[1] { 1 }),
                    InitAttribute(289, BitConverter.GetBytes(keyLength > 0 ? keyLength : 1024)),
                    InitAttribute(Yi, keyId)
                };
                publicTemplatePtr = AllocAttributesHeap(publicTemplate);
                privateTemplate = new CK_ATTRIBUTE[7]
                {
                    InitAttribute(0, BitConverter.GetBytes(3)),
                    InitAttribute(1, new byte[1] { 1 }),
                    InitAttribute(jj, new byte[1] { 1 }),
                    InitAttribute(jh, new byte[1] { 1 }),
                    InitAttribute(jU, new byte[1] { 1 }),
                    InitAttribute(ja, new byte[1] { 1 }),
                    InitAttribute(Yi, keyId)
                };
                privateTemplatePtr = AllocAttributesHeap(privateTemplate);
                int erro = generateKeyPairFunc(session, mechPtr, publicTemplatePtr, new IntPtr(publicTemplate.Length), privateTemplatePtr, new IntPtr(privateTemplate.Length), ref publicKeyHandle, ref privateKeyHandle);
                Checkerr(erro, "C_GenerateKeyPair");
                // The public handle is widened through long to ulong. The private handle is not
                // used after the call because InitKeyObj finds it again by keyId.
                keys.Add((object)InitKeyObj((ulong)(long)publicKeyHandle));
            }
            finally
            {
                if (mech.pParameter != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mech.pParameter);
                }
                if (mechPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mechPtr);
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

        /// <summary>
        /// Wraps the key at index aa, with the selected entry as the wrapping key, and leaves the
        /// wrapped bytes in outputData. Both handles come from GetKeyHandle, which prefers the
        /// private handle and falls back to the public one. Both lookups run before the try, so a
        /// bad index throws before anything is allocated.
        /// </summary>
        public void z(int aa)
        {
            CheckDllPath();
            if (!loggedIn)
            {
                throw new RBi(202, "Please login first.");
            }
            if (currentKey < 0)
            {
                throw new RBi(202, "No key is selected for the wrap key operation");
            }
            outputData = RHH.kzw;

            CK_MECHANISM mech = default(CK_MECHANISM);
            IntPtr mechPtr = IntPtr.Zero;
            IntPtr outPtr = IntPtr.Zero;
            long wrappingKey = (long)GetKeyHandle(currentKey);
            long keyToWrap = (long)GetKeyHandle(aa);
            try
            {
                mech = InitMechanism(mechanism, algorithmParameter);
                mechPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CK_MECHANISM)));
                Marshal.StructureToPtr(mech, mechPtr, fDeleteOld: false);
                IntPtr outLen = IntPtr.Zero;
                // The first C_WrapKey call passes no buffer to get the wrapped length; the second
                // writes into a buffer of that size.
                int erro = wrapKeyFunc(session, mechPtr, new IntPtr(wrappingKey), new IntPtr(keyToWrap), IntPtr.Zero, ref outLen);
                Checkerr(erro, "C_WrapKey");
                outPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(byte)) * (int)outLen);
                erro = wrapKeyFunc(session, mechPtr, new IntPtr(wrappingKey), new IntPtr(keyToWrap), outPtr, ref outLen);
                Checkerr(erro, "C_WrapKey");

                outputData = new byte[(int)outLen];
                Marshal.Copy(outPtr, outputData, 0, outputData.Length);
            }
            finally
            {
                if (mech.pParameter != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mech.pParameter);
                }
                if (mechPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mechPtr);
                }
                if (outPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(outPtr);
                }
            }
        }

        /// <summary>
        /// Unwraps inputData with the selected entry's key into a new token object whose template
        /// sets class aa and key type ab as 32-bit values; for example, aa 4 gives {4, 0, 0, 0}.
        /// InitKeyObj then builds the entry that is appended to keys. It returns a bare iTs for
        /// class 4 and null for classes other than 2, 3 and 4, and that result is added as is.
        /// </summary>
        public void n(int aa, int ab)
        {
            CheckDllPath();
            if (!loggedIn)
            {
                throw new RBi(202, "Please login first.");
            }
            if (currentKey < 0)
            {
                throw new RBi(202, "No key is selected for the unwrap key operation");
            }

            CK_MECHANISM mech = default(CK_MECHANISM);
            IntPtr mechPtr = IntPtr.Zero;
            IntPtr templatePtr = IntPtr.Zero;
            IntPtr wrappedPtr = IntPtr.Zero;
            CK_ATTRIBUTE[] template = null;

            long unwrappingKey = (long)GetKeyHandle(currentKey);
            try
            {
                mech = InitMechanism(mechanism, algorithmParameter);
                mechPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CK_MECHANISM)));
                Marshal.StructureToPtr(mech, mechPtr, fDeleteOld: false);
                // The wrapped bytes are copied to native memory because the delegate takes a
                // pointer rather than a managed array. The length passed is inputData.Length.
                wrappedPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(byte)) * inputData.Length);
                Marshal.Copy(inputData, 0, wrappedPtr, inputData.Length);
                template = new CK_ATTRIBUTE[2]
                {
                    InitAttribute(0, BitConverter.GetBytes(aa)),
                    InitAttribute(256, BitConverter.GetBytes(ab))
                };
                templatePtr = AllocAttributesHeap(template);
                IntPtr keyHandle = IntPtr.Zero;
                int erro = unwrapKeyFunc(session, mechPtr, new IntPtr(unwrappingKey), wrappedPtr, new IntPtr(inputData.Length), templatePtr, new IntPtr(template.Length), ref keyHandle);
                Checkerr(erro, "C_UnwrapKey");
                keys.Add((object)InitKeyObj((ulong)(long)keyHandle));
            }
            finally
            {
                if (mech.pParameter != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mech.pParameter);
                }
                if (mechPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(mechPtr);
                }
                if (templatePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(templatePtr);
                }
                if (wrappedPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(wrappedPtr);
                }
                if (template != null)
                {
                    FreeAttributes(template);
                }
            }
        }

        /// <summary>
        /// Destroys the token objects behind entry aa, public handle first and then private,
        /// skipping any handle of 0. The entry stays in keys; DestroyObject enforces the loaded and
        /// logged-in checks.
        /// </summary>
        public void Ku(int aa)
        {
            if (aa < 0 || aa >= keys.Count)
            {
                throw new RBi(202, "Invalid key index");
            }
            iTs keyObj = (iTs)keys.s(aa);
            ulong publicHandle = (ulong)RBR.K((IDictionary)keyObj.J(), (object)"PKCS11_PUBLIC_KEY_HANDLE");
            if (publicHandle > 0)
            {
                DestroyObject((long)publicHandle);
            }
            ulong privateHandle = (ulong)RBR.K((IDictionary)keyObj.J(), (object)"PKCS11_PRIVATE_KEY_HANDLE");
            if (privateHandle > 0)
            {
                DestroyObject((long)privateHandle);
            }
        }

        /// <summary>
        /// Destroys only the public handle of entry aa. Any private key and the keys entry are left
        /// in place.
        /// </summary>
        public void KK(int aa)
        {
            if (aa < 0 || aa >= keys.Count)
            {
                throw new RBi(202, "Invalid certificate index");
            }
            ulong publicHandle = (ulong)RBR.K((IDictionary)((iTs)keys.s(aa)).J(), (object)"PKCS11_PUBLIC_KEY_HANDLE");
            if (publicHandle > 0)
            {
                DestroyObject((long)publicHandle);
            }
        }

        /// <summary>
        /// Every destroy request passes through here, so the loaded and logged-in checks happen
        /// before any native call.
        /// </summary>
        private void DestroyObject(long aa)
        {
            CheckDllPath();
            if (!loggedIn)
            {
                throw new RBi(202, "Please login first.");
            }
            int erro = destroyObjectFunc(session, new IntPtr(aa));
            Checkerr(erro, "C_DestroyObject");
        }

        #endregion

        /// <summary>
        /// Forwards slot details found by AJ to the listener. Without a listener the call does
        /// nothing.
        /// </summary>
        public void a(int aa, string ab, string ac, bool ad, string ae, string af, string ag)
        {
            if (listener != null)
            {
                listener.L(aa, ab, ac, ad, ae, af, ag);
            }
        }

        /// <summary>
        /// Forwards a slot event from WatchSlotEvents: ab is 0 when the slot still holds a token
        /// and 1 when it does not.
        /// </summary>
        public void c(int aa, int ab)
        {
            if (listener != null)
            {
                listener.G(aa, ab);
            }
        }

        /// <summary>
        /// Overrides the base hook and forwards to the listener's h; without a listener it does
        /// nothing.
        /// </summary>
        public override void FG(int aa, string ab)
        {
            if (listener != null)
            {
                listener.h(aa, ab);
            }
        }

        /// <summary>
        /// Forwards one found key to the listener: the id, the label text, the value bytes or
        /// RHz.Ho of the PEM, the type name, the key type, and the index in keys (-1 when no entry
        /// was stored).
        /// </summary>
        public void c(byte[] aa, string ab, byte[] ac, string ad, int ae, int af)
        {
            if (listener != null)
            {
                listener.t(aa, ab, ac, ad, ae, af);
            }
        }

        #region Private functions
        /// <summary>
        /// Reads token info for slot aa into native memory and copies it into a managed struct.
        /// Errors throw through Checkerr; every caller catches them and keeps a default struct.
        /// </summary>
        private CK_TOKEN_INFO GetTokenInfo(int aa)
        {
            CK_TOKEN_INFO tokenInfo = default(CK_TOKEN_INFO);
            IntPtr ptr = IntPtr.Zero;
            try
            {
                ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CK_TOKEN_INFO)));
                int erro = getTokenInfoFunc(new IntPtr(aa), ptr);
                Checkerr(erro, "C_GetTokenInfo");

                tokenInfo = (CK_TOKEN_INFO)Marshal.PtrToStructure(ptr, typeof(CK_TOKEN_INFO));
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
            return tokenInfo;
        }

        /// <summary>
        /// When aa is true, tears everything down through w(); false does nothing.
        /// </summary>
        public override void kt(bool aa)
        {
            if (aa)
            {
                w();
            }
        }

        /// <summary>
        /// Polls the library for slot events until stopEventThread is set. Result 8 sleeps 200 ms
        /// before polling again; result 0 reads the slots with a token and reports whether the
        /// event slot is among them; any other result loops again at once. Example: an event on
        /// slot 3 with present slots {1, 3} calls c(3, 0), and with {1} it calls c(3, 1).
        /// </summary>
        private void WatchSlotEvents()
        {
            uint eventSlot = 0u;
            while (!stopEventThread)
            {
                int erro = waitForSlotEventFunc(new IntPtr(1), ref eventSlot, IntPtr.Zero);
                if (erro == 8)
                {
                    Thread.Sleep(200);
                    continue;
                }
                if (erro == 0)
                {
                    IntPtr countPtr = IntPtr.Zero;
                    // The total slot count sizes the array for the list of slots with a token.
                    // When there are no slots at all, nothing is reported. The result codes of
                    // these two calls are not checked here.
                    getSlotListFunc(false, null, ref countPtr);
                    if (!(countPtr == IntPtr.Zero))
                    {
                        uint[] slotList = new uint[(int)countPtr];
                        getSlotListFunc(true, slotList, ref countPtr);
                        bool present = false;
                        for (int i = 0; i < (int)countPtr; i++)
                        {
                            if (slotList[i] == eventSlot)
                            {
                                present = true;
                                break;
                            }
                        }
                        c((int)eventSlot, present ? 0 : 1);
                    }
                }
            }
        }

        /// <summary>
        /// Unloads anything loaded before through w(), then loads dllPath and binds each entry
        /// point by name. An absent entry point throws 202 naming it. C_Initialize is called last
        /// with a null argument; results 0 and 401 (CKR_CRYPTOKI_ALREADY_INITIALIZED in Checkerr)
        /// both count as success, so a library that reports it is already initialized is accepted.
        /// </summary>
        private void LoadLibraryFunctions()
        {
            w();
            // When RHz.Lx(dllPath) is true, nothing is loaded and no error is raised; CheckDllPath
            // applies the same test, so later calls fail instead.
            if (RHz.Lx(dllPath))
            {
                return;
            }
            try
            {
                libraryHandle = LoadLibrary(dllPath);
                if (libraryHandle == IntPtr.Zero)
                {
                    // A null handle from LoadLibrary throws with code 0, and the catch below still
                    // resets dllPath.
                    throw new RBi(0, "Failed to load library.");
                }
                IntPtr procAddress = GetProcAddress(libraryHandle, "C_Initialize");
                if (procAddress == IntPtr.Zero)
                {
                    throw new RBi(202, "Invalid library: Cannot load C_Initialize function.");
                }
                initializeFunc = (InitializeDelegate)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(InitializeDelegate));

                procAddress = GetProcAddress(libraryHandle, "C_Finalize");
                if (procAddress == IntPtr.Zero)
                {
                    throw new RBi(202, "Invalid library: Cannot load C_Finalize function.");
                }
                finalizeFunc = (FinalizeDelegate)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(FinalizeDelegate));

                procAddress = GetProcAddress(libraryHandle, "C_GetSlotList");
                if (procAddress == IntPtr.Zero)
                {
                    throw new RBi(202, "Invalid library: Cannot load C_GetSlotList function.");
                }
                getSlotListFunc = (GetSlotListDelegate)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(GetSlotListDelegate));

                procAddress = GetProcAddress(libraryHandle, "C_GetSlotInfo");
                if (procAddress == IntPtr.Zero)
                {
                    throw new RBi(202, "Invalid library: Cannot load C_GetSlotInfo function.");
                }
                getSlotInfoFunc = (GetSlotInfoDelegate)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(GetSlotInfoDelegate));

                procAddress = GetProcAddress(libraryHandle, "C_OpenSession");
                if (procAddress == IntPtr.Zero)
                {
                    throw new RBi(202, "Invalid library: Cannot load C_OpenSession function.");
                }
                openSessionFunc = (OpenSessionDelegate)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(OpenSessionDelegate));

                procAddress = GetProcAddress(libraryHandle, "C_CloseSession");
                if (procAddress == IntPtr.Zero)
                {
                    throw new RBi(202, "Invalid library: Cannot load C_CloseSession function.");
                }
                closeSessionFunc = (CloseSessionDelegate)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(CloseSessionDelegate));

                procAddress = GetProcAddress(libraryHandle, "C_Login");
                if (procAddress == IntPtr.Zero)
                {
                    throw new RBi(202, "Invalid library: Cannot load C_Login function.");
                }
                loginFunc = (LoginDelegate)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(LoginDelegate));

                procAddress = GetProcAddress(libraryHandle, "C_Logout");
                if (procAddress == IntPtr.Zero)
                {
                    throw new RBi(202, "Invalid library: Cannot load C_Logout function.");
                }
                logoutFunc = (LogoutDelegate)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(LogoutDelegate));

                procAddress = GetProcAddress(libraryHandle, "C_FindObjectsInit");
                if (procAddress == IntPtr.Zero)
                {
                    throw new RBi(202, "Invalid library: Cannot load C_FindObjectsInit function.");
                }
                findObjectsInitFunc = (FindObjectsInitDelegate)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(FindObjectsInitDelegate));

                procAddress = GetProcAddress(libraryHandle, "C_FindObjects");
                if (procAddress == IntPtr.Zero)
                {
                    throw new RBi(202, "Invalid library: Cannot load C_FindObjects function.");
                }
                findObjectsFunc = (FindObjectsDelegate)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(FindObjectsDelegate));

                procAddress = GetProcAddress(libraryHandle, "C_FindObjectsFinal");
                if (procAddress == IntPtr.Zero)
                {
                    throw new RBi(202, "Invalid library: Cannot load C_FindObjectsFinal function.");
                }
                findObjectsFinalFunc = (FindObjectsFinalDelegate)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(FindObjectsFinalDelegate));

                procAddress = GetProcAddress(libraryHandle, "C_GetAttributeValue");
                if (procAddress == IntPtr.Zero)
                {
                    throw new RBi(202, "Invalid library: Cannot load C_GetAttributeValue function.");
                }
                getAttributeValueFunc = (GetAttributeValueDelegate)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(GetAttributeValueDelegate));

                procAddress = GetProcAddress(libraryHandle, "C_GetTokenInfo");
                if (procAddress == IntPtr.Zero)
                {
                    throw new RBi(202, "Invalid library: Cannot load C_GetTokenInfo function.");
                }
                getTokenInfoFunc = (GetTokenInfoDelegate)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(GetTokenInfoDelegate));

                procAddress = GetProcAddress(libraryHandle, "C_SignInit");
                if (procAddress == IntPtr.Zero)
                {
                    throw new RBi(202, "Invalid library: Cannot load C_SignInit function.");
                }
                signInitFunc = (SignInitDelegate)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(SignInitDelegate));

                procAddress = GetProcAddress(libraryHandle, "C_Sign");
                if (procAddress == IntPtr.Zero)
                {
                    throw new RBi(202, "Invalid library: Cannot load C_Sign function.");
                }
                signFunc = (SignDelegate)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(SignDelegate));

                procAddress = GetProcAddress(libraryHandle, "C_VerifyInit");
                if (procAddress == IntPtr.Zero)
                {
                    throw new RBi(202, "Invalid library: Cannot load C_VerifyInit function.");
                }
                verifyInitFunc = (VerifyInitDelegate)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(VerifyInitDelegate));

                procAddress = GetProcAddress(libraryHandle, "C_Verify");
                if (procAddress == IntPtr.Zero)
                {
                    throw new RBi(202, "Invalid library: Cannot load C_Verify function.");
                }
                verifyFunc = (VerifyDelegate)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(VerifyDelegate));

                procAddress = GetProcAddress(libraryHandle, "C_EncryptInit");
                if (procAddress == IntPtr.Zero)
                {
                    throw new RBi(202, "Invalid library: Cannot load C_EncryptInit function.");
                }
                encryptInitFunc = (EncryptInitDelegate)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(EncryptInitDelegate));

                procAddress = GetProcAddress(libraryHandle, "C_Encrypt");
                if (procAddress == IntPtr.Zero)
                {
                    throw new RBi(202, "Invalid library: Cannot load C_Encrypt function.");
                }
                encryptFunc = (EncryptDelegate)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(EncryptDelegate));

                procAddress = GetProcAddress(libraryHandle, "C_DecryptInit");
                if (procAddress == IntPtr.Zero)
                {
                    throw new RBi(202, "Invalid library: Cannot load C_DecryptInit function.");
                }
                decryptInitFunc = (DecryptInitDelegate)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(DecryptInitDelegate));

                procAddress = GetProcAddress(libraryHandle, "C_Decrypt");
                if (procAddress == IntPtr.Zero)
                {
                    throw new RBi(202, "Invalid library: Cannot load C_Decrypt function.");
                }
                decryptFunc = (DecryptDelegate)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(DecryptDelegate));

                procAddress = GetProcAddress(libraryHandle, "C_SignEncryptUpdate");
                if (procAddress == IntPtr.Zero)
                {
                    throw new RBi(202, "Invalid library: Cannot load C_SignEncryptUpdate function.");
                }
                signEncryptUpdateFunc = (SignEncryptUpdateDelegate)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(SignEncryptUpdateDelegate));

                procAddress = GetProcAddress(libraryHandle, "C_DecryptVerifyUpdate");
                if (procAddress == IntPtr.Zero)
                {
                    throw new RBi(202, "Invalid library: Cannot load C_DecryptVerifyUpdate function.");
                }
                decryptVerifyUpdateFunc = (DecryptVerifyUpdateDelegate)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(DecryptVerifyUpdateDelegate));

                procAddress = GetProcAddress(libraryHandle, "C_GenerateKey");
                if (procAddress == IntPtr.Zero)
                {
                    throw new RBi(202, "Invalid library: Cannot load C_GenerateKey function.");
                }
                generateKeyFunc = (GenerateKeyDelegate)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(GenerateKeyDelegate));

                procAddress = GetProcAddress(libraryHandle, "C_GenerateKeyPair");
                if (procAddress == IntPtr.Zero)
                {
                    throw new RBi(202, "Invalid library: Cannot load C_GenerateKeyPair function.");
                }
                generateKeyPairFunc = (GenerateKeyPairDelegate)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(GenerateKeyPairDelegate));

                procAddress = GetProcAddress(libraryHandle, "C_WrapKey");
                if (procAddress == IntPtr.Zero)
                {
                    throw new RBi(202, "Invalid library: Cannot load C_WrapKey function.");
                }
                wrapKeyFunc = (WrapKeyDelegate)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(WrapKeyDelegate));

                procAddress = GetProcAddress(libraryHandle, "C_UnwrapKey");
                if (procAddress == IntPtr.Zero)
                {
                    throw new RBi(202, "Invalid library: Cannot load C_UnwrapKey function.");
                }
                unwrapKeyFunc = (UnwrapKeyDelegate)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(UnwrapKeyDelegate));

                procAddress = GetProcAddress(libraryHandle, "C_DestroyObject");
                if (procAddress == IntPtr.Zero)
                {
                    throw new RBi(202, "Invalid library: Cannot load C_DestroyObject function.");
                }
                destroyObjectFunc = (DestroyObjectDelegate)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(DestroyObjectDelegate));

                procAddress = GetProcAddress(libraryHandle, "C_WaitForSlotEvent");
                if (procAddress == IntPtr.Zero)
                {
                    throw new RBi(202, "Invalid library: Cannot load C_WaitForSlotEvent function.");
                }
                waitForSlotEventFunc = (WaitForSlotEventDelegate)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(WaitForSlotEventDelegate));


                // Initialization comes after every symbol is resolved, so a library that lacks an
                // entry point is never initialized.
                int erro = initializeFunc(IntPtr.Zero);
                switch (erro)
                {
                    case 0:
                    case 401:
                        break;
                    default:
                        throw new RBi(900, "Failed to initialize the PKCS#11 library, ErrroCode: " + erro.ToString());
                }
            }
            catch (Exception ex)
            {
                // On any failure dllPath is reset to "" and the module is freed, so a partly bound
                // library is not kept. The original exception is wrapped in RBi.
                dllPath = "";
                if (libraryHandle != IntPtr.Zero)
                {
                    FreeLibrary(libraryHandle);
                    libraryHandle = IntPtr.Zero;
                }
                throw new RBi(ex);
            }
        }

        /// <summary>
        /// Guard at the top of most session, key and crypto methods: throws 202 when
        /// RHz.Lx(dllPath) is true.
        /// </summary>
        private void CheckDllPath()
        {
            if (RHz.Lx(dllPath))
            {
                throw new RBi(202, "Please set DllPath first.");
            }
        }

        /// <summary>
        /// Turns a nonzero result into RBi error 900 whose message names the function and the code;
        /// 0 returns quietly. Codes not listed are shown as vendor defined with eight hex digits.
        /// For example, 0x80000001 arrives as the negative int -2147483647, and ToString("X8")
        /// prints 80000001.
        /// </summary>
        private void Checkerr(int er, string fun)
        {
            string text = "Failed to call function " + fun + ": ";
            switch (er)
            {
                case 0:
                    return;
                case 1:
                    text += "CKR_CANCEL(0x00000001)";
                    break;
                case 2:
                    text += "CKR_HOST_MEMORY(0x00000002)";
                    break;
                case 3:
                    text += "CKR_SLOT_ID_INVALID(0x00000003)";
                    break;
                case 5:
                    text += "CKR_GENERAL_ERROR(0x00000005)";
                    break;
                case 6:
                    text += "CKR_FUNCTION_FAILED(0x00000006)";
                    break;
                case 7:
                    text += "CKR_ARGUMENTS_BAD(0x00000007)";
                    break;
                case 8:
                    text += "CKR_NO_EVENT(0x00000008)";
                    break;
                case 9:
                    text += "CKR_NEED_TO_CREATE_THREADS(0x00000009)";
                    break;
                case 10:
                    text += "CKR_CANT_LOCK(0x0000000A)";
                    break;
                case 16:
                    text += "CKR_ATTRIBUTE_READ_ONLY(0x00000010)";
                    break;
                case 17:
                    text += "CKR_ATTRIBUTE_SENSITIVE(0x00000011)";
                    break;
                case 18:
                    text += "CKR_ATTRIBUTE_TYPE_INVALID(0x00000012)";
                    break;
                case 19:
                    text += "CKR_ATTRIBUTE_VALUE_INVALID(0x00000013)";
                    break;
                case 32:
                    text += "CKR_DATA_INVALID(0x00000020)";
                    break;
                case 33:
                    text += "CKR_DATA_LEN_RANGE(0x00000021)";
                    break;
                case 48:
                    text += "CKR_DEVICE_ERROR(0x00000030)";
                    break;
                case 49:
                    text += "CKR_DEVICE_MEMORY(0x00000031)";
                    break;
                case 50:
                    text += "CKR_DEVICE_REMOVED(0x00000032)";
                    break;
                case 64:
                    text += "CKR_ENCRYPTED_DATA_INVALID(0x00000040)";
                    break;
                case 65:
                    text += "CKR_ENCRYPTED_DATA_LEN_RANGE(0x00000041)";
                    break;
                case 80:
                    text += "CKR_FUNCTION_CANCELED(0x00000050)";
                    break;
                case 81:
                    text += "CKR_FUNCTION_NOT_PARALLEL(0x00000051)";
                    break;
                case 84:
                    text += "CKR_FUNCTION_NOT_SUPPORTED(0x00000054)";
                    break;
                case 96:
                    text += "CKR_KEY_HANDLE_INVALID(0x00000060)";
                    break;
                case 98:
                    text += "CKR_KEY_SIZE_RANGE(0x00000062)";
                    break;
                case 99:
                    text += "CKR_KEY_TYPE_INCONSISTENT(0x00000063)";
                    break;
                case 100:
                    text += "CKR_KEY_NOT_NEEDED(0x00000064)";
                    break;
                case 101:
                    text += "CKR_KEY_CHANGED(0x00000065)";
                    break;
                case 102:
                    text += "CKR_KEY_NEEDED(0x00000066)";
                    break;
                case 103:
                    text += "CKR_KEY_INDIGESTIBLE(0x00000067)";
                    break;
                case 104:
                    text += "CKR_KEY_FUNCTION_NOT_PERMITTED(0x00000068)";
                    break;
                case 105:
                    text += "CKR_KEY_NOT_WRAPPABLE(0x00000069)";
                    break;
                case 106:
                    text += "CKR_KEY_UNEXTRACTABLE(0x0000006A)";
                    break;
                case 112:
                    text += "CKR_MECHANISM_INVALID(0x00000070)";
                    break;
                case 113:
                    text += "CKR_MECHANISM_PARAM_INVALID(0x00000071)";
                    break;
                case 130:
                    text += "CKR_OBJECT_HANDLE_INVALID(0x00000082)";
                    break;
                case 144:
                    text += "CKR_OPERATION_ACTIVE(0x00000090)";
                    break;
                case 145:
                    text += "CKR_OPERATION_NOT_INITIALIZED(0x00000091)";
                    break;
                case 160:
                    text += "CKR_PIN_INCORRECT(0x000000A0)";
                    break;
                case 161:
                    text += "CKR_PIN_INVALID(0x000000A1)";
                    break;
                case 162:
                    text += "CKR_PIN_LEN_RANGE(0x000000A2)";
                    break;
                case 163:
                    text += "CKR_PIN_EXPIRED(0x000000A3)";
                    break;
                case 164:
                    text += "CKR_PIN_LOCKED(0x000000A4)";
                    break;
                case 176:
                    text += "CKR_SESSION_CLOSED(0x000000B0)";
                    break;
                case 177:
                    text += "CKR_SESSION_COUNT(0x000000B1)";
                    break;
                case 179:
                    text += "CKR_SESSION_HANDLE_INVALID(0x000000B3)";
                    break;
                case 180:
                    text += "CKR_SESSION_PARALLEL_NOT_SUPPORTED(0x000000B4)";
                    break;
                case 181:
                    text += "CKR_SESSION_READ_ONLY(0x000000B5)";
                    break;
                case 182:
                    text += "CKR_SESSION_EXISTS(0x000000B6)";
                    break;
                case 183:
                    text += "CKR_SESSION_READ_ONLY_EXISTS(0x000000B7)";
                    break;
                case 184:
                    text += "CKR_SESSION_READ_WRITE_SO_EXISTS(0x000000B8)";
                    break;
                case 192:
                    text += "CKR_SIGNATURE_INVALID(0x000000C0)";
                    break;
                case 193:
                    text += "CKR_SIGNATURE_LEN_RANGE(0x000000C1)";
                    break;
                case 208:
                    text += "CKR_TEMPLATE_INCOMPLETE(0x000000D0)";
                    break;
                case 209:
                    text += "CKR_TEMPLATE_INCONSISTENT(0x000000D1)";
                    break;
                case 224:
                    text += "CKR_TOKEN_NOT_PRESENT(0x000000E0)";
                    break;
                case 225:
                    text += "CKR_TOKEN_NOT_RECOGNIZED(0x000000E1)";
                    break;
                case 226:
                    text += "CKR_TOKEN_WRITE_PROTECTED(0x000000E2)";
                    break;
                case 240:
                    text += "CKR_UNWRAPPING_KEY_HANDLE_INVALID(0x000000F0)";
                    break;
                case 241:
                    text += "CKR_UNWRAPPING_KEY_SIZE_RANGE(0x000000F1)";
                    break;
                case 242:
                    text += "CKR_UNWRAPPING_KEY_TYPE_INCONSISTENT(0x000000F2)";
                    break;
                case 256:
                    text += "CKR_USER_ALREADY_LOGGED_IN(0x00000100)";
                    break;
                case 257:
                    text += "CKR_USER_NOT_LOGGED_IN(0x00000101)";
                    break;
                case 258:
                    text += "CKR_USER_PIN_NOT_INITIALIZED(0x00000102)";
                    break;
                case 259:
                    text += "CKR_USER_TYPE_INVALID(0x00000103)";
                    break;
                case 260:
                    text += "CKR_USER_ANOTHER_ALREADY_LOGGED_IN(0x00000104)";
                    break;
                case 261:
                    text += "CKR_USER_TOO_MANY_TYPES(0x00000105)";
                    break;
                case 272:
                    text += "CKR_WRAPPED_KEY_INVALID(0x00000110)";
                    break;
                case 274:
                    text += "CKR_WRAPPED_KEY_LEN_RANGE(0x00000112)";
                    break;
                case 275:
                    text += "CKR_WRAPPING_KEY_HANDLE_INVALID(0x00000113)";
                    break;
                case 276:
                    text += "CKR_WRAPPING_KEY_SIZE_RANGE(0x00000114)";
                    break;
                case 277:
                    text += "CKR_WRAPPING_KEY_TYPE_INCONSISTENT(0x00000115)";
                    break;
                case 288:
                    text += "CKR_RANDOM_SEED_NOT_SUPPORTED(0x00000120)";
                    break;
                case 289:
                    text += "CKR_RANDOM_NO_RNG(0x00000121)";
                    break;
                case 304:
                    text += "CKR_DOMAIN_PARAMS_INVALID(0x00000130)";
                    break;
                case 336:
                    text += "CKR_BUFFER_TOO_SMALL(0x00000150)";
                    break;
                case 352:
                    text += "CKR_SAVED_STATE_INVALID(0x00000160)";
                    break;
                case 368:
                    text += "CKR_INFORMATION_SENSITIVE(0x00000170)";
                    break;
                case 384:
                    text += "CKR_STATE_UNSAVEABLE(0x00000180)";
                    break;
                case 400:
                    text += "CKR_CRYPTOKI_NOT_INITIALIZED(0x00000190)";
                    break;
                case 401:
                    text += "CKR_CRYPTOKI_ALREADY_INITIALIZED(0x00000191)";
                    break;
                case 416:
                    text += "CKR_MUTEX_BAD(0x000001A0)";
                    break;
                case 417:
                    text += "CKR_MUTEX_NOT_LOCKED(0x000001A1)";
                    break;
                case 432:
                    text += "CKR_NEW_PIN_MODE(0x000001B0)";
                    break;
                case 433:
                    text += "CKR_NEXT_OTP(0x000001B1)";
                    break;
                case 512:
                    text += "CKR_FUNCTION_REJECTED(0x00000200)";
                    break;
                default:
                    text = text + "CKR_VENDOR_DEFINED(0x" + er.ToString("X8") + ")";
                    break;
            }
            throw new RBi(900, text);
        }

        /// <summary>
        /// Returns session-level settings to their defaults without touching the library, the
        /// session handle or userType. v and z() call it. It clears keys in place, so a reference
        /// returned by s() then sees an empty list.
        /// </summary>
        private void ResetState()
        {
            pin = "";
            loggedIn = false;
            currentKey = -1;
            slotID = InvalidSlotId;
            mechanism = 1;
            keyId = RHH.kzw;
            keyLength = -1;
            algorithmParameter = RHH.kzw;
            inputData = RHH.kzw;
            outputData = RHH.kzw;
            keys.Clear();
        }

        /// <summary>
        /// Builds one attribute holding a native copy of ab, which the caller must release through
        /// FreeAttributes. A null or empty ab gives a null pointer and zero length, which is how
        /// GetKeyObjAttributes asks the library for value sizes. Example: new byte[] { 1 }
        /// allocates one byte and sets ulValueLen to 1.
        /// </summary>
        private CK_ATTRIBUTE InitAttribute(int aa, byte[] ab)
        {
            CK_ATTRIBUTE attribute = default(CK_ATTRIBUTE);
            attribute.attribute = aa;
            if (ab != null && ab.Length != 0)
            {
                attribute.ulValueLen = ab.Length;
                attribute.pValue = Marshal.AllocHGlobal(ab.Length);
                Marshal.Copy(ab, 0, attribute.pValue, ab.Length);
            }
            else
            {
                attribute.ulValueLen = 0;
                attribute.pValue = IntPtr.Zero;
            }
            return attribute;
        }

        /// <summary>
        /// Lays the attributes out as one contiguous native array, with element i at ptr + i ×
        /// Marshal.SizeOf(CK_ATTRIBUTE); with 16-byte elements the third starts 32 bytes in. Only
        /// headers are copied, so the value pointers are shared with aa, and freeing the block with
        /// FreeHGlobal leaves them for FreeAttributes.
        /// </summary>
        private IntPtr AllocAttributesHeap(CK_ATTRIBUTE[] aa)
        {
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CK_ATTRIBUTE)) * aa.Length);
            long address = ptr.ToInt64();
            for (int i = 0; i < aa.Length; i++)
            {
                IntPtr itemPtr = new IntPtr(address + i * Marshal.SizeOf(typeof(CK_ATTRIBUTE)));
                Marshal.StructureToPtr(aa[i], itemPtr, fDeleteOld: false);
            }
            return ptr;
        }

        /// <summary>
        /// Frees each value buffer and zeroes its pointer in the array, so a second call on the
        /// same array skips them. Array elements are structs, so the change is made in place.
        /// </summary>
        private void FreeAttributes(CK_ATTRIBUTE[] aa)
        {
            for (int i = 0; i < aa.Length; i++)
            {
                if (aa[i].pValue != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(aa[i].pValue);
                }
                aa[i].pValue = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Reads ab structures back from the native array at aa, using the same stride as
        /// AllocAttributesHeap, to pick up the lengths and pointers the library wrote.
        /// </summary>
        private CK_ATTRIBUTE[] GetAttributes(IntPtr aa, int ab)
        {
            CK_ATTRIBUTE[] attributes = new CK_ATTRIBUTE[ab];
            long address = aa.ToInt64();
            for (int i = 0; i < ab; i++)
            {
                IntPtr ptr = new IntPtr(address + i * Marshal.SizeOf(typeof(CK_ATTRIBUTE)));
                attributes[i] = (CK_ATTRIBUTE)Marshal.PtrToStructure(ptr, typeof(CK_ATTRIBUTE));
            }
            return attributes;
        }

        /// <summary>
        /// Reads the attributes listed in ab for object aa in two C_GetAttributeValue passes. The
        /// first pass sends null pointers so the library reports each length; buffers of those
        /// sizes are allocated, and a rebuilt native template receives the values. Example: types
        /// {0, 256, Yi, 3} might report lengths 4, 4, 20 and 10, and four buffers of those sizes
        /// are filled. The returned array owns the buffers; pass it to FreeAttributes.
        /// </summary>
        private CK_ATTRIBUTE[] GetKeyObjAttributes(ulong aa, int[] ab)
        {
            IntPtr templatePtr = IntPtr.Zero;
            CK_ATTRIBUTE[] template = null;
            try
            {
                template = new CK_ATTRIBUTE[ab.Length];
                for (int i = 0; i < template.Length; i++)
                {
                    template[i] = InitAttribute(ab[i], null);
                }
                IntPtr objectHandle = new IntPtr((long)aa);
                IntPtr count = new IntPtr(template.Length);
                templatePtr = AllocAttributesHeap(template);
                int erro = getAttributeValueFunc(session, objectHandle, templatePtr, count);
                Checkerr(erro, "C_GetAttributeValue");
                CK_ATTRIBUTE[] sizes = GetAttributes(templatePtr, template.Length);
                for (int j = 0; j < template.Length; j++)
                {
                    template[j].ulValueLen = sizes[j].ulValueLen;
                    template[j].pValue = Marshal.AllocHGlobal(template[j].ulValueLen);
                }
                // The first native template is freed and rebuilt because its headers still hold
                // null pointers; the new one points at the buffers just allocated.
                Marshal.FreeHGlobal(templatePtr);
                templatePtr = IntPtr.Zero;
                templatePtr = AllocAttributesHeap(template);
                erro = getAttributeValueFunc(session, objectHandle, templatePtr, count);
                Checkerr(erro, "C_GetAttributeValue");
                // The returned headers point at the buffers allocated above, now filled.
                // templatePtr itself is freed in the finally.
                return GetAttributes(templatePtr, template.Length);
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

        /// <summary>
        /// Packs the mechanism number with a native copy of ab; a null or empty ab leaves pointer
        /// and length at zero. The caller frees pParameter itself because copies of the struct
        /// share that pointer.
        /// </summary>
        private CK_MECHANISM InitMechanism(int aa, byte[] ab)
        {
            CK_MECHANISM mech = default(CK_MECHANISM);
            mech.mechanism = new IntPtr(aa);
            if (ab != null && ab.Length != 0)
            {
                mech.pParameter = Marshal.AllocHGlobal(ab.Length);
                Marshal.Copy(ab, 0, mech.pParameter, ab.Length);
                mech.ulParameterLen = new IntPtr(ab.Length);
            }
            else
            {
                mech.pParameter = IntPtr.Zero;
                mech.ulParameterLen = IntPtr.Zero;
            }
            return mech;
        }

        /// <summary>
        /// Finds the objects matching template aa by fetching one handle per C_FindObjects call
        /// until a call fails or returns no handle. Errors inside the loop are not raised; the
        /// handles found so far are returned. Example: three matches take four calls, and the last
        /// returns count 0. C_FindObjectsFinal runs after the loop, and its failure does throw.
        /// </summary>
        private ulong[] InitKeyObjs(CK_ATTRIBUTE[] aa)
        {
            List<ulong> handles = new List<ulong>();
            int erro = 0;
            IntPtr templatePtr = IntPtr.Zero;
            try
            {
                templatePtr = AllocAttributesHeap(aa);
                erro = findObjectsInitFunc(session, templatePtr, new IntPtr(aa.Length));
                Checkerr(erro, "C_FindObjectsInit");
            }
            finally
            {
                if (templatePtr != IntPtr.Zero)
                {
                    // The native template is freed as soon as C_FindObjectsInit returns; the
                    // attribute values stay owned by the caller's array.
                    Marshal.FreeHGlobal(templatePtr);
                    templatePtr = IntPtr.Zero;
                }
            }
            IntPtr[] found = new IntPtr[1];
            IntPtr count = IntPtr.Zero;
            IntPtr maxCount = new IntPtr(1);
            while (true)
            {
                erro = findObjectsFunc(session, found, maxCount, ref count);
                if (erro != 0 || (long)count != 1L)
                {
                    break;
                }
                handles.Add((ulong)(long)found[0]);
            }
            erro = findObjectsFinalFunc(session);
            Checkerr(erro, "C_FindObjectsFinal");
            return handles.ToArray();
        }

        /// <summary>
        /// Searches token objects of class 1 with id aa. For the first match it reads attribute S
        /// and returns RHz.HD of RHz.R(value, "CERTIFICATE"); with no match it returns "".
        /// </summary>
        private string FindCertificate(byte[] aa)
        {
            string certificate = "";
            CK_ATTRIBUTE[] searchTemplate = null;
            try
            {
                CK_ATTRIBUTE classAttribute = InitAttribute(0, BitConverter.GetBytes(1));
                CK_ATTRIBUTE tokenAttribute = InitAttribute(1, new byte[1] { 1 });
                CK_ATTRIBUTE idAttribute = InitAttribute(Yi, aa);
                searchTemplate = new CK_ATTRIBUTE[3] { classAttribute, tokenAttribute, idAttribute };
                ulong[] handles = InitKeyObjs(searchTemplate);
                if (handles.Length != 0)
                {
                    int[] types = new int[1] { S };
                    CK_ATTRIBUTE[] attributes = null;
                    try
                    {
                        attributes = GetKeyObjAttributes(handles[0], types);
                        byte[] value = new byte[attributes[0].ulValueLen];
                        Marshal.Copy(attributes[0].pValue, value, 0, value.Length);
                        return RHz.HD(RHz.R(value, "CERTIFICATE"));
                    }
                    finally
                    {
                        if (attributes != null)
                        {
                            FreeAttributes(attributes);
                        }
                    }
                }
            }
            finally
            {
                if (searchTemplate != null)
                {
                    FreeAttributes(searchTemplate);
                }
            }
            return certificate;
        }

        /// <summary>
        /// Uses the first class-2 object with id aa, where handle 0 means none and yields "".
        /// Passing -1 makes GetPublicKeyPem read the key type from the token.
        /// </summary>
        private string FindPublicKeyPem(byte[] aa)
        {
            ulong handle = FindKeyHandle(aa, false);
            if (handle == 0)
            {
                return "";
            }
            return GetPublicKeyPem(handle, -1);
        }
        /// <summary>
        /// Among token objects with id aa, returns the first handle of class 3 when ab is true or
        /// class 2 otherwise, or 0 when none match. 0 is the no-key value that GetPrivateKeyHandle,
        /// GetPublicKeyHandle, Ku and KK test for.
        /// </summary>
        private ulong FindKeyHandle(byte[] aa, bool ab)
        {
            CK_ATTRIBUTE[] searchTemplate = null;
            try
            {
                CK_ATTRIBUTE classAttribute = InitAttribute(0, BitConverter.GetBytes(ab ? 3 : 2));
                CK_ATTRIBUTE tokenAttribute = InitAttribute(1, new byte[1] { 1 });
                CK_ATTRIBUTE idAttribute = InitAttribute(Yi, aa);
                searchTemplate = new CK_ATTRIBUTE[3] { classAttribute, tokenAttribute, idAttribute };
                ulong[] handles = InitKeyObjs(searchTemplate);
                return (ulong)((handles.Length != 0) ? ((long)handles[0]) : 0);
            }
            finally
            {
                if (searchTemplate != null)
                {
                    FreeAttributes(searchTemplate);
                }
            }
        }
        /// <summary>
        /// Builds PEM text for public key object aa according to key type ab, which is read from
        /// attribute 256 when ab is negative. Type 0 reads jg and 290 into an RSAParameters modulus
        /// and exponent, passes them through Yx.jt, and formats them with iTi.Ie. Type 3 reads jv
        /// and jQ into a YY and formats it with iTi.Iy. Any other type returns "".
        /// </summary>
        private string GetPublicKeyPem(ulong aa, int ab)
        {
            int[] types = null;
            if (ab < 0)
            {
                CK_ATTRIBUTE[] typeAttributes = null;
                try
                {
                    types = new int[1] { 256 };
                    typeAttributes = GetKeyObjAttributes(aa, types);
                    ab = Marshal.ReadInt32(typeAttributes[0].pValue);
                }
                finally
                {
                    if (typeAttributes != null)
                    {
                        FreeAttributes(typeAttributes);
                    }
                }
            }
            if (ab == 0)
            {
                types = new int[2] { jg, 290 };
                CK_ATTRIBUTE[] rsaAttributes = null;
                try
                {
                    rsaAttributes = GetKeyObjAttributes(aa, types);
                    RSAParameters rsaParameters = default(RSAParameters);
                    rsaParameters.Modulus = new byte[rsaAttributes[0].ulValueLen];
                    Marshal.Copy(rsaAttributes[0].pValue, rsaParameters.Modulus, 0, rsaParameters.Modulus.Length);
                    rsaParameters.Exponent = new byte[rsaAttributes[1].ulValueLen];
                    Marshal.Copy(rsaAttributes[1].pValue, rsaParameters.Exponent, 0, rsaParameters.Exponent.Length);
                    Yx.jt(ref rsaParameters);
                    return iTi.Ie(rsaParameters);
                }
                finally
                {
                    if (rsaAttributes != null)
                    {
                        FreeAttributes(rsaAttributes);
                    }
                }
            }
            if (ab == 3)
            {
                types = new int[2] { jv, jQ };
                CK_ATTRIBUTE[] ecAttributes = null;
                YY ecKey = new YY();
                try
                {
                    ecAttributes = GetKeyObjAttributes(aa, types);
                    byte[] buffer = new byte[ecAttributes[0].ulValueLen];
                    Marshal.Copy(ecAttributes[0].pValue, buffer, 0, buffer.Length);
                    iGe reader = new iGe(buffer);
                    reader.JR();
                    // The first attribute's buffer is handled in two ways, chosen by whether
                    // reader.T() returns 48 after reader.JR(). The first way goes through iTi.cw
                    // and iTl.D into vt; the other passes reader.JT() to f.
                    if (reader.T() == 48)
                    {
                        iij curve = iTi.cw(reader.JJ());
                        ecKey.vt = iTl.D(curve);
                    }
                    else
                    {
                        ecKey.f(reader.JT());
                    }
                    buffer = new byte[ecAttributes[1].ulValueLen];
                    Marshal.Copy(ecAttributes[1].pValue, buffer, 0, buffer.Length);
                    reader = new iGe(buffer);
                    reader.JR();
                    ecKey.L(reader.JJ());
                    return iTi.Iy(ecKey, true);
                }
                finally
                {
                    if (ecAttributes != null)
                    {
                        FreeAttributes(ecAttributes);
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Builds a keys entry for object aa from its class. The class is read as a 64-bit value
        /// when its length exceeds 4 bytes and as a 32-bit value otherwise, so both encodings work.
        /// Class 4 returns a bare iTs with no handles. Classes 2 and 3 get a PEM from modulus and
        /// exponent plus both handles. Any other class returns null.
        /// </summary>
        private iTs InitKeyObj(ulong aa)
        {
            CK_ATTRIBUTE[] classAttributes = GetKeyObjAttributes(aa, new int[1] { 0 });
            int objectClass = (classAttributes[0].ulValueLen > 4) ? ((int)Marshal.ReadInt64(classAttributes[0].pValue)) : Marshal.ReadInt32(classAttributes[0].pValue);
            FreeAttributes(classAttributes);
            iTs keyObj = new iTs();
            CK_ATTRIBUTE[] attributes = null;
            if (objectClass == 4)
            {
                try
                {
                    attributes = GetKeyObjAttributes(aa, new int[1] { 256 });
                }
                finally
                {
                    if (attributes != null)
                    {
                        FreeAttributes(attributes);
                    }
                }
                return keyObj;
            }
            if (objectClass == 3 || objectClass == 2)
            {
                RSAParameters rsaParameters = default(RSAParameters);
                try
                {
                    attributes = GetKeyObjAttributes(aa, new int[2] { jg, 290 });
                    rsaParameters.Modulus = new byte[attributes[0].ulValueLen];
                    Marshal.Copy(attributes[0].pValue, rsaParameters.Modulus, 0, rsaParameters.Modulus.Length);
                    rsaParameters.Exponent = new byte[attributes[1].ulValueLen];
                    Marshal.Copy(attributes[1].pValue, rsaParameters.Exponent, 0, rsaParameters.Exponent.Length);
                    Yx.jt(ref rsaParameters);
                }
                finally
                {
                    if (attributes != null)
                    {
                        FreeAttributes(attributes);
                    }
                }
                Hashtable hashtable = new Hashtable();
                RBR.D(hashtable, "PKCS11_PUBLIC_KEY_PEM", iTi.Ie(rsaParameters));
                RBR.D(hashtable, "PKCS11_CERT_NAME", "");
                RBR.D(hashtable, "PKCS11_KEY_ID", keyId);
                // For a class-3 object aa is the private handle and the public one is looked up by
                // keyId; for class 2 it is the reverse. keyId is the field, so the pairing holds
                // only when it equals the id the object carries.
                RBR.D(hashtable, "PKCS11_PRIVATE_KEY_HANDLE", (object)(objectClass == 3 ? aa : FindKeyHandle(keyId, true)));
                RBR.D(hashtable, "PKCS11_PUBLIC_KEY_HANDLE", (object)(objectClass == 2 ? aa : FindKeyHandle(keyId, false)));
                return new iTs(20, T(hashtable), pin, "*");
            }
            return null;
        }

        /// <summary>
        /// Returns "" without searching when aa is null or empty. Otherwise it prefers the
        /// certificate text for id aa and falls back to the public-key PEM when RHz.Lx of that text
        /// is true. Ap and f(Hashtable, string) both call this, so the stored and current strings
        /// are produced the same way.
        /// </summary>
        private string GetPublicKeyOrCertificate(byte[] aa)
        {
            if (aa == null || aa.Length == 0)
            {
                return "";
            }
            string text = FindCertificate(aa);
            if (!RHz.Lx(text))
            {
                return text;
            }
            return FindPublicKeyPem(aa);
        }

        /// <summary>
        /// Fills a two-element array with the public handle at index 0 and the private handle at
        /// index 1. An array of any other size, or null, is left unchanged.
        /// </summary>
        private void FindKeyHandles(byte[] aa, ulong[] ab)
        {
            if (ab == null || ab.Length != 2)
            {
                return;
            }
            ab[0] = FindKeyHandle(aa, false);
            ab[1] = FindKeyHandle(aa, true);
        }

        /// <summary>
        /// Reads the private handle stored in entry aa's table and treats 0 as no private key. Only
        /// the upper bound is checked here because callers reject a negative currentKey first.
        /// </summary>
        private ulong GetPrivateKeyHandle(int aa)
        {
            if (aa >= keys.T())
            {
                throw new RBi(202, "CurrentKey is out of the Certificate's boundary");
            }
            ulong handle = (ulong)RBR.K((IDictionary)((iTs)keys.s(aa)).J(), (object)"PKCS11_PRIVATE_KEY_HANDLE");
            if (handle == 0)
            {
                throw new RBi(202, "No private key is available for the current key");
            }
            return handle;
        }

        /// <summary>
        /// Same lookup as GetPrivateKeyHandle for the public handle; 0 means the entry has no
        /// public key.
        /// </summary>
        private ulong GetPublicKeyHandle(int aa)
        {
            if (aa >= keys.T())
            {
                throw new RBi(202, "CurrentKey is out of the Certificate's boundary");
            }
            ulong handle = (ulong)RBR.K((IDictionary)((iTs)keys.s(aa)).J(), (object)"PKCS11_PUBLIC_KEY_HANDLE");
            if (handle == 0)
            {
                throw new RBi(202, "No public key is available for the current key");
            }
            return handle;
        }

        /// <summary>
        /// Picks the handle used by wrap and unwrap: the private one if it is nonzero, otherwise
        /// the public one, which is returned even when it is 0.
        /// </summary>
        private ulong GetKeyHandle(int aa)
        {
            if (aa < 0 || aa >= keys.T())
            {
                throw new RBi(202, "CurrentKey is out of the Certificate's boundary");
            }
            iTs keyObj = (iTs)keys.s(aa);
            ulong handle = (ulong)RBR.K((IDictionary)keyObj.J(), (object)"PKCS11_PRIVATE_KEY_HANDLE");
            if (handle > 0)
            {
                return handle;
            }
            return (ulong)RBR.K((IDictionary)keyObj.J(), (object)"PKCS11_PUBLIC_KEY_HANDLE");
        }
        #endregion
    }
}
