/*
 * Runs an SCP client over an SSH session channel: an upload executes "scp -t" on the server and a
 * download executes "scp -f", and the two sides then exchange T, C, D and E control lines, file
 * bytes and single-byte status replies. Every public action goes through PerformAction, which
 * takes the lock object r, marks currentAction, runs a connect, download or upload, passes RBi
 * errors to kZ and restores the earlier action when it finishes. Incoming channel data arrives in
 * Vk. While a file body is expected, Vk writes it to outputStream; otherwise it appends it to
 * responseBuffer, which WaitForResponse and CheckForError parse into reply lines or errors. Events
 * and progress go to the RUw object when the lock object is one. ResetState restores every setting
 * and per-transfer field to its default.
 */
using System;

using diyc;
using dizf.diyn;

namespace talvoria
{
    /// <summary>
    /// The interface for SCP functionality.
    /// </summary>        	
    internal sealed class ROH : Rel
    {
    /// <summary>
    /// Action codes kept in currentAction. PerformAction treats ActionIdle as a request to
    /// interrupt rather than as work to start.
    /// </summary>
    private const int ActionIdle = 0;
    private const int ActionConnect = 1;
    /// <summary>
    /// ActionNone has no case in PerformAction's switch, so running it only does the busy check,
    /// the timing calls and the restore of currentAction.
    /// </summary>
    private const int ActionNone = 2;
    private const int ActionDownload = 3;
    private const int ActionUpload = 4;
    private const int TransferUpload = 0;
    private const int TransferDownload = 1;
    /// <summary>
    /// Error codes used with RBi. x means RemoteFile/RemotePath or LocalFile/stream settings are
    /// missing. H means a local file exists and overwrite is off. jsc covers SCP protocol errors
    /// and status byte 2 replies. u covers status byte 1 replies. t means a file time could not be
    /// set.
    /// </summary>
    public const int jsb = 1100;
    public const int x = 1101;
    public const int H = 1102;
    public const int jsc = 1103;
    public const int u = 1104;
    public const int t = 1105;
    /// <summary>
    /// Separator used for every remote path. IsPlainEntryName also rejects names that contain it.
    /// </summary>
    public const char d = '/';
    /// <summary>
    /// A single zero byte. The client sends it to answer each control line and to end file data,
    /// and WaitForResponse reads a leading zero byte as an empty, successful reply.
    /// </summary>
    private static byte[] Ack = new byte[1] { 0 };
    /// <summary>
    /// Separator for local paths. EnsureTrailingSeparator treats it, like '/', as an existing
    /// trailing separator.
    /// </summary>
    private static char localSeparator = RBz.e_;
    private int currentAction;
    /// <summary>
    /// Session channel opened by StartCommand. CloseChannel closes it and sets it to null, so at
    /// most one channel is held at a time.
    /// </summary>
    private ReU channel;
    private string configuredRemotePath = "";
    private string configuredRemoteFile = "";
    private string configuredLocalFile = "";
    /// <summary>
    /// When set, download data goes to this stream instead of a local file. DoDownload closes it
    /// only when det is true, while ResetState always closes it.
    /// </summary>
    private RCD downloadStream;
    /// <summary>
    /// Set by tk and cleared when PerformAction starts an action. CheckInterrupted turns it into
    /// error 301 at the next check point.
    /// </summary>
    private bool interrupted;
    /// <summary>
    /// Length announced by the current C line, or -1 when no file body is pending. Vk stops writing
    /// once bytesReceived reaches it.
    /// </summary>
    private long expectedLength = -1;
    /// <summary>
    /// Stream that Vk writes the current file into: either downloadStream or a new RCB for the
    /// local file. It is set to null once the file is done.
    /// </summary>
    private RCD outputStream;
    private string currentLocalFile = "";
    private string currentFileName = "";
    private string currentRemoteDir = "";
    private long bytesReceived;
    private bool overwriteExisting;
    /// <summary>
    /// True only while a file body is being received. Vk uses it to route channel data into
    /// outputStream instead of responseBuffer.
    /// </summary>
    private bool receivingFile;
    /// <summary>
    /// Holds non-file data from the server until WaitForResponse or CheckForError consumes it from
    /// the front.
    /// </summary>
    private RBV responseBuffer = new RBV();
    private bool recursiveMode;
    /// <summary>
    /// Set true by StartCommand and false by the xr and xO channel callbacks. The download loop and
    /// WaitForResponse stop when it turns false.
    /// </summary>
    private bool channelOpen;
    private RCD uploadStream;
    private RUw events;
    /// <summary>
    /// Mode sent in C headers on upload. On download it is overwritten with the mode from each C
    /// line.
    /// </summary>
    private string localFilePermissions = "0600";
    /// <summary>
    /// When true during a pattern or recursive download, a status byte 1 reply (code u) is only
    /// reported through h, not thrown.
    /// </summary>
    private bool ignoreWarning = true;
    /// <summary>
    /// WaitServerResponseWindow pumps p() once per 20 units of this value before file data is sent.
    /// </summary>
    private int serverResponseWindow = 20;
    /// <summary>
    /// Times are held as the RBz/iGj values divided by 1000. UpdateFileTime fills them and
    /// FormatTime multiplies them back.
    /// </summary>
    private int lastModifiedTime;
    private int lastAccessedTime;
    /// <summary>
    /// Mode sent in D headers on recursive upload. On download it is overwritten by each D line.
    /// </summary>
    private string directoryPermissions = "0700";
    /// <summary>
    /// Adds 'p' to the scp options, sends a T line before each uploaded file, and sets downloaded
    /// file times.
    /// </summary>
    private bool preserveFileTime;
    /// <summary>
    /// Constructs a new SCP instance.
    /// </summary>
    /// <param name="readWriteLock">The object to lock on for the exclusive ability to read and write information; may be null.</param>
    /// <param name="wakeupSignal">The object to signal when ability to read and write information status changes; may be null.</param>
    public ROH(
        object readWriteLock,
        object wakeupSignal)
    : base(readWriteLock, wakeupSignal)
    {
        // The lock object may also be the event sink. If it is not an RUw, events stays null and
        // every event method does nothing.
        if (readWriteLock is RUw)
        {
            this.events = (RUw)readWriteLock;
        }

        // ResetState also runs from tC, so construction and reset leave the same state.
        this.ResetState();
    }

    /// <summary>
    /// Private method for initializing the state of the SCP instance.
    /// </summary>
    private void ResetState()
    {
        // Per-transfer fields and settings go back to their initial values. Permissions return to
        // "0600" and "0700", and the response window returns to 20.
        this.currentAction = ROH.ActionIdle;
        this.channel = null;
        this.configuredRemotePath = "";
        this.configuredRemoteFile = "";
        this.configuredLocalFile = "";
        this.interrupted = false;
        this.expectedLength = -1;
        this.currentLocalFile = "";
        this.currentFileName = "";
        this.currentRemoteDir = "";
        this.bytesReceived = 0;
        this.localFilePermissions = "0600";
        this.directoryPermissions = "0700";
        this.overwriteExisting = false;
        this.receivingFile = false;
        this.responseBuffer = new RBV();
        this.recursiveMode = false;
        this.channelOpen = false;
        this.ignoreWarning = true;
        this.serverResponseWindow = 20;
        this.lastModifiedTime = 0;
        this.lastAccessedTime = 0;
        this.preserveFileTime = false;

        // All three streams are closed with tG, ignoring IOException, even when the caller
        // supplied them through p or o. Each field is then set to null.
        if (this.downloadStream != null)
        {
            try
            {
                this.downloadStream.tG();
            } catch (System.IO.IOException)
            {
            }

            this.downloadStream = null;
        }

        if (this.outputStream != null)
        {
            try
            {
                this.outputStream.tG();
            } catch (System.IO.IOException)
            {
            }

            this.outputStream = null;
        }

        if (this.uploadStream != null)
        {
            try
            {
                this.uploadStream.tG();
            } catch (System.IO.IOException)
            {
            }

            this.uploadStream = null;
        }

        ((iGH)this).D(true);
        base.M(true);
        ((RHH)this).D("UTF-8");
    }
    
