/*
 * Collects archive output into an optional TextBuffer. Setting a target turns streaming on, and
 * each chunk reported through RaiseProgress is appended to it, or dropped when no target is set.
 */
namespace Ixvazo
{
internal sealed class DataSink : TarArchive {
  internal TextBuffer Target;

  public DataSink(object listener, object owner) : base(listener, owner) {
    Target = null;
  }

  public void SetTarget(TextBuffer n) {
    Target = n;
    base.SetStreamEnabled(Target != null);
  }

  public void Reset() {
    ResetState();
    SetTarget(null);
  }

  protected internal override void RaiseProgress(byte[] data, string entryName, long processedBytes, int percent) {
    if (Target != null) {
      Target.Append(data);
    }
  }
}
}
