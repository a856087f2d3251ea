/*
 * Client side of an AS4 exchange: it builds a SOAP message, posts it over HTTP or writes it to a
 * file, then reads and checks the reply. Three public entry points share PostRequest and the same
 * response-reading steps: StartTimeoutClock sends a new message, GetCharsetModeValue resends and
 * AttachCurrentThread sends a receipt. The exchange captured by CreateExchange is kept in
 * _Receipt, and both resend and receipt take their key and value from it. When PostToFile is set
 * the request goes to that file, and none of the entry points reads a response. Events are passed
 * on to the owner only when it implements IFileStateWriter.
 */
using System;
using System.IO;

namespace Ixvazo
{
  /* Client side AS4 component
   *  
   * Component Properties:
   * AuthScheme - the authentication scheme
   * Password - server password
   * User - server account user
   * */
  ///
  /// This is the client side AS4 component class.
  ///
  internal sealed class As4ClientSession : EbmsComponent
  {
    /// <summary>
    /// Stays null when the owner does not implement IFileStateWriter, and then every forwarding
    /// override below skips the sink.
    /// </summary>
    private IFileStateWriter eventSink;
    /// <summary>
    /// Any non-empty value switches PostRequest from posting to writing the request into this file
    /// (see IsPostingToFile).
    /// </summary>
    private string postToFile;
    /// <summary>
    /// Holds the request text built in PostRequest and is exposed read-only through the
    /// MessageHeaders property.
    /// </summary>
    private string messageHeaders;
    private string responseFile;
    /// <summary>
    /// When this is empty, setting ResponseFile takes the headers from the top of that file;
    /// otherwise this text is used as the headers and the whole file is read as the message.
    /// </summary>
    private string responseHeaders;
    /// <summary>
    /// Passed to Hl7Utilities.WriteToStream when the request goes to a file.
    /// </summary>
    private bool includeHeaders = true;

    public As4ClientSession(object owner, object context)
      : base("AS4Client", owner, context)
    {
      if (owner is IFileStateWriter)
      {
        eventSink = (IFileStateWriter)owner;
      }
    }
    protected internal override KeyValue2 CreateExchange(XmlStreamParser parser, XmlNode node, int start, int count)
    {
      // The exchange is kept in _Receipt so that a later resend or receipt can reuse its key and value.
      _Receipt = base.CreateExchange(parser, node, start, count);
      return _Receipt;
    }
    /// 
    /// Creates and sends a message containing the payloads using the AS4 protocol. 
    /// 
    public void StartTimeoutClock()
    {
      // PrepareLogging runs before the URL check, so any work it does happens even when the send is then
      // refused for a missing URL.
      PrepareLogging();
      if (StringHelper.IsEmpty(((HttpRequestClient)this).GetRequestUrl()))
      {
        Log(0, "URL is required.");
        throw new PgpException(1211, "URL is required.");
      }
      // Clears the original message ID, the stored exchange and _state before building, so a new
      // send starts from an empty exchange and _state 0.
      _originalMessageId = "";
      _Receipt.Clear();
      _state = 0;
      // The two trailing flags are (false, true) here, (true, false) for a resend and (false,
      // false) for a receipt.
      SoapSecurityMessage soapMsg = BuildMessage(_refToMessageId, "", "", false, true);
      try
      {
        PostRequest(soapMsg);
        try
        {
          // Runs only after PostRequest succeeds; a failed post surfaces as error 1212 and this
          // step is skipped.
          SetMessageXml(soapMsg.GetRootSoapContent());
        }
        catch (Exception)
        {
          Log(0, "Could not build user message.");
          throw new PgpException(1206, "Could not build user message.");
        }
      }
      finally
      {
        // The message state is reset whether the post or the XML capture succeeded or threw.
        if (soapMsg != null)
          soapMsg.ResetState();
      }

      // In file mode nothing is read back and no receipt is verified.
      if (IsPostingToFile())
        return;

      // The response bytes become _inputStream, and the response headers are set before
      // ReadMessage consumes them.
      _inputStream = new ByteArrayDataSource(((HttpRequestClient)this).GetResponseBytes());
      SetHeadersText(((HttpRequestClient)this).GetResponseHeaders());
      ReadMessage();
      // Only when the read leaves _state at 1 is the response parsed further; the receive errors are
      // checked either way.
      if (_state == 1)
      {
        ParseRequest();
      }
      // Each entry point passes a different argument: the auth scheme here, the pull message ID
      // for a resend, _receiptMessageId for a receipt.
      ThrowReceiveErrors(GetAuthScheme());
      VerifyReceipt(_SignalMessage);
    }
    /// 
    /// Resends a previous message. 
    /// 
    public void GetCharsetModeValue()
    {
      PrepareLogging();
      // When the exchange is the same object as _SignalMessage it is cleared first, so the resend goes out
      // with the cleared key and value.
      if (_Receipt == _SignalMessage)
      {
        _Receipt.Clear();
      }
      // A resend passes an empty reference ID together with the stored exchange key and value.
      SoapSecurityMessage soapMsg = BuildMessage("", _Receipt.GetKey(), _Receipt.GetValue(), true, false);
      try
      {
        PostRequest(soapMsg);
      }
      finally
      {
        if (soapMsg != null)
          soapMsg.ResetState();
      }

      // _state is reset after posting rather than before, so the post itself runs with the state left
      // by the last exchange.
      _state = 0;
      if (IsPostingToFile())
        return;

      _inputStream = new ByteArrayDataSource(((HttpRequestClient)this).GetResponseBytes());
      SetHeadersText(((HttpRequestClient)this).GetResponseHeaders());
      ProcessResponse();
    }

