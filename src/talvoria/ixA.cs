/*
 * Builds a DNS MX query for the domain after the last '@' in an address, sends it through the
 * transport inherited from iDz, and blocks until a reply, a timeout or an error ends the request.
 * X writes the packet and, when C is positive, stores the outgoing identifier in pendingRequestId
 * and waits on the lock object r. EW decodes the reply with ReadName, reports each MX record
 * through L and keeps the host with the lowest preference. L and FG clear pendingRequestId, which
 * ends the wait loop in X. V holds the identifier for the next query and advances after every
 * send, staying within 1 to 32767.
 */
namespace talvoria {
  using System;
  internal class ixA : iDz {
    /// <summary>
    /// Error code carried by the exception X throws when a query is already pending.
    /// </summary>
    public const int u = 530;
    private const int DnsPort = 53;
    /// <summary>
    /// Identifier of the query X is waiting on; zero means none is pending, and X, L and FG set,
    /// compare or reset it.
    /// </summary>
    private int pendingRequestId;
    private iPT callback;
    private string preferredMailServer = "";
    private string lastQuery = "";
    /// <summary>
    /// Identifier written into the next query header; starts at 1 and is kept within 1..32767 by X
    /// and I.
    /// </summary>
    protected internal int V = 1;
    private string errorText = "";

    /// <summary>
    /// 设置I_ixA_回调接口对象。
    /// </summary>
    public ixA(Object owner, Object context) : base(owner, context) {
      // The owner becomes the callback only if it implements iPT; otherwise callback stays null
      // and L and FG notify nobody.
      if (owner is iPT) {
        callback = (iPT) owner;
      }

      ResetState();
    }

    /// <summary>
    /// 重写_iDz_的初始化函数。
    /// </summary>
    public override void tH() {
      // 初始化所有变量
      ResetState();
    }

    /// <summary>
    /// 初始化所有对象变量。
    /// </summary>
    private void ResetState() {
      preferredMailServer = "";
      lastQuery = "";
      V = 1;
      pendingRequestId = 0;
      errorText = "";

      // 设置DNS端口。
      try {
        // Port 53 is the standard DNS port; an RBi raised while setting it is ignored, so
        // construction and tH still complete.
        K(DnsPort);
      }
      catch (RBi) {
      }
    }

