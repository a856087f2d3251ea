using System;
namespace Ixvazo
{
    /// <summary>
    /// Wraps a LoggerBase session, turns its PgpException into CryptoException and passes session
    /// callbacks on to an optional IIdWriter sink.
    /// </summary>
    internal class ProtocolSession : IPathWriter2, IDisposable
    {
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

        /// <summary>
        /// When owner is null the session itself is passed as owner, so the inner object always
        /// gets a non-null owner.
        /// </summary>
        public ProtocolSession(IIdWriter sink, object owner)
        {
            this.sink = sink;
            // A PgpException during setup is swallowed, which can leave session null; later calls
            // then throw NullReferenceException rather than CryptoException.
            try
            {
                this.session = new LoggerBase(this, ((owner != null) ? owner : this));
                // Sets starting values through the same setters the public methods use: empty
                // strings, 88, 60 and false.
                this.session.N("");
                this.session.F(88);
                this.session.w("");
                this.session.U("");
                this.session.qR(60);
                this.session.j("");
                this.session.g(false);
            }
            catch(PgpException)
            {

            }
        }

        /// <summary>
        /// Safe to call more than once, because session is set to null after the first dispose.
        /// </summary>
        public void Dispose()
        {
            if(this.session != null)
            {
                this.session.Dispose();
                this.session = null;
            }
        }

        /// <summary>
        /// Passing null stops forwarding; the Forward methods check for null before every call.
        /// </summary>
        public void SetSink(IIdWriter sink)
        {
            this.sink = sink;
        }

        /// <summary>
        /// Getters are not wrapped, so any exception from the session reaches the caller unchanged.
        /// </summary>
        public byte[] GetBytes()
        {
            return this.session.Q();
        }

        public string GetText()
        {
            return this.session.P();
        }

        /// <summary>
        /// Setters and operations rethrow PgpException as CryptoException, with the original as the
        /// argument.
        /// </summary>
        public void SetTitle(string title)
        {
            try
            {
                this.session.N(title);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetLength()
        {
            return this.session.K();
        }

        public void SetCode(int code)
        {
            try
            {
                this.session.F(code);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetLabel()
        {
            return this.session.U();
        }

        public void SetTag(string tag)
        {
            try
            {
                this.session.w(tag);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetTagValue()
        {
            return this.session.w();
        }

        public void SetPath(string path)
        {
            try
            {
                this.session.U(path);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetLimit()
        {
            return this.session.oR();
        }

        public void SetLimit(int limit)
        {
            try
            {
                this.session.qR(limit);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetHost()
        {
            return this.session.E();
        }

        public void SetHost(string host)
        {
            try
            {
                this.session.j(host);
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public bool IsEnabled()
        {
            return this.session.Y();
        }

        public void SetEnabled(bool enabled)
        {
            try
            {
                this.session.g(enabled);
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
                this.session.xU();
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Goes through the SecurityProvider cast, so session must derive from or convert to
        /// SecurityProvider, or this throws InvalidCastException.
        /// </summary>
        public string Transform(string value)
        {
            try
            {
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
                this.session.ot();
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
                this.session.oW();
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
                this.session.ol();
            }
            catch(PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Callback from the session; dropped without error when no sink is set.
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