    /// <exclude/>
    /// <summary>
    /// Sets the object to lock on for the exclusive ability to read and write information.
    /// This object should not be changed after a connection has been established.
    /// </summary>
    /// <param name="readWriteLock">The object to lock on for the exclusive ability to read and write information; may be null.</param>
    public override void kV(object readWriteLock)
    {
    // Same event-sink detection as the constructor, so replacing the lock object can also replace
    // the event target.
    if (readWriteLock is RUw)
    this.events = (RUw)readWriteLock;
        base.kV(readWriteLock);
    }
    
    /// <summary>
    /// Performs the given action.
    /// </summary>
    /// <param name="action">The action to perform.</param>
    public void L(int action)
    {
        // The raw value goes straight to PerformAction. 0 interrupts, 1, 3 and 4 run their
        // actions, and any other value behaves like ActionNone.
        PerformAction(action);
    }
    
    /// <summary>
    /// Gets the current action.
    /// </summary>
    /// <returns>0: idle, 1: connecting, 3: downloading, 4: uploading</returns>
    public int B()
    {
        return this.currentAction;
    }

    /// <summary>
    /// Determines whether the client is idle.
    /// </summary>
    /// <returns> true if the client is idle; false otherwise.</returns>
    public bool o()
    {
        return this.currentAction == ROH.ActionIdle;
    }

    /// <summary>
    /// Sets the local file to be uploaded/downloaded. For uploads it may also be
    /// a directory or a wildcard pattern using * and ?.
    /// </summary>
    /// <param name="localFile">the name of the local file (or directory) to upload/download.</param>
    public void J(string localFile)
    {
        this.configuredLocalFile = localFile;
    }

    /// <summary>
    /// Returns the name of the local file that has been, or will, be uploaded/downloaded.
    /// </summary>
    /// <returns> the name of the local file (or directory) that has been, or will, be uploaded/downloaded.</returns>
    public string I()
    {
        return this.configuredLocalFile;
    }

    /// <summary>
    /// Gets the path of the server file to download.
    /// </summary>
    /// <returns> the path of the file to download (or directory to list if ending with slash)</returns>
    public string c()
    {
        return this.configuredRemotePath;
    }

    /// <summary>
    /// Sets the path of the server file to download.
    /// </summary>
    /// <param name="remotePath">the path of the file to download (or directory to list if ending with slash)</param>
    public void K(string remotePath)
    {
        this.configuredRemotePath = remotePath;
    }

    /// <summary>
    /// Sets the server filename or enhanced pattern to download/upload. For downloading, an enhanced pattern can specify multiple files.
    /// </summary>
    /// <param name="remoteFile">the server filename or enhanced pattern to download or upload</param>
    public void q(string remoteFile)
    {
        this.configuredRemoteFile = remoteFile;
    }

    /// <summary>
    /// Returns the name of the remote file that will be downloaded or uploaded.
    /// </summary>
    /// <returns> the name of the remote file that will be downloaded or uploaded.</returns>
    public string X()
    {
        return this.configuredRemoteFile;
    }

    /// <summary>
    /// Gets whether an existing local file will be overwritten.
    /// </summary>
    /// <returns> true if overwriting is permitted; false otherwise</returns>
    public bool a()
    {
        return this.overwriteExisting;
    }

    /// <summary>
    /// Sets whether an existing local file will be overwritten.
    /// </summary>
    /// <param name="overwrite">true if overwriting is permitted; false otherwise</param>
    public void w(bool overwrite)
    {
        this.overwriteExisting = overwrite;
    }

    /// <summary>
    /// Gets the permissions to use when creating a new local file.
    /// </summary>
    /// <returns>the permissions on new local files (default is "0600")</returns>
    public string q()
    {
        return this.localFilePermissions;
    }

    /// <summary>
    /// Sets the permissions to use when creating a new local file.
    /// </summary>
    /// <param name="filePermissions">the permissions that a new local file should be set to.</param>
    public void a(string filePermissions)
    {
        // A null argument is stored as an empty string, so q() never returns null from this
        // setter.
        this.localFilePermissions = filePermissions != null ? filePermissions : "";
    }
    
    /// <summary>
    /// Resets the state of the internal variables to their default values.
    /// </summary>
    public override void tC()
    {
        // The base reset runs first. ResetState then closes streams and reapplies this class's
        // defaults.
        base.tC();
        this.ResetState();
    }

    /// <exclude/>
    public void U()
    {
        this.PerformAction(ROH.ActionNone);
    }

    /// <exclude/>
    /// <summary>
    /// Downloads the remote file(s).
    /// </summary>
    public void w()
    {
        this.PerformAction(ROH.ActionDownload);
    }

    /// <exclude/>
    /// <summary>
    /// Uploads the local file, directory or upload stream.
    /// </summary>
    public void e()
    {
        this.PerformAction(ROH.ActionUpload);
    }
    
    /// <exclude/>
    /// <summary>
    /// Interrupts the current action.
    /// </summary>
    public override void tQ()
    {
        // Goes through PerformAction's ActionIdle branch, which calls tk and returns before the
        // busy check. This lets it run while a transfer is active.
        this.PerformAction(ROH.ActionIdle);
    }
    
    /// <exclude/>
    /// <summary>
    /// Establishes the connection.
    /// </summary>
    protected internal override void Qr()
    {
        this.PerformAction(ROH.ActionConnect);
    }

    /// <exclude/>
    /// <summary>
    /// Sets a stream to use to download to, instead of downloading to a file on disk.
    /// </summary>
    /// <param name="downloadStream">the stream to write to during download; null for default behavior</param>
    public void p(RCD downloadStream)
    {
        this.downloadStream = downloadStream;
    }

    /// <exclude/>
    /// <summary>
    /// Sets a stream to use to upload from, instead of uploading a file from disk.
    /// </summary>
    /// <param name="uploadStream">the stream to read from during upload; null for default behavior</param>
    public void o(RCD uploadStream)
    {
        this.uploadStream = uploadStream;
    }

    /// <exclude/>
    /// <summary>
    /// Gets a thread-safe property value of the attached SSH-2 transport object.
    /// </summary>
    /// <param name="getReq">a request-response object containing the name of the property and its returned value</param>
    /// <returns>the value of the property; empty string if none found</returns>
    protected internal override string QZ(RHB getReq)
    {
        // When getReq.T() is true the current value is returned as a string. Otherwise the value
        // is taken from the request (U for booleans, w for strings, D for integers) and an empty
        // string is returned.
        if (getReq.w("RecursiveMode"))
        {
            if (getReq.T())
            {
                return "" + this.recursiveMode;
            } else
            {
                this.recursiveMode = getReq.U();
            }
        } else if (getReq.w("DirectoryPermissions"))
        {
            if (getReq.T())
            {
                return this.directoryPermissions;
            } else
            {
                this.directoryPermissions = getReq.w();
            }
        } else if (getReq.w("IgnoreWarning"))
        {
            if (getReq.T())
            {
                return "" + this.ignoreWarning;
            } else
            {
                this.ignoreWarning = getReq.U();
            }
        } else if (getReq.w("ServerResponseWindow"))
        {
            if (getReq.T())
            {
                return "" + this.serverResponseWindow;
            } else
            {
                this.serverResponseWindow = getReq.D();
            }
        } else if (getReq.w("LastModifiedTime") && getReq.T())
        {
            // The two time properties are read-only here. A set request for either fails these
            // conditions, matches no later name and falls through to base.QZ.
            return this.FormatTime(this.lastModifiedTime);
        } else if (getReq.w("LastAccessedTime") && getReq.T())
        {
            return this.FormatTime(this.lastAccessedTime);
        } else if (getReq.w("PreserveFileTime"))
        {
            if (getReq.T())
            {
                return "" + this.preserveFileTime;
            } else
            {
                this.preserveFileTime = getReq.U();
            }
        } else
        {
            return base.QZ(getReq);
        }
        return "";
    }

