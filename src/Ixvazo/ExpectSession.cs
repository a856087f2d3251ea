/*
 * Keeps the shared state of an expect session: a timeout clock and a delay clock, a stack of
 * active threads, flags that are read and written as named configuration properties, and optional
 * recording of traffic. ResetSession restarts the clock and clears the last error. WaitForTimeout
 * and GetSyncLock then wait on SyncLock in slices of at most 20 ms, and they throw once the
 * deadline has passed or after a pending error check. OnDataReceived moves the deadline forward
 * unless the timeout is absolute. Recording writes each sent or expected chunk as an escaped,
 * Tcl-style expect or send line, to a file opened by OpenRecordFile, to an in-memory buffer, or to
 * both.
 */
using System;
using System.IO;
using System.Threading;

namespace Ixvazo{
    /// <summary> Base class to hold common expect session elements
    /// </summary>
    
    internal class ExpectSession:SecurityProvider
    {
        /// <summary>
        /// Command codes for WriteScriptEntry: ExactMode records an expect -exact line, SendMode
        /// records a send -nonewline line, and any other code, ReservedMode included, records
        /// nothing.
        /// </summary>
        internal const int ExactMode = 0;
        internal const int SendMode = 1;
        internal const int ReservedMode = 2;
        internal const int RecordModeAll = 0;
        internal const int RecordModeSend = 1;
        internal const int RecordModeReserved = 2;
        internal static string[] RoleNames = new string[]{"CLIENT", "SERVER", "INFO"};
        protected internal ReadState State2;
        protected internal int TimeoutSeconds;
        protected internal long TimeoutStart;
        protected internal bool AbsoluteTimeoutEnabled;
        protected internal int Delay;
        protected internal long DelayStart;
        protected internal Thread ActiveThread;
        protected internal bool SynchronizeEvents;
        private bool alwaysOkay;
        private FileOutputStream expectFileToRecordStream;
        protected internal ByteBuffer2 RecordingBuffer;
        protected internal bool UseDaemonThreads = true;
        /// <summary>
        /// Multiplier applied to TimeoutSeconds when the deadline is computed; the
        /// TimeoutInMilliseconds property only ever sets it to 1000 or 1, and 1 makes
        /// TimeoutSeconds count milliseconds.
        /// </summary>
        protected internal int TimeoutInMilliseconds = 1000;
        /// <summary>
        /// Threads displaced by SetActiveThread, newest last; RestorePreviousThread takes them back
        /// in reverse order.
        /// </summary>
        private ObjectList expectThreadStack = new ObjectList();
        private bool expectUseMasterThread = true;
        private bool expectUseCustomAWTEventQueue = true;
        private string expectFileName = "";
        private string expectCultureString = "";
        private string expectUICultureString = "";
        private int expectLogLevel = 1;

        /// <summary>
        /// Fallback for the dispose flag when the constructor cannot inspect the current
        /// SynchronizationContext.
        /// </summary>
        private static bool _defaultGuiSetting = true;
        
        internal ExpectSession(System.Object l):base(l)
        {
            try
            {
                try
                {
                    // The flag becomes true when the constructing thread has a
                    // SynchronizationContext, and false otherwise.
                    SetDisposeFlag(System.Threading.SynchronizationContext.Current != null);
                }
                catch (System.Exception)
                {
                    // If the check throws, the static default is used instead; a PgpException from
                    // this second call is swallowed by the outer catch, and the flag keeps its
                    // previous value.
                    SetDisposeFlag(_defaultGuiSetting);
                }
            }
            catch (PgpException)
            {
            }
        }
        
        /// <summary>Use only a master thread? </summary>
        protected internal void  SetUseMasterThread(bool useMasterThread)
        {
            this.expectUseMasterThread = useMasterThread;
        }
        /// <summary>Use only a master thread? </summary>
        protected internal bool IsPlatformSecurityEnabled()
        {
            // Despite its name, this returns the use-master-thread flag, and the UseMasterThread
            // property reads it.
            return this.expectUseMasterThread;
        }
        
