/*
 * Gives every ICursorWriter callback an empty virtual body, so a subclass overrides only the
 * events it handles and ignores the rest.
 */
namespace Ixvazo 
{
internal abstract class EventSinkBase8 : ICursorWriter
{
  public virtual void OnHeader(int height, string filepath)
  {
  }

  public virtual void OnEntry(string width, int height, string colorspace)
  {
  }

  public virtual void OnSection(int height, string filepath)
  {
  }

  public virtual void OnRecord(int height, string filepath)
  {
  }

  public virtual void OnValue(string filepath, int length)
  {
  }

  public virtual void OnPair(int height, string filepath, string exif_data)
  {
  }

  /// <summary>
  /// The three OnItem overloads share their first five parameters and differ only in trailing int
  /// data: an array here, none in the next, two values in the one after.
  /// </summary>
  public virtual void OnItem(string filepath, int type, string col_spc, int dimensions, string default_bestfit_algorithm, int[] quad)
  {
  }

  public virtual void OnItem(string filepath, int type, string col_spc, int dimensions, string default_bestfit_algorithm)
  {
  }

  public virtual void OnItem(string filepath, int type, string col_spc, int dimensions, string default_bestfit_algorithm, int first, int second)
  {
  }

  public virtual void OnBlob(byte[] compressedTiff, string filepath, string title, string comment, bool[] flags)
  {
  }

  public virtual void OnText(string msg)
  {
  }

  /// <summary>
  /// Protected, so instances exist only as subclasses.
  /// </summary>
  protected EventSinkBase8()
  {
  }
}
}
