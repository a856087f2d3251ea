namespace talvoria
{
/// <summary>A Diffie-Hellman key encapsulator.</summary>
internal sealed class Rme : RVj
{
  /// <summary>Required initialization.</summary>
  /// <param name="context">Context object that this cryptor is part of.</param>
  /// <param name="cryptokiExtension">Extension object of the cryptoki library.</param>
  public Rme(object context, object cryptokiExtension) : base(context, cryptokiExtension, 6) => this.w(2048);

  /// <summary>Encapsulates a key.</summary>
  /// <param name="recipientKey">Recipient's public key to encrypt.</param>
  /// <returns>
  /// The encapsulated key.
  /// </returns>
  public byte[] I(byte[] recipientKey) => o(recipientKey, false);

  /// <summary>Decapsulates a key.</summary>
  /// <param name="encapsulatedKey">Encapsulated key to decrypt.</param>
  /// <returns>
  /// The decapsulated key.
  /// </returns>
  public byte[] g(byte[] encapsulatedKey) => B(encapsulatedKey, false);
}
}
