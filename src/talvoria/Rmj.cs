/*
 * Holds a named entry with a flag, an index and two pairs of parallel lists: keys with attributes,
 * and subject keys with subject attributes. Lookups scan a key list and copy the attribute at the
 * matching position into the caller's buffer.
 */
namespace talvoria
{
internal sealed class Rmj
{
  private bool flag;
  private int index;
  private RBP keys = new RBP();
  private RBP attributes = new RBP();
  private RBP subjectKeys = new RBP();
  private RBP subjectAttributes = new RBP();
  private RBx name = new RBx();

  public Rmj() => this.J();

  /// <summary>
  /// The constructor relies on this for its initial state, which has an index of -1.
  /// </summary>
  public void J()
  {
    keys.e();
    attributes.e();
    subjectKeys.e();
    subjectAttributes.e();
    name.w();
    flag = false;
    this.index = -1;
  }

  public string T() => name.f();

  public void q(string value) => name.q(value);

  public bool a() => flag;

  public void v(bool value) => flag = value;

  public void o(string keyValue, string attribValue)
  {
    // Both lists grow together, so position i of keys matches position i of attributes; the
    // subject pair below works the same way.
    keys.p(keyValue);
    attributes.p(attribValue);
  }

  public void X(string keyValue, string attribValue)
  {
    subjectKeys.p(keyValue);
    subjectAttributes.p(attribValue);
  }

  public bool e(string keyValue, RBx attribValue) => J(keys, attributes, keyValue, attribValue);

  public static bool J(RBP keyValues, RBP attribValues, string keyValue, RBx attribValue)
  {
    RBx buffer = new RBx();
    buffer.q(keyValue);
    for (int i = 0; i < keyValues.s(); i++)
    {
      // The first match wins, so a duplicate key's later attribute is never returned. With no
      // match the buffer is left untouched.
      if (buffer.v(keyValues.L(i)))
      {
        attribValue.q(attribValues.L(i));
        return true;
      }
    }
    return false;
  }

  public bool s(string subject, RBx attribValue)
  {
    RBx buffer = new RBx();
    buffer.q(subject);
    for (int i = 0; i < subjectKeys.s(); i++)
    {
      if (buffer.v(subjectKeys.L(i)))
      {
        attribValue.q(subjectAttributes.L(i));
        return true;
      }
    }
    return false;
  }

  public bool D(string s, RBx attribValue)
  {
    RBx subject = new RBx();
    RBx candidate = new RBx();
    int position;
    subject.q(s);
    // When a colon is present, R is applied just past the first one, both here and on each
    // candidate, so both are compared in the same form; for "a:b" R gets 2.
    position = subject.Ac(":");
    if (position >= 0)
      subject.R(position + 1);
    for (int i = 0; i < subjectKeys.s(); i++)
    {
      candidate.q(subjectKeys.L(i));
      position = candidate.Ac(":");
      if (position >= 0)
        candidate.R(position + 1);
      if (subject.v(candidate.f()))
      {
        attribValue.q(subjectAttributes.L(i));
        return true;
      }
    }
    return false;
  }

  public int c() => this.index;

  public void g(int value) => this.index = value;

  public void T(RBP value) => g(value, false);

  public void e(RBP value)
  {
    for (int i = 0; i < attributes.s(); i++)
    {
      // Only attributes not yet in the list (J gives -1) are appended.
      if (value.J(attributes.L(i)) == -1)
        value.p(attributes.L(i));
    }
  }

  public void g(RBP value, bool onlyNew)
  {
    for (int i = 0; i < keys.s(); i++)
    {
      if (onlyNew == false || value.J(keys.L(i)) == -1)
        value.p(keys.L(i));
    }
  }

  public void M(RBP value)
  {
    for (int i = 0; i < subjectKeys.s(); i++)
      value.p(subjectKeys.L(i));
  }

  public override string ToString()
  {
    RBx text = new RBx();
    text.q(name.ToString());
    text.f(": ");
    text.f(keys.ToString());
    return text.ToString();
  }
}
}