        /// <summary>Synchronize events? </summary>
        
        protected internal void  SetSynchronizeEvents(bool isEventSync)
        {
            this.SynchronizeEvents = isEventSync;
        }
        
        /// <summary>Synchronize events? </summary>
        
        protected internal bool GetSynchronizeEvents()
        {
            return this.SynchronizeEvents;
        }

        /// <summary> Get the log level
        /// </summary>
        /// <returns> The log level
        /// </returns>
        public virtual int GetLogLevel()
        {
            return expectLogLevel;
        }
        /// <summary> Set the log level
        /// </summary>
        public virtual void  SetLogLevel(int logLevel)
        {
            this.expectLogLevel = logLevel;
        }

        /// <summary> Set the thread stored in the wrapper
        /// </summary>
        internal void  AttachCurrentThread()
        {
            if (expectUseMasterThread)
            {
                // The calling thread becomes the active one only while the master-thread flag is
                // on; otherwise the active thread is left as it is.
                this.SetActiveThread(DictionaryHelper.CurrentThread());
            }
        }
        
        /// <summary> Get the thread stored in the wrapper
        /// </summary>
        /// <returns> the thread stored in the wrapper
        /// </returns>
        internal Thread GetActiveThread()
        {
            return ActiveThread;
        }

        /// <summary> Set the thread stored in the wrapper
        /// </summary>
        /// <param name="thread">The thread to store in the wrapper
        /// </param>
        internal void  SetActiveThread(Thread thread)
        {
            // Reference comparison: setting the same thread again pushes nothing, so repeated
            // attaches from one thread do not grow the stack.
            if ((System.Object) ActiveThread != (System.Object) thread)
            {
                // The previous value is pushed even when it is null, so restoring after the first
                // attach gives back null.
                expectThreadStack.Push(ActiveThread);
                ActiveThread = thread;
            }
        }
        
        /// <summary> Pop the latest thread off the stored thread stack
        /// </summary>
        internal virtual void  RestorePreviousThread()
        {
            if (expectThreadStack.Count > 0)
            {
                // Pops the newest entry by reading the last element and then shrinking the list by
                // one.
                ActiveThread = (Thread) expectThreadStack.Get(expectThreadStack.Count - 1);
                expectThreadStack.SetSize(expectThreadStack.Count - 1);
            }
            else
            {
                // With nothing saved, the active thread is cleared rather than kept.
                ActiveThread = null;
            }
        }

        /// <summary>Get the current culture for the thread
        /// </summary>
        /// <returns> The current culture
        /// </returns>
        public string IsReady()
        {
            // Returns the ThreadCulture string, which is empty until it is set.
            return expectCultureString;
        }
        
        /// <summary> Set the current culture for the thread
        /// </summary>
        /// <param name="culture">The new culture
        /// </param>
        public void  SetThreadCulture(System.String culture)
        {
            this.expectCultureString = culture;
        }
        
        /// <summary>Get the current culture for the ui
        /// </summary>
        /// <returns> The current culture
        /// </returns>
        public string IsWindowsPlatform()
        {
            // Returns the ThreadUICulture string; ParseIntLenient is its setter.
            return expectUICultureString;
        }
        
        /// <summary> Set the current culture for the ui
        /// </summary>
        /// <param name="culture">The new culture
        /// </param>
        public void  ParseIntLenient(System.String culture)
        {
            this.expectUICultureString = culture;
        }
        