    /// <summary>
    /// Unlike the send and receipt paths, this parses the response without checking _state first; it is
    /// shared by resend and by loading a response from a file.
    /// </summary>
    private void ProcessResponse()
    {
      ReadMessage();
      ParseRequest();
      ThrowReceiveErrors(GetPullMessageId());
    }

        /// 
        /// Sends a receipt for the last received message.
        /// 
        public void AttachCurrentThread()
        {
            PrepareLogging();

            // A receipt can only answer an exchange that is still held in _Receipt.
            if (this._Receipt == null)
            {
                throw new PgpException(705, "There is no receipt to send.");
            }
            SoapSecurityMessage soapMsg = BuildMessage("", _Receipt.GetKey(), _Receipt.GetValue(), false, false);
            try
            {
                PostRequest(soapMsg);
            }
            finally
            {
                if (soapMsg != null)
                    soapMsg.ResetState();
            }
            _state = 0;

            if (IsPostingToFile())
                return;

            // Same response handling as a new send, but without VerifyReceipt.
            _inputStream = new ByteArrayDataSource(((HttpRequestClient)this).GetResponseBytes());
            SetHeadersText(((HttpRequestClient)this).GetResponseHeaders());
            ReadMessage();
            if (_state == 1)
            {
                ParseRequest();
            }
            ThrowReceiveErrors(_receiptMessageId);
        }
        private bool IsPostingToFile()
        {
            // Null and empty both count as not posting to a file.
            return !StringHelper.IsEmpty(postToFile);
        }
        private void PostRequest(SoapSecurityMessage soapMsg)
        {
            TextBuffer HTTPHeaders = new TextBuffer();
            ChannelStreams HTTPSoapMsg = null;
            try
            {
                // The content type goes into HTTPHeaders and then into the extra headers before
                // GetRequestText builds the request text, which is then loaded into the message.
                soapMsg.WriteContentType(HTTPHeaders);
                SetOtherHeaders(HTTPHeaders.GetText());
                messageHeaders = GetRequestText("POST");
                soapMsg.LoadRawContent(messageHeaders);

                ByteStream2 HTTPMessageBody = null;
                // With chunked encoding the body is streamed from the message. Otherwise the whole
                // multipart body is first written to a temporary ChannelStreams under _tempPath
                // and rewound, so it exists in full before upload.
                if (GetUseChunkedEncoding())
                {
                    HTTPMessageBody = soapMsg.OpenMultipartStream();
                }
                else
                {
                    HTTPSoapMsg = new ChannelStreams(_tempPath, "");
                    soapMsg.SetOutputStream(HTTPSoapMsg.CreateWriteStream());
                    soapMsg.WriteMultipartBody();
                    HTTPSoapMsg.Rewind();
                    HTTPMessageBody = HTTPSoapMsg.CreateReadStream();
                }

                if (!IsPostingToFile())
                {
                    SetUploadSource(HTTPMessageBody);
                }
                else
                {
                    // The request bytes, the body stream and the post data are all written to
                    // postToFile, with includeHeaders passed along.
                    Hl7Utilities.WriteToStream(GetRequestBytes("POST"), includeHeaders, HTTPMessageBody, ((HttpRequestClient)this).GetPostData(), postToFile);
                }

                // When _PackageMessageType is 1 the root SOAP content is saved before the URL is used, so the later
                // receipt can be matched to it.
                if (_PackageMessageType == 1)
                {
                    SaveAsyncReceiptInfo(soapMsg.GetRootSoapContent());
                }

                if (!IsPostingToFile())
                {
                    // Only reached in HTTP mode; Post is the call that sends the request to the
                    // URL.
                    Post(((HttpRequestClient)this).GetRequestUrl());
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from Post, is logged together with the response
                // headers and the response body decoded as UTF-8, then rethrown as error 1212.
                string msg = "Unable to post request: " + PgpException.GetMessage(ex);
                Log(0, msg);
                Log(0, ((HttpRequestClient)this).GetResponseHeaders());
                Log(0, StringHelper.DecodeUtf8(((HttpRequestClient)this).GetResponseBytes()));
                throw new PgpException(1212, msg);
            }
            finally
            {
                // Only the non-chunked path creates this buffer, and it is discarded on success
                // and on failure alike.
                if (HTTPSoapMsg != null)
                    HTTPSoapMsg.DiscardBuffer();
            }
        }
    /// <summary>
    /// A property given without a value reads the setting, and one given a value writes it and
    /// returns "". Names not handled here go to the base class.
    /// </summary>
    protected internal override string ApplyConfigProperty(ConfigProperty property)
    {
      if (property.IsNamed("AuthScheme"))
      {
        if (property.IsValueless())
        {
          return GetAuthScheme().ToString() ?? "";
        }
        SetAuthScheme(property.GetIntValue());
      }
      else if (property.IsNamed("User"))
      {
        if (property.IsValueless())
        {
          return GetUserName() ?? "";
        }
        this.SetUserName(property.GetRawValue());
      }
      else if (property.IsNamed("Password"))
      {
        if (property.IsValueless())
        {
          return GetPassword() ?? "";
        }
        this.SetPassword(property.GetRawValue());
      }
      else if (property.IsNamed("PostToFile"))
      {
        if (property.IsValueless())
        {
          // postToFile, messageHeaders, responseHeaders and responseFile start out null, so these
          // reads may return null, unlike User and Password, which fall back to "".
          return postToFile;
        }
        postToFile = property.GetRawValue();
      }
      else if (property.IsNamed("IncludeHeaders"))
      {
        if (property.IsValueless())
        {
          if (!includeHeaders)
          {
            return "False";
          }
          return "True";
        }
        includeHeaders = property.GetBooleanValue();
      }
      else if (property.IsNamed("MessageHeaders") && property.IsValueless())
      {
        return messageHeaders;
      }
      else if (property.IsNamed("ResponseHeaders"))
      {
        if (property.IsValueless())
        {
          return responseHeaders;
        }
        responseHeaders = property.GetRawValue();
      }
      else if (property.IsNamed("ResponseFile"))
      {
        if (property.IsValueless())
        {
          return responseFile;
        }
        ByteStream2 xFile = null;
        // Setting ResponseFile opens and processes the file at once, and responseFile keeps the
        // new path even if processing then fails.
        responseFile = property.GetRawValue();
        try
        {
          xFile = new FileInputStream(responseFile);
          if (StringHelper.IsEmpty(responseHeaders))
          {
            responseHeaders = "";
            do
            {
              // Lines are collected up to the first empty one, each ending with CRLF, which leaves
              // xFile at the start of the body; the loop also ends when xFile.op() returns 0 or
              // less.
              string xLine = EbmsComponent.ReadLine(xFile);
              if (xLine.Length <= 0)
              {
                break;
              }
              responseHeaders += xLine + "\r\n";
            }
            while (xFile.op() > 0);
          }

          SetHeadersText(responseHeaders);
          _inputStream = xFile;
          // ProcessResponse parses without checking _state first.
          ProcessResponse();
        }
        catch (Exception ex)
        {
          throw new PgpException(ex);
        }
        finally
        {
          if (xFile != null)
          {
            try
            {
              // An IOException from xFile.ou() is swallowed so that it cannot replace the result
              // or exception of the try block.
              xFile.ou();
            }
            catch (IOException)
            {
              // ignore errors
            }
          }
        }
      }
      else
      {
        return base.ApplyConfigProperty(property);
      }
      return "";
    }

    protected internal override void ClearState()
    {
      base.ClearState();
    }

    protected internal override void ResetTransferState()
    {
      base.ResetTransferState();
    }

    public override void WriteTokenPair(string name, string value)
    {
      // The base class gets the pair before the sink, while WriteTokenEntry and WriteTokenData
      // call the sink first.
      base.WriteTokenPair(name, value);
      if (eventSink != null)
      {
        eventSink.WriteFileStatePair(name, value);
      }
    }

    public override void WriteTokenEntry(string first, string second, string third, string fourth)
    {
      if (eventSink != null)
      {
        eventSink.WriteFileStateEntry(first, second, third, fourth);
      }
      base.WriteTokenEntry(first, second, third, fourth);
    }

    public override void WriteTokenData(string first, string second, string third, byte[] data)
    {
      if (eventSink != null)
      {
        eventSink.WriteFileStateBuffer(first, second, third, data);
      }
      base.WriteTokenData(first, second, third, data);
    }

    public override void OnConnectionStateChanged(int code, string description)
    {
      // This override and the ones below forward only to the sink and never call the base class.
      if (eventSink != null)
      {
        eventSink.WriteFileStateCode(code, description);
      }
    }

    public override void OnDisconnectionComplete(int code, string description)
    {
      if (eventSink != null)
      {
        eventSink.WriteFileStateValue(code, description);
      }
    }

    public override void ForwardCount(int count)
    {
      if (eventSink != null)
      {
        eventSink.WriteFileStateFlag(count);
      }
    }

    public override void WriteTokenCode(int level, string message)
    {
      if (eventSink != null)
      {
        eventSink.WriteFileStateLabel(level, message);
      }
    }

    public override void ReportPair(string name, string value)
    {
      if (eventSink != null)
      {
        eventSink.WriteFileStateName(name, value);
      }
    }

    public override void RaiseCookieReceived(string name, string value, string expires, string domain,
       string path, bool secure)
    {
      if (eventSink != null)
      {
        eventSink.WriteFileStateHeader(name, value, expires,
        domain, path, secure);
      }
    }

    public override void ForwardLimit(int limit)
    {
      if (eventSink != null)
      {
        eventSink.WriteFileStateCount(limit);
      }
    }

    public override void ForwardChunk(int index, long position,
       int length, byte[] data)
    {
      if (eventSink != null)
      {
        eventSink.WriteFileStateSegment(
        index, position,
        length, data);
      }
    }

    public override void WriteTokenList(string name, string[] values,
       string target, bool[] flags)
    {
      if (eventSink != null)
      {
        eventSink.WriteFileStateList(name, values, target, flags);
      }
    }
  }
}
