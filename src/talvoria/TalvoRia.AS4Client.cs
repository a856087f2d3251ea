/*
 * Three AS4 endpoints and certificate-exchange data. iBR is the sending side. Each of its public
 * calls builds a message with f, pushes it through PostRequest, and then either stops, because
 * PostToFile is set, or reads the reply back through gpi and qB. iBG is the receiving side. It
 * takes a request from a RequestFile or from a stream handed to I, and writes its response or its
 * "200 OK" ack either to a file or into string fields that settings read back. iBT holds the
 * certificate details that TrustRequest and TrustResponse XML carry, and converts between that
 * XML, a certificate store and a P7B bundle.
 */
using System;
using System.Globalization;

namespace talvoria
{
  /// <summary>
  /// Sending side, registered with the base class under "AS4Client". Its settings are read and
  /// written through QZ, and its callbacks are forwarded to the owner when that owner is an Rie.
  /// </summary>
  internal sealed class iBR : iBi
  {
    /// <summary>
    /// Set only when the owner passed to the constructor is an Rie. While it is null, the overrides
    /// that only forward to it do nothing.
    /// </summary>
    private Rie events;
    /// <summary>
    /// A non-empty value makes IsPostingToFile true. T, J and Y then return right after posting,
    /// without reading any reply.
    /// </summary>
    private string postToFile;
    /// <summary>
    /// Filled from o("POST") on each PostRequest. The "MessageHeaders" setting can read it but
    /// cannot write it.
    /// </summary>
    private string messageHeaders;
    private string responseFile;

    /// <summary>
    /// Header text used when a ResponseFile is processed. If it is empty at that moment, it is
    /// filled from the leading lines of that file.
    /// </summary>
    private string responseHeaders;

    /// <summary>
    /// Passed to Rim.s only when the request goes to a file. Defaults to true.
    /// </summary>
    private bool includeHeaders = true;

    public iBR(object owner, object context) : base("AS4Client", owner, context)
    {
      if (owner is Rie) {
        events = (Rie)owner;
      }
    }

    /// <summary>
    /// Keeps the base result in gpa as well as returning it, so that later J and Y calls build from
    /// it.
    /// </summary>
    protected internal override iBO ry(iNz document, iNB node, int first, int second)
    {
      gpa = base.ry(document, node, first, second);
      return gpa;
    }

    /// <summary>
    /// Sends a new message built from d. Steps: check KP(), reset vy, gpa and AU, build the
    /// message, post it, then pass message.Kl() to OI. The reply is read only when not posting to a
    /// file. Within reply handling, JU runs only when AU has become 1.
    /// </summary>
    public void T()
    {
      JY();

      // An empty KP() value, which the error text calls the URL, stops the call with 1211 before
      // any message is built.
      if (RHz.Lx(KP()))
      {
        T(0, "URL is required.");
        throw new RBi(1211, "URL is required.");
      }

      vy = "";

      gpa.p();
      AU = 0;

      // Here the message is built from d with empty id and reference strings and flags (false,
      // true). J and Y instead pass gpa.B() and gpa.o() with (true, false) and (false, false).
      Rsk message = f(d, "", "", false, true);
      try
      {
        PostRequest(message);
        try
        {
          // Runs only after a successful post. A failure here is reported as 1206, separate from
          // the 1212 that PostRequest raises.
          OI(message.Kl());
        }
        catch (System.Exception)
        {
          T(0, "Could not build user message.");
          throw new RBi(1206, "Could not build user message.");
        }
      }
      finally
      {
        // Runs whether or not posting or OI threw, so KX is called on every built message.
        if (message != null) message.KX();
      }

      if (IsPostingToFile())
      {
        return;
      }

      // Reply handling mirrors the ResponseFile setting, where gpi gets the file stream and qB
      // gets the header text.
      gpi = new RCj(dC());
      qB(dw());

      JS();

      // AU was set to 0 before posting, so JU runs only if a later step set it to 1.
      if (AU == 1) {
        JU();
      }
      qz(Bo());
      qI(gpb);
    }

    /// <summary>
    /// Sends a message built from gpa's B() and o() values, then always runs ProcessResponse, so JU
    /// is not gated on AU here.
    /// </summary>
    public void J()
    {
      JY();

      // Identity test, not value equality. gpa.p() runs only when gpa and gpb are the very same
      // object.
      if (ReferenceEquals(gpa, gpb)) {
        gpa.p();
      }
      Rsk message = f("", gpa.B(), gpa.o(), true, false);
      try
      {
        PostRequest(message);
      }
      finally
      {
        if (message != null) message.KX();
      }
      // Unlike T, AU is reset after the post rather than before it.
      AU = 0;

      if (IsPostingToFile())
      {
        return;
      }

      gpi = new RCj(dC());
      qB(dw());

      ProcessResponse();
    }

    /// <summary>
    /// Shared by J and by the ResponseFile setting. Unlike T and Y, it calls JU unconditionally and
    /// passes av() to qz.
    /// </summary>
    private void ProcessResponse()
    {
      JS();
      JU();
      qz(av());
    }

    /// <summary>
    /// Same sequence as J, but with flags (false, false). It fails with 705 when gpa is null, gates
    /// JU on AU == 1 and passes vM to qz.
    /// </summary>
    public void Y()
    {
      JY();

      if (gpa == null) {
        throw new RBi(705, "There is no receipt to send.");
      }
      Rsk message = f("", gpa.B(), gpa.o(), false, false);
      try
      {
        PostRequest(message);
      }
      finally
      {
        if (message != null) message.KX();
      }
      AU = 0;

      if (IsPostingToFile())
      {
        return;
      }

      gpi = new RCj(dC());
      qB(dw());

      JS();

      if (AU == 1) {
        JU();
      }
      qz(vM);
    }

