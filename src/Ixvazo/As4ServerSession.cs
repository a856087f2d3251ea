using System;
using System.IO;
using System.Text;

namespace Ixvazo
{
  /* Server side AS4 component
   *  
   * Component Properties:
   * UsePrintWriter
   * */
  ///
  /// This is the server side AS4 component class.
  ///
  internal sealed class As4ServerSession : EbmsComponent
  {
    private bool responseToString;
    private bool updateOriginalSoapMessage;
    private IPolicyWriter policyWriter;
    private bool usePrintWriter = true;
    private string responseFile = "";
    private string responseHeaders = "";
    private string responseBody = "";
    private string requestFile = "";
    public As4ServerSession(object owner, object context)
      : base("AS4Server", owner, context)
    {
      // When the owner implements IPolicyWriter it also receives the forwarded events below.
      if (owner is IPolicyWriter)
      {
        policyWriter = (IPolicyWriter)owner;
      }
    }

    /// 
    /// Reads the request from the AS4 client.
    /// 
    /// 
    /// On an error, an exception will be thrown.
    /// 
    public void IsPlatformSecurityEnabled()
    {
      // An _state of 1 or higher means the request was already read, so repeated calls are no-ops.
      if (_state >= 1)
      {
        // Already read
        return;
      }

      PrepareLogging();
      Log(1, "Reading request.");

      // parsedStream records whether the request comes from RequestFile rather than from the HTTP context.
      parsedStream = false;
      if (!StringHelper.IsEmpty(requestFile))
      {
        try
        {
          _inputStream = new FileInputStream(requestFile);
          parsedStream = true;
        }
        catch (IOException ex)
        {
          throw new PgpException(751, PgpException.GetMessage(ex));
        }
      }

      if (_inputStream == null)
      {
        Log(2, "Getting request stream from HTTP context.");
        throw new PgpException(704, "There is not a current HTTP Context.");
      }

      // When _headers holds no entries, the headers can only come from the top of the request file;
      // without a file there is no context to read from.
      if (_headers.GetCount() <= 0)
      {
        if (parsedStream)
        {
          StringBuilder sb1 = new StringBuilder();
          try
          {
            do
            {
              // Header lines are read up to the first empty line and passed on with CRLF endings,
              // leaving _inputStream at the start of the body.
              string line1 = EbmsComponent.ReadLine(_inputStream);
              if (line1.Length <= 0)
              {
                break;
              }
              sb1.Append(line1).Append("\r\n");
            }
            while (_inputStream.op() > 0);
          }
          catch (Exception ex)
          {
            throw new PgpException(ex);
          }

          WriteMessage(sb1.ToString());
        }
        else
        {
          throw new PgpException(704, "There is not a current HTTP Context.");
        }
      }

      ReadMessage();
      Log(1, "Finished reading request.");
    }

    ////
    /// Acknowledges a client request. 
    /// 
    /// 
    /// On an error, an exception will be thrown.
    /// 
    public void GetLocalPath()
    {
      // An _state of 4 or more marks the request as already acknowledged, so no second 200 OK is
      // written.
      if (_state >= 4)
      {
        Log(2, "Request was already acknowledged, no Ack will be sent.");
        return;
      }

      // When _PackageMessageType is 0 no acknowledgement is sent at all.
      if (_PackageMessageType == 0)
      {
        return;
      }

      if (_PackageMessageType == 2)
      {
        Log(1, "200 OK returned to client (no receipt requested).");
      }
      else if (_PackageMessageType == 1)
      {
        Log(1, "200 OK returned to client.\r\nAsynchronous receipt to sender requested.");
      }

      try
      {
        StartTimeoutClock();
      }
      finally
      {
        // The acknowledged state is set even if writing the 200 OK fails, so no retry sends a
        // second one.
        _state = 4;
        JLogger.Reset();
      }
    }

