namespace Ixvazo
{
    /// <summary>
    /// Forwards connection events to the object
    /// passed in the first constructor param
    /// </summary>
    internal class CallbackSession : UdpControl
    {
        private IPacketWriter? objCon;
        /// <summary>
        /// Constructor accepts a connection object that implements IPacketWriter
        /// </summary>
        /// <param name="target"></param>
        /// <param name="owner"></param>
        internal CallbackSession(object target, object owner) : base(owner)
        {
            // A target that does not implement IPacketWriter is ignored, and every event forward
            // then does nothing.
            if (target is IPacketWriter)
            {
                objCon = (IPacketWriter?)target;
            }
        }
        /// <summary>
        /// Returns an empty host name
        /// </summary>
        /// <returns></returns>
        protected override string GetLocalHostName()
        {
            return "";
        }
        /// <summary>
        /// Opens the socket using the base implementation
        /// </summary>
        protected override void OpenSocket()
        {
            base.OpenSocket();
        }
        /// <summary>
        /// Closes the socket using the base implementation
        /// </summary>
        protected override void CloseSocket()
        {
            base.CloseSocket();
        }
        /// <summary>
        /// Handles the connection related configuration properties
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        protected internal override string ApplyConfigProperty(ConfigProperty property)
        {
            // "UstorleLixion" and "AcceptData" with no value read the current flag. With a value,
            // they set it and return an empty string.
            if (property.IsNamed("UstorleLixion"))
            {
                if (!property.IsValueless())
                {
                    SetConnectToRemote(property.GetBooleanValue());
                    return "";
                }
                return GetConnectToRemote().ToString() ?? "";
            }
            if (property.IsNamed("AcceptData"))
            {
                if (!property.IsValueless())
                {
                    SetReceiveEnabled(property.GetBooleanValue());
                    return "";
                }
                return GetReceiveEnabled().ToString() ?? "";
            }
            // "DataToSend" is write-only. With no value it falls through to the base class
            // handler.
            if (property.IsNamed("DataToSend") && !property.IsValueless())
            {
                // The property text is converted to bytes and sent immediately.
                byte[] value = StringHelper.HexToBytes(property.GetRawValue()!);
                WriteRecordedData(value);
                return "";
            }
            return base.ApplyConfigProperty(property);
        }
        /// <summary>
        /// Forwards received data to the connection object
        /// </summary>
        /// <param name="data"></param>
        /// <param name="host"></param>
        /// <param name="port"></param>
        public override void OnDataReceived(byte[] data, string host, int port)
        {
            // Received data is dropped once an error has been recorded, so the connection only
            // sees data while the session has no errors.
            if (objCon != null && ((SecurityProvider)this).LastError == null)
            {
                objCon.WriteBytes(data, host, port);
            }
        }
        /// <summary>
        /// Forwards token codes to the connection object
        /// </summary>
        /// <param name="code"></param>
        /// <param name="text"></param>
        public override void WriteTokenCode(int code, string? text)
        {
            // Token codes are forwarded even after an error, so the connection still sees the
            // failure.
            if (objCon != null)
            {
               objCon.WriteStatus(code, text);
            }
        }
        /// <summary>
        /// Notifies the connection object that the socket is writable
        /// </summary>
        public override void OnWritable()
        {
            // Writable notices are held back after an error, the same as received data.
            if (objCon != null && ((SecurityProvider)this).LastError == null) 
            {
                objCon.Flush();
            }
        }
    }

}