    private bool IsPostingToFile()
    {
      return !(RHz.Lx(postToFile));
    }

    /// <summary>
    /// Writes the message's headers into headerBuffer, hands that text to kA, and attaches
    /// o("POST") as messageHeaders. It then obtains a reply in one of two ways, chosen by Ka(). The
    /// reply goes to PO, or to the PostToFile path through Rim.s.
    /// </summary>
    private void PostRequest(Rsk message)
    {
      RBx headerBuffer = new RBx();
      Rsm output = null;
      try
      {
        message.xj(headerBuffer);

        kA(headerBuffer.f());

        messageHeaders = o("POST");
        message.jo(messageHeaders);

        RCD response = null;

        // When Ka() is true, the reply comes straight from message.IX(). Otherwise the message is
        // serialized into an Rsm, and that Rsm's n() becomes the reply.
        if (Ka()) {
          response = message.IX();
        }
        else
        {
          output = new Rsm(vk, "");

          message.jK(output.g());
          message.KZ();

          output.a();
          response = output.n();
        }

        if (!IsPostingToFile())
        {
          PO(response);
        }
        else
        {
          Rim.s(jc("POST"), includeHeaders, response, Km(), postToFile);
        }

        // Only when AG is 1 is message.Kl() passed to Hf, and this happens after the reply has
        // been handled.
        if (AG == 1) {
          Hf(message.Kl());
        }

        if (!IsPostingToFile()) {
          T(KP());
        }
      }
      catch (System.Exception e)
      {
        // Every exception, including an RBi raised inside the try, is logged together with dw()
        // and the dC() text, and then rethrown as 1212.
        string error = "Unable to post request: " + RBi.U(e);

        T(0, error);
        T(0, dw());
        T(0, RHz.HN(dC()));
        throw new RBi(1212, error);
      }
      finally
      {
        // The Rsm exists only on the non-Ka path, so L() is called only on that path.
        if (output != null) output.L();
      }
    }

    /// <summary>
    /// One entry point for reading and writing settings. setting.w picks the name, and setting.T()
    /// being true selects the read branch, which returns the value. Write branches fall through to
    /// the final "". Unmatched names go to the base class.
    /// </summary>
    protected internal override string QZ(RHB setting)
    {
      if (setting.w("AuthScheme"))
      {
        if (setting.T())
        {
          return du().ToString() ?? "";
        }

        // AuthScheme is written from setting.D(), while the string settings use e() and the flags
        // use U().
        this.jz(setting.D());
      }
      else if (setting.w("User"))
      {
        if (setting.T())
          return WE() ?? "";
        this.PP(setting.e());
      }
      else if (setting.w("Password"))
      {
        if (setting.T())
          return WQ() ?? "";
        Pd(setting.e());
      }
      else if (setting.w("PostToFile"))
      {
        if (setting.T()) {
          return postToFile;
        }
        this.postToFile = setting.e();
      }
      else if (setting.w("IncludeHeaders"))
      {
        if (setting.T()) {
          // Read back as the literal strings "True" or "False".
          if (!includeHeaders) {
            return "False";
          }
          return "True";
        }

        this.includeHeaders = setting.U();
      }
      else if ((setting.w("MessageHeaders")) && (setting.T()))
      {
        return messageHeaders;
      }
      else if (setting.w("ResponseHeaders"))
      {
        if (setting.T()) {
          return responseHeaders;
        }
        responseHeaders = setting.e();
      }
      else if (setting.w("ResponseFile"))
      {
        if (setting.T()) {
          return responseFile;
        }
        // Writing ResponseFile processes that file at once as a reply. Lines are read with HV, and
        // each is followed by RHH.d, until an empty line or until tS() is no longer positive. The
        // result becomes the headers, and the same stream becomes gpi for ProcessResponse.
        RCD input = null;

        responseFile = setting.e();

        try
        {
          input = new RCH(responseFile);
          // Headers are collected only while responseHeaders is empty. Once filled, a later
          // ResponseFile reuses them.
          if (RHz.Lx(this.responseHeaders))
          {
            this.responseHeaders = "";

            do
            {
              string line = iBi.HV(input);
              if (line.Length <= 0) {
                break;
              }
              this.responseHeaders = (this.responseHeaders + line + RHH.d);
            } while (input.tS() > 0);
          }

          qB(this.responseHeaders);
          gpi = input;

          ProcessResponse();
        }
        catch (System.Exception e)
        {
          throw new RBi(e);
        }
        finally
        {
          // The stream is closed after ProcessResponse returns. An IOException from closing is
          // ignored so that it does not mask the outcome.
          if (input != null) {
            try {
              input.tG();
            }
            catch (System.IO.IOException) { }
          }
        }
      }
      else
      {
        return base.QZ(setting);
      }
      return "";
    }

    protected internal override void rb()
    {
      base.rb();
    }

    protected internal override void tF()
    {
      base.tF();
    }

    /// <summary>
    /// Calls the base first and then the owner. AP and Ad below notify the owner first and then
    /// call the base.
    /// </summary>
    public override void kt(string first, string second)
    {
      base.kt(first, second);

      if (events != null) {
        events.Fl(first, second);
      }
    }

    public override void AP(string first, string second, string third, string fourth)
    {
      if (events != null) {
        events.m(first, second, third, fourth);
      }
      base.AP(first, second, third, fourth);
    }

    public override void Ad(string first, string second, string third, byte[] data)
    {
      if (events != null) {
        events.G(first, second, third, data);
      }
      base.Ad(first, second, third, data);
    }

