/*
 * Pairs a user attribute packet, which takes the body set through SetUserAttribute, with its
 * certification signatures. AddCertification and CollectCertifications pass the signature objects
 * themselves, while Clone builds new signature packets from their bodies.
 */
namespace Ixvazo
{
internal sealed class UserAttributeGroup : AtomBase, System.ICloneable {
  private UserAttributePacket userAttribute = new UserAttributePacket();

  private ObjectList certifications = new ObjectList();

  public UserAttributeGroup() {
    userAttribute.ResetBuffer();
  }

  internal void SetUserAttribute(UserAttributePacket c) {
    userAttribute.SetBody(c.GetBody(), c.GetBodyLength());
  }

  public UserAttributePacket GetUserAttribute() {
    return userAttribute;
  }

  public void AddCertification(SignaturePacket c) {
    certifications.Add((object)c);
  }

  /// <summary>
  /// Appends the certifications to c in the order they were added.
  /// </summary>
  public void CollectCertifications(ObjectList c) {
    for (int d = 0; d < certifications.GetCount(); d++) {
      Packet f = (Packet)certifications.Get(d);
      c.Add((object)f);
    }
  }

  public override object Clone() {
    UserAttributeGroup c = new UserAttributeGroup();
    c.SetUserAttribute(userAttribute);
    for (int d = 0; d < certifications.GetCount(); d++) {
      SignaturePacket f = new SignaturePacket();
      SignaturePacket i = (SignaturePacket)certifications.Get(d);
      f.SetBody(((Packet)i).GetBody(), i.GetBodyLength());
      c.certifications.Add((object)f);
    }
    return c;
  }
}
}
