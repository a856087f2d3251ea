/*
 * Wraps a LoggerBase behind IPathWriter2. Paired getters and setters map onto the session's KDC
 * host, KDC port, password, service principal, timeout, user and UseTcp settings, and Start,
 * Flush, Reset and Stop run its authenticate, service-ticket, reset and abort steps. Setters and
 * actions turn a PgpException into a CryptoException, while getters let it through. Events come
 * back through the virtual Forward methods to an optional IIdWriter sink. The session is created
 * and given defaults in the constructor and released by Dispose.
 */
using System;
namespace Ixvazo
{
    internal class ProtocolSession : IPathWriter2, IDisposable
    {
        /// <summary>
        /// Owned by this instance and released by Dispose; null if the LoggerBase constructor
        /// threw.
        /// </summary>
        LoggerBase session;

        IIdWriter sink;

        public ProtocolSession()
            : this((IIdWriter)null)
        {

        }

        public ProtocolSession(IIdWriter sink)
            : this(sink, (object)null)
        {

        }

        public ProtocolSession(IIdWriter sink, object owner)
        {
            this.sink = sink;
            // A PgpException anywhere in this block is swallowed. From a setter, it leaves session
            // in place with only the earlier defaults applied; from the LoggerBase constructor, it
            // leaves session null, which Dispose checks for.
            try
            {
                // A null owner becomes this instance. The defaults set below are an empty host,
                // password, principal and user, KDC port 88 (the usual KDC port), a timeout of 60
                // and UseTcp false.
                this.session = new LoggerBase(this, ((owner != null) ? owner : this));
                this.session.SetKdcHost("");
                this.session.SetKdcPort(88);
                this.session.SetPassword("");
                this.session.SetServicePrincipal("");
                this.session.SetTimeout(60);
                this.session.SetUser("");
                this.session.SetUseTcp(false);
            }
            catch(PgpException)
            {

            }
        }

        public void Dispose()
        {
            if(this.session != null)
            {
                this.session.Dispose();
                // Clearing the field makes repeated Dispose calls harmless.
                this.session = null;
            }
        }

        public void SetSink(IIdWriter sink)
        {
            this.sink = sink;
        }

        public byte[] GetBytes()
        {
            // Getters read straight from the session with no try block, so a PgpException reaches
            // the caller unwrapped; this one returns the ticket.
            return this.session.GetTicket();
        }

        /// <summary>
        /// Each getter below pairs with the setter after it on one session property; this pair uses
        /// the KDC host.
        /// </summary>
        public string GetText()
        {
            return this.session.GetKdcHost();
        }

        public void SetTitle(string title)
        {
            try
            {
                this.session.SetKdcHost(title);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetLength()
        {
            return this.session.GetKdcPort();
        }

        public void SetCode(int code)
        {
            try
            {
                this.session.SetKdcPort(code);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetLabel()
        {
            return this.session.GetPassword();
        }

        public void SetTag(string tag)
        {
            try
            {
                this.session.SetPassword(tag);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetTagValue()
        {
            return this.session.GetServicePrincipal();
        }

        public void SetPath(string path)
        {
            try
            {
                this.session.SetServicePrincipal(path);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetLimit()
        {
            return this.session.GetTimeout();
        }

        public void SetLimit(int limit)
        {
            try
            {
                this.session.SetTimeout(limit);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetHost()
        {
            return this.session.GetUser();
        }

        public void SetHost(string host)
        {
            try
            {
                this.session.SetUser(host);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public bool IsEnabled()
        {
            return this.session.GetUseTcp();
        }

        public void SetEnabled(bool enabled)
        {
            try
            {
                this.session.SetUseTcp(enabled);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void Start()
        {
            try
            {
                // Calls Authenticate with whatever settings the session holds at this point.
                this.session.Authenticate();
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string Transform(string value)
        {
            try
            {
                // Calls ApplyConfig through a SecurityProvider reference and returns its result.
                return ((SecurityProvider)this.session).ApplyConfig(value);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void Flush()
        {
            try
            {
                // Flush requests a service ticket; Reset restores the session's defaults and Stop
                // aborts the exchange, each wrapped the same way.
                this.session.RequestServiceTicket();
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void Reset()
        {
            try
            {
                this.session.ResetToDefaults();
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void Stop()
        {
            try
            {
                this.session.AbortExchange();
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Forward methods are virtual, pass their arguments unchanged to the sink and do nothing
        /// while sink is null.
        /// </summary>
        public virtual void ForwardNotice(int code, string text)
        {
            if(this.sink != null)
            {
                this.sink.OnNotice(code, text);
            }
        }

        public virtual void ForwardFault(int code, string text, string detail)
        {
            if(this.sink != null)
            {
                this.sink.OnFault(code, text, detail);
            }
        }

        public virtual void ForwardPayload(int code, string text)
        {
            if(this.sink != null)
            {
                this.sink.OnPayload(code, text);
            }
        }
    }
}