    /// <summary>
    /// This override and the ones after it only forward to the owner. With no Rie owner, nothing
    /// happens.
    /// </summary>
    public override void mj(int code, string text)
    {
      if (events != null) {
        events.Cb(code, text);
      }
    }

    public override void mZ(int code, string text)
    {
      if (events != null) {
        events.CH(code, text);
      }
    }

    public override void Cr(int code)
    {
      if (events != null) {
        events.H(code);
      }
    }

    public override void FG(int code, string text)
    {
      if (events != null) {
        events.Cj(code, text);
      }
    }

    public override void FV(string first, string second)
    {
      if (events != null) {
        events.CZ(first, second);
      }
    }

    public override void FV(string first, string second, string third, string fourth, string fifth, bool flag)
    {
      if (events != null) {
        events.A(first, second, third, fourth, fifth, flag);
      }
    }

    public override void CE(int code)
    {
      if (events != null) {
        events.j(code);
      }
    }

    public override void CA(int first, long second, int third, byte[] data)
    {
      if (events != null) {
        events.u(first, second, third, data);
      }
    }

    public override void AS(string first, string[] values, string second, bool[] flags)
    {
      if (events != null) {
        events.V(first, values, second, flags);
      }
    }

  }


  /// <summary>
  /// Receiving side, registered as "AS4Server". T reads a request, J sends the "200 OK" ack, n
  /// sends the full response, and U and v choose where output goes.
  /// </summary>
  internal sealed class iBG : iBi
  {
    /// <summary>
    /// When set to true through QZ, this also calls D(2). Responses are then kept in
    /// responseHeaders and responseBody.
    /// </summary>
    private bool responseToString;

    /// <summary>
    /// When true, SendResponseMessage passes the sent message's Kl() to OI after writing it.
    /// </summary>
    private bool updateOriginalSoapMessage;

    private bool unusedFlag;

    private RiU events;

    private bool usePrintWriter = true;


    /// <summary>
    /// A non-empty path takes priority over responseToString in both U and v.
    /// </summary>
    private string responseToFile = "";

    private string responseHeaders = "";

    private string responseBody = "";

    /// <summary>
    /// When set, T reads the request from this file instead of from a stream supplied through I.
    /// </summary>
    private string requestFile = "";


    public iBG(object owner, object context) : base("AS4Server", owner, context)
    {
      if (owner is RiU) {
        events = ((RiU)owner);
      }
    }

    /// <summary>
    /// Does nothing once AU is 1 or more. Otherwise it resolves the request stream, first from
    /// requestFile, else from a stream already given to I. If gpk.T() is not positive, headers come
    /// from the file's leading lines through p. Both a missing stream and missing headers without a
    /// file end in 704.
    /// </summary>
    public void T()
    {
      if (AU >= 1)
      {
        return;
      }

      JY();

      T(1, "Reading request.");

      gpc = false;

      // A file request sets gpc, which later decides whether headers may be read from the stream
      // itself.
      if (!RHz.Lx(requestFile))
      {
        try {
          gpi = new RCH(requestFile);
          gpc = true;
        }
        catch (System.IO.IOException e)
        {
          throw new RBi(751, RBi.U(e));
        }
      }

      if (gpi == null)
      {
        T(2, "Getting request stream from HTTP context.");

        throw new RBi(704, "There is not a current HTTP Context.");
      }

      if (gpk.T() <= 0)
      {
        if (gpc)
        {
          // Reads lines until the first empty one or until tS() is no longer positive, each
          // followed by RHH.d. The result is the header block passed to p.
          System.Text.StringBuilder builder = new System.Text.StringBuilder();
          try {
            string line;
            do {
              line = iBi.HV(gpi);
              if (line.Length <= 0) {
                break;
              }
              builder.Append(line).Append(RHH.d);
            } while (gpi.tS() > 0);
          }
          catch (System.Exception e)
          {
            throw new RBi(e);
          }
          p(builder.ToString());
        }
        else
        {
          throw new RBi(704, "There is not a current HTTP Context.");
        }
      }

      JS();

      T(1, "Finished reading request.");
    }

    /// <summary>
    /// Sends the "200 OK" ack at most once. It returns with a log when AU is already 4 or more, and
    /// returns silently when AG is 0. AG values of 1 and 2 log different texts. Any other value
    /// logs nothing but still sends.
    /// </summary>
    public void J()
    {
      if (AU >= 4)
      {
        T(2, "Request was already acknowledged, no Ack will be sent.");
        return;
      }

      if (AG == 0) { return;
      }

      if (AG == 2)
      {
        T(1, "200 OK returned to client (no receipt requested).");
      }
      else if (AG == 1)
      {
        T(1, "200 OK returned to client.\r\nAsynchronous receipt to sender requested.");
      }

      // AU is set to 4, and gph.M() runs, even when v throws, so a repeated J is always a no-op.
      try {
        v();
      }
      finally
      {
        AU = 4;
        gph.M();
      }
    }

    /// <summary>
    /// Reads the request through w only when AU is below 2, then passes gpb to qI.
    /// </summary>
    public void M()
    {
      if (AU < 2)
      {
        w();
      }
      qI(gpb);
    }

    public void I(RCD input)
    {
      gpi = input;
    }

    public RCi Y()
    {
      return gpk;
    }

    public void g(RCi value)
    {
      gpk = value;
    }

