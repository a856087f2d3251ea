/*
 * Mutable pair of strings that both start empty; the two-argument constructor stores its arguments
 * as given, and each setter replaces one side independently.
 */
namespace Ixvazo
{
	/// <summary>
	/// Holds a name and its value.
	/// </summary>
	internal sealed class NameValuePair : AtomBase
  {
    private string _name = "";
    private string _value = "";
    public NameValuePair()
    {
    }

    public NameValuePair(string name, string value)
    {
      _name = name;
      _value = value;
    }

    public string GetName()
    {
      return _name;
    }

    public string GetValue()
    {
      return _value;
    }
    public void SetName(string _val)
    {
      _name = _val;
    }

    public void SetValue(string _val)
    {
      _value = _val;
    }
  }
}
