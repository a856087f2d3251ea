namespace talvoria
{
/// <summary>An RC2 cryptor.</summary>
internal sealed class RmA : RVj
{
  /// <summary>Required initialization.</summary>
  /// <param name="context">Context object that this cryptor is part of.</param>
  /// <param name="cryptokiExtension">Extension object of the cryptoki library.</param>
  public RmA(object context, object cryptokiExtension) : base(context, cryptokiExtension, 7) {}

  /// <summary>Sets the number of rounds used in the round function.</summary>
  public void a(int value) => JL(value);

  /// <summary>Gets the number of rounds used in the round function.</summary>
  /// <returns>
  /// The number of rounds used in the key schedule.
  /// </returns>
  public int a() => ns();
}
}