    protected internal override string QZ(RHB setting)
    {
      if (setting.w("UsePrintWriter"))
      {
        if (setting.T()) {
          return usePrintWriter.ToString() ?? "";
        }

        usePrintWriter = setting.U();
      }
      else if (setting.w("responseToFile"))
      {
        if (setting.T()) {
          return responseToFile ?? "";
        }

        responseToFile = setting.e();
      }
      else if (setting.w("responseToString"))
      {
        if (setting.T()) {
          return responseToString.ToString() ?? "";
        }

        responseToString = setting.U();

        // Turning the flag on calls D(2). Turning it off does not undo that call.
        if (responseToString) {
          D(2);
        }
      }
      else if (setting.w("responseHeaders"))
      {
        if (setting.T()) {
          return responseHeaders ?? "";
        }

        responseHeaders = setting.e();
      }
      else if (setting.w("responseBody"))
      {
        if (setting.T()) {
          return responseBody ?? "";
        }

        responseBody = setting.e();
      }
      else if (setting.w("RequestFile"))
      {
        if (setting.T()) {
          return requestFile ?? "";
        }

        requestFile = setting.e();
      }
      else if (setting.w("updateOriginalSoapMessage"))
      {
        if (setting.T()) {
          return updateOriginalSoapMessage.ToString() ?? "";
        }

        updateOriginalSoapMessage = setting.U();
      }
      else
      {
        return base.QZ(setting);
      }
      return "";
    }

    /// <summary>
    /// Builds and writes the response message. It first checks whether any queued item in goy
    /// reports Jc(). For a pull with nothing queued, it adds an EBMS:0006 error. A receipt id and
    /// reference are included only when AG is 0 and gpa exists and gpa.q() is false.
    /// </summary>
    private void SendResponseMessage()
    {
      vy = "";

      // Must be read before AU is cleared on the next line, or the empty-channel check could never
      // fire.
      bool pulling = AU == 2;

      AU = 0;

      bool hasMessage = false;

      if (goy != null)
      {
        for (int index = 0; index < goy.T(); index++) {
          if (((iBf)goy.s(index)).Jc()) {
            hasMessage = true;
            break;
          }
        }
      }

      // Example: AU was 2, none of three goy items reports Jc(), and JH() returns 5 (binary 101).
      // Bit 0 is set, so the error is added. With JH() returning 4 it is not.
      if ((pulling) && (hasMessage == false) && ((0x1 & JH()) == 1)) {
        iBN error = new iBN("EBMS:0006", 0, "The MPC " + vP + " is empty!", "EmptyMessagePartitionChannel");

        error.U(av());
        goz.Add(error);
      }

      string receiptId = "";
      string receiptRef = "";
      if ((AG == 0) && (gpa != null) && (!gpa.q()))
      {
        receiptId = gpa.B();
        receiptRef = gpa.o();
      }

      Rsk message = f(gop, receiptId, receiptRef, false, hasMessage);
      Rsm output = null;
      try
      {
        RBx headerBuffer = new RBx();

        message.xj(headerBuffer);

        output = new Rsm(vk, "");

        message.jK(output.g());
        message.KZ();

        output.a();

        // As on the client, Hf gets the message's Kl() only when AG is 1.
        if (AG == 1) {
          Hf(message.Kl());
        }

        U(headerBuffer.ToString(), output);

        if (updateOriginalSoapMessage) {
          OI(message.Kl());
        }
      }
      catch (System.Exception e)
      {
        string text = "Could not send response: " + RBi.U(e);

        T(0, text);
        throw new RBi(1206, text);
      }
      finally {
        // KX and L run on every path, including when U throws, so the message and the Rsm are both
        // released.
        if (message != null) message.KX();
        if (output != null) output.L();
      }
    }

    /// <summary>
    /// Besides the base reset, clears x and gos.
    /// </summary>
    protected internal override void rb()
    {
      base.rb();
      x = "";
      gos = "";
    }

    public override void kt(string first, string second)
    {
      base.kt(first, second);

      if (events != null) {
        events.FW(first, second);
      }
    }

    public override void AP(string first, string second, string third, string fourth)
    {
      if (events != null) {
        events.H(first, second, third, fourth);
      }
      base.AP(first, second, third, fourth);
    }

    public override void Ad(string first, string second, string third, byte[] data)
    {
      if (events != null) {
        events.j(first, second, third, data);
      }

      base.Ad(first, second, third, data);
    }

    public override void FG(int code, string text)
    {
      if (events != null) {
        events.Ft(code, text);
      }
    }

    public override void AS(string first, string[] values, string second, bool[] flags)
    {
      if (events != null) {
        events.Z(first, values, second, flags);
      }
    }

    public string s()
    {
      return Jx();
    }

    /// <summary>
    /// Same call T makes after reading headers from a request file, so callers can supply headers
    /// directly.
    /// </summary>
    public void p(string request)
    {
      qB(request);
    }

    /// <summary>
    /// gph.M() runs even if sending fails.
    /// </summary>
    public void n()
    {
      try {
        SendResponseMessage();
      }
      finally
      {
        gph.M();
      }
    }

    /// <summary>
    /// Sends a built response to one of two places. With a responseToFile path, it copies the Rsm
    /// into an RBV and writes headers plus bytes through Rim.L. Otherwise, if responseToString is
    /// on, it stores the headers and RHz.HB of the bytes in the string fields. With neither, it
    /// fails with 721.
    /// </summary>
    protected internal void U(string headers, Rsm output)
    {
      if (!RHz.Lx(this.responseToFile))
      {
        RBV buffer = new RBV();

        try
        {
          output.a(buffer);

          Rim.L(headers, buffer.h(), responseToFile);
        }
        catch (System.Exception e)
        {
          throw new RBi(e);
        }
      }
      else if (responseToString)
      {
        this.responseHeaders = headers;

        RBV buffer = new RBV();

        try
        {
          output.a(buffer);

          responseBody = RHz.HB(buffer.h());
        }
        catch (System.Exception e)
        {
          throw new RBi(e);
        }
      }
      else
      {
        throw new RBi(721, "There is no HTTP environment in which to send a response.");
      }
    }

