namespace Ixvazo
{
  using System;

  /// <summary>
  /// "exec" channel class.
  /// <para>
  /// This channel class is a sub-class of the command channel class.
  /// </para>
  /// </summary>
  internal sealed class ExecChannel : CommandChannel
  {
    /// <summary>
    /// Holds a source file for standard input stream in the channel.
    /// </summary>
    private FileInputStream stdinFile;

    /// <summary>
    /// Constructor for sub-classes.
    /// </summary>
    /// <param name="name">Channel name.</param>
    public ExecChannel(string name)
        : base(name)
    {
    }

    /// <summary>
    /// Resets all internal variables of the channel instance.
    /// </summary>
    public override void ResetState()
    {
      base.ResetState();
    }

    /// <summary>
    /// Opens this channel on the specified SSH session and requests the
    /// command execution.
    /// </summary>
    /// <param name="session">
    /// SSH session instance.
    /// </param>
    public override void Open(ScpSftpSession session)
    {
      base.Open(session);

      // Requests the command execution.
      session.RequestService(this, "exec", GetState());

      // Resets the completion flag.
      SetRunning(false);

      // Initializes the run state.
      State = StateIdle2;
    }

    /// <summary>
    /// Copies settings of the specified channel instance.
    /// </summary>
    /// <param name="other">SSH channel</param>
    public override void CopyFrom(SessionChannel other)
    {
      base.CopyFrom(other);
    }

    /// <summary>
    /// Runs the next step of the command.
    /// </summary>
    public override void Pump()
    {
      // Only a run that has already started is continued; an idle channel is started by a direct
      // call to IsRunning.
      if (Running && (State != StateIdle2))
      {
        IsRunning();
      }
    }

    /// <summary>
    /// Sends the standard input of the command step by step.
    /// </summary>
    /// <returns>Writer name of the channel.</returns>
    public string IsRunning()
    {
      do
      {
        try
        {
          // When the exception had occurred in a previous step.
          if ((State != StateIdle2) && (Error != null))
          {
            // Any error stored by an earlier step ends the run through the catch block below.
            throw Error;
          }

          switch (State)
          {
            case StateIdle2:
              Error = null;

              if (Running)
              {
                ChannelTag = this.Connection.GetWriterName();
              }

              State = StateStarting;
              break;

            case StateStarting:
              // Sends the data of the input stream, when it is set.
              if (StandardInput != null)
              {
                try
                {
                  int count = 0;
                  // Data is sent in blocks of at most 16384 bytes, one block for each step, until
                  // the read returns 0.
                  byte[] buffer = new byte[16384];

                  if ((count = StandardInput.Read(buffer, 0, buffer.Length)) > 0)
                  {
                    SendBuffered(buffer, 0, count);
                    // Leaves the switch with the state still at starting, so the next step reads
                    // the next block. The input file is opened only once this stream is used up.
                    break;
                  }
                }
                catch (System.IO.IOException ex)
                {
                  throw new PgpException(305, "Could not send std in to executing command: " + PgpException.GetMessage((Exception)ex));
                }
              }

              // Opens the input file, when it is set.
              if (!StringHelper.IsEmpty(GetStdinPath()))
              {
                try
                {
                  stdinFile = new FileInputStream(GetStdinPath());
                  this.Connection.LogInfo("[StdInFile] Start sending \"" + StdinPath + "\".");

                  // The count starts again for each file.
                  BytesSent = 0;
                }
                catch (System.Exception ex)
                {
                  throw new PgpException(305, "An I/O exception has occurred: " + PgpException.GetMessage(ex));
                }
              }

              State = StateSending;
              SendStdinFile();
              break;

            case StateSending:
              SendStdinFile();
              break;

            case StateDone:
              break;
          }
        }
        catch (Exception ex)
        {
          // The file is closed with any error ignored. At this point stdinFile may be null if no
          // file was opened.
          try
          {
            stdinFile.ou();
          }
          catch (Exception)
          {
          }

          stdinFile = null;

          // Sets the error occurrence.
          if (ex is PgpException)
          {
            Error = (PgpException)ex;
          }
          else
          {
            Error = new PgpException(ex);
          }

          this.Connection.NotifyMessage(this.ChannelTag, Error.GetErrorCode(), Error.GetErrorMessage());

          // Sets the exit mark.
          State = StateDone;
        }

        if (State == StateDone)
        {
          // Signals the end of the input.
          SendEof();

          // The wait for the command's exit happens only when the session has a positive timeout;
          // otherwise the channel is left open after EOF.
          if ((this.GetSession() != null) && (this.GetSession().GetTimeoutSeconds() > 0))
          {
            // Waits for the command to finish.
            GetWindowAvailable();
          }

          State = StateIdle2;
          break;
        }
      }
      while (!Running);

      // When errors occurs.
      if (!Running && (Error != null))
      {
        throw Error;
      }

      return this.ChannelTag;
    }

