namespace talvoria
{
/// <summary>A Camellia cryptor.</summary>
internal sealed class RmQ : RVj
{
  /// <summary>Required initialization.</summary>
  /// <param name="context">Context object that this cryptor is part of.</param>
  /// <param name="cryptokiExtension">Extension object of the cryptoki library.</param>
  public RmQ(object context, object cryptokiExtension) : base(context, cryptokiExtension, 8) => this.w(192);
}
}