    /// <summary>
    /// Writes the ack body "200 OK", with the same precedence as U. In string mode the header
    /// becomes "Content-Length: 6", because "200 OK" has six characters. The file form writes an
    /// empty header string.
    /// </summary>
    protected internal void v()
    {
      bool toFile = !RHz.Lx(this.responseToFile);

      string status = "200 OK";

      if (toFile)
      {
        Rim.L("", RHz.Hf(status), responseToFile);
      }
      else
      {
        if (responseToString)
        {
          this.responseHeaders = ("Content-Length: " + status.Length.ToString());

          responseBody = status;
        }
        else
        {
          throw new RBi(721, "There is no HTTP environment in which to send a response.");
        }
      }
    }

    /// <summary>
    /// T may return early when AU is already 1 or more, but JU still runs afterward.
    /// </summary>
    public void w()
    {
      T();
      JU();
    }
  }


  internal sealed class iBT : RBk
  {
    /// <summary>
    /// Flag bits for certUsage, matching the XML names: 1 tlsClient, 2 tlsServer, 4
    /// keyEncipherment, 8 digitalSignature. The value 15 is all four together.
    /// </summary>
    public const int N = 0;

    public const int gqh = 1;

    public const int C = 2;

    public const int P = 4;

    public const int O = 8;
    public const int i = 15;

    /// <summary>
    /// Values of certStatus: 0 none, 1 Accepted, 2 Rejected.
    /// </summary>
    public const int gqi = 0;

    public const int l = 1;
    public const int m = 2;

    private int certStatus;

    /// <summary>
    /// Passed to iTs together with store, storePassword and subject. Y(byte[], string) sets it to
    /// 12 while reading a P7B, and to 8 after writing the chosen certificate out.
    /// </summary>
    private int storeType;

    public iBT() : this(true)
    {
    }

    private RBx issuerName = new RBx();

    private RBx serialNumber = new RBx();

    /// <summary>
    /// Filled from the loaded certificate by InitRequestCertificate, or with the raw bundle by
    /// Y(byte[], string).
    /// </summary>
    private byte[] certEncoded = new byte[0];

    private RBx contentId = new RBx();

    private RBx respondByDate = new RBx();

    private RBx responseUrl = new RBx();

    /// <summary>
    /// Starts at 15, so a new request lists all four usages until changed.
    /// </summary>
    private int certUsage = 15;

    private RBx reasonForRejection = new RBx();

    private byte[] store = RHz.Hf("MY");

    private string storePassword = "";

    private string subject = "";

    /// <summary>
    /// With true, the content id gets a fresh iBm.mm() value ending in ".p7b". The parameterless
    /// constructor uses this path.
    /// </summary>
    public iBT(bool createContentId)
    {
      if (createContentId)
      {
        contentId.q(iBm.mm() + ".p7b");
      }
    }

    public string M()
    {
      return issuerName.f();
    }

    public string D()
    {
      return serialNumber.f();
    }

    public byte[] L()
    {
      return certEncoded;
    }

    public string e()
    {
      return contentId.f();
    }

    public string B()
    {
      return respondByDate.f();
    }

    public string v()
    {
      return responseUrl.f();
    }

    public int R()
    {
      return certUsage;
    }

    public int n()
    {
      return certStatus;
    }

    public string K()
    {
      return reasonForRejection.f();
    }

    /// <summary>
    /// True only when certStatus is 1, which BuildCertStatus emits as Accepted.
    /// </summary>
    public bool I()
    {
      return n() == 1;
    }

    public int o()
    {
      return storeType;
    }

    public byte[] f()
    {
      return store;
    }

    public string w()
    {
      return storePassword;
    }

    public string z()
    {
      return subject;
    }

    public void M(string value)
    {
      issuerName.q(value);
    }

    public void I(string value)
    {
      serialNumber.q(value);
    }

    /// <summary>
    /// Opens the P7B as storeType 12 with subject "*" and lists its certificates. It looks for one
    /// whose serial, converted by IA, and whose issuer match this object's values. That
    /// certificate's bundle is written to fileName, and the store is switched to that file. Without
    /// a match, it fails with 508 and lists every serial and issuer it saw.
    /// </summary>
    public void Y(byte[] p7b, string fileName)
    {
      certEncoded = p7b;
      subject = "*";
      store = certEncoded;
      storeType = 12;
      storePassword = "";

      iTs bundle = new iTs(storeType, store, storePassword, subject);
      iTs[] certificates = bundle.Y();
      bool found = false;
      string contents = "";
      for (int index = 0; index < certificates.Length; index++) {
        string serial = IA(certificates[index].qb());
        string issuer = certificates[index].xO();
        contents = contents + " Cert " + index.ToString() + " (Serial=\"" + serial + "\" Issuer=\"" + issuer + "\").";
        if ((SerialsMatch(serial, D())) && (IssuersMatch(issuer, M()))) {
          found = true;
          subject = certificates[index].xC();
          bundle = new iTs(storeType, store, storePassword, subject);
          // If the write fails, the loop stops with storeType still 12, store still the P7B bytes,
          // and subject set to the matched certificate.
          if (!TryWriteFile(fileName, bundle.xb())) {
            break;
          }
          storeType = 8;
          store = RHz.Hf(fileName);
          subject = "*";
          break;
        }
      }

      if (!found) {
        string error = "CEM Error: Cannot find the certificate (Serial=\"" + D() + "\" Issuer=\"" + M() + "\") in P7B file. P7B contains certificates: " + contents;

        throw new RBi(508, error);
      }
    }

    public void X(string value)
    {
      contentId.q(value);
    }