        /// <summary> Generic setting and getting capability
        /// </summary>
        /// <param name="st">A string as it would have come from the configuration file
        /// </param>
        /// <returns> value returned (converted from object)
        /// </returns>
        protected internal override System.String ApplyConfigProperty(ConfigProperty st)
        {
            // A recognised name with no value is read, returning the current setting as a string;
            // a name with a value is written and returns an empty string. Unknown names are passed
            // to the base class.
            System.String retVal = "";
            if (st.IsNamed("AbsoluteTimeout"))
            {
                if (st.IsValueless())
                {
                    retVal=GetAbsoluteTimeout().ToString() ?? "";
                }
                else
                {
                    // Writing AbsoluteTimeout goes through BoolToBit, which stores the flag that
                    // OnDataReceived checks.
                    BoolToBit(st.GetBooleanValue());
                }
            }
            else if (st.IsNamed("UseMasterThread"))
            {
                if (st.IsValueless())
                {
                    retVal=IsPlatformSecurityEnabled().ToString() ?? "";
                }
                else
                {
                    SetUseMasterThread(st.GetBooleanValue());
                }
            }
            else if (st.IsNamed("SynchronizeEvents"))
            {
                if (st.IsValueless())
                {
                    retVal=GetSynchronizeEvents().ToString() ?? "";
                }
                else
                {
                    SetSynchronizeEvents(st.GetBooleanValue());
                }
            }
            else if (st.IsNamed("TimeoutInMilliseconds"))
            {
                if (st.IsValueless())
                {
                    // Reports True only when the multiplier is 1, that is, when timeouts are
                    // counted in milliseconds.
                    retVal= (TimeoutInMilliseconds == 1).ToString() ?? "";
                }
                else
                {
                    // Example: with TimeoutSeconds at 5, true gives GetSyncLock a 5 ms deadline
                    // and false gives it a 5000 ms one.
                    TimeoutInMilliseconds = st.GetBooleanValue()?1:1000;
                }
            }
            else if (st.IsNamed("GuiAvailable"))
            {
                if (st.IsValueless())
                {
                    // GuiAvailable reads and writes the same flag that the constructor sets from
                    // the SynchronizationContext.
                    retVal=HasPendingWork().ToString() ?? "";
                }
                else
                {
                    SetDisposeFlag(st.GetBooleanValue());
                }
            }
            else if (st.IsNamed("RecordToFile"))
            {
                if (st.IsValueless())
                {
                    retVal=GetRecordFile();
                }
                else
                {
                    // Only the name is stored here; the file itself is opened later by
                    // OpenRecordFile.
                    SetRecordFile(st.GetRawValue());
                }
            }
            else if (st.IsNamed("RecordToString"))
            {
                if (st.IsValueless())
                {
                    if (RecordingBuffer != null)
                    {
                        // Reading returns everything recorded since the buffer was created or
                        // since OpenRecordFile last cleared it.
                        retVal=StringHelper.Bytes2string(RecordingBuffer.ToByteArray());
                    }
                    else
                    {
                        retVal="";
                    }
                }
                else
                {
                    // Writing "on", in any letter case, starts a fresh empty buffer and drops any
                    // earlier recording; any other value turns in-memory recording off.
                    if (StringHelper.eqIgnoreCase(st.GetRawValue(),"on"))
                    {
                        RecordingBuffer = new ByteBuffer2();
                    }
                    else
                    {
                        RecordingBuffer = null;
                    }
                }
            }
            else if (st.IsNamed("UseCustomAWTEventQueue"))
            {
                if (st.IsValueless())
                {
                    retVal=GetCharsetModeValue().ToString() ?? "";
                }
                else
                {
                    SetUseCustomAwtEventQueue(st.GetBooleanValue());
                }
            }
            else if (st.IsNamed("ThreadCulture"))
            {
                if (st.IsValueless())
                {
                    retVal=IsReady();
                }
                else
                {
                    SetThreadCulture(st.GetRawValue());
                }
            }
            else if (st.IsNamed("ThreadUICulture"))
            {
                if (st.IsValueless())
                {
                    retVal=IsWindowsPlatform();
                }
                else
                {
                    ParseIntLenient(st.GetRawValue());
                }
            }
            else if (st.IsNamed("UseDaemonThreads"))
            {
                if (st.IsValueless())
                {
                    retVal=UseDaemonThreads.ToString() ?? "";
                }
                else
                {
                    UseDaemonThreads = st.GetBooleanValue();
                }
            }
            else if (st.IsNamed("LogLevel"))
            {
                if (st.IsValueless())
                {
                    retVal=GetLogLevel().ToString() ?? "";
                }
                else
                {
                    SetLogLevel(st.GetIntValue());
                }
            }
            else
            {
                retVal=base.ApplyConfigProperty(st);
            }
            return retVal;
        }