    ////
    /// Completes the response to the AS4 client. 
    /// 
    /// 
    /// On an error, an exception will be thrown.
    /// 
    public void IsWindowsPlatform()
    {
      // An _state below 2 means the request has not yet been read and parsed, so that is done before
      // the response is finished.
      if (_state < 2)
      {
        UpdateDelayClock();
      }

      VerifyReceipt(_SignalMessage);
    }
    /// 
    /// Sets the stream to be used to access the HTTP request.
    /// 
    public void SetRequestStream(ByteStream2 HTTPReq)
    {
      _inputStream = HTTPReq;
    }
    /// 
    /// Gets the environment to be used to access the HTTP response.
    /// 
    public ObjectList GetActiveThread()
    {
      return _headers;
    }
    /// 
    /// Sets environment to be used to access the HTTP response.
    /// 
    public void SetRequestContext(ObjectList HTTPRes)
    {
      _headers = HTTPRes;
    }
    protected internal override string ApplyConfigProperty(ConfigProperty property)
    {
      if (property.IsNamed("UsePrintWriter"))
      {
        if (property.IsValueless())
        {
          return usePrintWriter.ToString() ?? "";
        }
        usePrintWriter = property.GetBooleanValue();
      }
      else if (property.IsNamed("responseToFile"))
      {
        if (property.IsValueless())
        {
          return responseFile ?? "";
        }
        responseFile = property.GetRawValue();
      }
      else if (property.IsNamed("responseToString"))
      {
        if (property.IsValueless())
        {
          return responseToString.ToString() ?? "";
        }
        responseToString = property.GetBooleanValue();
        // A string response forces content transfer encoding 2 so the body can be kept as text.
        if (responseToString)
        {
          SetContentTransferEncoding(2);
        }
      }
      else if (property.IsNamed("responseHeaders"))
      {
        if (property.IsValueless())
        {
          return responseHeaders ?? "";
        }
        responseHeaders = property.GetRawValue();
      }
      else if (property.IsNamed("responseBody"))
      {
        if (property.IsValueless())
        {
          return responseBody ?? "";
        }
        responseBody = property.GetRawValue();
      }
      else if (property.IsNamed("RequestFile"))
      {
        if (property.IsValueless())
        {
          return requestFile ?? "";
        }
        requestFile = property.GetRawValue();
      }
      else if (property.IsNamed("updateOriginalSoapMessage"))
      {
        if (property.IsValueless())
        {
          return updateOriginalSoapMessage.ToString() ?? "";
        }
        updateOriginalSoapMessage = property.GetBooleanValue();
      }
      else
      {
        return base.ApplyConfigProperty(property);
      }
      return "";
    }

    ////
    /// Sends messages that need to be sent.
    ///
    /// 
    /// On an error, an exception will be thrown.
    /// 
    private void SendResponseMessage()
    {
      _originalMessageId = "";

      // The _state of 2 is captured before being reset, since it decides below whether an empty pull
      // should be reported.
      bool stillHasMts = _state == 2;
      _state = 0;
      bool hasContent = false;

      // Look for User Message ready to send.
      if (_Attachments != null)
      {
        // Only a dirty user message counts as content to send.
        for (int idx = 0; idx < _Attachments.GetCount(); idx++)
        {
          if (((EdiMessage)_Attachments.Get(idx)).IsDirty())
          {
            hasContent = true;
            break;
          }
        }
      }

      // An empty pull is reported as EBMS:0006 only when bit 1 of GetReceivedMessageType is set, and it is tied to the
      // pull message ID.
      if (stillHasMts && !hasContent && (1 == (1 & GetReceivedMessageType())))
      {
        ErrorDetail err2994 = new ErrorDetail("EBMS:0006",
              0,
              "The MPC " + _mpc + " is empty!",
              "EmptyMessagePartitionChannel"
              );
        err2994.SetReference(GetPullMessageId());
        _errors.Add(err2994);
      }

      string cid = "";
      string convid = "";
      // The exchange key and value are reused only when _PackageMessageType is 0 and _Receipt holds a value.
      if (_PackageMessageType == 0 && _Receipt != null && !_Receipt.IsEmpty())
      {
        cid = _Receipt.GetKey();
        convid = _Receipt.GetValue();
      }

      SoapSecurityMessage soapMsg = BuildMessage(_receivedMessageId, cid, convid, false, hasContent);
      ChannelStreams httpClient = null;
      try
      {
        TextBuffer httpHeaders = new TextBuffer();
        soapMsg.WriteContentType(httpHeaders);
        httpClient = new ChannelStreams(_tempPath, "");
        soapMsg.SetOutputStream(httpClient.CreateWriteStream());
        soapMsg.WriteMultipartBody();
        httpClient.Rewind();
        // When _PackageMessageType is 1 the root SOAP content is saved before the response is written, so a later
        // receipt can be matched to it.
        if (_PackageMessageType == 1)
        {
          this.SaveAsyncReceiptInfo(soapMsg.GetRootSoapContent());
        }

        WriteResponse(httpHeaders.ToString(), httpClient);
        // The stored message XML is replaced with what was sent only when
        // updateOriginalSoapMessage is set.
        if (updateOriginalSoapMessage)
        {
          SetMessageXml(soapMsg.GetRootSoapContent());
        }
      }
      catch (Exception ex)
      {
        string msg = "Could not send response: " + PgpException.GetMessage(ex);
        Log(0, msg);
        throw new PgpException(1206, msg);
      }
      finally
      {
        if (soapMsg != null)
          soapMsg.ResetState();
        if (httpClient != null)
          httpClient.DiscardBuffer();
      }
    }

