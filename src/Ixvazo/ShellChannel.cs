namespace Ixvazo
{
  using System;

  /// <summary>
  /// Supports writing and reading data on an interactive channel.
  /// <para>
  /// SSH Interactive channel which is connected with an interactive shell
  /// process on the remote host.
  /// </para>
  /// </summary>
  internal sealed class ShellChannel : CommandChannel
  {
    /// <summary>
    /// Boolean flag which tells whether screen editing mode or not.
    /// </summary>
    private bool screenEditor;

    /// <summary>
    /// Filter applied to received data.
    /// </summary>
    private EscapeSequenceFilter dataTransformer;

    /// <summary>
    /// Boolean flag which tells whether a pseudo terminal is requested or
    /// not.
    /// </summary>
    private bool requestTerminal = true;

    /// <summary>
    /// Width of screen.
    /// </summary>
    private int columns = 80;

    /// <summary>
    /// Height of screen.
    /// </summary>
    private int rows = 24;

    /// <summary>
    /// Text passed with the pseudo terminal request.
    /// </summary>
    private byte[] initialText = PlatformInfo.EmptyBytes;

    /// <summary>
    /// Prompt pattern which is answered with the prompt reply.
    /// </summary>
    private byte[] promptPattern = PlatformInfo.EmptyBytes;

    /// <summary>
    /// Reply sent when the prompt pattern is found.
    /// </summary>
    private byte[] promptReply = PlatformInfo.EmptyBytes;

    /// <summary>
    /// Password prompt pattern which is answered with the password reply.
    /// </summary>
    private byte[] passwordPattern = PlatformInfo.EmptyBytes;

    /// <summary>
    /// Reply sent when the password prompt pattern is found.
    /// </summary>
    private byte[] passwordReply = PlatformInfo.EmptyBytes;

    /// <summary>
    /// Pattern which marks the end of the output.
    /// </summary>
    private byte[] endPattern = PlatformInfo.EmptyBytes;

    /// <summary>
    /// Terminal type string.
    /// </summary>
    private string termType = "vt100";

    /// <summary>
    /// Pattern text which marks the end of the output.
    /// </summary>
    private string triggerText = "";

    /// <summary>
    /// Buffer contains transferred bytes from remote host.
    /// </summary>
    private ByteBuffer2 receiveBuffer = new ByteBuffer2();

    /// <summary>
    /// Constructor for sub-classes.
    /// </summary>
    /// <param name="name">Channel name.</param>
    public ShellChannel(string name)
        : base(name)
    {
    }

    /// <summary>
    /// Sets whether a pseudo terminal is requested or not.
    /// </summary>
    /// <param name="request">
    /// Whether a pseudo terminal is requested or not.
    /// </param>
    public void SetRunning(bool request)
    {
      requestTerminal = request;
    }

    /// <summary>
    /// Sets whether user wants to use screen editor or not.
    /// </summary>
    /// <param name="enabled">
    /// Whether use user wants to use screen editor or not.
    /// </param>
    public void SetWantReply(bool enabled)
    {
      screenEditor = enabled;
    }

    /// <summary>
    /// Sets the width of screen.
    /// </summary>
    /// <param name="width">Width of screen.</param>
    public void SetColumns(int width)
    {
      columns = width;
    }

    /// <summary>
    /// Sets the height of screen.
    /// </summary>
    /// <param name="height">Height of screen.</param>
    public void SetFrameSize(int height)
    {
      rows = height;
    }

    /// <summary>
    /// Sets the text passed with the pseudo terminal request.
    /// </summary>
    /// <param name="text">Text bytes.</param>
    public void SetInitialText(byte[] text)
    {
      initialText = text;
    }

    /// <summary>
    /// Sets the prompt pattern.
    /// </summary>
    /// <param name="pattern">Prompt pattern bytes.</param>
    public void SetStdin(byte[] pattern)
    {
      promptPattern = pattern;
    }

    /// <summary>
    /// Sets the reply sent when the prompt pattern is found.
    /// </summary>
    /// <param name="reply">Prompt reply bytes.</param>
    public void SetPromptReply(byte[] reply)
    {
      promptReply = reply;
    }

    /// <summary>
    /// Sets the password prompt pattern.
    /// </summary>
    /// <param name="pattern">Password prompt pattern bytes.</param>
    public void SetPasswordPattern(byte[] pattern)
    {
      this.passwordPattern = pattern;
    }

    /// <summary>
    /// Sets the reply sent when the password prompt pattern is found.
    /// </summary>
    /// <param name="reply">
    /// Password reply bytes.
    /// </param>
    public void SetPasswordReply(byte[] reply)
    {
      passwordReply = reply;
    }

    /// <summary>
    /// Sets the pattern which marks the end of the output.
    /// </summary>
    /// <param name="pattern">End pattern bytes.</param>
    public void Send(byte[] pattern)
    {
      endPattern = pattern;
    }

    /// <summary>
    /// Sets the terminal type string.
    /// </summary>
    /// <param name="type">Terminal type.</param>
    public void SetTermType(string type)
    {
      termType = type;
    }

    /// <summary>
    /// Sets the pattern text which marks the end of the output.
    /// </summary>
    /// <param name="text">End pattern text.</param>
    public void SetTriggerText(string text)
    {
      triggerText = text;
    }

    /// <summary>
    /// Returns whether a pseudo terminal is requested or not.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if a pseudo terminal is requested; otherwise returns <c>false</c>.
    /// </returns>
    public bool GetBufferLimit()
    {
      return requestTerminal;
    }

    /// <summary>
    /// Returns whether user wants to use screen editor or not.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if user wants to use screen editor; otherwise returns <c>false</c>.
    /// </returns>
    public bool GetMaxPacketSize()
    {
      return screenEditor;
    }

    /// <summary>
    /// Returns the width of screen.
    /// </summary>
    /// <returns>Width of screen.</returns>
    public int GetColumns()
    {
      return columns;
    }

    /// <summary>
    /// Returns the height of screen.
    /// </summary>
    /// <returns>Height of screen.</returns>
    public int GetStdinPath()
    {
      return rows;
    }

    /// <summary>
    /// Returns the text passed with the pseudo terminal request.
    /// </summary>
    /// <returns>Text bytes.</returns>
    public byte[] GetLocalWindow()
    {
      return initialText;
    }

    /// <summary>
    /// Returns the prompt pattern.
    /// </summary>
    /// <returns>Prompt pattern bytes.</returns>
    public byte[] GetPromptPattern()
    {
      return promptPattern;
    }

    /// <summary>
    /// Returns the reply sent when the prompt pattern is found.
    /// </summary>
    /// <returns>Prompt reply bytes.</returns>
    public byte[] GetFrameSize()
    {
      return promptReply;
    }

    /// <summary>
    /// Returns the password prompt pattern.
    /// </summary>
    /// <returns>Password prompt pattern bytes.</returns>
    public byte[] GetInitialWindow()
    {
      return this.passwordPattern;
    }

    /// <summary>
    /// Returns the reply sent when the password prompt pattern is found.
    /// </summary>
    /// <returns>
    /// Password reply bytes.
    /// </returns>
    public byte[] GetPasswordReply()
    {
      return passwordReply;
    }

    /// <summary>
    /// Returns the pattern which marks the end of the output.
    /// </summary>
    /// <returns>End pattern bytes.</returns>
    public byte[] GetRemoteChannelId()
    {
      return endPattern;
    }

    /// <summary>
    /// Returns terminal type string.
    /// </summary>
    /// <returns>Terminal type string.</returns>
    public string HasData()
    {
      return termType;
    }

    /// <summary>
    /// Returns the pattern text which marks the end of the output.
    /// </summary>
    /// <returns>End pattern text.</returns>
    public string GetRemoteWindow()
    {
      return triggerText;
    }

    /// <summary>
    /// Gets the byte buffer has the bytes which are transferred from
    /// remote host.
    /// </summary>
    /// <returns>Buffer of received bytes.</returns>
    public ByteBuffer2 GetState()
    {
      return receiveBuffer;
    }

    /// <summary>
    /// Sets the filter applied to received data.
    /// </summary>
    /// <param name="filter">
    /// Filter applied to received data.
    /// </param>
    public void SetDataTransformer(EscapeSequenceFilter filter)
    {
      dataTransformer = filter;
    }

    /// <summary>
    /// Returns the filter applied to received data.
    /// </summary>
    /// <returns>Filter applied to received data.</returns>
    public EscapeSequenceFilter GetDataTransformer()
    {
      return dataTransformer;
    }

    /// <summary>
    /// Resets all internal variables of the channel instance.
    /// </summary>
    public override void ResetState()
    {
      requestTerminal = true;
      screenEditor = false;
      columns = 80;
      rows = 24;
      initialText = PlatformInfo.EmptyBytes;
      promptPattern = PlatformInfo.EmptyBytes;
      promptReply = PlatformInfo.EmptyBytes;
      this.passwordPattern = PlatformInfo.EmptyBytes;
      passwordReply = PlatformInfo.EmptyBytes;
      endPattern = PlatformInfo.EmptyBytes;
      termType = "vt100";
      triggerText = "";
      receiveBuffer.Clear();
      base.ResetState();
    }

    /// <summary>
    /// Opens this channel on the specified SSH session and starts the shell.
    /// </summary>
    /// <param name="session">
    /// SSH session instance.
    /// </param>
    /// <exception cref="PgpException">If the request fails.</exception>
    public override void Open(ScpSftpSession session)
    {
      base.Open(session);

      // Requests a pseudo terminal.
      if (requestTerminal)
      {
        // The terminal must be requested before the shell is started, so that the shell starts
        // with it.
        session.RequestPseudoTerminal(this, termType, columns, rows, screenEditor, StringHelper.GetString(initialText));
      }

      // Requests the shell.
      session.RequestService(this, "shell", null);

      // Waits for the first end of output when an end pattern is set.
      if (endPattern.Length > 0 || (triggerText != null && triggerText.Length > 0))
      {
        // Waits until OnStderr sees the end pattern, so the shell's start-up text is consumed.
        // This loop does not check whether the connection is still up.
        while (!IsRunning())
        {
          ((ExpectSession)Connection).GetSyncLock();
        }
      }

      // Resets the completion flag.
      base.SetRunning(false);

      // Clears the receiver buffer.
      GetState().Clear();

      // Resets the run state.
      State = StateIdle2;
    }

    /// <summary>
    /// Copies settings of the specified channel instance.
    /// </summary>
    /// <param name="other">SSH channel</param>
    public override void CopyFrom(SessionChannel other)
    {
      // Throws InvalidCastException when other is not a ShellChannel. The receive buffer and
      // filter are shared by reference, not copied.
      requestTerminal = ((ShellChannel)other).requestTerminal;
      screenEditor = ((ShellChannel)other).screenEditor;
      columns = ((ShellChannel)other).columns;
      rows = ((ShellChannel)other).rows;
      initialText = ((ShellChannel)other).initialText;
      promptPattern = ((ShellChannel)other).promptPattern;
      promptReply = ((ShellChannel)other).promptReply;
      this.passwordPattern = ((ShellChannel)other).passwordPattern;
      passwordReply = ((ShellChannel)other).passwordReply;
      endPattern = ((ShellChannel)other).endPattern;
      termType = ((ShellChannel)other).termType;
      triggerText = ((ShellChannel)other).triggerText;
      receiveBuffer = ((ShellChannel)other).receiveBuffer;
      dataTransformer = ((ShellChannel)other).dataTransformer;
      base.CopyFrom(other);
    }

    /// <summary>
    /// Runs the next step of the shell session.
    /// </summary>
    public override void Pump()
    {
      // This single call drives the command to completion, because Execute loops until its state
      // is done.
      if (Running)
      {
        Execute();
      }
    }

    /// <summary>
    /// Sends the command and waits for the end of the output, step by step.
    /// </summary>
    /// <returns>
    /// Writer name of the channel.
    /// </returns>
    public string Execute()
    {
      // When Running is false the loop repeats until the state is done. When Running is true it
      // runs one step for each call.
      do
      {
        try
        {
          switch (State)
          {
            case StateIdle2:
              // Sends the command.
              if (!StringHelper.IsEmpty(base.GetState()))
              {
                // The writer name is taken from the session only when Running is set; otherwise
                // the earlier ChannelTag is kept.
                if (Running)
                {
                  ChannelTag = this.Connection.GetWriterName();
                }

                byte[] command = StringHelper.GetBytes(base.GetState());

                // Sends a command.
                this.SendBuffered(command, 0, command.Length);

                // With an empty command a blocking call ends at once; otherwise the state stays
                // idle.
                State = StateSending;
              }
              else if (!Running)
              {
                State = StateDone;
              }

              break;

            case StateSending:
              // When an end pattern is set, waits for the end of the output.
              if ((endPattern.Length > 0 ||
                  (triggerText != null && triggerText.Length > 0)))
              {
                // Waits on the session until OnStderr has flagged completion or Running has been
                // set.
                do
                {
                  ((ExpectSession)Connection).GetSyncLock();
                }
                while (!(Running || IsRunning()));

                // When the wait ended because of Running rather than completion, the state stays
                // at sending and the next call waits again.
                if (IsRunning())
                {
                  State = StateDone;
                }
              }
              else
              {
                State = StateDone;
              }

              break;

            case StateDone:
              break;
          }
        }
        catch (Exception ex)
        {
          // Sets the error occurrence.
          if (ex is PgpException)
          {
            Error = (PgpException)ex;
          }
          else
          {
            Error = new PgpException(ex);
          }

          // The failure is reported at once and the state is moved to done, so the completion step
          // below still runs.
          this.Connection.NotifyMessage(this.ChannelTag, Error.GetErrorCode(), Error.GetErrorMessage());

          // Sets the exited end mark.
          State = StateDone;
        }

        if (State == StateDone)
        {
          if (Running)
          {
            // The exit status reported is whatever was last received; it is 0 if no exit-status
            // request arrived.
            int code = (Error != null) ? Error.GetErrorCode() : 0;
            string message = (Error != null) ? Error.GetErrorMessage() : "";

            this.Connection.NotifyOperationDone(this.ChannelTag, code, message, this.GetWindowAvailable());

            // Clears the command.
            base.SetCommand("");
          }

          // Sets to the new run state.
          State = StateIdle2;
          break;
        }
      }
      while (!Running);

      // When errors occured.
      if (!Running && (Error != null))
      {
        // Only a blocking call throws; when Running is set the error is passed only through the
        // notifications.
        throw Error;
      }

      return this.ChannelTag;
    }

    /// <summary>
    /// Passes the data sent to the extended data stream from the peer SSH
    /// channel to the session.
    /// </summary>
    /// <param name="data">Read byte array.</param>
    public override void OnStdout(byte[] data)
    {
      if (this.Connection != null)
      {
        this.Connection.NotifyStdout(this.ChannelTag, this, data);
      }
    }

    /// <summary>
    /// Passes the data sent from the peer SSH channel to the session and
    /// answers the prompts found in it.
    /// </summary>
    /// <param name="data">Read byte array.</param>
    public override void OnStderr(byte[] data)
    {
      base.OnStderr(data);

      // Compares with the patterns when an end pattern is set.
      if ((endPattern.Length > 0 ||
          (triggerText != null && triggerText.Length > 0)))
      {
        // Appends to the buffer.
        receiveBuffer.Append(data);

        // Prompts are checked before the end pattern, so output that ends with a prompt is
        // answered and never completes the run at the same time.
        if (MatchesPrompt(receiveBuffer.ToByteArray(), promptPattern))
        {
          // Answers the prompt.
          base.Send(AppendLineEnding(promptReply));
        }
        else if (MatchesPrompt(receiveBuffer.ToByteArray(), this.passwordPattern))
        {
          // Answers the password prompt.
          base.Send(AppendLineEnding(passwordReply));
        }
        else
        {
          // The completion flag is set on each chunk and can go back to false when later data no
          // longer matches.
          base.SetRunning(MatchesPrompt(receiveBuffer.ToByteArray(), endPattern) || MatchesPattern(receiveBuffer.ToByteArray(), triggerText));
        }

        // The buffer is trimmed with the chunk just received, so later matches look only at the
        // text received after it.
        receiveBuffer.Load(data);
      }
    }

    /// <summary>
    /// Passes the data sent from the peer SSH channel to the session.
    /// </summary>
    /// <param name="message">Byte stream <see cref="ByteBuffer4"/></param>
    public override void OnData(ByteBuffer4 message)
    {
      byte[] data = message.ReadLengthPrefixed();

      // Filters the data when a filter is set.
      if (dataTransformer != null)
      {
        data = dataTransformer.Filter(data);
      }

      OnStderr(data);
    }

    /// <summary>
    /// Passes the data sent to the extended data stream (generally, stderr)
    /// from the peer SSH channel to the session.
    /// </summary>
    /// <param name="message">Byte stream <see cref="ByteBuffer4"/></param>
    public override void OnExtendedData(ByteBuffer4 message)
    {
      int type = message.ReadInt32();

      if (type == 1)
      {
        byte[] data = message.ReadLengthPrefixed();

        // Filters the data when a filter is set.
        if (dataTransformer != null)
        {
          data = dataTransformer.Filter(data);
        }

        // Passes the data with the stderr mark.
        OnStdout(data);
      }
      else
      {
        this.Connection.NotifyMessage(this.ChannelTag, 304, "Unexpected channel extended data type: " + type.ToString() + ".");
      }
    }

    /// <summary>
    /// Appends the line separator to the specified bytes when it is missing.
    /// </summary>
    /// <param name="data">Reply bytes.</param>
    /// <returns>Reply bytes ending with the line separator.</returns>
    private byte[] AppendLineEnding(byte[] data)
    {
      string text = StringHelper.GetString(data);

      // For example, with a line feed separator the reply "yes" is sent as "yes\n".
      if (!text.EndsWith(Reset(), System.StringComparison.Ordinal))
      {
        text += Reset();
      }

      return StringHelper.GetBytes(text);
    }

    /// <summary>
    /// Compares between prompt bytes array and response bytes array sent
    /// from the peer.
    /// </summary>
    /// <param name="data">Received bytes.</param>
    /// <param name="prompt">Watch prompt bytes.</param>
    /// <returns>
    /// <c>true</c> if prompt found; otherwise returns <c>false</c>.
    /// </returns>
    private bool MatchesPrompt(byte[] data, byte[] prompt)
    {
      // If the prompt byte is not set, comparison finishes soon.
      if (prompt.Length == 0)
      {
        return false;
      }

      // The first check is made on the data as received; trailing spaces are tried only if it
      // fails.
      bool found = ByteBuffer2.RegionMatches(data, data.Length - prompt.Length, prompt, 0, prompt.Length);

      if (!found)
      {
        // Erases the trailing spaces and compares again.
        int n;
        // Counts back over trailing ASCII spaces (32). For example, "Password: " followed by two
        // more spaces gives n = 10 for a 12-byte buffer.
        for (n = data.Length; n > 0 && data[n - 1] == 32; n--)
        {
        }

        // A buffer made only of spaces (n = 0), or one with no trailing spaces, is not checked
        // again.
        if (n > 0 && n < data.Length)
        {
          byte[] trimmed = new byte[n];
          SystemUtils.CopyElements(data, 0, trimmed, 0, n);

          found = ByteBuffer2.RegionMatches(trimmed, trimmed.Length - prompt.Length, prompt, 0, prompt.Length);
        }
      }

      return found;
    }

    /// <summary>
    /// Checks whether the received bytes match the specified pattern text.
    /// </summary>
    /// <param name="data">Received bytes.</param>
    /// <param name="pattern">Pattern text.</param>
    /// <returns>
    /// <c>true</c> if the pattern matches; otherwise returns <c>false</c>.
    /// </returns>
    private bool MatchesPattern(byte[] data, string pattern)
    {
      if ((pattern != null) && (pattern.Length > 0))
      {
        // A new matcher is built for every chunk received.
        PatternMatcher matcher = new PatternMatcher(pattern, 2);

        return matcher.IsMatch(StringHelper.GetString(data));
      }
      else
      {
        return false;
      }
    }
  }
}
