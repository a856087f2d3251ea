/*
 * Exposes an AmqpConnection through flat get and set methods, and passes its callbacks on to an
 * optional ICursorWriter. Every accessor goes through the single connection field. Some call the
 * connection directly; others first reach a sub-object and act on that: the FirewallSettings from
 * GetProxySettings, AmqpMessage entries from GetDataStream or GetPendingOutgoingMessages, the
 * single messages from GetRecordFile and UpdateDelayClock, the LinkSendState and ChannelState
 * lists, and three certificate slots. Setters, actions and code-to-name conversions catch
 * PgpException and rethrow it as CryptoException, while most getters let exceptions through
 * unchanged. Integer codes are turned into upper-case names and back by switch tables, and name
 * input is matched without regard to case. Dispose releases the connection and nulls the field, so
 * it has to come last.
 */
using System;

namespace Ixvazo
{
  /// <summary>
  /// Component that wraps the AMQP connection functionality.
  /// </summary>
  internal class ClientSession
    : IPacketSender
    , IBaseWriter2, IDisposable
  {

    /// <summary>
    /// SASL codes. GetSaslMechanism maps 0, 1 and 2 to "NONE", "SASLANONYMOUS" and "SASLPLAIN", and
    /// SetSaslMechanism maps those names back. Both switches use the literals rather than these
    /// constants, so editing a constant here changes neither conversion.
    /// </summary>
    public const int SaslNone = 0;
    public const int SaslAnonymous = 1;
    public const int SaslPlain = 2;

    /// <summary>
    /// Receive mode codes. GetFetchModeName and SetFetchModeName translate 0 to "AUTOMATIC" and 1
    /// to "FETCH", using literals that match these two values.
    /// </summary>
    public const int AutomaticMode = 0;
    public const int FetchModeValue = 1;

    /// <summary>
    /// The one connection behind every accessor. It is created in the constructor and set to null
    /// by Dispose. After that, any method that dereferences it throws NullReferenceException, and
    /// none of the catch blocks handle that.
    /// </summary>
    private AmqpConnection   connection   = null;
    /// <summary>
    /// Event target for the Notify and Forward methods. It may be null, in which case those methods
    /// return without doing anything.
    /// </summary>
    private ICursorWriter listener = null;

    /// <summary>
    /// Chains to the one-argument constructor with a null writer, so no events are forwarded until
    /// SetListener supplies one.
    /// </summary>
    public ClientSession()
      : this(null)
    {

    }

    /// <summary>
    /// Chains with a null lock object. The three-argument constructor then passes the session
    /// itself to the connection as its second argument.
    /// </summary>
    public ClientSession(
      ICursorWriter writer)
      : this(
        writer,
        null)
    {

    }

    /// <summary>
    /// Stores the writer, builds the connection and applies three starting values. The lock object,
    /// when given, is handed to the AmqpConnection constructor in place of this instance.
    /// </summary>
    public ClientSession(
      ICursorWriter writer,
      Object       syncLock)
    {
      // Assigned outside the try block, so the writer is kept even when building or configuring
      // the connection raises PgpException.
      listener = writer;

      // A PgpException from the AmqpConnection constructor or from any of the three setter calls
      // is caught and not rethrown, so construction completes. If the AmqpConnection constructor
      // itself threw, connection is still null afterwards. If a later setter threw, the steps
      // after it are not applied.
      try
      {
        // This instance fills the first argument, and also the second whenever syncLock is null.
        // The conditional expression picks syncLock when one was supplied.
        connection = new AmqpConnection(
          this,
          syncLock == null
            ? this
            : syncLock
          );

        // Starting values: local port 0, remote host set to the empty string, and timeout 60.
        // GetTimeoutMs, GetDefaultDatabase and GetReceiveTimeout later read them back, since those
        // call GetLocalPort, GetRemoteHost and GetTimeoutSeconds.
        connection.SetLocalPort(0);
        connection.SetRemoteHost("");
        connection.SetTimeoutSeconds(60);
      }
      catch (PgpException)
      {
      }
    }

    /// <summary>
    /// The null check makes a second call a no-op: the first call disposes the connection and
    /// clears the field, so later calls find null.
    /// </summary>
    public void Dispose()
    {
      if (connection != null)
      {
        connection.Dispose();
        connection = null;
      }
    }

    /// <summary>
    /// Replaces the event target. Each Notify and Forward method reads the field when it runs, so
    /// the new writer gets the next event. Passing null stops forwarding.
    /// </summary>
    public void SetListener(
      ICursorWriter writer)
    {
      listener = writer;
    }


    /// <summary>
    /// Returns the raw code from CleanSession, which GetSaslMechanism turns into a name. There is
    /// no try block, so an exception from the connection reaches the caller as it was thrown.
    /// </summary>
    public int GetSaslMechanismCode()
    {
      return connection.CleanSession();
    }

    /// <summary>
    /// Reads the code once and maps it through the switch. For example, code 1 returns
    /// "SASLANONYMOUS". Code 7 matches no case, so it reaches the throw below and leaves as a
    /// CryptoException built from the message "The Enum value '7' is invalid.".
    /// </summary>
    public string GetSaslMechanism()
    {
      try
      {
        int code = GetSaslMechanismCode();
        switch (code)
        {
          case 0:
            return "NONE";
          case 1:
            return "SASLANONYMOUS";
          case 2:
            return "SASLPLAIN";
          default:
            break;
        }
        // This throw sits inside the try, so the catch below handles it too. An unknown code
        // therefore reaches the caller as CryptoException, the same type the setters raise.
        throw new PgpException("The Enum value '" + code + "' is invalid.");
      }
      catch (PgpException ex)
      {
        // The caught PgpException is handed to the CryptoException constructor, so callers see one
        // exception type for every failure this class wraps.
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Passes the value to SetAuthScheme without a range check here. A code outside 0 to 2 is
    /// accepted or refused only by the connection, and if the connection later reports such a code,
    /// GetSaslMechanism throws when reading it.
    /// </summary>
    public void SetSaslMechanismCode(
      int value)
    {
      try
      {
        connection.SetAuthScheme(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Name form of SetSaslMechanismCode. Matching is on the upper-cased input, so "saslPlain"
    /// becomes "SASLPLAIN" and selects code 2.
    /// </summary>
    public void SetSaslMechanism(
      string value)
    {
      try
      {
        // The null check comes before ToUpper because calling ToUpper on null raises
        // NullReferenceException, which the PgpException handler would not catch.
        if (value == null)
        {
          throw new PgpException("The Enum string value can't be null.");
        }
        switch (value.ToUpper())
        {
          case "NONE":
            // SetSaslMechanismCode already wraps its own PgpException. What arrives here is a
            // CryptoException, and this method's catch, which handles only PgpException, lets it
            // pass.
            SetSaslMechanismCode(0);
            break;
          case "SASLANONYMOUS":
            SetSaslMechanismCode(1);
            break;
          case "SASLPLAIN":
            SetSaslMechanismCode(2);
            break;
          default:
            // An unrecognised name such as "KERBEROS" is thrown inside the try and rethrown as
            // CryptoException. The original input, not its upper-cased form, appears in the
            // message.
            throw new PgpException("The Enum string value '" + value + "' is invalid.");
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Returns IsConnected on the connection. IsConnected in this class reads a different method,
    /// IsSecurelyConnected.
    /// </summary>
    public bool IsSaslEnabled()
    {
      return connection.IsConnected();
    }

    /// <summary>
    /// Passes the flag to ConnectInternal. Only a PgpException raised there is converted.
    /// </summary>
    public void SetSaslEnabled(
      bool value)
    {
      try
      {
        connection.ConnectInternal(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Returns GetConfiguration from the connection unchanged. No try block, so errors are not
    /// wrapped.
    /// </summary>
    public string GetSaslUserName()
    {
      return connection.GetConfiguration();
    }

    /// <summary>
    /// Passes the string to SetEncoding on the connection. This code applies no null or empty
    /// check.
    /// </summary>
    public void SetSaslUserName(
      string value)
    {
      try
      {
        connection.SetEncoding(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Reads GetFetchTimeout. This value is kept apart from GetReceiveTimeout, which reads
    /// GetTimeoutSeconds and starts at the 60 set by the constructor.
    /// </summary>
    public int GetSaslTimeout()
    {
      return connection.GetFetchTimeout();
    }

    /// <summary>
    /// Writes through SetFetchTimeout. No range check is made here, so zero or negative values go
    /// straight to the connection.
    /// </summary>
    public void SetSaslTimeout(
      int value)
    {
      try
      {
        connection.SetFetchTimeout(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Passes null to SetProxySettings. Every proxy accessor below calls a method straight on the
    /// GetProxySettings() result, so those calls depend on what the connection returns after this.
    /// </summary>
    public void ClearCredentials()
    {
      try
      {
        connection.SetProxySettings(null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Installs a newly constructed FirewallSettings in place of the current one, giving the proxy
    /// accessors an object to work on.
    /// </summary>
    public void SetDefaultCredentials()
    {
      try
      {
        connection.SetProxySettings(new FirewallSettings());
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Each proxy accessor fetches the settings object again through GetProxySettings and calls one
    /// method on it. Here that method is IsAutoDetect.
    /// </summary>
    public bool IsProxyEnabled()
    {
      return connection.GetProxySettings().IsAutoDetect();
    }

    /// <summary>
    /// Writes the flag through SetAutoDetect on the settings object. Only PgpException is
    /// converted; a null settings object gives NullReferenceException.
    /// </summary>
    public void SetProxyEnabled(
      bool value)
    {
      try
      {
        connection.GetProxySettings().SetAutoDetect(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Raw firewall type code. GetProxyType maps it to a name.
    /// </summary>
    public int GetProxyTypeCode()
    {
      return connection.GetProxySettings().GetFirewallType();
    }

    /// <summary>
    /// The table is not contiguous: 0 to 3 are "NONE", "TUNNEL", "SOCKS4" and "SOCKS5", then 10 is
    /// "SOCKS4A". So code 10 returns "SOCKS4A", while codes 4 to 9 fall through to the
    /// invalid-value CryptoException.
    /// </summary>
    public string GetProxyType()
    {
      try
      {
        int code = GetProxyTypeCode();
        switch (code)
        {
          case 0:
            return "NONE";
          case 1:
            return "TUNNEL";
          case 2:
            return "SOCKS4";
          case 3:
            return "SOCKS5";
          case 10:
            return "SOCKS4A";
          default:
            break;
        }
        throw new PgpException("The Enum value '" + code + "' is invalid.");
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Stores the code through SetFirewallType with no check against the names table. For example,
    /// writing 5 succeeds here unless the settings object refuses it, but GetProxyType would then
    /// throw.
    /// </summary>
    public void SetProxyTypeCode(
      int value)
    {
      try
      {
        connection.GetProxySettings().SetFirewallType(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Case-insensitive inverse of GetProxyType. For example, "socks4a" is upper-cased to "SOCKS4A"
    /// and stored as 10. Null and unknown names are both raised as PgpException and converted to
    /// CryptoException.
    /// </summary>
    public void SetProxyType(
      string value)
    {
      try
      {
        if (value == null)
        {
          throw new PgpException("The Enum string value can't be null.");
        }
        switch (value.ToUpper())
        {
          case "NONE":
            SetProxyTypeCode(0);
            break;
          case "TUNNEL":
            SetProxyTypeCode(1);
            break;
          case "SOCKS4":
            SetProxyTypeCode(2);
            break;
          case "SOCKS5":
            SetProxyTypeCode(3);
            break;
          case "SOCKS4A":
            SetProxyTypeCode(10);
            break;
          default:
            throw new PgpException("The Enum string value '" + value + "' is invalid.");
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Reads the host from the settings object fetched through GetProxySettings. As with the other
    /// proxy getters, failures are not wrapped.
    /// </summary>
    public string GetProxyHost()
    {
      return connection.GetProxySettings().GetHost();
    }

    /// <summary>
    /// Writes the host through SetHost on the current settings object. After SetDefaultCredentials
    /// installs a new object, values written before it are no longer the ones read through
    /// GetProxySettings.
    /// </summary>
    public void SetProxyHost(
      string value)
    {
      try
      {
        connection.GetProxySettings().SetHost(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetProxyUser()
    {
      return connection.GetProxySettings().GetPassword();
    }

    public void SetProxyUser(
      string value)
    {
      try
      {
        connection.GetProxySettings().SetPassword(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Port as stored on the settings object, returned without conversion.
    /// </summary>
    public int GetProxyPort()
    {
      return connection.GetProxySettings().GetPort();
    }

    /// <summary>
    /// Passes the port through SetPort. No range check happens in this method.
    /// </summary>
    public void SetProxyPort(
      int value)
    {
      try
      {
        connection.GetProxySettings().SetPort(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetProxyPassword()
    {
      return connection.GetProxySettings().GetUser();
    }

    public void SetProxyPassword(
      string value)
    {
      try
      {
        connection.GetProxySettings().SetUser(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Reads GetDelay through a cast of the connection to ExpectSession, while SetProtocolVersion
    /// calls SetDelay on the connection without a cast.
    /// </summary>
    public int GetProtocolVersion()
    {
      return ((ExpectSession)connection).GetDelay();
    }

    /// <summary>
    /// Passes the value to SetDelay. Only a PgpException raised there is converted to
    /// CryptoException.
    /// </summary>
    public void SetProtocolVersion(
      int value)
    {
      try
      {
        connection.SetDelay(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Count of the list from GetDataStream. Valid column indexes run from 0 to Count minus one:
    /// with a count of 3, indexes 0, 1 and 2 work and 3 makes the list indexer throw.
    /// </summary>
    public int GetColumnCount()
    {
      return connection.GetDataStream().Count;
    }

    /// <summary>
    /// Every column accessor fetches the GetDataStream list again, indexes it and casts the entry
    /// to AmqpMessage. A bad index or an entry of another type throws from the indexer or the cast,
    /// and getters wrap nothing.
    /// </summary>
    public long GetColumnId(
      int index)
    {
      return ((AmqpMessage)connection.GetDataStream()[index]).GetMessageIdNumber();
    }

    /// <summary>
    /// Column setters wrap only PgpException. An out-of-range index or a failed cast still reaches
    /// the caller in its original form, because those exceptions are not PgpException.
    /// </summary>
    public void SetColumnId(
      int    index,
      long value)
    {
      try
      {
        ((AmqpMessage)connection.GetDataStream()[index]).SetMessageId(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Reads GetCorrelationIdString from the indexed message and returns the string unchanged.
    /// </summary>
    public string GetColumnName(
      int index)
    {
      return ((AmqpMessage)connection.GetDataStream()[index]).GetCorrelationIdString();
    }

    public void SetColumnName(
      int    index,
      string value)
    {
      try
      {
        ((AmqpMessage)connection.GetDataStream()[index]).SetContentType(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Reads GetContentType from the message at the given index. Each call looks the entry up
    /// again.
    /// </summary>
    public string GetColumnLabel(
      int index)
    {
      return ((AmqpMessage)connection.GetDataStream()[index]).GetContentType();
    }

    public void SetColumnLabel(
      int    index,
      string value)
    {
      try
      {
        ((AmqpMessage)connection.GetDataStream()[index]).SetContentEncoding(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Reads GetContentEncoding from the indexed message. No null check is made on the entry.
    /// </summary>
    public string GetColumnDescription(
      int index)
    {
      return ((AmqpMessage)connection.GetDataStream()[index]).GetContentEncoding();
    }

    public void SetColumnDescription(
      int    index,
      string value)
    {
      try
      {
        ((AmqpMessage)connection.GetDataStream()[index]).SetUserId(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Long value from GetAbsoluteExpiry on the indexed message, returned without unit conversion.
    /// </summary>
    public long GetColumnOffset(
      int index)
    {
      return ((AmqpMessage)connection.GetDataStream()[index]).GetAbsoluteExpiry();
    }

    /// <summary>
    /// Passes the long to SetAbsoluteExpiry on the indexed message. Only PgpException from that
    /// call is converted.
    /// </summary>
    public void SetColumnOffset(
      int    index,
      long value)
    {
      try
      {
        ((AmqpMessage)connection.GetDataStream()[index]).SetAbsoluteExpiry(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Long value from GetHeaderTtl on the indexed message.
    /// </summary>
    public long GetColumnLength(
      int index)
    {
      return ((AmqpMessage)connection.GetDataStream()[index]).GetHeaderTtl();
    }

    /// <summary>
    /// Writes through SetHeaderTtl on the indexed message. No range check is made here, so negative
    /// values reach the message.
    /// </summary>
    public void SetColumnLength(
      int    index,
      long value)
    {
      try
      {
        ((AmqpMessage)connection.GetDataStream()[index]).SetHeaderTtl(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Boolean read from IsDurable on the indexed message.
    /// </summary>
    public bool IsColumnEnabled(
      int index)
    {
      return ((AmqpMessage)connection.GetDataStream()[index]).IsDurable();
    }

    /// <summary>
    /// Writes the flag through SetDurable on the entry at index.
    /// </summary>
    public void SetColumnEnabled(
      int index,
      bool    value)
    {
      try
      {
        ((AmqpMessage)connection.GetDataStream()[index]).SetDurable(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Boolean read from IsFirstAcquirer on the indexed message.
    /// </summary>
    public bool IsColumnVisible(
      int index)
    {
      return ((AmqpMessage)connection.GetDataStream()[index]).IsFirstAcquirer();
    }

    /// <summary>
    /// Writes the flag through SetFirstAcquirer on the indexed message.
    /// </summary>
    public void SetColumnVisible(
      int index,
      bool    value)
    {
      try
      {
        ((AmqpMessage)connection.GetDataStream()[index]).SetFirstAcquirer(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetColumnCategory(
      int index)
    {
      return ((AmqpMessage)connection.GetDataStream()[index]).GetUserId();
    }

    public void SetColumnCategory(
      int    index,
      string value)
    {
      try
      {
        ((AmqpMessage)connection.GetDataStream()[index]).SetSubject(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Long read from GetDeliveryCount on the indexed message.
    /// </summary>
    public long GetColumnTimestamp(
      int index)
    {
      return ((AmqpMessage)connection.GetDataStream()[index]).GetDeliveryCount();
    }

    public void SetColumnTimestamp(
      int    index,
      long value)
    {
      try
      {
        ((AmqpMessage)connection.GetDataStream()[index]).SetCreationTime(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Read-only: this class has no matching column setter. The value is GetRawContent from the
    /// indexed message.
    /// </summary>
    public string GetColumnOwner(
      int index)
    {
      return ((AmqpMessage)connection.GetDataStream()[index]).GetRawContent();
    }

    public string GetColumnSource(
      int index)
    {
      return ((AmqpMessage)connection.GetDataStream()[index]).GetTo();
    }

    public void SetColumnSource(
      int    index,
      string value)
    {
      try
      {
        ((AmqpMessage)connection.GetDataStream()[index]).SetReplyTo(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Int read from GetHeaderPriority on the indexed message.
    /// </summary>
    public int GetColumnPriority(
      int index)
    {
      return ((AmqpMessage)connection.GetDataStream()[index]).GetHeaderPriority();
    }

    /// <summary>
    /// Passes the value to SetPriority on the indexed message. No range check is made in this
    /// method.
    /// </summary>
    public void SetColumnPriority(
      int index,
      int    value)
    {
      try
      {
        ((AmqpMessage)connection.GetDataStream()[index]).SetPriority(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetColumnTitle(
      int index)
    {
      return ((AmqpMessage)connection.GetDataStream()[index]).GetSubject();
    }

    public void SetColumnTitle(
      int    index,
      string value)
    {
      try
      {
        ((AmqpMessage)connection.GetDataStream()[index]).SetCorrelationId(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetColumnNote(
      int index)
    {
      return ((AmqpMessage)connection.GetDataStream()[index]).GetReplyTo();
    }

    public void SetColumnNote(
      int    index,
      string value)
    {
      try
      {
        ((AmqpMessage)connection.GetDataStream()[index]).SetReplyToGroupId(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Boolean read from IsEditable on the indexed message.
    /// </summary>
    public bool IsColumnLocked(
      int index)
    {
      return ((AmqpMessage)connection.GetDataStream()[index]).IsEditable();
    }

    /// <summary>
    /// Writes the flag through SetEditable on the indexed message.
    /// </summary>
    public void SetColumnLocked(
      int index,
      bool    value)
    {
      try
      {
        ((AmqpMessage)connection.GetDataStream()[index]).SetEditable(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetColumnColor(
      int index)
    {
      return ((AmqpMessage)connection.GetDataStream()[index]).GetCorrelationId();
    }

    public void SetColumnColor(
      int    index,
      string value)
    {
      try
      {
        ((AmqpMessage)connection.GetDataStream()[index]).SetTo(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Reads GetGroupId from the indexed message.
    /// </summary>
    public string GetColumnIcon(
      int index)
    {
      return ((AmqpMessage)connection.GetDataStream()[index]).GetGroupId();
    }

    /// <summary>
    /// Writes through SetGroupId on the indexed message.
    /// </summary>
    public void SetColumnIcon(
      int    index,
      string value)
    {
      try
      {
        ((AmqpMessage)connection.GetDataStream()[index]).SetGroupId(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Long read from GetHeaderTimestamp on the indexed message.
    /// </summary>
    public long GetColumnSize(
      int index)
    {
      return ((AmqpMessage)connection.GetDataStream()[index]).GetHeaderTimestamp();
    }

    public void SetColumnSize(
      int    index,
      long value)
    {
      try
      {
        ((AmqpMessage)connection.GetDataStream()[index]).SetDeliveryCount(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetColumnTag(
      int index)
    {
      return ((AmqpMessage)connection.GetDataStream()[index]).GetReplyToGroupId();
    }

    public void SetColumnTag(
      int    index,
      string value)
    {
      try
      {
        ((AmqpMessage)connection.GetDataStream()[index]).SetApplicationPropertiesText(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Reads GetBodyValueText from the indexed message.
    /// </summary>
    public string GetColumnKeyword(
      int index)
    {
      return ((AmqpMessage)connection.GetDataStream()[index]).GetBodyValueText();
    }

    /// <summary>
    /// Writes the text through SetBodyValueText on the indexed message.
    /// </summary>
    public void SetColumnKeyword(
      int    index,
      string value)
    {
      try
      {
        ((AmqpMessage)connection.GetDataStream()[index]).SetBodyValueText(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Raw body type code from GetBodyType. Columns have no name conversion; the 0 to 19 table
    /// exists only in GetHeaderTypeName and GetTrailerTypeName, which read the same AmqpMessage
    /// method on other messages.
    /// </summary>
    public int GetColumnType(
      int index)
    {
      return ((AmqpMessage)connection.GetDataStream()[index]).GetBodyType();
    }

    /// <summary>
    /// Stores the code through SetBodyType without checking it against any table in this class.
    /// </summary>
    public void SetColumnType(
      int index,
      int    value)
    {
      try
      {
        ((AmqpMessage)connection.GetDataStream()[index]).SetBodyType(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Count of the list from IsPlatformSecurityEnabled. The attribute getters below index that
    /// list and cast each entry to LinkSendState. No attribute setters exist here, so this group is
    /// read-only.
    /// </summary>
    public int GetAttributeCount()
    {
      return connection.IsPlatformSecurityEnabled().Count;
    }

    /// <summary>
    /// Fetches the list again, indexes it and casts to LinkSendState. An index of Count or more, or
    /// an entry of another type, throws unwrapped.
    /// </summary>
    public long GetAttributeId(
      int index)
    {
      return ((LinkSendState)connection.IsPlatformSecurityEnabled()[index]).GetFirstDeliveryId();
    }

    /// <summary>
    /// String read from GetSessionName on the indexed LinkSendState.
    /// </summary>
    public string GetAttributeTitle(
      int index)
    {
      return ((LinkSendState)connection.IsPlatformSecurityEnabled()[index]).GetSessionName();
    }

    public long GetAttributeOffset(
      int index)
    {
      // Long read from GetRemainingCredit on the indexed entry.
      return ((LinkSendState)connection.IsPlatformSecurityEnabled()[index]).GetRemainingCredit();
    }

    public long GetAttributeOrdinal(
      int index)
    {
      // Long read from GetDeliveryCount on the indexed entry.
      return ((LinkSendState)connection.IsPlatformSecurityEnabled()[index]).GetDeliveryCount();
    }

    public string GetAttributeNote(
      int index)
    {
      // Reads GetLinkName from the entry at index.
      return ((LinkSendState)connection.IsPlatformSecurityEnabled()[index]).GetLinkName();
    }

    public bool IsAttributePinned(
      int index)
    {
      // Boolean read from IsReadyToSend on the indexed entry.
      return ((LinkSendState)connection.IsPlatformSecurityEnabled()[index]).IsReadyToSend();
    }

    public int GetAttributeWeight(
      int index)
    {
      // Int read from GetSessionState on the indexed entry; no name conversion is done for it.
      return ((LinkSendState)connection.IsPlatformSecurityEnabled()[index]).GetSessionState();
    }

    public int GetAttributeVersion(
      int index)
    {
      // Int read from GetCloseState on the indexed entry, returned raw.
      return ((LinkSendState)connection.IsPlatformSecurityEnabled()[index]).GetCloseState();
    }

    /// <summary>
    /// Reads GetLocalHost from the connection.
    /// </summary>
    public string GetHostName()
    {
      return connection.GetLocalHost();
    }

    /// <summary>
    /// Passes the value to SetLocalHost. Only PgpException is converted.
    /// </summary>
    public void SetHostName(
      string value)
    {
      try
      {
        connection.SetLocalHost(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Returns GetLocalPort, which the constructor set to 0, so this reads 0 until SetTimeoutMs or
    /// the connection changes it.
    /// </summary>
    public int GetTimeoutMs()
    {
      return connection.GetLocalPort();
    }

    /// <summary>
    /// Writes through SetLocalPort, the same connection method the constructor calls with 0.
    /// </summary>
    public void SetTimeoutMs(
      int value)
    {
      try
      {
        connection.SetLocalPort(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The cast gives the null literal the type AmqpMessage, which decides which SetOutgoingMessage
    /// overload the compiler binds to when more than one takes a reference argument.
    /// </summary>
    public void ClearHeader()
    {
      try
      {
        connection.SetOutgoingMessage((AmqpMessage)null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Hands a newly constructed AmqpMessage to SetOutgoingMessage in place of whatever was there.
    /// </summary>
    public void SetDefaultHeader()
    {
      try
      {
        connection.SetOutgoingMessage(new AmqpMessage());
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Every header accessor calls GetRecordFile() and invokes one method straight on the result,
    /// with no null check. Getters pass exceptions through unchanged, while setters convert
    /// PgpException.
    /// </summary>
    public long GetHeaderId()
    {
      return connection.GetRecordFile().GetMessageIdNumber();
    }

    public void SetHeaderId(
      long value)
    {
      try
      {
        connection.GetRecordFile().SetMessageId(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetHeaderName()
    {
      return connection.GetRecordFile().GetCorrelationIdString();
    }

    public void SetHeaderName(
      string value)
    {
      try
      {
        connection.GetRecordFile().SetContentType(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetHeaderLabel()
    {
      return connection.GetRecordFile().GetContentType();
    }

    public void SetHeaderLabel(
      string value)
    {
      try
      {
        connection.GetRecordFile().SetContentEncoding(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetHeaderDescription()
    {
      return connection.GetRecordFile().GetContentEncoding();
    }

    public void SetHeaderDescription(
      string value)
    {
      try
      {
        connection.GetRecordFile().SetUserId(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Long from GetAbsoluteExpiry on the GetRecordFile message.
    /// </summary>
    public long GetHeaderOffset()
    {
      return connection.GetRecordFile().GetAbsoluteExpiry();
    }

    public void SetHeaderOffset(
      long value)
    {
      try
      {
        connection.GetRecordFile().SetAbsoluteExpiry(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Long from GetHeaderTtl on the GetRecordFile message.
    /// </summary>
    public long GetHeaderLength()
    {
      return connection.GetRecordFile().GetHeaderTtl();
    }

    public void SetHeaderLength(
      long value)
    {
      try
      {
        connection.GetRecordFile().SetHeaderTtl(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Boolean from IsDurable on the GetRecordFile message.
    /// </summary>
    public bool IsHeaderEnabled()
    {
      return connection.GetRecordFile().IsDurable();
    }

    public void SetHeaderEnabled(
      bool value)
    {
      try
      {
        connection.GetRecordFile().SetDurable(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public bool IsHeaderVisible()
    {
      return connection.GetRecordFile().IsFirstAcquirer();
    }

    public void SetHeaderVisible(
      bool value)
    {
      try
      {
        connection.GetRecordFile().SetFirstAcquirer(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetHeaderCategory()
    {
      return connection.GetRecordFile().GetUserId();
    }

    public void SetHeaderCategory(
      string value)
    {
      try
      {
        connection.GetRecordFile().SetSubject(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public long GetHeaderTimestamp()
    {
      return connection.GetRecordFile().GetDeliveryCount();
    }

    public void SetHeaderTimestamp(
      long value)
    {
      try
      {
        connection.GetRecordFile().SetCreationTime(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Read-only here: GetRawContent on the GetRecordFile message, with no matching setter in this
    /// class.
    /// </summary>
    public string GetHeaderOwner()
    {
      return connection.GetRecordFile().GetRawContent();
    }

    public string GetHeaderSource()
    {
      return connection.GetRecordFile().GetTo();
    }

    public void SetHeaderSource(
      string value)
    {
      try
      {
        connection.GetRecordFile().SetReplyTo(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Int from GetHeaderPriority on the GetRecordFile message.
    /// </summary>
    public int GetHeaderType()
    {
      return connection.GetRecordFile().GetHeaderPriority();
    }

    /// <summary>
    /// Writes through SetPriority on that message; no range check is made in this method.
    /// </summary>
    public void SetHeaderType(
      int value)
    {
      try
      {
        connection.GetRecordFile().SetPriority(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetHeaderTitle()
    {
      return connection.GetRecordFile().GetSubject();
    }

    public void SetHeaderTitle(
      string value)
    {
      try
      {
        connection.GetRecordFile().SetCorrelationId(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetHeaderNote()
    {
      return connection.GetRecordFile().GetReplyTo();
    }

    public void SetHeaderNote(
      string value)
    {
      try
      {
        connection.GetRecordFile().SetReplyToGroupId(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public bool IsHeaderLocked()
    {
      return connection.GetRecordFile().IsEditable();
    }

    public void SetHeaderLocked(
      bool value)
    {
      try
      {
        connection.GetRecordFile().SetEditable(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetHeaderColor()
    {
      return connection.GetRecordFile().GetCorrelationId();
    }

    public void SetHeaderColor(
      string value)
    {
      try
      {
        connection.GetRecordFile().SetTo(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetHeaderIcon()
    {
      return connection.GetRecordFile().GetGroupId();
    }

    public void SetHeaderIcon(
      string value)
    {
      try
      {
        connection.GetRecordFile().SetGroupId(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public long GetHeaderSize()
    {
      return connection.GetRecordFile().GetHeaderTimestamp();
    }

    public void SetHeaderSize(
      long value)
    {
      try
      {
        connection.GetRecordFile().SetDeliveryCount(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetHeaderTag()
    {
      return connection.GetRecordFile().GetReplyToGroupId();
    }

    public void SetHeaderTag(
      string value)
    {
      try
      {
        connection.GetRecordFile().SetApplicationPropertiesText(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetHeaderKeyword()
    {
      return connection.GetRecordFile().GetBodyValueText();
    }

    public void SetHeaderKeyword(
      string value)
    {
      try
      {
        connection.GetRecordFile().SetBodyValueText(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Raw body type code of the GetRecordFile message. GetHeaderTypeName translates it.
    /// </summary>
    public int GetHeaderTypeCode()
    {
      return connection.GetRecordFile().GetBodyType();
    }

    /// <summary>
    /// The table is contiguous from 0 to 19. For example, 0 returns "NULL", 14 returns "TIMESTAMP"
    /// and 17 returns "STRING". Any other code, such as 20 or -1, ends in the invalid-value
    /// CryptoException.
    /// </summary>
    public string GetHeaderTypeName()
    {
      try
      {
        int code = GetHeaderTypeCode();
        switch (code)
        {
          case 0:
            return "NULL";
          case 1:
            return "BOOLEAN";
          case 2:
            return "UBYTE";
          case 3:
            return "USHORT";
          case 4:
            return "UINT";
          case 5:
            return "ULONG";
          case 6:
            return "BYTE";
          case 7:
            return "SHORT";
          case 8:
            return "INT";
          case 9:
            return "LONG";
          case 10:
            return "FLOAT";
          case 11:
            return "DOUBLE";
          case 12:
            return "DECIMAL";
          case 13:
            return "CHAR";
          case 14:
            return "TIMESTAMP";
          case 15:
            return "UUID";
          case 16:
            return "BINARY";
          case 17:
            return "STRING";
          case 18:
            return "SYMBOL";
          case 19:
            return "JSON";
          default:
            break;
        }
        // Thrown inside the try, so the catch just below converts it to CryptoException before it
        // leaves the method.
        throw new PgpException("The Enum value '" + code + "' is invalid.");
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Stores the code through SetBodyType with no check against the 0 to 19 table.
    /// </summary>
    public void SetHeaderTypeCode(
      int value)
    {
      try
      {
        connection.GetRecordFile().SetBodyType(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Inverse of GetHeaderTypeName, matched on the upper-cased input. For example, "json" becomes
    /// "JSON" and is stored as 19. Null is refused before ToUpper is called.
    /// </summary>
    public void SetHeaderTypeName(
      string value)
    {
      try
      {
        if (value == null)
        {
          throw new PgpException("The Enum string value can't be null.");
        }
        switch (value.ToUpper())
        {
          case "NULL":
            SetHeaderTypeCode(0);
            break;
          case "BOOLEAN":
            SetHeaderTypeCode(1);
            break;
          case "UBYTE":
            SetHeaderTypeCode(2);
            break;
          case "USHORT":
            SetHeaderTypeCode(3);
            break;
          case "UINT":
            SetHeaderTypeCode(4);
            break;
          case "ULONG":
            SetHeaderTypeCode(5);
            break;
          case "BYTE":
            SetHeaderTypeCode(6);
            break;
          case "SHORT":
            SetHeaderTypeCode(7);
            break;
          case "INT":
            SetHeaderTypeCode(8);
            break;
          case "LONG":
            SetHeaderTypeCode(9);
            break;
          case "FLOAT":
            SetHeaderTypeCode(10);
            break;
          case "DOUBLE":
            SetHeaderTypeCode(11);
            break;
          case "DECIMAL":
            SetHeaderTypeCode(12);
            break;
          case "CHAR":
            SetHeaderTypeCode(13);
            break;
          case "TIMESTAMP":
            SetHeaderTypeCode(14);
            break;
          case "UUID":
            SetHeaderTypeCode(15);
            break;
          case "BINARY":
            SetHeaderTypeCode(16);
            break;
          case "STRING":
            SetHeaderTypeCode(17);
            break;
          case "SYMBOL":
            SetHeaderTypeCode(18);
            break;
          case "JSON":
            SetHeaderTypeCode(19);
            break;
          default:
            throw new PgpException("The Enum string value '" + value + "' is invalid.");
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Number of entries in the list from GetPendingOutgoingMessages. Valid indexes run from 0 to this count
    /// minus one.
    /// </summary>
    public int GetParameterCount()
    {
      return connection.GetPendingOutgoingMessages().Count;
    }

    /// <summary>
    /// The parameter accessors follow the same pattern as the column accessors but use the list
    /// from GetPendingOutgoingMessages. Each entry is cast to AmqpMessage, and lookup or cast errors are not
    /// wrapped.
    /// </summary>
    public long GetParameterId(
      int index)
    {
      return ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).GetMessageIdNumber();
    }

    /// <summary>
    /// Parameter setters convert only PgpException, as with the column setters, so a bad index
    /// surfaces as the indexer's own exception.
    /// </summary>
    public void SetParameterId(
      int    index,
      long value)
    {
      try
      {
        ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).SetMessageId(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetParameterName(
      int index)
    {
      return ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).GetCorrelationIdString();
    }

    public void SetParameterName(
      int    index,
      string value)
    {
      try
      {
        ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).SetContentType(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetParameterLabel(
      int index)
    {
      return ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).GetContentType();
    }

    public void SetParameterLabel(
      int    index,
      string value)
    {
      try
      {
        ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).SetContentEncoding(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetParameterDescription(
      int index)
    {
      return ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).GetContentEncoding();
    }

    public void SetParameterDescription(
      int    index,
      string value)
    {
      try
      {
        ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).SetUserId(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public long GetParameterOffset(
      int index)
    {
      return ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).GetAbsoluteExpiry();
    }

    public void SetParameterOffset(
      int    index,
      long value)
    {
      try
      {
        ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).SetAbsoluteExpiry(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public long GetParameterLength(
      int index)
    {
      return ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).GetHeaderTtl();
    }

    public void SetParameterLength(
      int    index,
      long value)
    {
      try
      {
        ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).SetHeaderTtl(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Boolean from IsDurable on the indexed pending message.
    /// </summary>
    public bool IsParameterEnabled(
      int index)
    {
      return ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).IsDurable();
    }

    public void SetParameterEnabled(
      int    index,
      bool value)
    {
      try
      {
        ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).SetDurable(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public bool IsParameterVisible(
      int index)
    {
      return ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).IsFirstAcquirer();
    }

    public void SetParameterVisible(
      int    index,
      bool value)
    {
      try
      {
        ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).SetFirstAcquirer(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetParameterCategory(
      int index)
    {
      return ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).GetUserId();
    }

    public void SetParameterCategory(
      int    index,
      string value)
    {
      try
      {
        ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).SetSubject(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public long GetParameterTimestamp(
      int index)
    {
      return ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).GetDeliveryCount();
    }

    public void SetParameterTimestamp(
      int    index,
      long value)
    {
      try
      {
        ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).SetCreationTime(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Read-only: GetRawContent on the indexed pending message, with no matching setter here.
    /// </summary>
    public string GetParameterOwner(
      int index)
    {
      return ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).GetRawContent();
    }

    public string GetParameterSource(
      int index)
    {
      return ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).GetTo();
    }

    public void SetParameterSource(
      int    index,
      string value)
    {
      try
      {
        ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).SetReplyTo(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Int from GetHeaderPriority on the indexed pending message.
    /// </summary>
    public int GetParameterPriority(
      int index)
    {
      return ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).GetHeaderPriority();
    }

    public void SetParameterPriority(
      int index,
      int    value)
    {
      try
      {
        ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).SetPriority(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetParameterTitle(
      int index)
    {
      return ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).GetSubject();
    }

    public void SetParameterTitle(
      int    index,
      string value)
    {
      try
      {
        ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).SetCorrelationId(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetParameterNote(
      int index)
    {
      return ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).GetReplyTo();
    }

    public void SetParameterNote(
      int    index,
      string value)
    {
      try
      {
        ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).SetReplyToGroupId(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public bool IsParameterLocked(
      int index)
    {
      return ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).IsEditable();
    }

    public void SetParameterLocked(
      int    index,
      bool value)
    {
      try
      {
        ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).SetEditable(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetParameterColor(
      int index)
    {
      return ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).GetCorrelationId();
    }

    public void SetParameterColor(
      int    index,
      string value)
    {
      try
      {
        ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).SetTo(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetParameterIcon(
      int index)
    {
      return ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).GetGroupId();
    }

    public void SetParameterIcon(
      int    index,
      string value)
    {
      try
      {
        ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).SetGroupId(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public long GetParameterSize(
      int index)
    {
      return ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).GetHeaderTimestamp();
    }

    public void SetParameterSize(
      int    index,
      long value)
    {
      try
      {
        ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).SetDeliveryCount(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetParameterTag(
      int index)
    {
      return ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).GetReplyToGroupId();
    }

    public void SetParameterTag(
      int    index,
      string value)
    {
      try
      {
        ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).SetApplicationPropertiesText(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetParameterKeyword(
      int index)
    {
      return ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).GetBodyValueText();
    }

    public void SetParameterKeyword(
      int    index,
      string value)
    {
      try
      {
        ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).SetBodyValueText(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Raw body type code; there is no name conversion for parameters in this class.
    /// </summary>
    public int GetParameterType(
      int index)
    {
      return ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).GetBodyType();
    }

    public void SetParameterType(
      int index,
      int    value)
    {
      try
      {
        ((AmqpMessage)connection.GetPendingOutgoingMessages()[index]).SetBodyType(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Returns the string from IsLegacyPlatformSecurity on the connection, unwrapped.
    /// </summary>
    public string GetSessionName()
    {
      return connection.IsLegacyPlatformSecurity();
    }

    /// <summary>
    /// Passes the string to SetRecordFile on the connection. Only PgpException is converted.
    /// </summary>
    public void SetSessionName(
      string value)
    {
      try
      {
        connection.SetRecordFile(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Returns IsSecurelyConnected. This is a separate connection method from the IsConnected that
    /// IsSaslEnabled reads.
    /// </summary>
    public bool IsConnected()
    {
      return connection.IsSecurelyConnected();
    }

    /// <summary>
    /// Every trailer accessor calls UpdateDelayClock() and acts on the AmqpMessage it returns.
    /// Reading then writing a trailer field therefore makes two separate UpdateDelayClock calls.
    /// </summary>
    public long GetTrailerId()
    {
      return connection.UpdateDelayClock().GetMessageIdNumber();
    }

    /// <summary>
    /// Setter pattern for the trailer: a PgpException from UpdateDelayClock or from the message
    /// setter is converted to CryptoException.
    /// </summary>
    public void SetTrailerId(
      long value)
    {
      try
      {
        connection.UpdateDelayClock().SetMessageId(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetTrailerName()
    {
      return connection.UpdateDelayClock().GetCorrelationIdString();
    }

    public void SetTrailerName(
      string value)
    {
      try
      {
        connection.UpdateDelayClock().SetContentType(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetTrailerLabel()
    {
      return connection.UpdateDelayClock().GetContentType();
    }

    public void SetTrailerLabel(
      string value)
    {
      try
      {
        connection.UpdateDelayClock().SetContentEncoding(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetTrailerDescription()
    {
      return connection.UpdateDelayClock().GetContentEncoding();
    }

    public void SetTrailerDescription(
      string value)
    {
      try
      {
        connection.UpdateDelayClock().SetUserId(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Long from GetAbsoluteExpiry on the message returned by UpdateDelayClock.
    /// </summary>
    public long GetTrailerOffset()
    {
      return connection.UpdateDelayClock().GetAbsoluteExpiry();
    }

    public void SetTrailerOffset(
      long value)
    {
      try
      {
        connection.UpdateDelayClock().SetAbsoluteExpiry(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public long GetTrailerLength()
    {
      return connection.UpdateDelayClock().GetHeaderTtl();
    }

    public void SetTrailerLength(
      long value)
    {
      try
      {
        connection.UpdateDelayClock().SetHeaderTtl(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Boolean from IsDurable on the UpdateDelayClock message.
    /// </summary>
    public bool IsTrailerEnabled()
    {
      return connection.UpdateDelayClock().IsDurable();
    }

    public void SetTrailerEnabled(
      bool value)
    {
      try
      {
        connection.UpdateDelayClock().SetDurable(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public bool IsTrailerVisible()
    {
      return connection.UpdateDelayClock().IsFirstAcquirer();
    }

    public void SetTrailerVisible(
      bool value)
    {
      try
      {
        connection.UpdateDelayClock().SetFirstAcquirer(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetTrailerCategory()
    {
      return connection.UpdateDelayClock().GetUserId();
    }

    public void SetTrailerCategory(
      string value)
    {
      try
      {
        connection.UpdateDelayClock().SetSubject(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public long GetTrailerTimestamp()
    {
      return connection.UpdateDelayClock().GetDeliveryCount();
    }

    public void SetTrailerTimestamp(
      long value)
    {
      try
      {
        connection.UpdateDelayClock().SetCreationTime(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Read-only: GetRawContent on the UpdateDelayClock message, with no matching setter here.
    /// </summary>
    public string GetTrailerOwner()
    {
      return connection.UpdateDelayClock().GetRawContent();
    }

    public string GetTrailerSource()
    {
      return connection.UpdateDelayClock().GetTo();
    }

    public void SetTrailerSource(
      string value)
    {
      try
      {
        connection.UpdateDelayClock().SetReplyTo(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Int from GetHeaderPriority on the UpdateDelayClock message.
    /// </summary>
    public int GetTrailerPriority()
    {
      return connection.UpdateDelayClock().GetHeaderPriority();
    }

    public void SetTrailerPriority(
      int value)
    {
      try
      {
        connection.UpdateDelayClock().SetPriority(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetTrailerTitle()
    {
      return connection.UpdateDelayClock().GetSubject();
    }

    public void SetTrailerTitle(
      string value)
    {
      try
      {
        connection.UpdateDelayClock().SetCorrelationId(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetTrailerNote()
    {
      return connection.UpdateDelayClock().GetReplyTo();
    }

    public void SetTrailerNote(
      string value)
    {
      try
      {
        connection.UpdateDelayClock().SetReplyToGroupId(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public bool IsTrailerLocked()
    {
      return connection.UpdateDelayClock().IsEditable();
    }

    public void SetTrailerLocked(
      bool value)
    {
      try
      {
        connection.UpdateDelayClock().SetEditable(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetTrailerColor()
    {
      return connection.UpdateDelayClock().GetCorrelationId();
    }

    public void SetTrailerColor(
      string value)
    {
      try
      {
        connection.UpdateDelayClock().SetTo(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetTrailerIcon()
    {
      return connection.UpdateDelayClock().GetGroupId();
    }

    public void SetTrailerIcon(
      string value)
    {
      try
      {
        connection.UpdateDelayClock().SetGroupId(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public long GetTrailerSize()
    {
      return connection.UpdateDelayClock().GetHeaderTimestamp();
    }

    public void SetTrailerSize(
      long value)
    {
      try
      {
        connection.UpdateDelayClock().SetDeliveryCount(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetTrailerTag()
    {
      return connection.UpdateDelayClock().GetReplyToGroupId();
    }

    public void SetTrailerTag(
      string value)
    {
      try
      {
        connection.UpdateDelayClock().SetApplicationPropertiesText(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetTrailerKeyword()
    {
      return connection.UpdateDelayClock().GetBodyValueText();
    }

    public void SetTrailerKeyword(
      string value)
    {
      try
      {
        connection.UpdateDelayClock().SetBodyValueText(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Raw body type code of the UpdateDelayClock message, read again on each call.
    /// </summary>
    public int GetTrailerType()
    {
      return connection.UpdateDelayClock().GetBodyType();
    }

    /// <summary>
    /// Same 0 to 19 table as GetHeaderTypeName. For example, code 16 returns "BINARY", and code 25
    /// becomes a CryptoException whose inner message names 25.
    /// </summary>
    public string GetTrailerTypeName()
    {
      try
      {
        int code = GetTrailerType();
        switch (code)
        {
          case 0:
            return "NULL";
          case 1:
            return "BOOLEAN";
          case 2:
            return "UBYTE";
          case 3:
            return "USHORT";
          case 4:
            return "UINT";
          case 5:
            return "ULONG";
          case 6:
            return "BYTE";
          case 7:
            return "SHORT";
          case 8:
            return "INT";
          case 9:
            return "LONG";
          case 10:
            return "FLOAT";
          case 11:
            return "DOUBLE";
          case 12:
            return "DECIMAL";
          case 13:
            return "CHAR";
          case 14:
            return "TIMESTAMP";
          case 15:
            return "UUID";
          case 16:
            return "BINARY";
          case 17:
            return "STRING";
          case 18:
            return "SYMBOL";
          case 19:
            return "JSON";
          default:
            break;
        }
        throw new PgpException("The Enum value '" + code + "' is invalid.");
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Stores the code through SetBodyType on the UpdateDelayClock message, with no table check.
    /// </summary>
    public void SetTrailerTypeCode(
      int value)
    {
      try
      {
        connection.UpdateDelayClock().SetBodyType(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Upper-cases the name before matching, so "Uuid" selects 15. Null is refused first because
    /// ToUpper on null would throw outside the PgpException handler.
    /// </summary>
    public void SetTrailerTypeName(
      string value)
    {
      try
      {
        if (value == null)
        {
          throw new PgpException("The Enum string value can't be null.");
        }
        switch (value.ToUpper())
        {
          case "NULL":
            SetTrailerTypeCode(0);
            break;
          case "BOOLEAN":
            SetTrailerTypeCode(1);
            break;
          case "UBYTE":
            SetTrailerTypeCode(2);
            break;
          case "USHORT":
            SetTrailerTypeCode(3);
            break;
          case "UINT":
            SetTrailerTypeCode(4);
            break;
          case "ULONG":
            SetTrailerTypeCode(5);
            break;
          case "BYTE":
            SetTrailerTypeCode(6);
            break;
          case "SHORT":
            SetTrailerTypeCode(7);
            break;
          case "INT":
            SetTrailerTypeCode(8);
            break;
          case "LONG":
            SetTrailerTypeCode(9);
            break;
          case "FLOAT":
            SetTrailerTypeCode(10);
            break;
          case "DOUBLE":
            SetTrailerTypeCode(11);
            break;
          case "DECIMAL":
            SetTrailerTypeCode(12);
            break;
          case "CHAR":
            SetTrailerTypeCode(13);
            break;
          case "TIMESTAMP":
            SetTrailerTypeCode(14);
            break;
          case "UUID":
            SetTrailerTypeCode(15);
            break;
          case "BINARY":
            SetTrailerTypeCode(16);
            break;
          case "STRING":
            SetTrailerTypeCode(17);
            break;
          case "SYMBOL":
            SetTrailerTypeCode(18);
            break;
          case "JSON":
            SetTrailerTypeCode(19);
            break;
          default:
            throw new PgpException("The Enum string value '" + value + "' is invalid.");
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Raw code from GetDefaultReceiveMode, matching AutomaticMode (0) or FetchModeValue (1) when
    /// the connection reports one of those.
    /// </summary>
    public int GetFetchMode()
    {
      return connection.GetDefaultReceiveMode();
    }

    /// <summary>
    /// Only 0 and 1 have names. For example, 1 returns "FETCH", and 2 becomes the invalid-value
    /// CryptoException.
    /// </summary>
    public string GetFetchModeName()
    {
      try
      {
        int code = GetFetchMode();
        switch (code)
        {
          case 0:
            return "AUTOMATIC";
          case 1:
            return "FETCH";
          default:
            break;
        }
        throw new PgpException("The Enum value '" + code + "' is invalid.");
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Passes the code to SetDefaultReceiveMode without checking it against the two known values.
    /// </summary>
    public void SetFetchMode(
      int value)
    {
      try
      {
        connection.SetDefaultReceiveMode(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// "automatic" and "fetch" in any case select 0 and 1. Any other text, and null, raise
    /// PgpException that is converted to CryptoException.
    /// </summary>
    public void SetFetchModeName(
      string value)
    {
      try
      {
        if (value == null)
        {
          throw new PgpException("The Enum string value can't be null.");
        }
        switch (value.ToUpper())
        {
          case "AUTOMATIC":
            SetFetchMode(0);
            break;
          case "FETCH":
            SetFetchMode(1);
            break;
          default:
            throw new PgpException("The Enum string value '" + value + "' is invalid.");
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Returns GetRemoteHost, which the constructor set to the empty string.
    /// </summary>
    public string GetDefaultDatabase()
    {
      return connection.GetRemoteHost();
    }

    /// <summary>
    /// Writes through SetRemoteHost, the same method the constructor uses for its starting value.
    /// </summary>
    public void SetDefaultDatabase(
      string value)
    {
      try
      {
        connection.SetRemoteHost(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Returns GetRemotePort from the connection unchanged.
    /// </summary>
    public int GetBufferSize()
    {
      return connection.GetRemotePort();
    }

    /// <summary>
    /// Passes the value to SetRemotePort. No range check is made here.
    /// </summary>
    public void SetBufferSize(
      int value)
    {
      try
      {
        connection.SetRemotePort(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Number of entries in the list from GetSessions. Entries are cast to ChannelState by the
    /// getters below, and lookup or cast errors are not wrapped.
    /// </summary>
    public int GetCounterCount()
    {
      return connection.GetSessions().Count;
    }

    /// <summary>
    /// Fetches the GetSessions list, indexes it, casts to ChannelState and returns Available().
    /// Index and cast errors propagate unwrapped.
    /// </summary>
    public long GetCounterSequence(
      int index)
    {
      return ((ChannelState)connection.GetSessions()[index]).Available();
    }

    /// <summary>
    /// String from Label() on the indexed ChannelState.
    /// </summary>
    public string GetCounterDisplayName(
      int index)
    {
      return ((ChannelState)connection.GetSessions()[index]).Label();
    }

    /// <summary>
    /// Long from Remaining() on the indexed ChannelState.
    /// </summary>
    public long GetCounterSpan(
      int index)
    {
      return ((ChannelState)connection.GetSessions()[index]).Remaining();
    }

    /// <summary>
    /// Passes null as the local certificate. The local key accessors below call methods on
    /// GetTrustedCertificate() directly, so they rely on a certificate object being present.
    /// </summary>
    public void ClearLocalKeyMaterial()
    {
      try
      {
        connection.SetTrustedCertificate(null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Installs a CertificateManager2 built with no arguments. Unlike ClearLocalKeyMaterial, this
    /// leaves an object in place for the local key accessors to call.
    /// </summary>
    public void EmptyLocalKeyMaterial()
    {
      try
      {
        connection.SetTrustedCertificate(new CertificateManager2());
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Builds the certificate object from a single string and installs it through
    /// SetTrustedCertificate. A PgpException from the CertificateManager2 constructor is converted
    /// the same way as one from the setter.
    /// </summary>
    public void SetLocalKeyMaterialFromString(
      string value)
    {
      try
      {
        connection.SetTrustedCertificate(new CertificateManager2(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Clone gives the certificate object its own copy of the bytes, so later edits to the caller's
    /// array do not reach it. The null test passes null through, since calling Clone on null would
    /// throw NullReferenceException.
    /// </summary>
    public void SetLocalKeyMaterialFromBytes(
      byte[] value)
    {
      try
      {
        connection.SetTrustedCertificate(new CertificateManager2(value != null ? ((byte[])value.Clone()) : null));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Store type, store name, password and subject go to the four-argument CertificateManager2
    /// constructor unchanged. The store type is not checked against the GetLocalKeyTypeName table
    /// here.
    /// </summary>
    public void SetLocalKeyMaterialCredentials(
      int    storeType,
      string store,
      string password,
      string subject)
    {
      try
      {
        connection.SetTrustedCertificate(new CertificateManager2(storeType, store, password, subject));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Same as SetLocalKeyMaterialCredentials with a fifth string, options, passed to the
    /// five-argument constructor.
    /// </summary>
    public void SetLocalKeyMaterialWithPassphrase(
      int       storeType,
      string    store,
      string    password,
      string    subject,
      string options)
    {
      try
      {
        connection.SetTrustedCertificate(new CertificateManager2(storeType, store, password, subject, options));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The store is a string, while the trailing data array is cloned, or passed as null.
    /// </summary>
    public void SetLocalKeyMaterialBytesCredentials(
      int    storeType,
      string store,
      string password,
      byte[] data)
    {
      try
      {
        connection.SetTrustedCertificate(new CertificateManager2(storeType, store, password, data != null ? ((byte[])data.Clone()) : null));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The store itself is a byte array here and is cloned before use. Password and subject stay
    /// strings.
    /// </summary>
    public void SetLocalKeyMaterialBlobCredentials(
      int    storeType,
      byte[] store,
      string password,
      string subject)
    {
      try
      {
        connection.SetTrustedCertificate(new CertificateManager2(storeType, store != null ? ((byte[])store.Clone()) : null, password, subject));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Byte-array store, cloned, plus the extra options string used by the five-argument
    /// constructor.
    /// </summary>
    public void SetLocalKeyMaterialBlobWithPassphrase(
      int    storeType,
      byte[] store,
      string password,
      string subject,
      string options)
    {
      try
      {
        connection.SetTrustedCertificate(new CertificateManager2(storeType, store != null ? ((byte[])store.Clone()) : null, password, subject, options));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Both arrays are cloned independently, each with its own null test, so either may be null
    /// without the other being affected.
    /// </summary>
    public void SetLocalKeyMaterialBlobs(
      int    storeType,
      byte[] store,
      string password,
      byte[] data)
    {
      try
      {
        connection.SetTrustedCertificate(
          new CertificateManager2(
            storeType,
            store != null ? ((byte[])store.Clone()) : null,
            password,
            data != null ? ((byte[])data.Clone()) : null
            )
          );
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Each local key accessor calls GetTrustedCertificate() and invokes one method on the result,
    /// so it relies on ClearLocalKeyMaterial not having left the slot null.
    /// </summary>
    public string GetLocalKeyValue()
    {
      return connection.GetTrustedCertificate().GetNotAfter();
    }

    /// <summary>
    /// Returns the array from GetPublicBytes with no Clone in this method, unlike the setters,
    /// which clone their input.
    /// </summary>
    public byte[] GetLocalKeyBytes()
    {
      return connection.GetTrustedCertificate().GetPublicBytes();
    }

    /// <summary>
    /// Clones the input, or passes null, before handing it to SetKeyData on the current certificate
    /// object.
    /// </summary>
    public void SetLocalKeyBytes(
      byte[] value)
    {
      try
      {
        connection.GetTrustedCertificate().SetKeyData(value != null ? ((byte[])value.Clone()) : null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The range arguments go to StringHelper.CopyRange and its result is stored through
    /// SetKeyData. This method itself does not check offset or length.
    /// </summary>
    public void SetLocalKeySlice(
      byte[] data,
      int       offset,
      int       length)
    {
      try
      {
        connection.GetTrustedCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The text is turned into bytes by StringHelper.ToBytes and stored as key data on the current
    /// certificate object.
    /// </summary>
    public void SetLocalKeyText(
      string value)
    {
      try
      {
        connection.GetTrustedCertificate().SetKeyData(StringHelper.ToBytes(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetLocalKeyString()
    {
      return connection.GetTrustedCertificate().GetNotBefore();
    }

    public string GetLocalKeyFormat()
    {
      return connection.GetTrustedCertificate().GetExtKeyUsage();
    }

    public void SetLocalKeyFormat(
      string value)
    {
      try
      {
        connection.GetTrustedCertificate().SetExtKeyUsage(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetLocalKeyPassword()
    {
      return connection.GetTrustedCertificate().GetMd5Fingerprint();
    }

    public string GetLocalKeyAlias()
    {
      return connection.GetTrustedCertificate().GetCommonName();
    }

    public string GetLocalKeyHash()
    {
      return connection.GetTrustedCertificate().GetPrivateKeyExport();
    }

    /// <summary>
    /// Boolean from HasPrivateKey on the current certificate object.
    /// </summary>
    public bool IsLocalKeyEncrypted()
    {
      return connection.GetTrustedCertificate().HasPrivateKey();
    }

    public string GetLocalKeyIssuer()
    {
      return connection.GetTrustedCertificate().GetPrivateKeyInfo();
    }

    public string GetLocalKeySubject()
    {
      return connection.GetTrustedCertificate().GetPrivateKeyExportXml();
    }

    public string GetLocalKeyThumbprint()
    {
      return connection.GetTrustedCertificate().GetKeyAlgorithmName();
    }

    public void SetLocalKeyThumbprint(
      string value)
    {
      try
      {
        connection.GetTrustedCertificate().SetStorePasswordIfOpen(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Int from GetVersion on the current certificate object.
    /// </summary>
    public int GetLocalKeyVersion()
    {
      return connection.GetTrustedCertificate().GetVersion();
    }

    public string GetLocalKeyFingerprint()
    {
      return connection.GetTrustedCertificate().GetSerialNumber();
    }

    public string GetLocalKeyFriendlyName()
    {
      return connection.GetTrustedCertificate().GetSignature();
    }

    /// <summary>
    /// Returns GetCertData with no further copy made here.
    /// </summary>
    public byte[] GetLocalKeyRawData()
    {
      return connection.GetTrustedCertificate().GetCertData();
    }

    /// <summary>
    /// Clones the input, or keeps null, then stores it through SetCertData.
    /// </summary>
    public void SetLocalKeyRawData(
      byte[] value)
    {
      try
      {
        connection.GetTrustedCertificate().SetCertData(value != null ? ((byte[])value.Clone()) : null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// StringHelper.CopyRange produces the bytes for SetCertData; offset and length are not checked
    /// in this method.
    /// </summary>
    public void SetLocalKeyRawSlice(
      byte[] data,
      int       offset,
      int       length)
    {
      try
      {
        connection.GetTrustedCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Bytes from StringHelper.ToBytes become the certificate data through SetCertData.
    /// </summary>
    public void SetLocalKeyRawText(
      string value)
    {
      try
      {
        connection.GetTrustedCertificate().SetCertData(StringHelper.ToBytes(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetLocalKeyPath()
    {
      return connection.GetTrustedCertificate().GetStorePassword();
    }

    public void SetLocalKeyPath(
      string value)
    {
      try
      {
        connection.GetTrustedCertificate().SetStorePassword(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Raw store type code of the local certificate object. GetLocalKeyTypeName translates it.
    /// </summary>
    public int GetLocalKeyType()
    {
      return connection.GetTrustedCertificate().GetStoreType();
    }

    /// <summary>
    /// Codes 0 to 22 are contiguous and 99 is "AUTO". For example, 4 returns "JKSFILE" and 99
    /// returns "AUTO", while 23 or 50 ends in the invalid-value CryptoException.
    /// </summary>
    public string GetLocalKeyTypeName()
    {
      try
      {
        int code = GetLocalKeyType();
        switch (code)
        {
          case 0:
            return "USER";
          case 1:
            return "MACHINE";
          case 2:
            return "PFXFILE";
          case 3:
            return "PFXBLOB";
          case 4:
            return "JKSFILE";
          case 5:
            return "JKSBLOB";
          case 6:
            return "PEMKEY_FILE";
          case 7:
            return "PEMKEY_BLOB";
          case 8:
            return "PUBLIC_KEY_FILE";
          case 9:
            return "PUBLIC_KEY_BLOB";
          case 10:
            return "SSHPUBLIC_KEY_BLOB";
          case 11:
            return "P7BFILE";
          case 12:
            return "P7BBLOB";
          case 13:
            return "SSHPUBLIC_KEY_FILE";
          case 14:
            return "PPKFILE";
          case 15:
            return "PPKBLOB";
          case 16:
            return "XMLFILE";
          case 17:
            return "XMLBLOB";
          case 18:
            return "JWKFILE";
          case 19:
            return "JWKBLOB";
          case 20:
            return "SECURITY_KEY";
          case 21:
            return "BCFKSFILE";
          case 22:
            return "BCFKSBLOB";
          case 99:
            return "AUTO";
          default:
            break;
        }
        throw new PgpException("The Enum value '" + code + "' is invalid.");
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Stores the code through SetStoreType with no check against the table.
    /// </summary>
    public void SetLocalKeyTypeCode(
      int value)
    {
      try
      {
        connection.GetTrustedCertificate().SetStoreType(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Upper-cases before matching; underscores are unaffected, so "pemkey_file" becomes
    /// "PEMKEY_FILE" and stores 6. Null is refused before ToUpper.
    /// </summary>
    public void SetLocalKeyTypeName(
      string value)
    {
      try
      {
        if (value == null)
        {
          throw new PgpException("The Enum string value can't be null.");
        }
        switch (value.ToUpper())
        {
          case "USER":
            SetLocalKeyTypeCode(0);
            break;
          case "MACHINE":
            SetLocalKeyTypeCode(1);
            break;
          case "PFXFILE":
            SetLocalKeyTypeCode(2);
            break;
          case "PFXBLOB":
            SetLocalKeyTypeCode(3);
            break;
          case "JKSFILE":
            SetLocalKeyTypeCode(4);
            break;
          case "JKSBLOB":
            SetLocalKeyTypeCode(5);
            break;
          case "PEMKEY_FILE":
            SetLocalKeyTypeCode(6);
            break;
          case "PEMKEY_BLOB":
            SetLocalKeyTypeCode(7);
            break;
          case "PUBLIC_KEY_FILE":
            SetLocalKeyTypeCode(8);
            break;
          case "PUBLIC_KEY_BLOB":
            SetLocalKeyTypeCode(9);
            break;
          case "SSHPUBLIC_KEY_BLOB":
            SetLocalKeyTypeCode(10);
            break;
          case "P7BFILE":
            SetLocalKeyTypeCode(11);
            break;
          case "P7BBLOB":
            SetLocalKeyTypeCode(12);
            break;
          case "SSHPUBLIC_KEY_FILE":
            SetLocalKeyTypeCode(13);
            break;
          case "PPKFILE":
            SetLocalKeyTypeCode(14);
            break;
          case "PPKBLOB":
            SetLocalKeyTypeCode(15);
            break;
          case "XMLFILE":
            SetLocalKeyTypeCode(16);
            break;
          case "XMLBLOB":
            SetLocalKeyTypeCode(17);
            break;
          case "JWKFILE":
            SetLocalKeyTypeCode(18);
            break;
          case "JWKBLOB":
            SetLocalKeyTypeCode(19);
            break;
          case "SECURITY_KEY":
            SetLocalKeyTypeCode(20);
            break;
          case "BCFKSFILE":
            SetLocalKeyTypeCode(21);
            break;
          case "BCFKSBLOB":
            SetLocalKeyTypeCode(22);
            break;
          case "AUTO":
            SetLocalKeyTypeCode(99);
            break;
          default:
            throw new PgpException("The Enum string value '" + value + "' is invalid.");
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetLocalKeyContainer()
    {
      return connection.GetTrustedCertificate().GetSubjectNameText();
    }

    public void SetLocalKeyContainer(
      string value)
    {
      try
      {
        connection.GetTrustedCertificate().SetKeyAlias(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetLocalKeyUsage()
    {
      return connection.GetTrustedCertificate().GetSubjectAltNames();
    }

    public string GetLocalKeyExpiry()
    {
      return connection.GetTrustedCertificate().GetSubjectKeyHash();
    }

    public string GetLocalKeyIssuerName()
    {
      return connection.GetTrustedCertificate().GetSubjectText();
    }

    public string GetLocalKeyValidity()
    {
      return connection.GetTrustedCertificate().GetIssuerHash();
    }

    public string GetLocalKeyStatus()
    {
      return connection.GetTrustedCertificate().GetKeyUsageName();
    }

    public void SetLocalKeyStatus(
      string value)
    {
      try
      {
        connection.GetTrustedCertificate().SetKeyUsageName(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Int from GetKeyUsageFlags on the local certificate object.
    /// </summary>
    public int GetLocalKeyLength()
    {
      return connection.GetTrustedCertificate().GetKeyUsageFlags();
    }

    /// <summary>
    /// Passes the int to SetKeyUsageFlags. No mask or range check is made here.
    /// </summary>
    public void SetLocalKeyLength(
      int value)
    {
      try
      {
        connection.GetTrustedCertificate().SetKeyUsageFlags(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetLocalKeyAlgorithm()
    {
      return connection.GetTrustedCertificate().GetSignatureAlgorithm();
    }

    /// <summary>
    /// Passes null to SetServerCertificate. Every remote key accessor below calls a method directly
    /// on GetServerCertificate(), so the slot needs an object before they are used.
    /// </summary>
    public void ClearRemoteKeyMaterial()
    {
      try
      {
        connection.SetServerCertificate(null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Installs a CertificateManager2 built with no arguments into the server certificate slot.
    /// </summary>
    public void EmptyRemoteKeyMaterial()
    {
      try
      {
        connection.SetServerCertificate(new CertificateManager2());
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetRemoteKeyMaterialFromString(
      string value)
    {
      try
      {
        connection.SetServerCertificate(new CertificateManager2(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The array is cloned, or kept as null, before construction, so the caller can reuse its
    /// buffer without affecting the stored object.
    /// </summary>
    public void SetRemoteKeyMaterialFromBytes(
      byte[] value)
    {
      try
      {
        connection.SetServerCertificate(new CertificateManager2(value != null ? ((byte[])value.Clone()) : null));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Same four-argument construction as the local slot, but installed through
    /// SetServerCertificate.
    /// </summary>
    public void SetRemoteKeyMaterialCredentials(
      int    storeType,
      string store,
      string password,
      string subject)
    {
      try
      {
        connection.SetServerCertificate(new CertificateManager2(storeType, store, password, subject));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetRemoteKeyMaterialWithPassphrase(
      int       storeType,
      string    store,
      string    password,
      string    subject,
      string options)
    {
      try
      {
        connection.SetServerCertificate(new CertificateManager2(storeType, store, password, subject, options));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetRemoteKeyMaterialBytesCredentials(
      int    storeType,
      string store,
      string password,
      byte[] data)
    {
      try
      {
        connection.SetServerCertificate(new CertificateManager2(storeType, store, password, data != null ? ((byte[])data.Clone()) : null));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetRemoteKeyMaterialBlobCredentials(
      int    storeType,
      byte[] store,
      string password,
      string subject)
    {
      try
      {
        connection.SetServerCertificate(new CertificateManager2(storeType, store != null ? ((byte[])store.Clone()) : null, password, subject));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetRemoteKeyMaterialBlobWithPassphrase(
      int    storeType,
      byte[] store,
      string password,
      string subject,
      string options)
    {
      try
      {
        connection.SetServerCertificate(new CertificateManager2(storeType, store != null ? ((byte[])store.Clone()) : null, password, subject, options));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Clones both arrays independently before building the certificate object for the server slot.
    /// </summary>
    public void SetRemoteKeyMaterialBlobs(
      int    storeType,
      byte[] store,
      string password,
      byte[] data)
    {
      try
      {
        connection.SetServerCertificate(
          new CertificateManager2(
            storeType,
            store != null ? ((byte[])store.Clone()) : null,
            password,
            data != null ? ((byte[])data.Clone()) : null
            )
          );
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetRemoteKeyValue()
    {
      return connection.GetServerCertificate().GetNotAfter();
    }

    /// <summary>
    /// Returns GetPublicBytes from the server certificate object without cloning in this method.
    /// </summary>
    public byte[] GetRemoteKeyBytes()
    {
      return connection.GetServerCertificate().GetPublicBytes();
    }

    /// <summary>
    /// Clones the input before SetKeyData, as the local key setter does.
    /// </summary>
    public void SetRemoteKeyBytes(
      byte[] value)
    {
      try
      {
        connection.GetServerCertificate().SetKeyData(value != null ? ((byte[])value.Clone()) : null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The slice is produced by StringHelper.CopyRange and stored on the server certificate object.
    /// </summary>
    public void SetRemoteKeySlice(
      byte[] data,
      int       offset,
      int       length)
    {
      try
      {
        connection.GetServerCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetRemoteKeyText(
      string value)
    {
      try
      {
        connection.GetServerCertificate().SetKeyData(StringHelper.ToBytes(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetRemoteKeyString()
    {
      return connection.GetServerCertificate().GetNotBefore();
    }

    public string GetRemoteKeyFormat()
    {
      return connection.GetServerCertificate().GetExtKeyUsage();
    }

    public void SetRemoteKeyFormat(
      string value)
    {
      try
      {
        connection.GetServerCertificate().SetExtKeyUsage(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetRemoteKeyPassword()
    {
      return connection.GetServerCertificate().GetMd5Fingerprint();
    }

    public string GetRemoteKeyAlias()
    {
      return connection.GetServerCertificate().GetCommonName();
    }

    public string GetRemoteKeyHash()
    {
      return connection.GetServerCertificate().GetPrivateKeyExport();
    }

    public bool IsRemoteKeyEncrypted()
    {
      return connection.GetServerCertificate().HasPrivateKey();
    }

    public string GetRemoteKeyIssuer()
    {
      return connection.GetServerCertificate().GetPrivateKeyInfo();
    }

    public string GetRemoteKeySubject()
    {
      return connection.GetServerCertificate().GetPrivateKeyExportXml();
    }

    public string GetRemoteKeyThumbprint()
    {
      return connection.GetServerCertificate().GetKeyAlgorithmName();
    }

    public void SetRemoteKeyThumbprint(
      string value)
    {
      try
      {
        connection.GetServerCertificate().SetStorePasswordIfOpen(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public int GetRemoteKeyVersion()
    {
      return connection.GetServerCertificate().GetVersion();
    }

    public string GetRemoteKeyFingerprint()
    {
      return connection.GetServerCertificate().GetSerialNumber();
    }

    public string GetRemoteKeyFriendlyName()
    {
      return connection.GetServerCertificate().GetSignature();
    }

    public byte[] GetRemoteKeyRawData()
    {
      return connection.GetServerCertificate().GetCertData();
    }

    /// <summary>
    /// Clones the input, or keeps null, then stores it through SetCertData on the server
    /// certificate object.
    /// </summary>
    public void SetRemoteKeyRawData(
      byte[] value)
    {
      try
      {
        connection.GetServerCertificate().SetCertData(value != null ? ((byte[])value.Clone()) : null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetRemoteKeyRawSlice(
      byte[] data,
      int       offset,
      int       length)
    {
      try
      {
        connection.GetServerCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetRemoteKeyRawText(
      string value)
    {
      try
      {
        connection.GetServerCertificate().SetCertData(StringHelper.ToBytes(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetRemoteKeyPath()
    {
      return connection.GetServerCertificate().GetStorePassword();
    }

    public void SetRemoteKeyPath(
      string value)
    {
      try
      {
        connection.GetServerCertificate().SetStorePassword(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Raw store type of the server certificate object.
    /// </summary>
    public int GetRemoteKeyType()
    {
      return connection.GetServerCertificate().GetStoreType();
    }

    /// <summary>
    /// Same 0 to 22 and 99 table as the local slot. For example, 12 returns "P7BBLOB".
    /// </summary>
    public string GetRemoteKeyTypeName()
    {
      try
      {
        int code = GetRemoteKeyType();
        switch (code)
        {
          case 0:
            return "USER";
          case 1:
            return "MACHINE";
          case 2:
            return "PFXFILE";
          case 3:
            return "PFXBLOB";
          case 4:
            return "JKSFILE";
          case 5:
            return "JKSBLOB";
          case 6:
            return "PEMKEY_FILE";
          case 7:
            return "PEMKEY_BLOB";
          case 8:
            return "PUBLIC_KEY_FILE";
          case 9:
            return "PUBLIC_KEY_BLOB";
          case 10:
            return "SSHPUBLIC_KEY_BLOB";
          case 11:
            return "P7BFILE";
          case 12:
            return "P7BBLOB";
          case 13:
            return "SSHPUBLIC_KEY_FILE";
          case 14:
            return "PPKFILE";
          case 15:
            return "PPKBLOB";
          case 16:
            return "XMLFILE";
          case 17:
            return "XMLBLOB";
          case 18:
            return "JWKFILE";
          case 19:
            return "JWKBLOB";
          case 20:
            return "SECURITY_KEY";
          case 21:
            return "BCFKSFILE";
          case 22:
            return "BCFKSBLOB";
          case 99:
            return "AUTO";
          default:
            break;
        }
        throw new PgpException("The Enum value '" + code + "' is invalid.");
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetRemoteKeyTypeCode(
      int value)
    {
      try
      {
        connection.GetServerCertificate().SetStoreType(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Upper-cases and matches the same names as SetLocalKeyTypeName, then stores through
    /// SetRemoteKeyTypeCode. For example, "auto" stores 99.
    /// </summary>
    public void SetRemoteKeyTypeName(
      string value)
    {
      try
      {
        if (value == null)
        {
          throw new PgpException("The Enum string value can't be null.");
        }
        switch (value.ToUpper())
        {
          case "USER":
            SetRemoteKeyTypeCode(0);
            break;
          case "MACHINE":
            SetRemoteKeyTypeCode(1);
            break;
          case "PFXFILE":
            SetRemoteKeyTypeCode(2);
            break;
          case "PFXBLOB":
            SetRemoteKeyTypeCode(3);
            break;
          case "JKSFILE":
            SetRemoteKeyTypeCode(4);
            break;
          case "JKSBLOB":
            SetRemoteKeyTypeCode(5);
            break;
          case "PEMKEY_FILE":
            SetRemoteKeyTypeCode(6);
            break;
          case "PEMKEY_BLOB":
            SetRemoteKeyTypeCode(7);
            break;
          case "PUBLIC_KEY_FILE":
            SetRemoteKeyTypeCode(8);
            break;
          case "PUBLIC_KEY_BLOB":
            SetRemoteKeyTypeCode(9);
            break;
          case "SSHPUBLIC_KEY_BLOB":
            SetRemoteKeyTypeCode(10);
            break;
          case "P7BFILE":
            SetRemoteKeyTypeCode(11);
            break;
          case "P7BBLOB":
            SetRemoteKeyTypeCode(12);
            break;
          case "SSHPUBLIC_KEY_FILE":
            SetRemoteKeyTypeCode(13);
            break;
          case "PPKFILE":
            SetRemoteKeyTypeCode(14);
            break;
          case "PPKBLOB":
            SetRemoteKeyTypeCode(15);
            break;
          case "XMLFILE":
            SetRemoteKeyTypeCode(16);
            break;
          case "XMLBLOB":
            SetRemoteKeyTypeCode(17);
            break;
          case "JWKFILE":
            SetRemoteKeyTypeCode(18);
            break;
          case "JWKBLOB":
            SetRemoteKeyTypeCode(19);
            break;
          case "SECURITY_KEY":
            SetRemoteKeyTypeCode(20);
            break;
          case "BCFKSFILE":
            SetRemoteKeyTypeCode(21);
            break;
          case "BCFKSBLOB":
            SetRemoteKeyTypeCode(22);
            break;
          case "AUTO":
            SetRemoteKeyTypeCode(99);
            break;
          default:
            throw new PgpException("The Enum string value '" + value + "' is invalid.");
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetRemoteKeyContainer()
    {
      return connection.GetServerCertificate().GetSubjectNameText();
    }

    public void SetRemoteKeyContainer(
      string value)
    {
      try
      {
        connection.GetServerCertificate().SetKeyAlias(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetRemoteKeyUsage()
    {
      return connection.GetServerCertificate().GetSubjectAltNames();
    }

    public string GetRemoteKeyExpiry()
    {
      return connection.GetServerCertificate().GetSubjectKeyHash();
    }

    public string GetRemoteKeyIssuerName()
    {
      return connection.GetServerCertificate().GetSubjectText();
    }

    public string GetRemoteKeyValidity()
    {
      return connection.GetServerCertificate().GetIssuerHash();
    }

    public string GetRemoteKeyStatus()
    {
      return connection.GetServerCertificate().GetKeyUsageName();
    }

    public void SetRemoteKeyStatus(
      string value)
    {
      try
      {
        connection.GetServerCertificate().SetKeyUsageName(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public int GetRemoteKeyLength()
    {
      return connection.GetServerCertificate().GetKeyUsageFlags();
    }

    /// <summary>
    /// Passes the flags to SetKeyUsageFlags on the server certificate object without checking them.
    /// </summary>
    public void SetRemoteKeyLength(
      int value)
    {
      try
      {
        connection.GetServerCertificate().SetKeyUsageFlags(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetRemoteKeyAlgorithm()
    {
      return connection.GetServerCertificate().GetSignatureAlgorithm();
    }

    /// <summary>
    /// Returns IsConnectionModeSet from the connection, with failures not wrapped.
    /// </summary>
    public bool IsPeerReady()
    {
      return connection.IsConnectionModeSet();
    }

    /// <summary>
    /// Writes through SetConnectionModeEnabled on the connection.
    /// </summary>
    public void SetPeerReady(
      bool value)
    {
      try
      {
        connection.SetConnectionModeEnabled(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The peer key accessors work on GetRemoteCertificate(). This class has no method that
    /// installs or clears that slot, so the object they use is whatever the connection returns.
    /// </summary>
    public string GetPeerKeyValue()
    {
      return connection.GetRemoteCertificate().GetNotAfter();
    }

    public byte[] GetPeerKeyBytes()
    {
      return connection.GetRemoteCertificate().GetPublicBytes();
    }

    /// <summary>
    /// Clones the input, or passes null, before SetKeyData on the remote certificate object.
    /// </summary>
    public void SetPeerKeyBytes(
      byte[] value)
    {
      try
      {
        connection.GetRemoteCertificate().SetKeyData(value != null ? ((byte[])value.Clone()) : null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// StringHelper.CopyRange supplies the bytes for SetKeyData; the range is not checked in this
    /// method.
    /// </summary>
    public void SetPeerKeySlice(
      byte[] data,
      int       offset,
      int       length)
    {
      try
      {
        connection.GetRemoteCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetPeerKeyText(
      string value)
    {
      try
      {
        connection.GetRemoteCertificate().SetKeyData(StringHelper.ToBytes(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetPeerKeyString()
    {
      return connection.GetRemoteCertificate().GetNotBefore();
    }

    public string GetPeerKeyFormat()
    {
      return connection.GetRemoteCertificate().GetExtKeyUsage();
    }

    public void SetPeerKeyFormat(
      string value)
    {
      try
      {
        connection.GetRemoteCertificate().SetExtKeyUsage(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetPeerKeyPassword()
    {
      return connection.GetRemoteCertificate().GetMd5Fingerprint();
    }

    public string GetPeerKeyAlias()
    {
      return connection.GetRemoteCertificate().GetCommonName();
    }

    public string GetPeerKeyHash()
    {
      return connection.GetRemoteCertificate().GetPrivateKeyExport();
    }

    /// <summary>
    /// Boolean from HasPrivateKey on the remote certificate object.
    /// </summary>
    public bool IsPeerKeyEncrypted()
    {
      return connection.GetRemoteCertificate().HasPrivateKey();
    }

    public string GetPeerKeyIssuer()
    {
      return connection.GetRemoteCertificate().GetPrivateKeyInfo();
    }

    public string GetPeerKeySubject()
    {
      return connection.GetRemoteCertificate().GetPrivateKeyExportXml();
    }

    public string GetPeerKeyThumbprint()
    {
      return connection.GetRemoteCertificate().GetKeyAlgorithmName();
    }

    public void SetPeerKeyThumbprint(
      string value)
    {
      try
      {
        connection.GetRemoteCertificate().SetStorePasswordIfOpen(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public int GetPeerKeyVersion()
    {
      return connection.GetRemoteCertificate().GetVersion();
    }

    public string GetPeerKeyFingerprint()
    {
      return connection.GetRemoteCertificate().GetSerialNumber();
    }

    public string GetPeerKeyFriendlyName()
    {
      return connection.GetRemoteCertificate().GetSignature();
    }

    /// <summary>
    /// Returns GetCertData from the remote certificate object, not cloned here.
    /// </summary>
    public byte[] GetPeerKeyRawData()
    {
      return connection.GetRemoteCertificate().GetCertData();
    }

    /// <summary>
    /// The input is cloned before SetCertData, so the stored bytes stay independent of the caller's
    /// array.
    /// </summary>
    public void SetPeerKeyRawData(
      byte[] value)
    {
      try
      {
        connection.GetRemoteCertificate().SetCertData(value != null ? ((byte[])value.Clone()) : null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetPeerKeyRawSlice(
      byte[] data,
      int       offset,
      int       length)
    {
      try
      {
        connection.GetRemoteCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetPeerKeyRawText(
      string value)
    {
      try
      {
        connection.GetRemoteCertificate().SetCertData(StringHelper.ToBytes(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetPeerKeyPath()
    {
      return connection.GetRemoteCertificate().GetStorePassword();
    }

    public void SetPeerKeyPath(
      string value)
    {
      try
      {
        connection.GetRemoteCertificate().SetStorePassword(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Raw store type of the remote certificate object.
    /// </summary>
    public int GetPeerKeyType()
    {
      return connection.GetRemoteCertificate().GetStoreType();
    }

    /// <summary>
    /// Same store type table as the local and server slots. For example, 18 returns "JWKFILE" and
    /// 99 returns "AUTO".
    /// </summary>
    public string GetPeerKeyTypeName()
    {
      try
      {
        int code = GetPeerKeyType();
        switch (code)
        {
          case 0:
            return "USER";
          case 1:
            return "MACHINE";
          case 2:
            return "PFXFILE";
          case 3:
            return "PFXBLOB";
          case 4:
            return "JKSFILE";
          case 5:
            return "JKSBLOB";
          case 6:
            return "PEMKEY_FILE";
          case 7:
            return "PEMKEY_BLOB";
          case 8:
            return "PUBLIC_KEY_FILE";
          case 9:
            return "PUBLIC_KEY_BLOB";
          case 10:
            return "SSHPUBLIC_KEY_BLOB";
          case 11:
            return "P7BFILE";
          case 12:
            return "P7BBLOB";
          case 13:
            return "SSHPUBLIC_KEY_FILE";
          case 14:
            return "PPKFILE";
          case 15:
            return "PPKBLOB";
          case 16:
            return "XMLFILE";
          case 17:
            return "XMLBLOB";
          case 18:
            return "JWKFILE";
          case 19:
            return "JWKBLOB";
          case 20:
            return "SECURITY_KEY";
          case 21:
            return "BCFKSFILE";
          case 22:
            return "BCFKSBLOB";
          case 99:
            return "AUTO";
          default:
            break;
        }
        throw new PgpException("The Enum value '" + code + "' is invalid.");
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetPeerKeyTypeCode(
      int value)
    {
      try
      {
        connection.GetRemoteCertificate().SetStoreType(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Matches the same upper-cased names, then stores through SetPeerKeyTypeCode. For example,
    /// "Jwkblob" stores 19.
    /// </summary>
    public void SetPeerKeyTypeName(
      string value)
    {
      try
      {
        if (value == null)
        {
          throw new PgpException("The Enum string value can't be null.");
        }
        switch (value.ToUpper())
        {
          case "USER":
            SetPeerKeyTypeCode(0);
            break;
          case "MACHINE":
            SetPeerKeyTypeCode(1);
            break;
          case "PFXFILE":
            SetPeerKeyTypeCode(2);
            break;
          case "PFXBLOB":
            SetPeerKeyTypeCode(3);
            break;
          case "JKSFILE":
            SetPeerKeyTypeCode(4);
            break;
          case "JKSBLOB":
            SetPeerKeyTypeCode(5);
            break;
          case "PEMKEY_FILE":
            SetPeerKeyTypeCode(6);
            break;
          case "PEMKEY_BLOB":
            SetPeerKeyTypeCode(7);
            break;
          case "PUBLIC_KEY_FILE":
            SetPeerKeyTypeCode(8);
            break;
          case "PUBLIC_KEY_BLOB":
            SetPeerKeyTypeCode(9);
            break;
          case "SSHPUBLIC_KEY_BLOB":
            SetPeerKeyTypeCode(10);
            break;
          case "P7BFILE":
            SetPeerKeyTypeCode(11);
            break;
          case "P7BBLOB":
            SetPeerKeyTypeCode(12);
            break;
          case "SSHPUBLIC_KEY_FILE":
            SetPeerKeyTypeCode(13);
            break;
          case "PPKFILE":
            SetPeerKeyTypeCode(14);
            break;
          case "PPKBLOB":
            SetPeerKeyTypeCode(15);
            break;
          case "XMLFILE":
            SetPeerKeyTypeCode(16);
            break;
          case "XMLBLOB":
            SetPeerKeyTypeCode(17);
            break;
          case "JWKFILE":
            SetPeerKeyTypeCode(18);
            break;
          case "JWKBLOB":
            SetPeerKeyTypeCode(19);
            break;
          case "SECURITY_KEY":
            SetPeerKeyTypeCode(20);
            break;
          case "BCFKSFILE":
            SetPeerKeyTypeCode(21);
            break;
          case "BCFKSBLOB":
            SetPeerKeyTypeCode(22);
            break;
          case "AUTO":
            SetPeerKeyTypeCode(99);
            break;
          default:
            throw new PgpException("The Enum string value '" + value + "' is invalid.");
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetPeerKeyContainer()
    {
      return connection.GetRemoteCertificate().GetSubjectNameText();
    }

    public void SetPeerKeyContainer(
      string value)
    {
      try
      {
        connection.GetRemoteCertificate().SetKeyAlias(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetPeerKeyUsage()
    {
      return connection.GetRemoteCertificate().GetSubjectAltNames();
    }

    public string GetPeerKeyExpiry()
    {
      return connection.GetRemoteCertificate().GetSubjectKeyHash();
    }

    public string GetPeerKeyIssuerName()
    {
      return connection.GetRemoteCertificate().GetSubjectText();
    }

    public string GetPeerKeyValidity()
    {
      return connection.GetRemoteCertificate().GetIssuerHash();
    }

    public string GetPeerKeyStatus()
    {
      return connection.GetRemoteCertificate().GetKeyUsageName();
    }

    public void SetPeerKeyStatus(
      string value)
    {
      try
      {
        connection.GetRemoteCertificate().SetKeyUsageName(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public int GetPeerKeyLength()
    {
      return connection.GetRemoteCertificate().GetKeyUsageFlags();
    }

    /// <summary>
    /// Passes the flags to SetKeyUsageFlags on the remote certificate object unchecked.
    /// </summary>
    public void SetPeerKeyLength(
      int value)
    {
      try
      {
        connection.GetRemoteCertificate().SetKeyUsageFlags(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetPeerKeyAlgorithm()
    {
      return connection.GetRemoteCertificate().GetSignatureAlgorithm();
    }

    /// <summary>
    /// Returns GetTimeoutSeconds, which the constructor set to 60 when that call succeeded.
    /// </summary>
    public int GetReceiveTimeout()
    {
      return connection.GetTimeoutSeconds();
    }

    /// <summary>
    /// Writes through SetTimeoutSeconds, the same method the constructor uses for its starting
    /// value of 60. No range check is made here.
    /// </summary>
    public void SetReceiveTimeout(
      int value)
    {
      try
      {
        connection.SetTimeoutSeconds(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Returns the string result of IsReady on the connection, unwrapped.
    /// </summary>
    public string GetServerBanner()
    {
      return connection.IsReady();
    }

    /// <summary>
    /// Passes the string to ParseLong on the connection. The method returns nothing, and only
    /// PgpException is converted.
    /// </summary>
    public void SetDefaultSessionName(
      string value)
    {
      try
      {
        connection.ParseLong(
          value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Calls CloseLink with the given string. Only PgpException is converted.
    /// </summary>
    public void SetSessionLabel(
      string value)
    {
      try
      {
        connection.CloseLink(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Calls CloseSession with the given string on the connection.
    /// </summary>
    public void SetSessionAlias(
      string value)
    {
      try
      {
        connection.CloseSession(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Unlike the other getters, this one converts PgpException. It returns whatever ApplyConfig
    /// gives for the string.
    /// </summary>
    public string GetSessionValue(
      string value)
    {
      try
      {
        return connection.ApplyConfig(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Passes host and port to Connect in that order, with no validation in this method.
    /// </summary>
    public void SetSessionSetting(
      string host,
      int       port)
    {
      try
      {
        connection.Connect(
          host,
          port
         );
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Passes session, name and target to OpenIncomingLink on the connection in that order.
    /// </summary>
    public void AddSessionEntry(
      string session,
      string name,
      string target)
    {
      try
      {
        connection.OpenIncomingLink(
          session,
          name,
          target
          );
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Same arguments as AddSessionEntry, but calls OpenOutgoingLink.
    /// </summary>
    public void InsertSessionEntry(
      string session,
      string name,
      string target)
    {
      try
      {
        connection.OpenOutgoingLink(
          session,
          name,
          target
          );
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Calls OpenSession with the single name argument.
    /// </summary>
    public void RemoveSessionEntry(
      string name)
    {
      try
      {
        connection.OpenSession(name
          );
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Calls Disconnect on the connection. The connection object stays assigned; only Dispose
    /// clears the field.
    /// </summary>
    public void ResetSession()
    {
      try
      {
        connection.Disconnect();
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Calls PauseBriefly on the connection and converts a PgpException from it.
    /// </summary>
    public void FlushSession()
    {
      try
      {
        connection.PauseBriefly();
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Calls FetchMessage with the given name.
    /// </summary>
    public void DetachSessionEntry(
      string name)
    {
      try
      {
        connection.FetchMessage(
          name);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Calls Interrupt on the connection, converting any PgpException.
    /// </summary>
    public void BeginSessionTransaction()
    {
      try
      {
        connection.Interrupt();
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Calls Reset on the connection, converting any PgpException.
    /// </summary>
    public void CommitSessionTransaction()
    {
      try
      {
        connection.Reset();
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Calls ResetOutgoingMessage on the connection.
    /// </summary>
    public void RollbackSessionTransaction()
    {
      try
      {
        connection.ResetOutgoingMessage();
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Calls SendMessage with the given name. Failures arrive as CryptoException built from the
    /// PgpException.
    /// </summary>
    public void ReleaseSessionEntry(
     string name)
    {
      try
      {
        connection.SendMessage(
          name);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Virtual, so a subclass can handle an event itself before or instead of forwarding it. Each
    /// of these methods reads listener when it runs and drops the event when none is set. An
    /// exception thrown by the listener propagates to the caller, since none of these methods
    /// catch.
    /// </summary>
    public virtual void NotifyMessage(
      int    code,
      string text)
    {
      if (listener != null)
      {
        listener.OnHeader(code, text);
      }
    }

    /// <summary>
    /// Relays to OnEntry with name, code and text in the order they are received.
    /// </summary>
    public virtual void NotifyStatus(
      string name,
      int       code,
      string text)
    {
      if (listener != null)
      {
        listener.OnEntry(name, code, text);
      }
    }

    /// <summary>
    /// Relays code and text to OnSection.
    /// </summary>
    public virtual void NotifyProgress(
      int    code,
      string text)
    {
      if (listener != null)
      {
        listener.OnSection(code, text);
      }
    }

    /// <summary>
    /// Relays code and text to OnRecord.
    /// </summary>
    public virtual void NotifyWarning(
      int    code,
      string text)
    {
      if (listener != null)
      {
        listener.OnRecord(code, text);
      }
    }

    /// <summary>
    /// Keeps the argument order text, then level, when calling OnValue.
    /// </summary>
    public virtual void NotifyLog(
      string text,
      int       level)
    {
      if (listener != null)
      {
        listener.OnValue(text, level);
      }
    }

    /// <summary>
    /// Relays code, description and details to OnPair unchanged.
    /// </summary>
    public virtual void NotifyError(
      int    code,
      string description,
      string details)
    {
      if (listener != null)
      {
        listener.OnPair(code, description, details);
      }
    }

    /// <summary>
    /// Six-argument OnItem overload. The values array is handed over without the cloning the key
    /// setters use, so the listener and the caller share it.
    /// </summary>
    public virtual void NotifyDataChanged(
      string name,
      int       kind,
      string    label,
      int       index,
      string    text,
      int[]     values)
    {
      if (listener != null)
      {
        listener.OnItem(name, kind, label, index, text, values);
      }
    }

    /// <summary>
    /// Five-argument OnItem overload; same leading arguments as NotifyDataChanged, without the
    /// array.
    /// </summary>
    public virtual void NotifyRecord(
      string name,
      int       kind,
      string    label,
      int       index,
      string    text)
    {
      if (listener != null)
      {
        listener.OnItem(name, kind, label, index, text);
      }
    }

    /// <summary>
    /// Seven-argument OnItem overload, adding the two ints first and second after the text.
    /// </summary>
    public virtual void NotifyRecordDetail(
      string name,
      int       kind,
      string    label,
      int       index,
      string    text,
      int       first,
      int       second)
    {
      if (listener != null)
      {
        listener.OnItem(name, kind, label, index, text, first, second);
      }
    }

    /// <summary>
    /// The data and flags arrays go to OnBlob as they are; no copy is made here.
    /// </summary>
    public virtual void ForwardBlob(
      byte[]    data,
      string    first,
      string    second,
      string    third,
      bool[]    flags)
    {
      if (listener != null)
      {
        listener.OnBlob(
        data,
        first,
        second,
        third,
        flags
        );
      }
    }

    /// <summary>
    /// Relays a single string to OnText when a listener is set.
    /// </summary>
    public virtual void ForwardMessage(
      string text)
    {
      if (listener != null)
      {
        listener.OnText(text);
      }
    }

  }
}