    public void h(string value)
    {
      respondByDate.q(value);
    }

    public void K(string value)
    {
      responseUrl.q(value);
    }

    public void p(int value)
    {
      certUsage = value;
    }

    public void n(int value)
    {
      certStatus = value;
    }

    public void J(string value)
    {
      reasonForRejection.q(value);
    }

    /// <summary>
    /// Maps true to 1 (Accepted) and false to 2 (Rejected).
    /// </summary>
    public void g(bool accepted)
    {
      if (accepted) {
        n(1);
      } else {
        n(2);
      }
    }

    public void s(int value)
    {
      storeType = value;
    }

    public void Y(byte[] value)
    {
      store = value;
    }

    /// <summary>
    /// Keeps only length bytes starting at offset, copied through RHz.D.
    /// </summary>
    public void h(byte[] value, int offset, int length)
    {
      store = RHz.D(value, offset, length);
    }

    public void e(string value)
    {
      storePassword = value;
    }

    public void o(string value)
    {
      subject = value;
    }

    /// <summary>
    /// Builds the TrustRequest fragment. InitRequestCertificate runs first, so the issuer, serial
    /// and encoded certificate always come from the current store, not from earlier setters.
    /// </summary>
    public string T(bool normalizeIssuer)
    {
      InitRequestCertificate(normalizeIssuer);
      RCU builder = new RCU();
      builder.bO("  <TrustRequest>\r\n");
      builder.bO(BuildCertUsages());
      builder.bO("    <RespondByDate>" + respondByDate.f() + "</RespondByDate>\r\n");
      builder.bO("    <ResponseURL>" + responseUrl.f() + "</ResponseURL>\r\n");
      builder.bO("    <EndEntity>\r\n");
      builder.bO("      <CertificateIdentifier>\r\n");
      builder.bO("        <ds:X509IssuerName>" + issuerName.f() + "</ds:X509IssuerName>\r\n");
      builder.bO("        <ds:X509SerialNumber>" + serialNumber.f() + "</ds:X509SerialNumber>\r\n");
      builder.bO("      </CertificateIdentifier>\r\n");
      builder.bO("      <CertificateContentID>\r\n");
      builder.bO("        " + contentId.f() + "\r\n");
      builder.bO("      </CertificateContentID>\r\n");
      builder.bO("    </EndEntity>\r\n");
      builder.bO("  </TrustRequest>\r\n");
      return builder.p();
    }

    /// <summary>
    /// Builds the TrustResponse fragment. Unlike T, it loads the store only to fill an issuer or
    /// serial that is still empty.
    /// </summary>
    public string IM(bool normalizeIssuer)
    {
      RCU builder = new RCU();
      InitResponseCertificate(normalizeIssuer);
      builder.bO("  <TrustResponse>\r\n");
      builder.bO(BuildCertStatus());
      builder.bO("    <CertificateReference>\r\n");
      builder.bO("      <ds:X509IssuerName>" + issuerName.f() + "</ds:X509IssuerName>\r\n");
      builder.bO("      <ds:X509SerialNumber>" + serialNumber.f() + "</ds:X509SerialNumber>\r\n");
      builder.bO("    </CertificateReference>\r\n");
      builder.bO("  </TrustResponse>\r\n");
      return builder.p();
    }

    /// <summary>
    /// Loads TrustRequest XML into the fields. ParseCertUsages resets certUsage to 0 first, so XML
    /// without CertUsage elements leaves 0 rather than the default 15.
    /// </summary>
    public void II(string xml)
    {
      iNz reader = new iNz(null, new object());
      reader.fn(true);
      reader.fI(xml);
      ParseCertUsages(reader);
      reader.e("/TrustRequest/RespondByDate", respondByDate);
      reader.e("/TrustRequest/ResponseURL", responseUrl);
      reader.e("/TrustRequest/EndEntity/CertificateIdentifier/X509IssuerName", issuerName);
      reader.e("/TrustRequest/EndEntity/CertificateIdentifier/X509SerialNumber", serialNumber);
      reader.e("/TrustRequest/EndEntity/CertificateContentID", contentId);
    }

    /// <summary>
    /// Loads TrustResponse XML. The status is parsed into certStatus, and the issuer, serial and
    /// rejection reason are read into their buffers.
    /// </summary>
    public void IC(string xml)
    {
      iNz reader = new iNz(null, new object());
      reader.fn(true);
      reader.fI(xml);
      ParseCertStatus(reader);
      reader.e("/TrustResponse/CertificateReference/X509IssuerName", issuerName);
      reader.e("/TrustResponse/CertificateReference/X509SerialNumber", serialNumber);
      reader.e("/TrustResponse/ReasonForRejection", reasonForRejection);
    }

    /// <summary>
    /// One element per set bit, in fixed order. Example: certUsage 5 (binary 0101) gives tlsClient
    /// then keyEncipherment. Bits above 8 are ignored.
    /// </summary>
    private string BuildCertUsages()
    {
      RCU builder = new RCU();

      if ((certUsage & 1) == 1) {
        builder.bO("    <CertUsage>tlsClient</CertUsage>\r\n");
      }
      if ((certUsage & 2) == 2) {
        builder.bO("    <CertUsage>tlsServer</CertUsage>\r\n");
      }
      if ((certUsage & 4) == 4) {
        builder.bO("    <CertUsage>keyEncipherment</CertUsage>\r\n");
      }
      if ((certUsage & 8) == 8) {
        builder.bO("    <CertUsage>digitalSignature</CertUsage>\r\n");
      }

      return builder.p();
    }