        /// <summary> Use an absolute timeout
        /// </summary>
        public virtual void  BoolToBit(bool useAbsoluteTimeout)
        {
            this.AbsoluteTimeoutEnabled = useAbsoluteTimeout;
        }

        /// <summary>
        /// Returns the value to use
        /// </summary>
        /// <returns> the value to use
        /// </returns>
        public virtual bool GetAbsoluteTimeout()
        {
            return AbsoluteTimeoutEnabled;
        }
        
        /// <summary> Set the file name of the recording file
        /// </summary>
        /// <param name="FileName">The file name to record to
        /// </param>
        public void  SetRecordFile(System.String FileName)
        {
            this.expectFileName = FileName;
        }

        /// <summary> Get the file name of the recording file.
        /// </summary>
        /// <returns>The file name of the recording file.
        /// </returns>
        public string GetRecordFile()
        {
            return expectFileName;
        }

        public virtual void  SetTimeoutSeconds(int seconds)
        {
            lock (SyncLock)
            {
                // Caps seconds so that seconds times 1000 still fits an int in GetSyncLock:
                // 2147483 × 1000 = 2147483000, just under 2147483647.
                if (seconds > 2147483)
                {
                    seconds = 2147483;
                }
                TimeoutSeconds = seconds;
                // Wakes any thread waiting on SyncLock, so its wait returns early and the next
                // GetSyncLock call uses the new value.
                DictionaryHelper.Notify(SyncLock);
            }
        }

        public virtual int GetTimeoutSeconds()
        {
            return TimeoutSeconds;
        }

        public void  SetDelay(int delay)
        {
            Delay = delay;
            // Changing the delay restarts its clock from now, or clears the clock when the delay
            // is 0.
            this.UpdateDelayClock();
        }

        public int GetDelay()
        {
            return Delay;
        }
        
        /// <summary>Get the current value... Are you using the custom event queue?
        /// </summary>
        /// <returns> The current value
        /// </returns>
        public bool GetCharsetModeValue()
        {
            return expectUseCustomAWTEventQueue;
        }

        /// <summary> Use the custom event queue
        /// </summary>
        /// <param name="useQueue">Use the custom event queue.
        /// </param>
        public void  SetUseCustomAwtEventQueue(bool useQueue)
        {
            this.expectUseCustomAWTEventQueue = useQueue;
        }
        
        /// <summary> Set the thread storing the wrapper and restart the clock.
        /// </summary>
        internal virtual void  ResetSession()
        {
            lock (SyncLock)
            {
                // The current thread is attached only when events are synchronized; the clock
                // restart and the error reset always happen, both under SyncLock.
                if (SynchronizeEvents)
                {
                    AttachCurrentThread();
                }
                this.StartTimeoutClock();
                base.LastError = null;
            }
        }
        
        /// <summary> Start the timeout clock
        /// </summary>
        internal virtual void  StartTimeoutClock()
        {
            this.UpdateDelayClock();
            // A TimeoutStart of 0 means no timeout is running, and both GetSyncLock and
            // OnDataReceived test for it.
            TimeoutStart = TimeoutSeconds == 0 ? 0L : SystemUtils.GetUnixTimeMillis();
        }
        
        /// <summary> Set the delay timer
        /// </summary>
        internal virtual void  UpdateDelayClock()
        {
            // In the same way, DelayStart stays 0 when no delay is set.
            DelayStart = Delay == 0 ? 0L : SystemUtils.GetUnixTimeMillis();
        }