    /// <summary>
    /// 根据域名地址向DNS查询域名的MX记录。
    /// </summary>
    public void X(string address) {
      byte[] addressBytes; // 地址的字节数据
      int labelStart; // 用于标记域名部分命令串的始终位置
      int labelLength; // 域名部分的长度
      int dotIndex; // 辅助查找'.'符号。
      byte[] query; // 查询命令串
      int pos; // 用于标记查询命令串的位置

      object lockObject = this.r; bool lockTaken = false;
      try {
        System.Threading.Monitor.Enter(lockObject, ref lockTaken);
        // A null or empty address cancels: state is cleared, Sx(false) is called with its RBi
        // swallowed, and no packet is sent. tk relies on this path.
        if (address == null || address.Length == 0) {
          preferredMailServer = "";
          errorText = "";
          pendingRequestId = 0;

          try {
            Sx(false);
          }
          catch (RBi) {
          }

          return;
        }

        // Only one query may be outstanding; a second call fails with code u instead of
        // overwriting the identifier being waited for.
        if (pendingRequestId != 0) {
          throw new RBi(u, "Busy performing current action.");
        }

        // The identifier is recorded before V is advanced below, so it equals the value written
        // into bytes 0 and 1. When C is zero or less nothing is recorded and the later wait loop
        // is skipped.
        if (C > 0) {
          pendingRequestId = V;
        }

      }
      finally { if (lockTaken) { System.Threading.Monitor.Exit(lockObject); } }

      preferredMailServer = "";
      errorText = "";
      lastQuery = address;
      addressBytes = RHz.Hf(address);

      // LastIndexOf returns -1 when there is no '@', so labelStart becomes 0 and the whole string
      // is taken as the domain.
      labelStart = (address.LastIndexOf('@') + 1);

      // DNS 查询命令定义
      //
      // 从Byte[0]开始，共12个字节，名称从Byte[12]开始
      // Byte[0,1] = 请求标识，随机设置，与响应报文的此字段一致
      // Byte[2,3] = 标志参数， 请求命令设置为01H 0000H
      // Byte[4,5] = 查询问题数量，应为1，因为只提交一个问题。
      // Byte[6,7] = 回答数量，为0
      // Byte[8,9] = 授权回答资源数量，为0
      // Byte[10,11]= 额外信息资源数量，为0
      // 接下来是问题部分来描述查询的问题。主要由 
      // QName(查询名，长度不定)、
      // QType(查询类型2个字节)
      // QClass(查询类，2个字节)构成。
      // QName 是按照域名顺序，各级域名按照 长度+域名 的方式排列的， 每级域名填充 一个字节声明长度，
      // 接下来是数据->
      query = new byte[13 + address.Length - labelStart + 5];
      pos = 0;
      query[pos++] = (byte) (V >> 8);
      query[pos++] = (byte) (V & 0xff);
      // This byte sets the recursion-desired flag, and byte 5 below gives a question count of one.
      query[pos++] = 1; //!< 0000000100000000
      query[pos++] = 0;
      query[pos++] = 0;
      query[pos++] = 1; //!< 0000000000000001
      query[pos++] = 0;
      query[pos++] = 0;
      query[pos++] = 0;
      query[pos++] = 0; //!< 0000000000000000
      query[pos++] = 0;
      query[pos++] = 0;

      // Each pass writes one label as a length byte followed by its bytes, then moves labelStart
      // past the dot. The pass that finds no dot takes the rest of the string and ends the loop.
      do {
        dotIndex = address.IndexOf('.', labelStart);

        if (dotIndex == -1) {
          labelLength = address.Length - labelStart;
        }
        else {
          labelLength = dotIndex - labelStart;
        }

        query[pos++] = (byte) labelLength;
        RBH.Y(addressBytes, labelStart, query, pos, labelLength);
        pos += labelLength;
        labelStart = dotIndex + 1;
      }
      while (dotIndex != -1);

      query[pos++] = (byte) 0;

      // QTYPE 15 asks for MX records and QCLASS 1 asks for the Internet class.
      query[pos++] = 0;
      query[pos++] = (byte) 15; //!< 0000000000001111
      query[pos++] = 0;
      query[pos++] = 1; //!< 0000000000000001

      // For example, V of 32767 becomes 32768 and masking gives 0. The check below turns that into
      // 1, so zero, which means no pending query, is never sent.
      V++;
      V &= 32767; // 只使用后15位

      if (V == 0) {
        V++;
      }

      try {
        long startTime = RBH.B();

        // The transport is activated on demand when NP reports it inactive.
        if (!this.NP()) {
          Sx(true);
        }

        h(query);

        lockObject = this.r; lockTaken = false;
        try { System.Threading.Monitor.Enter(lockObject, ref lockTaken); 
        // The loop ends when L clears pendingRequestId, when NP turns false, or when C times F has
        // passed since startTime, which throws code 201.
        while (this.NP() && pendingRequestId != 0) {
          // kk is given only what is left of the budget, so repeated wake-ups do not lengthen the
          // total wait.
          int remaining = (int) (startTime + C * F - RBH.B());

          if (remaining <= 0) {
            throw new RBi(201, "Timeout.");
          }

          this.kk(remaining);
        }
        }
        finally { if (lockTaken) { System.Threading.Monitor.Exit(lockObject); } }
      }
      finally {
        lockObject = this.r; lockTaken = false;
        try { System.Threading.Monitor.Enter(lockObject, ref lockTaken); 
        // The identifier is cleared on every exit, including timeout and send failure, so the next
        // X call is not rejected as busy.
        pendingRequestId = 0;
        }
        finally { if (lockTaken) { System.Threading.Monitor.Exit(lockObject); } }
      }
    }

    /// <summary>
    /// 取消I_ixA_的操作
    /// </summary>
    internal override void tk() {
      // 将请求设置为空查询。
      X((string) null);
    }

    /// <summary>
    /// 返回通讯端口编号。
    /// </summary>
    public int s() {
      return pY();
    }

    /// <summary>
    /// 设置通讯端口编号。
    /// </summary>
    /// <param name="port">通讯端口编号。</param>
    public void K(int port) {
      this.TU(port);
    }

    /// <summary>
    /// 获取DNS服务器的IP地址。
    /// </summary>
    public string e() {
      return pM();
    }

    /// <summary>
    /// 设置DNS服务器的IP地址。
    /// </summary>
    /// <param name="server">使用字符串IP地址。</param>
    public virtual void km(string server) {
      mh(server);
    }

    /// <summary>
    /// 获取最近的查询内容
    /// </summary>
    /// <returns>返回最近的查询内容</returns>
    public string T() {
      return lastQuery;
    }

