/*
 * Runs a remote command on a new SSH session channel for each non-empty WriteText call, and passes
 * the command's output and status events to an IBaseWriterB writer. WriteText connects if needed,
 * sends the command and any pending stdin, and then sends EOF. With a positive TimeoutSeconds it
 * then waits in WaitForExit until the channel closes. Errors are stored with SetLastException and
 * raised by ThrowPendingErrors once cleanup is done, all under SyncLock.
 */
using System;


namespace Ixvazo
{

/// <summary>
/// Runs a command (as the client) on a remote server, sends data to the
/// remote command, and receives data back from the remote command.
/// </summary>
	internal sealed class ScpCommandRunner : CommandChannel2
	{
		/// <summary>
		/// Receives the command's stdout, stderr and status events. It stays null when neither the
		/// constructor argument nor an attached sink implements IBaseWriterB, and then every
		/// forwarding method does nothing.
		/// </summary>
		private IBaseWriterB writer;

		public ScpCommandRunner(object par, object frame)
		    : base(par, frame)
		{
			if (par is IBaseWriterB)
			    writer = (IBaseWriterB) par;
			SetSynchronizeEvents (true);
			SetUseMasterThread(true);
			// Leaves the SSH connection up when the command channel closes.
			DisconnectOnChannelClose = false;
		}

		public override void Reset()
		{
			base.Reset();
			// Set again after base.Reset, so the connection stays open across channel closes even
			// if the base reset changed this setting.
			DisconnectOnChannelClose = false;
		}

		public override void AttachSink(object curparam)
		{
			if (curparam is IBaseWriterB)
			    writer = (IBaseWriterB) curparam;
			base.AttachSink(curparam);
		}

		public override void DetachSinks()
		{
			// Clearing the writer turns all five forwarding overrides at the end of the class into
			// no-ops.
			writer = null;
			base.DetachSinks();
		}

		/// <summary>
		/// Tests whether the command channel is open and not yet closed.
		/// </summary>
		public bool GetConfiguration()
		{
			return base.Channel != null && !base.Channel.IsCloseSent ();
		}


		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			if (property.IsNamed("CommandHasExited"))
			{
			    // bool.ToString gives "True" or "False". The property can only be read here, and
			    // any value passed with it is ignored.
			    return IsClosed.ToString() ?? "";
			}
			else
			    if (property.IsNamed("CloseStdIn"))
			{
			    // Setting CloseStdIn blocks until the command channel is closed.
			    // RestorePreviousThread runs even when WaitForExit throws on a disconnect.
			    try
			    {
			        WaitForExit();
			    }
			finally
			    {
			        RestorePreviousThread();
			    }
			}
			else
			    return base.ApplyConfigProperty(property);

			return "";
		}


		public override void WriteText(string command)
		{// synchronized
			lock (SyncLock)
			{
			    // Captured before connecting. When this call has to open the connection and a
			    // timeout is set, the finally block calls ConnectInternal(false) afterwards.
			    bool doSuspend = !IsConnected() && TimeoutSeconds > 0;
				// A null or empty command does nothing, and ThrowPendingErrors is not called
				// either.
				if (command != null && command.Length > 0)
				{
					try
					{
					    GetDelay();
					    // Appends the GetActiveThread() text unless the command already ends with
					    // it. The comparison is ordinal, so culture rules play no part.
					    if (!command.EndsWith (GetActiveThread(),  System.StringComparison.Ordinal))
					        command = command + GetActiveThread();
					    this.OutputText = command;
					    if (!IsConnected())
					    {
					        ConnectInternal(true);
					    }

					    // Polls through GetSyncLock until the connection is up; this loop has no
					    // separate timeout.
					    while (!IsConnected())
					        ((ExpectSession)this).GetSyncLock();
					    // With TimeoutSeconds 0 the previous thread is restored before the command
					    // starts, and the WaitForExit further down is skipped.
					    if (TimeoutSeconds == 0)
					        RestorePreviousThread();
					    base.Channel = OpenChannelDefault ("session");

					    RequestService (base.Channel, "exec", this.OutputText);
					    GetRecordFile ();

					    // Pending stdin goes out before SendEof, which marks the end of input on
					    // the channel.
					    if (!StringHelper.IsEmpty (PendingStdIn))
					        ParseLong (PendingStdIn);

					    base.Channel.SendEof();

					    if (TimeoutSeconds > 0)
					        WaitForExit();
					}
					    catch (Exception ex)
					{
					    string message = "Error executing command: " + PgpException.GetMessage(ex);
					    // Errors with code ProcessingError keep their own message. All other
					    // errors get a prefix, so a message "refused" becomes "Error executing
					    // command: refused".
					    if (ex is PgpException && ((PgpException)ex).GetErrorCode () == SecurityProvider.ProcessingError)
					        message = PgpException.GetMessage (ex);

					    // Stored rather than thrown here; ThrowPendingErrors in the finally block
					    // raises it after cleanup.
					    SetLastException(new PgpException(ex, ErrorChannelRequest, message));
					}
					    finally
					{
					    if (doSuspend)
					        ConnectInternal(false);
					    if (TimeoutSeconds > 0)
					        RestorePreviousThread();
					    ThrowPendingErrors ();
					}
				}
			}
		}

		/// <summary>
		/// Under SyncLock, waits until IsClosed turns true, then sends the channel close and clears
		/// base.Channel.
		/// </summary>
		private void WaitForExit()
		{
		    lock (SyncLock)
		    {
		        while (IsClosed == false)
		        {
				    ((ExpectSession)this).GetSyncLock();
		            if (IsClosed)
		                break;

		            // A lost connection ends the wait with error 1001 instead of polling forever.
		            // base.Channel is cleared first, so GetConfiguration then reports false.
		            if (!IsConnected())
		            {
		                base.Channel = null;
		                String Message
		                    = "Command execution failed: server disconnected before the process exited.";
		                throw new PgpException(1001, Message);
		            }
		        }
		        try
		        {
		            if (base.Channel != null)
		                base.Channel.SendClose ();
		        }
		            catch (PgpException ex)
		        {
		            // A failure to send the close is reported to the writer rather than thrown,
		            // and the finally block still clears base.Channel.
		            WriteTokenCode (ex.GetErrorCode (), ex.GetErrorMessage ());
		        }
		            finally
		        {
		            base.Channel = null;
		        }
		    }
		}


	/// <summary>
	/// Each of the five overrides below passes one event to the writer, or drops it when no writer
	/// is attached.
	/// </summary>
	public override void OnConnectionStateChanged(int code, string message)
	{
	    if (writer == null)
	        return;
	    writer.WriteBaseCode(code, message);
	}

	public override void OnDisconnectionComplete(int code, string message)
	{
	    if (writer == null)
	        return;
	    writer.WriteBaseValue(code, message);
	}

	public override void WriteTokenCode(int code, string message)
	{
	    if (writer == null)
	        return;
	    writer.WriteBaseLabel (code, message);
	}

	public override void WriteStdErr(byte[] data)
	{
	    if (writer == null)
	        return;
	    writer.WriteBaseBuffer(data);
	}

	public override void WriteStdOut(byte[] data)
	{
	    if (writer == null)
	        return;
	    writer.WriteBaseData(data);
	}
	}

}