    /// <summary>
    /// ReasonForRejection is written only for status 2 and only when a reason is present. Status
    /// values other than 0, 1 and 2 produce no element.
    /// </summary>
    private string BuildCertStatus()
    {
      RCU builder = new RCU();

      if (certStatus == 0) {
        builder.bO("    <CertStatus></CertStatus>\r\n");
      } else if (certStatus == 1) {
        builder.bO("    <CertStatus>Accepted</CertStatus>\r\n");
      } else if (certStatus == 2) {
        builder.bO("    <CertStatus>Rejected</CertStatus>\r\n");
        if (reasonForRejection.n() > 0) {
          builder.bO("    <ReasonForRejection>" + reasonForRejection.f() + "</ReasonForRejection>\r\n");
        }
      }

      return builder.p();
    }

    /// <summary>
    /// Walks the children of /TrustRequest and ORs in the bit for each recognised CertUsage text.
    /// Unknown texts are skipped, and repeated ones are harmless.
    /// </summary>
    private void ParseCertUsages(iNz reader)
    {
      string path = "/TrustRequest";
      certUsage = 0;

      if (reader.Bo(path))
      {
        reader.Bj(path);

        int count = reader.Fg();
        for (int index = 0; index < count; index++) {
          iNB node = (iNB)reader.bY().s(index);

          if (RHz.It(node.J(), "CertUsage"))
          {
            string usage = node.aa();
            if (RHz.It(usage, "tlsClient"))
            {
              certUsage |= 1;
            }
            else if (RHz.It(usage, ("tlsServer")))
            {
              certUsage |= 2;
            }
            else if (RHz.It(usage, ("keyEncipherment")))
            {
              certUsage |= 4;
            }
            else if (RHz.It(usage, ("digitalSignature")))
            {
              certUsage |= 8;
            }
          }
        }
      }
    }

    /// <summary>
    /// Any text other than Accepted or Rejected, including a missing element, leaves certStatus at
    /// 0.
    /// </summary>
    private void ParseCertStatus(iNz reader)
    {
      RBx status = new RBx();
      reader.e("/TrustResponse/CertStatus", status);
      certStatus = 0;
      if (status.M("Accepted")) {
        certStatus = 1;
      }
      else if (status.M("Rejected")) {
        certStatus = 2;
      }
    }

    /// <summary>
    /// Always reloads the certificate and overwrites the issuer and serial. A content id is
    /// generated only if none exists. This one has no ".p7b" suffix, unlike the constructor's.
    /// </summary>
    private void InitRequestCertificate(bool normalizeIssuer)
    {
      try
      {
        iTs cert = new iTs(storeType, store, storePassword, subject);

        certEncoded = cert.xv();

        issuerName.q(normalizeIssuer ? NormalizeIssuer(cert.xO()) : cert.xO());

        serialNumber.q(IA(cert.qb()));
      }
      catch (System.Exception e) {
        throw new RBi(508, "Failed to initialize certificate information: " + RBi.U(e));
      }

      if (contentId.n() == 0) {
        contentId.q(iBm.mm());
      }
    }

    /// <summary>
    /// Opens the certificate at most once, and only if the issuer or serial is still empty. Values
    /// already set by a parse or setter are kept.
    /// </summary>
    private void InitResponseCertificate(bool normalizeIssuer)
    {
      try
      {
        iTs cert = null;

        if (issuerName.n() == 0) {
          cert = new iTs(storeType, store, storePassword, subject);

          issuerName.q(normalizeIssuer ? NormalizeIssuer(cert.xO()) : cert.xO());
        }

        if (serialNumber.n() == 0)
        {
          if (cert == null) {
            cert = new iTs(storeType, store, storePassword, subject);
          }

          serialNumber.q(IA(cert.qb()));
        }
      }
      catch (System.Exception e)
      {
        throw new RBi(508, "Failed to initialize certificate information: " + RBi.U(e));
      }

      if (contentId.n() == 0) {
        contentId.q(iBm.mm());
      }
    }

    /// <summary>
    /// Rewrites a comma-separated issuer, turning the attribute names E, S and T into EMAIL, ST and
    /// TITLE. Other names and all values are kept as given. Example: "CN=x,E=y" becomes
    /// "CN=x,EMAIL=y".
    /// </summary>
    private string NormalizeIssuer(string issuer)
    {
      string[] parts = RHz.w(issuer, ",", true, false);

      RCU builder = new RCU();
      for (int index = 0; index < parts.Length; index++) {
        if (index > 0) {
          builder.bO(",");
        }

        string[] pair = RHz.w(parts[index], "=", true, false);
        // A part that does not split into exactly two pieces is dropped, but the comma before it
        // has already been written.
        if (pair.Length == 2) {
          string name = pair[0].Trim().ToUpper(CultureInfo.InvariantCulture);

          if (name.Equals("E")) {
            builder.bO("EMAIL");
          }
          else if (name.Equals("S")) {
            builder.bO("ST");
          }
          else if (name.Equals("T")) {
            builder.bO("TITLE");
          }
          else
          {
            builder.bO(pair[0]);
          }
          builder.bO("=");
          builder.bO(pair[1]);
        }
      }

      return builder.p();
    }