    /// <exclude/>
    /// <summary>
    /// Interrupts the current action and waits until any transfer has stopped.
    /// </summary>
    internal override void tk()
    {
    	// Only the first call after an action starts does anything, because interrupted stays true
    	// until PerformAction clears it for the next action.
    	lock (((RHH)this).r)
        {
    		if (this.interrupted)
    		{
    			return;
    		}
    		this.interrupted = true;
    		// When iGH.I() is the same object as RBR.X() the method returns without waiting.
    		// Otherwise RBR.s is called on the lock before the wait.
    		if (object.ReferenceEquals(((iGH)this).I(), RBR.X()))
    		{
    			return;
    		}
    		RBR.s(((RHH)this).r);
    	}
    	
        // The wait runs outside the lock. The transfer thread can then take r, reach
        // CheckInterrupted, throw 301 and let PerformAction restore currentAction, which ends this
        // loop.
        while (this.IsTransferring())
        {
            ((iGH)this).p();
        }
    }
    
    /// <summary>
    /// Determines whether a download or upload is in progress.
    /// </summary>
    /// <returns>True if the current action is an upload or download; false otherwise.</returns>
    private bool IsTransferring()
    {
    	lock (((RHH)this).r)
        {
    		// Only downloads and uploads count. Connecting or ActionNone does not keep tk waiting.
    		return this.currentAction == ActionDownload || this.currentAction == ActionUpload;
    	}
    }
    
    // PRECONDITION: The SSH transport lock is locked.
    private void CheckInterrupted()
    {
    	// Throws code 301, which PerformAction passes to kZ and which DoDownload always rethrows
    	// instead of storing.
    	lock (((RHH)this).r)
        {
   	        if (this.interrupted)
   	        {
   	             throw new RBi(301, "Interrupted.");
   	        }
        }
    }

    // PRECONDITION: The SSH transport lock is not locked.
    private void WaitServerResponseWindow()
    {
        // The loop count is serverResponseWindow / 20 in integer division: 20 gives one p() call,
        // 100 gives five, and any value below 20 gives none.
        for (int i = 0; i < (this.serverResponseWindow / 20); i++)
        {
            ((iGH)this).p();
        }
    }
    
    /// <summary>
    /// Main method for this runnable.
    /// </summary>
    /// <param name="actionType">type of action for this SCP request</param>
    private void PerformAction(int actionType)
    {
    	// The previous action is captured before the lock so the finally block can restore it. A
    	// nested connect started from this method finds ActionIdle here and restores ActionIdle.
    	int last_action_type = this.currentAction;
    
    	lock (((RHH)this).r)
        {
    		if (actionType == ActionIdle)
    		{
                // An interrupt request never changes currentAction itself. It only signals the
                // running action through tk.
                tk();
                return;
    	    }    
        
   	        // Only one action runs at a time; a second request gets error 143 instead of queuing.
   	        if (this.currentAction != ActionIdle)
   	        {
   	            throw new RBi(143, "Busy performing current action.");
   	        }
   	
        	// Download and upload connect first when Ay() is false. This calls L(1), which enters
        	// PerformAction again under the same reentrant lock while currentAction is still idle.
        	if (actionType != ActionConnect && actionType != ActionNone && !Ay())
        	{
        		this.L(1);
        	}
            
            // The new action is set and the interrupt flag cleared together under the lock, so tk
            // cannot see the new action with a stale flag.
            this.currentAction = actionType;
            this.interrupted = false;
        }

        // get current time
        tE();

        /* do what needed */
        try
        {
            // The switch runs outside the lock block. DoDownload and DoUpload take r again
            // themselves.
            switch (actionType)
            {
                case ActionConnect:
                    // Any channel left over from an earlier transfer is closed before
                    // rtorlelixing.
                    this.CloseChannel();
                    // The base connect runs only after any leftover channel is closed, and the
                    // time is taken again once it finishes.
                    base.Qr();
                    tE();
                    break;

                case ActionDownload:
                    this.DoDownload();
                    break;

                case ActionUpload:
                    this.DoUpload();
                    break;
            }
        } catch (RBi e)
        {
            // Only RBi errors go to kZ. Any other exception passes up after the finally block has
            // still restored the action.
            kZ(e);
        } finally
        {
            /* get total time */
            tr();
    		// The action is restored and c() called under the lock, so IsTransferring turns false
    		// at the same moment for a thread waiting in tk.
    		lock (((RHH)this).r)
            {
            	this.currentAction = last_action_type;
            	((RHH)this).c();
    		}
        }
    }
    
    /// <summary>
    /// Opens a session channel and runs <code>scp</code> with the given arguments on the server.
    /// </summary>
    /// <param name="command">the arguments to pass to <code>scp</code>.</param>
    private void StartCommand(string command)
    {
        // Any earlier channel is closed first, so each scp command runs on a fresh session
        // channel.
        CloseChannel();

        this.channel = base.bV("session");
        
        // The arguments are prefixed with "scp ". For example, a recursive upload with preserved
        // times to the directory "my dir" runs scp -tpr "my dir/" on the server.
        string realCommand = "scp " + command;
  
   	    HW("SCP command: " + realCommand);
   	  	
        this.e(this.channel, "exec", realCommand);
        
   	    // The channel counts as open only after the exec request is sent. From then on
   	    // WaitForResponse and the download loop run until xr or xO clears the flag.
   	    this.channelOpen = true;
    }
    
    /// <summary>
    /// Ends an SCP command execution.
    /// </summary>
    private void EndCommand()
    {
        CloseChannel();
    }
    
