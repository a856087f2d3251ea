/*
 * Secret subkey packet: SecretKeyPacket with packet tag 7.
 */
namespace Ixvazo {
    sealed class SecretSubkeyPacket: SecretKeyPacket {
        /// <summary>
        /// Casts to Packet because SecretKeyPacket.SetTag sets S2K usage.
        /// </summary>
        public SecretSubkeyPacket() {
            ((Packet)this).SetTag(7);//Packet.SECRET_SUBKEY
        }
    }
}
