namespace Ixvazo
{
  using System;
  using System.Collections;

  /// <summary>
  /// This class represents an abstract session channel for SSH communication.
  /// </summary>
  internal class SessionChannel : SshChannel
  {
    /// <summary>
    /// States that the channel is idle.
    /// </summary>
    public const int StateIdle2 = 0;

    /// <summary>
    /// States that the channel is starting.
    /// </summary>
    public const int StateStarting = 1;

    /// <summary>
    /// States that the channel is sending data.
    /// </summary>
    public const int StateSending = 2;

    /// <summary>
    /// States that the channel has finished.
    /// </summary>
    public const int StateDone = 3;

    /// <summary>
    /// Kind of standard data.
    /// </summary>
    public const int KindStandard = 0;

    /// <summary>
    /// Kind of standard error data.
    /// </summary>
    public const int KindStderr = 1;

    /// <summary>
    /// Unknown data kind.
    /// </summary>
    public const int KindUnknown = 2;

    /// <summary>
    /// Boolean flag which tells whether the channel is running or not.
    /// </summary>
    protected internal bool Running;

    /// <summary>
    /// Boolean flag which tells whether the channel has been opened or not.
    /// </summary>
    protected internal bool Opened;

    /// <summary>
    /// Status code of the channel.
    /// </summary>
    protected internal int StatusCode;

    /// <summary>
    /// Internal state of the instance.
    /// </summary>
    protected internal int State;

    /// <summary>
    /// SSH session with which the channel is associated.
    /// </summary>
    protected internal ScpSftpSession Connection;

    /// <summary>
    /// Synchronization object of the session.
    /// </summary>
    protected internal object ChannelHandle;

    /// <summary>
    /// Last thrown exception of this channel instance.
    /// </summary>
    protected internal PgpException Error;

    /// <summary>
    /// Writer name used when notifying the session.
    /// </summary>
    protected internal string ChannelTag = "";

    /// <summary>
    /// Constructor for sub-classes.
    /// </summary>
    /// <param name="name">Channel name.</param>
    public SessionChannel(string name)
        : base(null, "session", name)
    {
    }

    /// <summary>
    /// Generic constructor which creates an instance of a channel type.
    /// </summary>
    /// <param name="session">
    /// Session to which the channel is associated.
    /// </param>
    /// <param name="type">Channel type.</param>
    /// <param name="name">Channel name.</param>
    public SessionChannel(SshSessionBase session, string type, string name)
        : base(session, type, name)
    {
    }

    /// <summary>
    /// Sets whether the channel is running or not.
    /// </summary>
    /// <param name="running">
    /// Whether the channel is running or not.
    /// </param>
    public void SetRunning(bool running)
    {
      Running = running;
    }

    /// <summary>
    /// Returns whether the channel is running or not.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if the channel is running; otherwise returns <c>false</c>.
    /// </returns>
    public bool IsRunning()
    {
      return Running;
    }

    /// <summary>
    /// Returns whether the channel has been opened or not.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if the channel has been opened; otherwise returns <c>false</c>.
    /// </returns>
    public bool GetWindowAvailable()
    {
      return this.Opened;
    }

    /// <summary>
    /// Returns internal state of the channel.
    /// </summary>
    /// <returns>Internal state of the channel.</returns>
    public int GetState()
    {
      return State;
    }

    /// <summary>
    /// Sets a thrown exception for this channel.
    /// </summary>
    /// <param name="code">Error code.</param>
    /// <param name="message">Error message.</param>
    public void SetError(int code, string message)
    {
      Error = new PgpException(code, message);
    }

    /// <summary>
    /// Opens this channel on the specified SSH session.
    /// </summary>
    /// <param name="session">SSH session instance.</param>
    public virtual void Open(ScpSftpSession session)
    {
      // Marked opened before any session call, so a later failure in this method leaves the
      // channel flagged as opened; Reset clears the flag again.
      this.Opened = true;
      Connection = session;
      // The session's lock object is kept as the channel handle; Close releases it through
      // DictionaryHelper, so both must refer to the same object.
      ChannelHandle = Connection.SyncLock;

      // The base channel must hold the session before the flags are reset and the open request is
      // sent, since those calls act through it.
      SetSession(session);

      // Resets the close and EOF flags.
      SetCloseSent(false);
      SetEofSent(false);

      // Adds this channel to the channel table of the session.
      DictionaryHelper.SetValue((System.Collections.IDictionary)session.GetChannels(), (object)(this.GetChannelName() ?? ""), (object)this);

      // Sends the channel open request, except for SFTP channels.
      if (!((object)this is SftpChannel))
      {
        // Sent last, after the channel is in the session table, so a reply for this channel name
        // can already be routed to it.
        session.SendChannelOpen(this, null);
      }
    }

    /// <summary>
    /// Resets internal variables of channel instance.
    /// </summary>
    public void Reset()
    {
      // Clears every field that Open sets, and also status, state and error, so the instance can
      // be opened again on another session.
      this.Opened = false;
      Running = false;
      StatusCode = 0;
      State = 0;
      Connection = null;
      ChannelHandle = null;
      Error = null;

      // Detaches the session.
      SetSession(null);
    }

    /// <summary>
    /// Resets all internal variables of the channel instance.
    /// </summary>
    public virtual void ResetState()
    {
    }

    /// <summary>
    /// Copies settings of the specified channel instance.
    /// </summary>
    /// <param name="other">SSH channel.</param>
    public virtual void CopyFrom(SessionChannel other)
    {
    }

    /// <summary>
    /// Processes the pending work of the channel.
    /// </summary>
    public virtual void Pump()
    {
    }

    /// <summary>
    /// Closes the channel.
    /// </summary>
    public virtual void Close()
    {
    }

    /// <summary>
    /// Called whenever an incoming "SSH_MSG_CHANNEL_DATA" message
    /// is received from the server.
    /// </summary>
    /// <param name="message">
    /// "SSH_MSG_CHANNEL_DATA" message.
    /// </param>
    public virtual void OnData(ByteBuffer4 message)
    {
    }

    /// <summary>
    /// Called whenever an incoming "SSH_MSG_CHANNEL_REQUEST" message
    /// received from the server.
    /// </summary>
    /// <param name="request">Request name.</param>
    /// <param name="data">Request specific data with the message.</param>
    /// <param name="result">
    /// A boolean array with one element used by the called instance to
    /// indicate whether the request message does succeeded.
    /// </param>
    public virtual void OnRequest(string request, ByteBuffer4 data, bool[] result)
    {
    }

    /// <summary>
    /// Called whenever an incoming "SSH_MSG_CHANNEL_EXTENDED_DATA" message
    /// is received from the server.
    /// </summary>
    /// <param name="message">"SSH_MSG_CHANNEL_EXTENDED_DATA" message.</param>
    public virtual void OnExtendedData(ByteBuffer4 message)
    {
    }
  }
}