    /// <summary>
    /// 判断当前是否没有进行中的查询。
    /// </summary>
    /// <returns>没有进行中的查询，返回<c>true</c>，否则返回<c>false</c>。</returns>
    public bool B() {
      return (pendingRequestId == 0);
    }

    /// <summary>
    /// 获取多个MX服务器中，首选的MX服务器名。
    /// </summary>
    public string a() {
      return preferredMailServer;
    }

    /// <summary>
    /// 获取查询请求标识 
    /// </summary>
    public int J() {
      lock (this.r) {
        return V;
      }
    }

    /// <summary>
    /// 设置查询请求标识。
    /// </summary>
    /// <param name="requestId">查询请求标识。</param>
    public void I(int requestId) {
      lock (this.r) {
        // Zero is excluded because pendingRequestId uses it for no pending query; the upper bound
        // matches the 15-bit mask that X applies.
        if (requestId < 1 || requestId > 32767) {
          throw new RBi(202, "RequestId out of range.");
        }

        V = requestId;
      }
    }

    /// <summary>
    /// 当查询失败时，返回的错误原因描述。
    /// </summary>
    public virtual string tZ() {
      return errorText;
    }

    #region interface 解析DNS响应报文

    /* DNS响应报文定义
      字段      字节      描述
      0         2         请求标识，与请求报文一致
      2         2         标志参数
      4         2         问题数量
      6         2         回答数量
      8         2         授权资源记录数量
      10        2         附加资源记录数量

      接在报文头之后是问题字段
      先是可变长度的QName字段，接着是2个字节的QTYPE（此处应为15，表示希望获得的记录类型为MX类型），然后是2个字节的QCLASS（1表示Internet请求）。
     */

    private int ReadName(byte[] packet, int offset, RCU name) {
      // Appends the name's labels, joined by dots, to name and returns the offset where reading
      // continues. Input that runs out of range returns packet.Length or the saved resume offset.
      if (offset >= packet.Length) {
        // 没有数据。
        return packet.Length;
      }

      int resumeOffset = 0; // 压缩名称之后的位置
      // More than packet.Length pointer jumps means the pointers loop, and decoding stops.
      int jumps = 0; // 已跟随的名称指针数量

      while (true) {
        if (offset >= packet.Length) {
          // 名称超出报文范围。
          return resumeOffset > 0 ? resumeOffset : packet.Length;
        }

        if (packet[offset] == 0) {
          break;
        }

        // A length byte with either of the top two bits set is read as a two-byte pointer to an
        // earlier offset in the packet.
        if ((packet[offset] & 0xc0) > 0) {
          // 按照（前2位,14位）的格式排列， 如果前 2 bit为 "11"，则表示真正的字符串位置相对于报文起始位置的偏移量在后 14 bit 中，
          // 因此这种情况下后面只跟两个字节进行表示。
          // 名称指针
          if (offset + 1 >= packet.Length || ++jumps > packet.Length) {
            // 指针不完整或指针形成循环。
            return resumeOffset > 0 ? resumeOffset : packet.Length;
          }

          // Only the first pointer fixes where reading resumes, because the name ends in the
          // packet at that pointer however many jumps follow.
          if (resumeOffset == 0) {
            // 保存压缩名称之后的位置
            resumeOffset = offset + 2; // 压缩指针位置在偏移量之后。
          }

          // 设置偏移位置
          offset = RHz.L(packet, offset, 2) & 16383;
        }
        else {
          if (offset + 1 + packet[offset] > packet.Length) {
            // 标签长度超出报文范围。
            return resumeOffset > 0 ? resumeOffset : packet.Length;
          }

          if (name.U > 0) {
            name.bO('.');
          }

          name.bO(RHz.NL(packet, offset + 1, packet[offset]));
          offset += packet[offset] + 1;
        }
      } // end while

      // A name that used a pointer resumes after its first pointer; an inline name resumes after
      // its terminating zero byte.
      if (resumeOffset > 0) {
        // 返回压缩名称位置
        return resumeOffset;
      }
      else {
        // 返回普通的字段位置，包含结尾的0。
        return offset + 1;
      }
    }