    /// <summary>
    /// Turns a hex serial into decimal text. Under 16 characters it parses straight to a long.
    /// Otherwise it pads odd lengths with a leading "0" and peels two characters at a time from the
    /// end. The bytes are then reversed into big-endian order behind a leading zero byte, and that
    /// array goes to isV. Example: 17 characters are padded to 18, giving 9 bytes and a 10-byte
    /// array.
    /// </summary>
    public static string IA(string hex)
    {
      try
      {
        if (hex.Length < 16) {
          long number = RHz.HK(hex); return number.ToString() ?? "";
        }

        if (hex.Length % 2 != 0) {
          hex = "0" + hex;
        }

        RBV buffer = new RBV();
        byte[] bytes = new byte[1];
        while (hex.Length > 0) {
          string pair = RHz.IM(hex, hex.Length - 2);
          hex = RHz.Nv(hex, 0, hex.Length - 2);

          bytes[0] = (byte)RHz.Hs(pair);

          buffer.U(bytes);
        }

        bytes = new byte[buffer.T() + 1];
        bytes[0] = 0;
        for (int index = 1; index < bytes.Length; index++) {
          bytes[index] = buffer.fB(buffer.T() - index);
        }

        return new isV(bytes).ToString();
      }
      catch (System.Exception)
      {
        // Any failure, including malformed hex, becomes 508 and quotes the remaining hex text.
        throw new RBi(508, "Failed to convert hex string to decimal string (hex=" + hex + ").");
      }
    }

    /// <summary>
    /// Trims both serials and left-pads the shorter with zeros before comparing. Example: "0123"
    /// and "123" are compared as "0123" and "0123".
    /// </summary>
    private bool SerialsMatch(string first, string second)
    {
      first = first.Trim();
      second = second.Trim();

      while (first.Length < second.Length) {
        first = "0" + first;
      }

      while (second.Length < first.Length) {
        second = "0" + second;
      }

      return RHz.It(first, second);
    }

    /// <summary>
    /// Issuers match when they split into the same number of comma parts and every part of the
    /// first finds a part of the second with an equal value and a compatible name. Order does not
    /// matter, and values are compared with string Equals.
    /// </summary>
    private bool IssuersMatch(string first, string second)
    {
      string[] firstParts = RHz.w(first, ",", true, false);
      string[] secondParts = RHz.w(second, ",", true, false);

      if (firstParts.Length != secondParts.Length) {
        return false;
      }

      string[] firstNames = new string[firstParts.Length];
      string[] firstValues = new string[firstParts.Length];
      string[] secondNames = new string[secondParts.Length];
      string[] secondValues = new string[secondParts.Length];

      for (int index = 0; index < firstParts.Length; index++) {
        string[] pair = RHz.w(firstParts[index], "=", true, false);
        firstNames[index] = pair[0];
        firstValues[index] = pair[1];
      }

      for (int index = 0; index < secondParts.Length; index++) {
        string[] pair = RHz.w(secondParts[index], "=", true, false);
        secondNames[index] = pair[0];
        secondValues[index] = pair[1];
      }

      for (int outer = 0; outer < firstParts.Length; outer++) {
        bool matched = false;

        for (int inner = 0; inner < secondParts.Length; inner++) {
          if ((firstValues[outer].Equals(secondValues[inner])) && (AttributeNamesMatch(firstNames[outer], secondNames[inner])))
          {
            matched = true;
            break;
          }
        }

        if (!matched)
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Names match after upper-casing, or when they form one of the alias pairs E/EMAIL, S/ST or
    /// T/TITLE, in either order.
    /// </summary>
    private static bool AttributeNamesMatch(string first, string second)
    {
      first = first.ToUpper(CultureInfo.InvariantCulture);
      second = second.ToUpper(CultureInfo.InvariantCulture);

      if (first.Equals(second)) {
        return true;
      }

      if ((first.Equals("EMAIL")) && (second.Equals("E"))) {
        return true;
      }

      if ((first.Equals("E")) && (second.Equals("EMAIL"))) {
        return true;
      }

      if ((first.Equals("S")) && (second.Equals("ST"))) {
        return true;
      }

      if ((first.Equals("ST")) && (second.Equals("S"))) {
        return true;
      }

      if ((first.Equals("T")) && (second.Equals("TITLE"))) {
        return true;
      }

      if ((first.Equals("TITLE")) && (second.Equals("T"))) {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Writes, then calls AV and tG, and reports true. On any exception it tries to close the
    /// output and returns false instead of throwing.
    /// </summary>
    private bool TryWriteFile(string fileName, byte[] data)
    {
      RCB output = null;
      try
      {
        output = new RCB(fileName);
        output.PC(data);
        output.AV();
        output.tG();
        output = null;
        return true;
      }
      catch (System.Exception)
      {
        if (output != null) {
          try
          {
            output.tG();
            output = null;
          }
          catch (System.Exception) {}
        }
      }
      return false;
    }

    /// <summary>
    /// True when the current store settings load a certificate whose encoded form is non-empty. Any
    /// load failure gives false.
    /// </summary>
    public bool jt()
    {
      try
      {
        iTs cert = new iTs(storeType, store, storePassword, subject);
        return cert.xv().Length != 0;
      }
      catch (System.Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// Also true when no certificate loads but both the issuer and serial are present, as after
    /// parsing XML.
    /// </summary>
    public bool jx()
    {
      if (jt()) {
        return true;
      }

      return (issuerName.n() > 0) && (serialNumber.n() > 0);
    }

    /// <summary>
    /// Builds the copy field by field. The store bytes go through RHz.B. If anything throws, it
    /// falls back to base.Clone().
    /// </summary>
    public override object Clone()
    {
      try
      {
        iBT copy = new iBT();

        copy.issuerName.q(issuerName.f());
        copy.serialNumber.q(serialNumber.f());
        copy.contentId.q(contentId.f());
        copy.respondByDate.q(respondByDate.f());
        copy.responseUrl.q(responseUrl.f());
        copy.reasonForRejection.q(reasonForRejection.f());

        copy.certUsage = certUsage;
        copy.certStatus = certStatus;

        copy.storeType = storeType;
        copy.store = RHz.B(store);
        copy.storePassword = storePassword;
        copy.subject = subject;

        return copy;
      } catch (System.Exception) {}
      return base.Clone();
    }
  }
}