    /* PRECONDITION: session has been opened with 
     * an SCP command (and remoteDir is either "" or ends with '/') 
     */
    private void UploadDirectory(string pattern, string localDir, string remoteDir)
    {
        // check local path first  
        if (localDir.Equals(""))
        {
            // An empty local directory means the current directory.
            localDir = ".";
        }
        
        // get local files
        RBz dir = null;
        
        try
        {
            dir = new RBz(localDir).bF();
        } catch (System.IO.IOException e)
        {
            string errorText = "Cannot open LocalFile: " + RBi.U(e);
            // The error is only reported, not thrown, and a directory that cannot be opened is
            // skipped.
            h(303, errorText, localDir, "", remoteDir);
            return;
        }
        
        // A null listing ends this directory without sending anything to the server.
        string[] files = dir.bA();
        
        if (files == null)
        {
            return;
        }
        
        // do uploads
        for (int i = 0; i < files.Length; i++)
        {
            string fileName = files[i];
            
            // The interrupt check runs before each entry, so an interrupt stops a directory upload
            // between files with error 301.
            CheckInterrupted();
            this.kk(1);
            
            // Each side is joined with its own separator: remoteDir "/up" and name "a.txt" give
            // "/up/a.txt", and an empty remoteDir gives just "a.txt", because
            // EnsureTrailingSeparator returns "" for empty input.
            string fullLocalPath = ROH.EnsureTrailingSeparator(localDir, localSeparator) + fileName; // local
            
            string fullRemotePath = ROH.EnsureTrailingSeparator(remoteDir, ROH.d) + fileName; // remote
            
            try
            {
                RBz file = new RBz(fullLocalPath);
                
                // Subdirectories are sent only in recursive mode; otherwise they are skipped
                // without any event. Wildcard matching applies only to files, so every
                // subdirectory is entered.
                if (file.bp())
                {
                    if (this.recursiveMode)
                    {
                        string[] perms = new string[] { this.directoryPermissions };
                        
                        // The header reads perms[0] after the start event, so whatever the event
                        // handler leaves in the array is the mode that gets sent.
                        I(TransferUpload, fullLocalPath, "", fullRemotePath, perms);
                        
                        // For example, perms "0700" and folder "docs" give "D0700 0 docs\n". The
                        // matching "E\n" is sent after the recursive call has sent the folder's
                        // contents.
                        string header = "D" + perms[0] + " 0 " + QuotePath(fileName) + "\n";
                        
                        f(this.channel, RHz.Ho(header));
                        
                        this.UploadDirectory(pattern, fullLocalPath, fullRemotePath);
                        
                        header = "E\n";
                        
                        f(this.channel, RHz.Ho(header));
                        
                        I(TransferUpload, fullLocalPath, "", fullRemotePath);
                    }
                } else if (RBU.f(fileName, pattern, localSeparator != '/'))
                {
                    UploadFile(fullLocalPath, fullRemotePath);
                }
            } catch (RBi e)
            {
                // A 1001 error from a lost connection aborts the whole upload. Any other failure
                // is reported through h and the loop goes on to the next entry.
                if (e.U() == 1001)
                {
                    throw e;
                }
                
                h(e.U(), e.T(), fullLocalPath, fileName, remoteDir);
            }
        }
    }
    
    /* PRECONDITION: session has been opened with "scp localFile remoteFile" command 
     * (and localFile is the real filename and remoteFile is the real remote filename) 
     */
    private void UploadFile(string localFileName, string remoteFile)
    {
        RBz localFile = new RBz(localFileName);
        
        // When w() is false for the file, error RHH.X is raised before any stream is opened.
        if (!localFile.w())
        {
            throw new RBi(RHH.X, "Could not open file \"" + localFileName + "\".");
        }
        
        RCD io = null;
        
        try
        {
            // The stream opened here is always closed in the finally block below, with IOException
            // ignored.
            io = new RCH(localFileName);
        } catch (System.IO.IOException e)
        {
            string errorText = "Cannot open LocalFile: " + RBi.U(e);
            throw new RBi(303, errorText);
        }
        
        try
        {
            // Loading the times from the local file must happen before SendFile, because the T
            // line is built from lastModifiedTime and lastAccessedTime.
            UpdateFileTime(localFileName, true);
            
            // The remote path is split again so the C header carries only the file name, while
            // events get the directory separately.
            SendFile(io, localFileName, ROH.GetFileName(remoteFile), ROH.GetDirectoryName(remoteFile), localFile.t);
        } finally
        {
            try
            {
                io.tG();
            } catch (System.IO.IOException)
            {
            }
        }
    }
    
    /* PRECONDITION: session has been opened with "scp localFile remoteFile" command 
     * (and localFile is the real filename and remoteFile is the real remote filename) 
     */
    private void SendFile(RCD inp, string localFileName, string remoteFileName, string remoteDir, long fileLength)
    {
        // The permissions go into an array so the start event can change them before the C header
        // is built from perms[0].
        string[] perms = new string[] { this.localFilePermissions };
        
        I(TransferUpload, localFileName, remoteFileName, remoteDir, perms);
        
        if (this.preserveFileTime)
        {
            // Both nanosecond-like fields are zero: lastModifiedTime 12345 and lastAccessedTime
            // 12345 give "T12345 0 12345 0\n".
            string aheader = "T" + this.lastModifiedTime.ToString() + " 0 " + this.lastAccessedTime.ToString() + " 0\n";
            
            f(this.channel, RHz.Ho(aheader));
            
            // A zero-byte reply gives an empty string. Any other text line becomes a jsc protocol
            // error, and status bytes 1 or 2 make ReadResponse throw itself.
            string ares = this.ReadResponse();
            
            if (!ROH.IsEmpty(ares))
            {
                throw new RBi(ROH.jsc, "SCP protocol error. " + ares + ".");
            }
        }
        
        // For example, mode "0600", length 5 and name "a b.txt" give C0600 5 "a b.txt" followed by
        // a newline, since QuotePath quotes names that contain spaces.
        string header = "C" + perms[0] + " " + fileLength.ToString() + " " + QuotePath(remoteFileName) + "\n";
        
        f(this.channel, RHz.Ho(header));
        
        // The server must acknowledge the C header with a zero byte before any file bytes are
        // sent.
        string res = this.ReadResponse();
        
        if (!ROH.IsEmpty(res))
        {
            throw new RBi(ROH.jsc, "SCP protocol error. " + res + ".");
        }
        
        try
        {
            long len = 0;
            
            this.WaitServerResponseWindow();
            
            this.kQ(0);
            
            // The loop stops after fileLength bytes or when the source reports a negative count.
            // For a stream whose length could not be read, fileLength is 0 and nothing is sent.
            while (len < fileLength)
            {
                // A dropped connection is checked before each chunk so the upload fails with 1001
                // instead of writing to a dead channel.
                if (!Ay())
                {
                    string e = "Encountered error while waiting for packet: server disconnected.";
                    
                    throw new RBi(1001, e);
                }
                
                // Each chunk first takes one pending item from responseBuffer. A status 1 or 2
                // line from the server stops the upload with error u or jsc.
                this.CheckForError();
                
                CheckInterrupted();
                
                ((RHH)this).c();
                
                // A new buffer of Ma bytes is allocated for every chunk; Ol sends only the first
                // read bytes.
                byte[] byts1 = new byte[Ma];
                
                int read = inp.EF(byts1, 0, byts1.Length);
                
                if (read < 0)
                {
                    break;
                }
                
                this.Ol(this.channel, byts1, 0, read);
                
                this.kQ(0);
                
                len += read;
                
                // p() is pumped only when the running total lands exactly on a multiple of 262144
                // bytes, for example after 64 full chunks of 4096.
                if (len % 262144 == 0)
                {
                    ((iGH)this).p();
                }
                
                // The progress event gets a copy of just the bytes read, not the full buffer.
                byte[] byts2 = RHz.D(byts1, 0, read);
                
                int percent = -1;
                
                if (fileLength != 0)
                {
                    // With 50 of 200 bytes sent, percent is 25. A zero-length file reports -1.
                    percent = (int)((double)len / (double)fileLength * 100);
                }
                
                B(TransferUpload, localFileName, remoteFileName, remoteDir, len, percent, byts2);
            }
            
            // After the end event, a zero byte marks the end of the file data, and the server's
            // reply is read.
            I(TransferUpload, localFileName, remoteFileName, remoteDir);
            
            f(this.channel, Ack);
            
            this.ReadResponse();
        } catch (System.IO.IOException e)
        {
            // A read failure on the source becomes an RBi with code RHH.X.
            string errorText = "Cannot read file: " + RBi.U(e);
            throw new RBi(RHH.X, errorText);
        } catch (RBi e)
        {
            // One pass of WaitForResponse(true) pumps and parses pending server output. If that
            // output holds a status 1 or 2 line, the error it throws replaces e.
            WaitForResponse(true);
            throw e;
        }
    }
    
