/*
 * Runs an elliptic-curve key agreement between a peer key and a local key. The peer key must exist
 * first, through ImportPeerKey, SetCurveId or SetNamedCurve, because CreateGeneric reads its
 * curveId to make a matching local key. SetEphemeralKey can supply the local key instead. The
 * shared secret is computed from both keys on each GetSharedSecret call, so the BigIntegerValue
 * setters and ComputeSharedSecret are empty.
 */
namespace Ixvazo;
sealed class EcdhKeyExchange:DhAgreement{
CertificateKey localKey;
CertificateKey peerKey;
/// <summary>
/// Keys for which IsShortWeierstrass() is true encode their point through EncodePublicPoint(false);
/// any other key returns its raw rawPublicKey bytes.
/// </summary>
public override byte[] GetPublicBytes(){if(localKey.IsWeierstrassCurve())return localKey.EncodePoint(false);return localKey.rawPublicKey;}

public override byte[] GetPaddedPublicValue(){return GetPublicBytes();}

public override void SetOwnPublicValue(BigIntegerValue e){}

public override void SetPeerValue(BigIntegerValue e){}

public override void ComputeSharedSecret(){}

/// <summary>
/// The size argument is ignored; the local key's size follows the peer curve, so peerKey must
/// already be set.
/// </summary>
public override void GenerateExponent(int e){CreateGeneric();}

public override byte[] GetSharedSecret(){return CryptoUtilities.ComputeSharedSecret(localKey,peerKey);}

public override byte[] GetPaddedSharedSecret(){return GetSharedSecret();}

public void CreateGeneric(){
localKey=(CertificateKey)CryptoUtilities.CreateEcdhKey(peerKey.curveId);
}

public void SetEphemeralKey(CertificateKey e){localKey=e;}
/// <summary>
/// For Weierstrass curves PrimeBitLength comes from the decoded X coordinate, so a 32-byte X gives
/// 256. Other keys store the bytes as given, so 32 bytes also give 256.
/// </summary>
public override void ReceivePeerValue(byte[] e){if(peerKey.IsWeierstrassCurve()){peerKey.SetPublicKey(e);PrimeBitLength=peerKey.publicX==null?0:peerKey.publicX.Length*8;return;}
peerKey.rawPublicKey=e;PrimeBitLength=e.Length*8;}

public void ImportPeerKey(CertificateKey e){if(peerKey==null)peerKey=new CertificateKey();
peerKey.CopyFrom(e,false);PrimeBitLength=peerKey.GetKeySize();
}

public void SetCurveId(int e){if(peerKey==null)peerKey=new CertificateKey();
peerKey.curveId=e;}

/// <summary>
/// For example, code 29 selects curve index 5. When f is true, RequestedSize keeps the code 29, not
/// the index.
/// </summary>
public void SetNamedCurve(int e,bool f){int k=MapToCurveIndex(e);SetCurveId(k);
if(f)RequestedSize=e;
}

public int GetCurveAlgorithm(){return MapCurveToAlgorithm(peerKey.curveId);}

/// <summary>
/// The two mappings are not inverses: indices 3 and 5 both give 29, but 29 maps back only to 5.
/// </summary>
public static int MapCurveToAlgorithm(int e){
switch(e){
case 0:
return 23;
case 1:
return 24;
case 2:
return 25;
case 3:
case 5:
return 29;
case 4:
case 6:
return 30;
default:
throw new PgpException("Unknown ECC curve algorithm.");
}
}

public static int MapToCurveIndex(int e){
switch(e){
case 23:
return 0;
case 24:
return 1;
case 25:
return 2;
case 29:
return 5;
case 30:
return 6;
}
throw new PgpException("Unknown TLS ECC curve id.");
}
}