        /// <summary> Interrupt any Expect that is in progress.
        /// </summary>
        public virtual void  Interrupt()
        {
            this.RaiseInterrupt();
        }
        
        internal virtual void  RaiseInterrupt()
        {
            lock (SyncLock)
            {
                // Stores the interrupt as the last exception and wakes waiters on SyncLock;
                // WaitForTimeout calls ThrowPendingErrors after each wait, so a waiting thread
                // reaches that check promptly.
                SetLastException(new PgpException(SecurityProvider.ProcessingError, "Interrupted."));
                DictionaryHelper.Notify(SyncLock);            
            }
        }

        public override void  DisposeManaged(bool readSucceeds)
        {
            // The interrupt is raised only when the argument is true and the object is not already
            // disposed.
            if (readSucceeds && !IsDisposed)
            {
                this.RaiseInterrupt();
            }
        }

        public override void  SetDisposeFlag(bool readSucceeds)
        {
            lock (SyncLock)
            {
                // The flag is written under SyncLock, while HasPendingWork reads it without taking
                // the lock.
                alwaysOkay = readSucceeds;
            }
        }

        public override bool HasPendingWork()
        {
            return alwaysOkay;
        }

        /// <summary> Start the clock over again.
        /// </summary>
        public virtual void  OnDataReceived(int input)
        {
            this.UpdateDelayClock();
            // Restarts only a running, non-absolute timeout, so by default the deadline counts
            // from the last data received; with AbsoluteTimeout on, it stays fixed from the last
            // ResetSession.
            if (!AbsoluteTimeoutEnabled && TimeoutStart != 0L)
            {
                this.StartTimeoutClock();
            }
        }
        
        public virtual void  PauseBriefly()
        {
            // Although 50 is requested, WaitForTimeout waits at most 20 ms per call.
            this.WaitForTimeout(50);
        }

        internal void  GetSyncLock()
        {
            int timeoutMilli;
            // Milliseconds left before the deadline, or 100 when no timeout is running. Example:
            // TimeoutSeconds 30 with multiplier 1000 and the clock started at S gives 10 at
            // S+29990, and gives -1 at S+30001, so WaitForTimeout throws.
            timeoutMilli = TimeoutStart == 0L ? 100 : (int) (TimeoutStart + (TimeoutSeconds * TimeoutInMilliseconds) - SystemUtils.GetUnixTimeMillis());
            this.WaitForTimeout(timeoutMilli);
        }
        
        internal virtual void  WaitForTimeout(int timeoutMilli)
        {
            lock (SyncLock)
            {
                // A negative remaining time means the deadline has passed; zero skips the wait but
                // still checks for errors.
                if (timeoutMilli < 0)
                    throw new PgpException(201, "Timeout.");
                // Pending errors are checked both before and after the wait, so an error set
                // earlier or during the wait is seen in this same call.
                ThrowPendingErrors();
                if (timeoutMilli > 0)
                    DictionaryHelper.Wait(SyncLock, ((timeoutMilli > 20)?20:timeoutMilli));
                ThrowPendingErrors();
            }
        }
        
        internal void  OpenRecordFile()
        {
            // Any recording file that is already open is closed first, so at most one stays open.
            CloseRecordFile();
            if (expectFileName.Length > 0)
            {
                try
                {
                        expectFileToRecordStream= 
                            new FileOutputStream (expectFileName, true, FileShare.ReadWrite);
                }
                catch (IOException)
                {
                    // IO failures while opening the file surface as PgpException 303.
                    throw new PgpException(303, "Error opening file specified by RecordToFile.");
                }
            }
            if (RecordingBuffer != null)
            {
                // The in-memory record restarts empty on each open, even when no file name is set.
                RecordingBuffer.Clear();
            }
        }
        