    /// <summary>
    /// Executes an <code>SCP</code> upload.
    /// </summary>
    /// <exception>RBi</exception>
    private void DoUpload()
    {
    	lock (((RHH)this).r)
        {
            // Either a remote path or a remote file name is enough; both are joined below.
            if (ROH.IsEmpty(this.configuredRemoteFile) && ROH.IsEmpty(this.configuredRemotePath))
            {
                string e = "You must set RemoteFile or RemotePath before attempting a download or upload.";
                
                throw new RBi(ROH.x, e);
            } 
            
            if (this.uploadStream == null && ROH.IsEmpty(this.configuredLocalFile))
            {
                string e = "You must set LocalFile or UploadStream before attempting to upload.";
                
                throw new RBi(ROH.x, e);
            }

            // RemotePath "/up" and RemoteFile "a.txt" give "/up/a.txt". An empty RemotePath leaves
            // just the RemoteFile.
            string remoteFile = ROH.EnsureTrailingSeparator(this.configuredRemotePath, ROH.d) + this.configuredRemoteFile;
            
            bool pattern = false;
            
            // Options become "-tpr " with both time preservation and recursion, and "-t " with
            // neither; the trailing space separates the path.
            string scpOptions = "-t" + (this.preserveFileTime ? "p" : "") + (this.recursiveMode ? "r " : " ");
            
            try
            {
                // A set upload stream takes priority over LocalFile. The stream is sent as one
                // file named after the last part of the remote path.
                if (this.uploadStream != null)
                {
                    this.StartCommand(scpOptions + ROH.QuotePath(remoteFile));
                    
                    try
                    {
                        long length = 0;
       
                        try
                        {
                            // If the stream's length cannot be read it stays 0, so SendFile
                            // announces an empty file and sends no bytes.
                            length = this.uploadStream.tS();
                        } catch (System.IO.IOException) {/*ignore*/}
       
                        UpdateFileTime("", true);
       
                        SendFile(this.uploadStream, "", ROH.GetFileName(remoteFile), ROH.GetDirectoryName(remoteFile), length);
                    } finally
                    {
                        // The caller's upload stream is closed only when det is true.
                        if (det)
                        {
                            try
                            {
                                this.uploadStream.tG();
                            } catch (System.IO.IOException) {/*ignore*/}
                        }
                    }
                } else
                {
                    string localPath = "";
                    
                    string localPattern = "*";
                    
                    if (ROH.by(this.configuredLocalFile))
                    {
                        pattern = true;
                        
                        localPath = ROH.GetDirectoryName(this.configuredLocalFile);
                        
                        localPattern = ROH.GetFileName(this.configuredLocalFile);
                    } else
                    {
                        RBz localFile = new RBz(this.configuredLocalFile);
                        
                        if (localFile.bp())
                        {
                            pattern = true;
                            
                            localPath = this.configuredLocalFile;
                        }
                    }
                    
                    if (pattern)
                    {
                        // In pattern mode the file-name part of the remote path is dropped. For
                        // example "/up/x" gives the target folder "/up", and scp is started on
                        // "/up/".
                        remoteFile = ROH.GetDirectoryName(remoteFile);
                        
                        this.StartCommand(scpOptions + ROH.QuotePath(ROH.EnsureTrailingSeparator(remoteFile, ROH.d)));
       
                        this.UploadDirectory(localPattern, localPath, remoteFile);
                    } else
                    {
                        this.StartCommand(scpOptions + ROH.QuotePath(remoteFile));
                        
                        UploadFile(this.configuredLocalFile, remoteFile);
                    }
                } 
            } finally
            {
                // The channel is closed however the upload ends, including on errors thrown above.
                EndCommand();
            }
        }
    }
    
