namespace Ixvazo
{
  using System;

  /// <summary>
  /// Transfer data structure used for the file transfer function.
  /// <para> This object is not used to providing API.</para>
  /// </summary>
  internal sealed class ChannelRequest
  {
    /// <summary>
    /// Holds data only, with no behaviour of its own. Enabled starts true, and each string field
    /// starts empty rather than null.
    /// </summary>
    public long Position;
    public ByteStream2 Stream;
    public bool IsEof;
    public bool Enabled = true;
    public string Command = "";
    public string WorkingDirectory = "";
    public string Environment = "";
    public string Description = "";

    public ChannelRequest()
    {
    }
  }
}