        internal void  CloseRecordFile()
        {
            if (expectFileToRecordStream != null)
            {
                try
                {
                    expectFileToRecordStream.Close();
                }
                catch (IOException)
                {
                    /* Eat when closing */
                }
                finally
                {
                    // Cleared in finally, so later writes skip the file even when Close failed.
                    expectFileToRecordStream = null;
                }
            }
        }
        
        internal void  WriteRecordedData(byte[] bytes)
        {
            if (expectFileToRecordStream != null)
            {
                try
                {
                    // A file write failure throws 304 before the in-memory buffer is written.
                    expectFileToRecordStream.Write(bytes);
                }
                catch (IOException)
                {
                    throw new PgpException(304, "Error writing recorded data to file.");
                }
            }
            if (RecordingBuffer != null)
            {
                RecordingBuffer.Write(bytes);
            }
        }
        
        internal void  SendBuffer(int command, byte[] bytes)
        {
            SendRange(command, bytes, 0, bytes.Length);
        }
        
        internal void  SendRange(int command, byte[] bytes, int start, int length)
        {
            // SendRange records with an empty suffix.
            WriteScriptEntry(command, bytes, start, length, "");
        }
        
        internal void  WriteScriptEntry(int command, byte[] bytes, int start, int length, System.String NOEOLEXE)
        {
            // Nothing is formatted unless a file or a buffer is recording, and a chunk with no
            // bytes and no suffix is skipped.
            if (expectFileToRecordStream != null || RecordingBuffer != null)
            {
                if (length > 0 || NOEOLEXE.Length > 0)
                {
                    switch (command)
                    {
                        
                        case ExactMode: 
                            // Each entry starts and ends with CRLF and puts the escaped bytes,
                            // followed by the escaped suffix, inside double quotes.
                            WriteRecordedData(StringHelper.S2BArray("\r\nexpect -exact \""));
                            WriteEscaped(StringHelper.CopyPart(bytes, start, length));
                            WriteEscaped(StringHelper.EscapeNoEOL(NOEOLEXE));
                            WriteRecordedData(StringHelper.S2BArray("\"\r\n"));
                            break;
                        
                        case SendMode: 
                            WriteRecordedData(StringHelper.S2BArray("\r\nsend -nonewline \""));
                            WriteEscaped(StringHelper.CopyPart(bytes, start, length));
                            WriteEscaped(StringHelper.EscapeNoEOL(NOEOLEXE));
                            WriteRecordedData(StringHelper.S2BArray("\"\r\n"));
                            break;
                        }
                }
            }
        }
        
        internal void  WriteEscaped(byte[] bytes)
        {
            // One-byte array reused to write each character that needs no escape.
            byte[] convBuffer = new byte[1];
            char cc;
            for (int i = 0; i < bytes.Length; i++) 
            {
                cc = (char) bytes[i];
                switch(cc)
                {
                    // Line breaks are written as they are, not in octal: a quoted word may span lines.
                    case '\n':
                        break;
                    case '\r':
                        break;
                    default:
                        // Bytes below space or above 'z' are written as a backslash and three
                        // octal digits. Example: ESC (27) gives the digits 0, 3, 3, so \033; byte
                        // 200 gives 3, 1, 0, so \310.
                        if (cc < ' ' || cc > 'z')
                        { /* if control char, write in octal */
                            int b = bytes[i];
                            System.String outOct = "\\" + ((b >> 6) & 07).ToString() + ((b >> 3) & 07).ToString() + (b & 07).ToString();
                            WriteRecordedData(StringHelper.S2BArray(outOct));
                            continue;
                        }
                        break;
                }
                // The remaining characters that are special in a quoted Tcl word get a preceding
                // backslash, so a double quote is recorded as a backslash followed by the quote.
                if ( cc == '\\' || cc == '$' || cc == '"' || cc == '{' || cc == '}' || cc == '[' || cc == ']')
                {
                    WriteRecordedData(StringHelper.S2BArray("\\"));
                }
                convBuffer[0] = bytes[i];
                WriteRecordedData(convBuffer);
            }
        }
    }
}