    /// <summary>
    /// Executes an <code>SCP</code> download.
    /// </summary>
    /// <exception>RBi</exception>
    private void DoDownload()
    {
        lock (((RHH)this).r)
        {
   			// Download needs a target, either LocalFile or DownloadStream, and a remote file or
   			// path.
   			if (this.downloadStream == null && ROH.IsEmpty(this.configuredLocalFile))
   			{
   				string e = "You must set LocalFile or DownloadStream before attempting to download.";
   				throw new RBi(x, e);
   			}
        
            if (ROH.IsEmpty(this.configuredRemoteFile) && ROH.IsEmpty(this.configuredRemotePath))
            {
                string e = "You must set RemoteFile or RemotePath before attempting a download or upload.";
                throw new RBi(ROH.x, e);
            }
            
            string remoteFile = ROH.EnsureTrailingSeparator(this.configuredRemotePath, ROH.d) + this.configuredRemoteFile;
            
            string scpOptions = "-f" + (this.preserveFileTime ? "p" : "") + (this.recursiveMode ? "r " : " ");
            
            // Pattern mode covers recursion and remote names containing '?', '*' or '<'. It
            // decides how local paths are built and whether errors are only reported.
            bool pattern = this.recursiveMode || ROH.by(remoteFile);
            
            this.StartCommand(scpOptions + ROH.QuotePath(remoteFile));
            
            // lan holds an error stored during an earlier step. Passing false makes a stored error
            // throw before the first acknowledgement is sent.
            HandleError(this.lan, "", "", "", false);
            
            // The first zero byte tells the server to start sending control lines.
            f(this.channel, Ack);
            
            try
            {
                RCi dirPath = new RCi();
                
                // Each pass handles one control line. The per-file fields are cleared first so a
                // skipped or failed entry cannot leak into the next.
                while (Ay() && this.channelOpen)
                {
                    this.currentLocalFile = "";
                    
                    this.currentFileName = "";
                    
                    this.currentRemoteDir = "";
                    
                    this.expectedLength = -1;
                    
                    this.receivingFile = false;
                    
                    this.bytesReceived = 0;
                    
                    this.lan = null;
                    
                    string res = "";
                    
                    // Bare zero-byte replies give empty strings and are skipped. Server errors are
                    // only reported when they are warnings (code u) in a pattern download with
                    // ignoreWarning on; otherwise they are thrown.
                    while (ROH.IsEmpty(res) && this.channelOpen)
                    {
                        try
                        {
                            res = this.ReadResponse();
                        } catch (RBi e)
                        {
                            HandleError(e, "", "", "", this.ignoreWarning && pattern && e.U() == ROH.u);
                        }
                    }
                    
                    // Once the channel closes, one final pass collects any last error, then the
                    // loop ends.
                    if (!this.channelOpen)
                    {
                        try
                        {
                            WaitForResponse(true);
                        } catch (RBi e)
                        {
                            HandleError(e, "", "", "", this.ignoreWarning && pattern && e.U() == ROH.u);
                        }
                        
                        break;
                    }
                    
                    HandleError(this.lan, "", "", "", false);
                    
                    // The T line gives modification then access time. "T12345 0 12346 0" yields
                    // 12345, then 0 for the access time, then 12346 replaces that 0, and the last
                    // token stops the loop. Tokens that do not parse are ignored.
                    if (res.StartsWith("T", StringComparison.Ordinal))
                    {
                        RCk tokenizer = new RCk(RHz.IM(res, 1), " ", false);
                        
                        this.lastModifiedTime = 0;
                        
                        this.lastAccessedTime = 0;
                        
                        while (tokenizer.e())
                        {
                            string s = (string)tokenizer.v();
                            
                            if (s.Trim().Length != 0)
                            {
                                try
                                {
                                    if (this.lastModifiedTime == 0)
                                    {
                                        this.lastModifiedTime = int.Parse(s);
                                    } else if (this.lastAccessedTime == 0)
                                    {
                                        this.lastAccessedTime = int.Parse(s);
                                    } else
                                    {
                                        break;
                                    }
                                } catch (System.Exception) {/*ignore*/}
                            }
                        }
                        
                        f(this.channel, Ack);
                        
                        continue;
                    } else if (res.StartsWith("E", StringComparison.Ordinal))
                    {
                        this.currentRemoteDir = BuildPath(ROH.GetDirectoryName(remoteFile), dirPath, '/');
                        
                        this.currentLocalFile = BuildPath(this.configuredLocalFile, dirPath, localSeparator);
                        
                        I(TransferDownload, this.currentLocalFile, "", this.currentRemoteDir);
                        
                        dirPath.ky(dirPath.T() - 1);
                        
                        f(this.channel, Ack);
                        
                        continue;
                    }
                    
                    // C and D lines share a layout. "C0644 5 a.txt" gives perms "0644", length 5
                    // and name "a.txt"; the name is everything after the second space, so it may
                    // contain spaces.
                    string trim = res.Trim();
                    
                    int indexOfSpace = trim.IndexOf(' ');
                    
                    string perms = RHz.Nv(trim, 1, indexOfSpace);
                    
                    string theRest = RHz.IM(trim, indexOfSpace + 1);
                    
                    indexOfSpace = theRest.IndexOf(' ');
                    
                    long len = RHz.IA(RHz.Nv(theRest, 0, indexOfSpace), 10);
                    
                    string name = RHz.IM(theRest, indexOfSpace + 1);
                    
                    // Empty names, "." and ".." are rejected, as are names containing either
                    // separator. Each entry therefore maps to one path component under the local
                    // target.
                    if (!ROH.IsPlainEntryName(name))
                    {
                        throw new RBi(ROH.jsc, "SCP protocol error. Invalid file name: " + name + ".");
                    }
                    
                    // A D line adds its name to dirPath, builds the matching remote and local
                    // paths, sends the start event with its mode and creates the local folder with
                    // bS before acknowledging.
                    if (res.StartsWith("D", StringComparison.Ordinal))
                    {
                        dirPath.Add(name);
                        
                        this.currentRemoteDir = BuildPath(ROH.GetDirectoryName(remoteFile), dirPath, '/');
                        
                        this.currentLocalFile = BuildPath(this.configuredLocalFile, dirPath, localSeparator);
                        
                        this.directoryPermissions = perms;
                        
                        I(TransferDownload, currentLocalFile, "", currentRemoteDir, new string[] { perms });
                        
                        RBz directory = new RBz(this.currentLocalFile);
                        directory.bS();
                        
                        f(this.channel, Ack);
                        
                        continue;
                    } else if (res.StartsWith("C", StringComparison.Ordinal))
                    {
                        this.currentRemoteDir = BuildPath(ROH.GetDirectoryName(remoteFile), dirPath, '/');
                        
                        this.currentFileName = name;
                        
                        bool _exists = false;
                        
                        // For a single-file download the local path is LocalFile itself, unless
                        // that is an existing directory. In that case, as in pattern mode, the
                        // server's name is appended, for example a directory "/tmp/dl" and name
                        // "a.txt" give "/tmp/dl/a.txt".
                        if (!pattern)
                        {
                            this.currentLocalFile = this.configuredLocalFile;
                            
                            _exists = new RBz(this.currentLocalFile).bp();
                        }
                        
                        if (pattern || _exists)
                        {
                            this.currentLocalFile = BuildPath(this.configuredLocalFile, dirPath, localSeparator) + this.currentFileName;
                        }
                        
                        I(TransferDownload, this.currentLocalFile, this.currentFileName, this.currentRemoteDir, new string[] { perms });
                        
                        // The announced length and mode are stored for Vk and later events.
                        this.expectedLength = len;
                        
                        this.localFilePermissions = perms;
                    } else
                    {
                        // HandleError with handleIt false always throws, so an unrecognised
                        // control line ends the download with a jsc error.
                        string e = "SCP protocol error. " + RHz.IM(res, 1);
                        
                        HandleError(new RBi(ROH.jsc, e), "", "", "", false);
                        
                        continue;
                    }
                    
                    // Interrupts are checked once per file, before the local file is opened.
                    CheckInterrupted();
                    
                    bool isNewFile = false;
                    
                    this.outputStream = this.downloadStream;
                    
                    if (this.outputStream == null)
                    {
                        RBz localFile = new RBz(this.currentLocalFile);
                        
                        // An existing file with overwrite off is reported or thrown depending on
                        // pattern mode. When the loop goes on, a cancel line makes the server skip
                        // that file.
                        if (!this.overwriteExisting && localFile.w())
                        {
                            string s = "Cannot download file: LocalFile exists and Overwrite is set to false.";
                            
                            HandleError(new RBi(H, s), this.currentLocalFile, this.currentFileName, this.currentRemoteDir, pattern);
                            
                            SendCancel(s);
                            
                            continue;
                        }
                        
                        try
                        {
                            this.outputStream = new RCB(this.currentLocalFile, !this.overwriteExisting);
                        } catch (System.IO.IOException e)
                        {
                            string s = "Cannot create file: " + RBi.U(e);
                            
                            // A file that cannot be created is handled the same way: the error is
                            // reported or thrown, and the server is told to skip the file.
                            HandleError(new RBi(RHH.O, s), "", "", "", pattern);
                            
                            SendCancel(s);
                            
                            continue;
                        }
                        
                        // Only files opened here are closed after the transfer; a caller's
                        // downloadStream stays open.
                        isNewFile = true;
                    }
                    
                    try
                    {
                        // receivingFile must be true before the acknowledgement is sent, because
                        // the server starts sending file bytes on that zero byte and Vk routes
                        // them by this flag.
                        this.receivingFile = true;
                        
                        f(this.channel, Ack);
                        
                        // p() is pumped until Vk has counted expectedLength bytes or stored a
                        // write error in lan. A stored error is reported (pattern mode) or thrown,
                        // and reporting ends the wait.
                        while (this.receivingFile && this.lan == null)
                        {
                            ((iGH)this).p();
                            
                            if (!Ay())
                            {
                                string s = "Encountered error while waiting for packet: server disconnected.";
                                
                                throw new RBi(1001, s);
                            }
                            
                            CheckInterrupted();
                            
                            if (HandleError(this.lan, this.currentLocalFile, this.currentFileName, this.currentRemoteDir, pattern))
                            {
                                break;
                            }
                        }
                        
                        // A zero byte acknowledges the finished file so the server moves on to the
                        // next control line.
                        f(this.channel, Ack);
                        
                        I(TransferDownload, this.currentLocalFile, this.currentFileName, this.currentRemoteDir);
                    } catch (RBi e)
                    {
                        // The error is kept in lan; only a code 201 or 301 error is rethrown below,
                        // and other errors come up again at the next HandleError.
                        this.lan = e;
                    } finally
                    {
                        // Receiving is always switched off and the stream flushed through AV, even
                        // after a failure, so stray data is not written into this file.
                        this.receivingFile = false;
                        
                        if (this.outputStream != null)
                        {
                            try
                            {
                                this.outputStream.AV();
                            } catch (System.IO.IOException) {/*ignore*/}
                            
                            if (isNewFile)
                            {
                                try
                                {
                                    this.outputStream.tG();
                                } catch (System.IO.IOException) {/*ignore*/}
                            }
                            
                            this.outputStream = null;
                        }
                    }

                    // File times are applied after the stream is closed, so the close does not
                    // overwrite the times.
                    UpdateFileTime(this.currentLocalFile, false);
                    
                    // Codes 201 and 301 (interruption) end the whole download. Other stored errors
                    // stay in lan and are raised by the HandleError call on the next pass.
                    if (this.lan != null && (this.lan.U() == 201 || this.lan.U() == 301))
                    {
                  	    throw this.lan;
                    }
                }

                // A caller's download stream is closed at the end only when det is true.
                if (this.downloadStream != null && det)
                {
                    try
                    {
                        this.downloadStream.tG();
                    } catch (System.IO.IOException) {/*ignore*/}
                }
            } finally
            {
                EndCommand();
            }
        }
    }
    