    /// <summary>
    /// 从查询响应报文中提取查询结果。
    /// </summary>
    public override void EW(byte[] packet, string address, int port) {
      RCU queryName = new RCU();

      // A packet shorter than the header is ignored without clearing pendingRequestId, so X keeps
      // waiting.
      if (packet.Length < 12) {
        // 不是完整的查询响应。
        return;
      }

      // 获取应答ID
      int responseId = RHz.L(packet, 0, 2);

      // 获取响应的错误编码。 
      int responseCode = (packet[3] & 15);
      int pos = 12;
      bool flag = false;

      // The low four bits of byte 3 are the response code. Codes 1 to 5 map to fixed texts, any
      // other nonzero code gives "Unknown Error", and only 0 parses records.
      switch (responseCode) {
        case 1:
          errorText = "Format error";
          break;
        case 2:
          errorText = "Server failure";
          break;
        case 3:
          errorText = "Name error";
          break;
        case 4:
          errorText = "Not implemented";
          break;
        case 5:
          errorText = "Refused";
          break;
        default:
          errorText = "Unknown Error";
          break;
        case 0:
          // 获得报文的相应参数。
          int questionCount = RHz.L(packet, 4, 2); // 查询资源
          int answerCount = RHz.L(packet, 6, 2);

          // With no answers, the callback gets code 100 and an empty server. queryName is still
          // empty here because no name has been read yet.
          if (answerCount == 0) {
            errorText = "No mail servers were found.";
            L(responseId, queryName.p(), "", 0, 0, 100, errorText, flag);
            return;
          }

          // 跳过所有请求。
          for (int i = 0; i < questionCount; i++) {
            // 跳过查询名，以及其后4个字节的查询类型和查询类。
            pos = ReadName(packet, pos, queryName) + 4;
          }

          // A lower preference wins and ties keep the earlier record. A record with preference
          // 65535 never replaces the starting value.
          string bestServer = "";
          int bestPreference = 65535; // 优先级权重值，值最低则优先级最高。

          for (int j = 0; j < answerCount; j++) {
            RCU name = new RCU();
            pos = ReadName(packet, pos, name);

            // Type, class, TTL and data length need 10 bytes; a truncated record stops the scan,
            // but the results found so far are kept.
            if (pos + 10 > packet.Length) {
              // 记录不完整。
              break;
            }

            int recordType = RHz.L(packet, pos, 2);
            pos += 2;

            int recordClass = RHz.L(packet, pos, 2);
            pos += 2;

            int ttl = RHz.L(packet, pos, 4);
            pos += 4;

            int dataLength = RHz.L(packet, pos, 2);
            pos += 2;

            // Only MX records of the Internet class count; other records are skipped by their data
            // length below.
            if (recordType == 15 && recordClass == 1 && pos + 2 <= packet.Length) {
              int preference = RHz.L(packet, pos, 2);

              // 查询名称
              name = new RCU();
              // The exchange host follows the two-byte preference. Its end offset is unused
              // because pos advances by dataLength.
              ReadName(packet, pos + 2, name);

              // 取优先级最高的邮件服务器。
              if (preference < bestPreference) {
                bestPreference = preference;
                bestServer = name.p();
              }

              // Each MX record is reported on its own. These calls run before preferredMailServer
              // is assigned below.
              L(responseId, queryName.p(), name.p(), preference, ttl, responseCode, "OK", flag);
            }

            pos += dataLength;
          } // end for

          // 成功返回邮件服务器
          preferredMailServer = bestServer;
          errorText = "OK";
          return;
      } // end switch responseCode

      // 没有找到配置。
      ReadName(packet, pos, queryName);
      // For error codes, the question name is read from offset 12 so the callback can learn which
      // name failed.
      L(responseId, queryName.p(), "", 0, 0, responseCode, errorText, flag);
    }

    public virtual int tj() {
      return 0;
    }

    /// <summary>
    /// 查询得到结果时，结束当前查询并通知回调接口。
    /// </summary>
    public virtual void L(int requestId, string queryName, string mailServer, int preference, int ttl, int code, string message, bool flag) {
      // A reply with another identifier still reaches the callback but does not end the pending
      // query. RBR.s(r) follows the clearing so the wait loop in X can see the change.
      if (requestId == pendingRequestId) {
        pendingRequestId = 0;
        RBR.s(r);
      }

      if (callback != null) {
        callback.v(requestId, queryName, mailServer, preference, ttl, code, message, flag);
      }
    }

    /// <summary>
    /// 查询出错时，结束当前查询并通知回调接口。
    /// </summary>
    public override void FG(int code, string message) {
      // Unlike L, the pending query is cleared here without comparing identifiers.
      pendingRequestId = 0;

      if (callback != null) {
        callback.I(code, message);
      }
    }

    #endregion interface
  } // end of ixA
}