    protected internal override void ClearState()
    {
      base.ClearState();
      // _pullMessageId and _pullTimestamp are cleared as well as the base state.
      _pullMessageId = "";
      _pullTimestamp = "";
    }

    public override void WriteTokenPair(string name, string value)
    {
      base.WriteTokenPair(name, value);
      if (policyWriter != null)
      {
        policyWriter.WritePolicyPair(name, value);
      }
    }

    public override void WriteTokenEntry(string first, string second, string third, string fourth)
    {
      if (policyWriter != null)
      {
        policyWriter.WritePolicyEntry(first, second, third, fourth);
      }
      base.WriteTokenEntry(first, second, third, fourth);
    }

    public override void WriteTokenData(string first, string second, string third, byte[] data)
    {
      if (policyWriter != null)
      {
        policyWriter.WritePolicyData(first, second, third, data);
      }
      base.WriteTokenData(first, second, third, data);
    }

    public override void WriteTokenCode(int level, string message)
    {
      if (policyWriter != null)
      {
        policyWriter.WritePolicyCode(level, message);
      }
    }

    public override void WriteTokenList(string name, string[] values,
       string target, bool[] flags)
    {
      if (policyWriter != null)
      {
        policyWriter.WritePolicyList(name, values, target, flags);
      }
    }
    public string IsReady()
    {
      return this.GetHeadersText();
    }
    public void WriteMessage(string content)
    {
      SetHeadersText(content);
    }
    public void GetState()
    {
      try
      {
        SendResponseMessage();
      }
      finally
      {
        // JLogger.Reset runs even when sending fails.
        JLogger.Reset();
      }
    }
    protected internal void WriteResponse(string headers, ChannelStreams httpClient)
    {
      // A response file takes precedence over responseToString; with neither set there is nowhere
      // to write the response.
      if (!StringHelper.IsEmpty(responseFile))
      {
        ByteBuffer2 HTTPSoapMsg = new ByteBuffer2();
        try
        {
          httpClient.CopyTo(HTTPSoapMsg);
          Hl7Utilities.WriteWithContentLength(headers, HTTPSoapMsg.ToByteArray(), responseFile);
        }
        catch (Exception ex)
        {
          throw new PgpException(ex);
        }
      }
      else if (responseToString)
      {
        responseHeaders = headers;
        ByteBuffer2 HTTPSoapMsg = new ByteBuffer2();
        try
        {
          httpClient.CopyTo(HTTPSoapMsg);
          responseBody = StringHelper.GetString(HTTPSoapMsg.ToByteArray());
        }
        catch (Exception ex)
        {
          throw new PgpException(ex);
        }
      }
      else
      {
        throw new PgpException(721, "There is no HTTP environment in which to send a response.");
      }
    }

    protected internal void StartTimeoutClock()
    {
      bool fOut = !StringHelper.IsEmpty(responseFile);
      string response = "200 OK";

      if (fOut)
      {
        // The plain acknowledgement body is "200 OK", six bytes, so the Content-Length header
        // below reads 6.
        Hl7Utilities.WriteWithContentLength("", StringHelper.GetBytes(response), responseFile);
      }
      else if (responseToString)
      {
        responseHeaders = "Content-Length: " + response.Length.ToString();
        responseBody = response;
      }
      else
      {
        throw new PgpException(721, "There is no HTTP environment in which to send a response.");
      }
    }
    ////
    /// Reads and interprets a request.
    /// 
    /// On an error, an exception will be thrown.
    /// 
    public void UpdateDelayClock()
    {
      IsPlatformSecurityEnabled();
      ParseRequest();
    }
  }
}