    /// <summary>
    /// Any failure while closing is swallowed, and the field is always set to null afterwards.
    /// </summary>
    private void CloseChannel()
    {
        try
        {
            if (this.channel != null)
            {
                this.bi(this.channel);
            }
        } catch (System.Exception)
        {
        } finally
        {
            this.channel = null;
        }
    }
    
    /// <summary>
    /// Sends a client cancel to the server.
    /// </summary>
    /// <param name="message">the message to send in the cancel packet</param>
    private void SendCancel(string message)
    {
    	// The cancel line has the same shape the server's warnings take: status byte 1, the
    	// message and the RHH.lae terminator.
    	RBV data = new RBV();
    	
    	data.p((byte)1);
    	
    	data.q(message);
    	
    	data.U(RHH.lae);
    	
        f(this.channel, data.h());
    }

    private string ReadResponse()
    {
        return this.WaitForResponse(false);
    }
    
    /* blocks until server response is available, or stream closes	
     * @param waitForever wait until stream closes (used for reading error result on return from synchronized(){}) 
     */
    private string WaitForResponse(bool waitForever)
    {
        // The first complete item in responseBuffer decides the result. A leading zero byte is
        // consumed and gives "". A leading 1 or 2 throws code u or jsc with the text after the
        // status byte. Any other line is returned without its terminator.
        string buf = "";
        
        /* wait for server response */
        while (this.channelOpen | waitForever)
        {
            lock (((RHH)this).r)
            {
                ((iGH)this).p();
                
                // An item without its terminator yet is left in the buffer, and the loop pumps p()
                // again for more data.
                if (this.responseBuffer.T() > 0)
                {
                    int ndx = -1;
                    
                    /* end of packet */
                    if (this.responseBuffer.fB(0) == 0)
                    {
                        this.responseBuffer.L(0, 1);
                        
                        break;
                    } else if (this.responseBuffer.fB(0) == 1 || this.responseBuffer.fB(0) == 2)
                    {
                        /* error */
                        ndx = this.responseBuffer.z(RHH.lae);
                        
                        // The error text spans from the byte after the status byte up to the
                        // terminator, and the terminator is removed with it.
                        if (ndx > 0)
                        {
                            string s = RHz.HD(this.responseBuffer.f(1, ndx));
                            
                            int err = this.responseBuffer.fB(0) == 1 ? ROH.u : ROH.jsc;
                            
                            this.responseBuffer.L(0, ndx + 1);
      
                            throw new RBi(err, s);
                        }
                    } else
                    {
                        /* received response */
                        ndx = this.responseBuffer.z(RHH.lae);
                        
                        if (ndx > 0)
                        {
                            buf = RHz.HD(this.responseBuffer.f(0, ndx));
                            
                            this.responseBuffer.L(0, ndx + 1);
                            
                            break;
                        }
                    }
                }
            }
            
            // With waitForever the loop body runs exactly once and returns whatever it parsed, or
            // "" if nothing was complete. Without it, a lost connection raises 1001.
            if (waitForever)
            {
                return buf;
            } else if (!Ay())
            {
                string e = "Encountered error while waiting for packet: server disconnected.";
                
                throw new RBi(1001, e);
            }
        }
        
        return buf;
    }
    
    /* checks for error packet */
    private void CheckForError()
    {
        // A single non-blocking pass: it consumes at most one complete item and throws only for
        // status 1 or 2 lines.
        if (this.responseBuffer.T() > 0)
        {
            int ndx = -1;
            
            /* end of packet */
            if (this.responseBuffer.fB(0) == 0)
            {
                this.responseBuffer.L(0, 1);
                
                /* error */
            } else if (this.responseBuffer.fB(0) == 1 || this.responseBuffer.fB(0) == 2)
            {
                ndx = this.responseBuffer.z(RHH.lae);
                
                if (ndx > 0)
                {
                    string s = RHz.HD(this.responseBuffer.f(1, ndx));
                    
                    int err = this.responseBuffer.fB(0) == 1 ? ROH.u : ROH.jsc;
                    
                    this.responseBuffer.L(0, ndx + 1);
          
                    throw new RBi(err, s);
                }
            } else
            {
                ndx = this.responseBuffer.z(RHH.lae);
                
                if (ndx > 0)
                {
                    this.responseBuffer.L(0, ndx + 1);
                }
            }
        }
    }
    
    /// <summary>
    /// Returns false when there is no error. With handleIt true the error is sent to h and true is
    /// returned; with false it is thrown.
    /// </summary>
    private bool HandleError(RBi e, string theLocalFile, string theFileName, string theRemoteDirectory, bool handleIt)
    {
        if (e != null)
        {
            if (handleIt)
            {
                h(e.U(), e.T(), theLocalFile, theFileName, theRemoteDirectory);
            } else
            {
                throw e;
            }
            
            return true;
        }
        
        return false;
    }
    
    private string FormatTime(int aLong)
    {
        // Stored times are scaled back by 1000 for iGj and formatted as month/day/year with a
        // 24-hour clock.
        return new iGj(aLong * (long)1000).o("MM/dd/yyyy HH:mm:ss");
    }
    
    /// <summary>
    /// With attrs true, times are loaded before an upload: 0 unless preserveFileTime is on, then
    /// from the local file when w() is true, otherwise from iGj's current time. With attrs false,
    /// lastModifiedTime is applied to a downloaded file.
    /// </summary>
    private void UpdateFileTime(string file, bool attrs)
    {
        if (attrs)
        {
            this.lastModifiedTime = this.lastAccessedTime = 0;
            if (this.preserveFileTime)
            {
                if (new RBz(file).w())
                {
                    RBz f = new RBz(file);
                    
                    this.lastModifiedTime = (int)(f.v() / (long)1000);
                    
                    this.lastAccessedTime = this.lastModifiedTime;
                    
                    return;
                }
            
                this.lastModifiedTime = (int)(new iGj().n() / (long)1000);
            
                this.lastAccessedTime = this.lastModifiedTime;
            }
        } else
        {
            try
            {
                if (this.preserveFileTime)
                {
                    // A stored value of 12345 is multiplied back to 12345000 before being passed
                    // to p.
                    long time = this.lastModifiedTime * (long)1000;
                    
                    new RBz(file).p(time);
                }
            } catch (System.Exception)
            {
                // A failure to set the time does not stop the transfer; it is reported with code
                // t.
                FG(ROH.t, "Failed to set the file time.(file:" + file + ")");
            }
        }
    }