    /// <summary>
    /// Sends the next block of the input file and marks the input as
    /// finished when the file has been sent.
    /// </summary>
    private void SendStdinFile()
    {
      if (stdinFile != null)
      {
        try
        {
          int count = 0;
          byte[] buffer = new byte[16384];

          // The file is sent one block per step. For example, a 40000-byte file is sent as 16384,
          // 16384 and 7232 bytes, and the fourth read returns 0 and ends the input.
          if ((count = stdinFile.Read(buffer, 0, buffer.Length)) > 0)
          {
            // Transmits to the server.
            SendBuffered(buffer, 0, count);

            // Adds the length.
            BytesSent = BytesSent + count;

            this.Connection.LogInfo("[StdInFile] " + BytesSent.ToString() + " bytes sent for \"" + StdinPath + "\".");
            return;
          }

          this.Connection.LogInfo("[StdInFile] Finish sending \"" + StdinPath + "\".");
        }
        catch (System.IO.IOException ex)
        {
          throw new PgpException(305, "An I/O exception has occurred: " + PgpException.GetMessage((Exception)ex));
        }

        // Closes the input file.
        try
        {
          stdinFile.ou();
        }
        catch (Exception)
        {
        }

        stdinFile = null;
      }

      // Resets the input source string.
      StdinPath = "";

      State = StateDone;
    }

    /// <summary>
    /// Waits until the remote command has finished or the connection is
    /// closed, then closes the channel.
    /// </summary>
    public void GetWindowAvailable()
    {
      // The flag is set by Close, so this wait ends when the channel is closed or the connection
      // is lost.
      while (!base.IsRunning())
      {
        ((ExpectSession)Connection).GetSyncLock();

        if (base.IsRunning())
        {
          break;
        }

        // When the server is disconnected with, it finishes.
        if (!this.Connection.IsConnected())
        {
          throw new PgpException(1001, "Command execution failed: server disconnected before the process exited.");
        }
      }

      // Closes the channel.
      try
      {
        // An error from sending the close is only reported and is not thrown on.
        SendClose();
      }
      catch (PgpException ex)
      {
        this.Connection.NotifyMessage(this.ChannelTag, ex.GetErrorCode(), ex.GetErrorMessage());
      }
    }

    /// <summary>
    /// Resets all the internal variables of the channel instance.
    /// <para>
    /// This method is invoked by the close method of the SSH local channel.
    /// </para>
    /// </summary>
    public override void Close()
    {
      // Marked closed before the session is notified, so any waits on IsRunning end.
      SetRunning(true);

      if (Running)
      {
        int code = (Error != null) ? Error.GetErrorCode() : 0;
        string message = (Error != null) ? Error.GetErrorMessage() : "";

        // The exit status is read before Reset clears the connection. Note that ResetState does
        // not clear it.
        this.Connection.NotifyOperationDone(this.ChannelTag, code, message, base.GetWindowAvailable());
      }

      // Releases the channel handle.
      DictionaryHelper.Commit(ChannelHandle);

      // Resets all the internal variables of the channel instance.
      ((SessionChannel)this).Reset();
    }
  }
}