    /// <summary>
    /// Called for each incoming data message. During a download body the data goes to the file;
    /// everything else is queued in responseBuffer for reply parsing.
    /// </summary>
    protected internal override void Vk(ReU the_sid, iTz the_tmsg)
    {
        byte[] byts = the_tmsg.Jh();

    	if (this.currentAction == ActionDownload && this.receivingFile)
    	{
    		try
    		{
    			// Only the bytes still owed are written and counted. With expectedLength 10,
    			// bytesReceived 8 and a 5-byte message, 2 bytes are written, and receivingFile
    			// turns false at 10.
    			int wrote = (int)System.Math.Min(this.expectedLength - this.bytesReceived, byts.Length);
    
    			this.bytesReceived += wrote;
    
    			if (this.outputStream != null)
    			{
    				this.outputStream.EN(byts, 0, wrote);
    			}
    
    			byts = RHz.D(byts, 0, wrote);
    
    			int percent = ((this.expectedLength != 0)
    					? (int) (((double) this.bytesReceived / (double) this.expectedLength) * 100)
    					: -1);
    
    			B(TransferDownload, this.currentLocalFile, this.currentFileName, this.currentRemoteDir, this.bytesReceived, percent, byts);
    
    			if (this.bytesReceived >= this.expectedLength)
    			{
    				this.receivingFile = false;
    			}
    
    			return;
    		} catch (System.IO.IOException e)
    		{
    			string s = "Cannot write LocalFile: " + RBi.U(e);
    
    			// A local write failure is stored as code 304 in lan and receiving stops. The wait
    			// loop in DoDownload then picks up the error.
    			this.lan = new RBi(304, s);
    
    			this.receivingFile = false;

    			return;
    		}
    	}
    
    	// Empty messages are ignored so they never reach responseBuffer.
    	if ((byts.Length) == 0)
    	{
    		return;
    	}
    
    	this.responseBuffer.U(byts);
    }
    
    private static bool IsEmpty(string v)
    {
        return (v == null || v.Length <= 0);
    }
    
    /// <summary>
    /// Allows only one non-empty path component that is neither "." nor "..", without either
    /// separator.
    /// </summary>
    private static bool IsPlainEntryName(string name)
    {
        if (IsEmpty(name) || name.Equals(".") || name.Equals(".."))
        {
            return false;
        }
        
        return name.IndexOf(ROH.d) < 0 && name.IndexOf(localSeparator) < 0;
    }
    
    /// <summary>
    /// Folder names from the list are appended, each followed by the separator: "/dl" with
    /// ["x","y"] and '/' gives "/dl/x/y/".
    /// </summary>
    private static string BuildPath(string a, RCi aList, char directorySeparator)
    {
        a = EnsureTrailingSeparator(a, directorySeparator);
        
        for (int j = 0; j < aList.T(); j++)
        {
            a = a + (string)aList.s(j) + directorySeparator;
        }
        
        return a;
    }
    
    /// <summary>
    /// Empty input stays empty. A path already ending in '/' or the local separator is kept as is;
    /// otherwise the given separator is added, so "/up" becomes "/up/".
    /// </summary>
    private static string EnsureTrailingSeparator(string a, char directorySeparator)
    {
        if (IsEmpty(a))
        {
            return "";
        }
       
        char last = a[a.Length - 1];
        
        if (last == localSeparator || last == ROH.d)
        {
            return a;
        }
       
        return a + directorySeparator;
    }
    
    /// <summary>
    /// Quotes are added only when the path contains a space or backslash and is not already wrapped
    /// in quotes, so "my file" becomes "\"my file\"".
    /// </summary>
    private static string QuotePath(string b)
    {
        if (IsEmpty(b))
        {
            return b;
        }
        
        if (b[0] == '"' && b[b.Length - 1] == '"')
        {
            return b;
        }
       
        if (b.IndexOf(' ') < 0 && b.IndexOf('\\') < 0)
        {
            return b;
        }
       
        return "\"" + b + "\"";
    }
    
    /// <summary>
    /// '?', '*' and '&lt;' mark a name as a pattern in both upload and download.
    /// </summary>
    public static bool by(string name)
    {
        for (int i = 0; i < name.Length; i++)
        {
            char c = name[i];
            
            if (c == '?' || c == '*' || c == '<')
            {
                return true;
            }
        }
        
        return false;
    }
    
    /// <summary>
    /// Returns the later of the last backslash and the last '/'. "a\\b/c" gives the index of '/',
    /// and a name with neither gives -1.
    /// </summary>
    private static int LastSeparatorIndex(string name)
    {
        int back = name.LastIndexOf('\\');
        
        int forward = name.LastIndexOf(ROH.d);
        
        if (back > forward)
        {
            forward = back;
        }
        
        return forward;
    }
    
    /// <summary>
    /// "/x" gives "/", "x" gives "", "C:\\x" keeps its separator and gives "C:\\", and "/up/a"
    /// gives "/up".
    /// </summary>
    private static string GetDirectoryName(string filePath)
    {
        int separatorIndex = LastSeparatorIndex(filePath);
       
        if (separatorIndex == 0)
        {
            return RHz.Nv(filePath, 0, 1);
        }
        
        if (separatorIndex == -1)
        {
            return "";
        }
        
        if (separatorIndex > 1 && filePath[separatorIndex - 1] == ':')
        {
            return RHz.Nv(filePath, 0, separatorIndex + 1);
        }
        
        return RHz.Nv(filePath, 0, separatorIndex);
    }
     
    /// <summary>
    /// Returns the text after the last separator of either kind, or the whole string when there is
    /// none: "/up/a.txt" gives "a.txt".
    /// </summary>
    private static string GetFileName(string filePath)
    {
        int separatorIndex = LastSeparatorIndex(filePath);
      
        if (separatorIndex == -1)
        {
            return filePath;
        }
       
        return RHz.IM(filePath, separatorIndex + 1);
    }

    /// <summary>
    /// Both channel callbacks only clear channelOpen, which ends the download loop and the reply
    /// waits.
    /// </summary>
    protected internal override void xr(ReU the_sid)
    {
        this.channelOpen = false;
    }
    
    protected internal override void xO(ReU the_sid)
    {
        this.channelOpen = false;
    }

    // do not call from request method
    public override void mj(int logLevel, string message)
    {
        // Without an RUw sink, this and the other event methods below do nothing.
        if (this.events != null)
        {
            this.events.Er(logLevel, message);
        }
    }

    // do not call from request method
    public override void yH(string text, int type, string theRemotePath, string detail)
    {
        // Only the text, type and remote path are passed on; detail is not forwarded.
        if (this.events != null)
        {
            this.events.Ab(text, type, theRemotePath);
        }
    }

    // do not call from request method
    public override void mZ(int logLevel, string text)
    {
        if (this.events != null)
        {
            this.events.EO(logLevel, text);
        }
    }

    // do not call from request method
    public void I(int eventType, string theFile, string transferredFile, string remoteDirectory)
    {
        if (this.events != null)
        {
            this.events.Wi(eventType, theFile, transferredFile, remoteDirectory);
        }
    }

    // do not call from request method
    public override void FG(int type, string text)
    {
        // General messages go through h with empty file and folder fields.
        h(type, text, "", "", "");
    }

    // do not call from request method
    public void h(int type, string text, string theLocalFile, string theDestination, string theRemoteDirectory)
    {
        if (this.events != null)
        {
            this.events.Fu(type, text, theLocalFile, theDestination, theRemoteDirectory);
        }
    }
    
    // do not call from request method
    public void I(int eventType, string theFile, string transferredFile, string remoteDirectory, string[] permissions)
    {
        // The same array is later read by the callers to build D and C headers.
        if (this.events != null)
        {
            this.events.Fi(eventType, theFile, transferredFile, remoteDirectory, permissions);
        }
    }
    
    // do not call from request method
    public void B(int eventType, string theLocalFile, string theFileName, string theRemoteDirectory, long bytes, int percentComplete, byte[] data)
    {
        if (this.events != null)
        {
            this.events.CC(eventType, theLocalFile, theFileName, theRemoteDirectory, bytes, percentComplete, data);
        }
    }
    }
}
