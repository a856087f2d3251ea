/*
 * Translates between the algorithm URIs of XML Signature and XML Encryption and short text names.
 * It also provides string, tokenizing, XML-reading and progress-reporting helpers for code built
 * on XmlStreamParser. Every mapping method is a chain of equality tests against the constants
 * below, and the first match writes its counterpart into the caller's TextBuffer or returns it.
 * When nothing matches, some methods copy the input through, some write or return a fixed default,
 * and the rest leave the buffer as it was, so callers that need to detect a miss must preset the
 * buffer. The string helpers share the private workBuffer, and progress and notification calls go
 * to the optional Context and do nothing while it is null.
 */
using System;
using System.Linq;

namespace Ixvazo
{
    /// <summary>
    /// Derives from XmlStreamParser, but the Read*Into helpers work on a parser passed in, not on
    /// this instance. The constants are protected internal or public so that derived and nearby
    /// code can use the same URI and name strings.
    /// </summary>
    internal class XmlCryptoUtilities : XmlStreamParser
    {
        //// constants, defaults, enumerated types, etc.

        protected internal const int StateStart = 600;

        /// <summary>
        /// Together with StateStart these form fifteen consecutive codes, 600 through 614, each one
        /// above the last.
        /// </summary>
        protected internal const int StateReading = 601;
        protected internal const int StateWriting = 602;
        protected internal const int StateFlushing = 603;
        protected internal const int StateClosed = 604;
        protected internal const int StateFailed = 605;
        protected internal const int StateRetry = 606;
        protected internal const int StateSkip = 607;
        protected internal const int StateCommit = 608;
        protected internal const int StateRollback = 609;
        protected internal const int StateHeader = 610;
        protected internal const int StateBody = 611;
        protected internal const int StateFooter = 612;
        protected internal const int StateDone = 613;
        protected internal const int StateAborted = 614;

        protected internal const int ModeNone3 = 0;
        protected internal const int ModeInclusive = 1;

        protected internal const int ModeExclusive = 2;

        protected internal const int KindZero = 0;
        protected internal const int KindOne = 1;
        protected internal const int KindTwo = 2;
        protected internal const int KindThree = 3;
        protected internal const int KindFour = 4;
        protected internal const int KindFive = 5;

        /// <summary>
        /// Levels run from 0 to 7. NotifyInfo, ParseLong and NotifyError pass the literals 1, 2 and
        /// 3, which equal LevelLow, LevelMedium and LevelHigh.
        /// </summary>
        protected internal const int LevelNone = 0;
        protected internal const int LevelLow = 1;
        protected internal const int LevelMedium = 2;
        protected internal const int LevelHigh = 3;
        protected internal const int LevelCritical = 4;
        protected internal const int LevelDebug = 5;
        protected internal const int LevelTrace = 6;
        protected internal const int LevelVerbose = 7;

        /// <summary>
        /// Most algorithm URIs below start with one of these namespaces, and the mapping methods
        /// compare the full strings exactly.
        /// </summary>
        protected internal const string XmlDsigNamespace = "http://www.w3.org/2000/09/xmldsig#";
        protected internal const string XmlEncNamespace = "http://www.w3.org/2001/04/xmlenc#";
        protected internal const string XmlEnc11Namespace = "http://www.w3.org/2009/xmlenc11#";

        // signatures
        protected internal const string RsaMd5Uri = "http://www.w3.org/2001/04/xmldsig-more#rsa-md5";
        /// <summary>
        /// Within this class, only RsaSha1Uri, RsaSha256Uri, DsaSha1Uri and HmacSha1Uri have text
        /// names in MapSignatureUriToName. The SHA-224, SHA-384, SHA-512 and MD5 RSA URIs are
        /// produced only from digest names by MapDigestNameToUriCompat.
        /// </summary>
        protected internal const string RsaSha512Uri = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512";
        protected internal const string RsaSha384Uri = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha384";
        protected internal const string RsaSha224Uri = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha224";
        protected internal const string RsaSha256Uri = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
        protected internal const string RsaSha1Uri = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
        protected internal const string HmacSha1Uri = "http://www.w3.org/2000/09/xmldsig#hmac-sha1";
        protected internal const string DsaSha1Uri = "http://www.w3.org/2000/09/xmldsig#dsa-sha1";
        protected internal const string EnvelopedSignatureUri = "http://www.w3.org/2000/09/xmldsig#enveloped-signature";
        protected internal const string Base64TransformUri = "http://www.w3.org/2000/09/xmldsig#base64";

        // c14n methods
        protected internal const string ExcC14nNamespace = "http://www.w3.org/2001/10/xml-exc-c14n#";
        /// <summary>
        /// The mapping methods use ExcC14nNamespace, the line above, as the URI for plain exclusive
        /// canonicalization, and this #WithComments form for the variant that keeps comments.
        /// </summary>
        protected internal const string ExcC14nWithCommentsUri = "http://www.w3.org/2001/10/xml-exc-c14n#WithComments";
        protected internal const string C14nUri = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315";
        protected internal const string C14nWithCommentsUri = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315#WithComments";
        protected internal const string C14n11Uri = "http://www.w3.org/2006/12/xml-c14n11";
        protected internal const string C14n11WithCommentsUri = "http://www.w3.org/2006/12/xml-c14n11#WithComments";

        // encryption mask generation functions
        protected internal const string Mgf1Sha1Uri = "http://www.w3.org/2009/xmlenc11#mgf1sha1";
        protected internal const string Mgf1Sha224Uri = "http://www.w3.org/2009/xmlenc11#mgf1sha224";
        protected internal const string Mgf1Sha256Uri = "http://www.w3.org/2009/xmlenc11#mgf1sha256";
        protected internal const string Mgf1Sha384Uri = "http://www.w3.org/2009/xmlenc11#mgf1sha384";
        protected internal const string Mgf1Sha512Uri = "http://www.w3.org/2009/xmlenc11#mgf1sha512";

        // digests
        public const string Sha512EncUri = "http://www.w3.org/2001/04/xmlenc#sha512";
        public const string Sha384DigestUri = "http://www.w3.org/2001/04/xmldsig-more#sha384";
        public const string Sha256EncUri = "http://www.w3.org/2001/04/xmlenc#sha256";
        public const string Sha224DigestUri = "http://www.w3.org/2001/04/xmldsig-more#sha224";
        public const string Sha1DigestUri = "http://www.w3.org/2000/09/xmldsig#sha1";
        public const string Md5DigestUri = "http://www.w3.org/2001/04/xmldsig-more#md5";

        // signatures in text format
        protected internal const string RsaSha1Name = "RSA-SHA1";
        protected internal const string RsaSha256Name = "RSA-SHA256";
        protected internal const string DsaSha1Name = "DSA-SHA1";
        protected internal const string HmacSha1Name = "HMAC-SHA1";

        // c14n methods in text format
        protected internal const string C14nName = "C14N";
        protected internal const string C14nCommentsName = "C14N_COMMENTS";
        protected internal const string C14n11Name = "C14N11";
        protected internal const string C14n11CommentsName = "C14N11_COMMENTS";
        protected internal const string ExcC14nName = "EXC_C14N";
        protected internal const string ExcC14nCommentsName = "EXC_C14N_COMMENTS";

        // transforms
        protected internal const string EnvelopedName = "ENVELOPED";
        protected internal const string Base64Name = "BASE64";

        // digests in text format
        public const string Sha1Name = "SHA1";
        public const string Sha224Name = "SHA224";
        public const string Sha384Name = "SHA384";
        public const string Sha256Name = "SHA256";
        public const string Sha512Name = "SHA512";
        public const string Md5Name = "MD5";

        // canonicalization modes
        public const int DigestKindNone = 0;
        /// <summary>
        /// SetEncoding and C14nIndexToName use the values 0 to 5 as indexes for the six
        /// canonicalization names, in the order C14N, C14N_COMMENTS, C14N11, C14N11_COMMENTS,
        /// EXC_C14N, EXC_C14N_COMMENTS.
        /// </summary>
        public const int DigestKindSha1 = 1;
        public const int DigestKindSha224 = 2;
        public const int DigestKindSha256 = 3;
        public const int DigestKindSha384 = 4;
        public const int DigestKindSha512 = 5;

        /// <summary>
        /// Same text as Sha1Name.
        /// </summary>
        public const string Sha1ShortName = "SHA1";

        // cipher
        // algorithm
        public const string Aes256CbcUri = "http://www.w3.org/2001/04/xmlenc#aes256-cbc";
        /// <summary>
        /// CipherUriToAlgorithmName and CipherNameToUri map the eight block cipher URIs here. The
        /// three RSA key-transport URIs are not in those maps, and ParseIntLenient tests for the
        /// two OAEP ones.
        /// </summary>
        public const string Aes128CbcUri = "http://www.w3.org/2001/04/xmlenc#aes128-cbc";
        public const string Aes128GcmUri = "http://www.w3.org/2009/xmlenc11#aes128-gcm";
        public const string Aes192GcmUri = "http://www.w3.org/2009/xmlenc11#aes192-gcm";
        public const string Aes256GcmUri = "http://www.w3.org/2009/xmlenc11#aes256-gcm";
        public const string Aes192CbcUri = "http://www.w3.org/2001/04/xmlenc#aes192-cbc";
        public const string TripleDesCbcUri = "http://www.w3.org/2001/04/xmlenc#tripledes-cbc";
        public const string DesCbcUri = "http://www.w3.org/2001/04/xmlenc#des-cbc";
        public const string RsaOaepMgf1pUri = "http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p";
        public const string RsaOaepUri = "http://www.w3.org/2009/xmlenc11#rsa-oaep";
        public const string RsaPkcs1Uri = "http://www.w3.org/2001/04/xmlenc#rsa-1_5";

        /// <summary>
        /// ElementTypeToIndex returns these two values for the Element and Content type URIs, and
        /// ElementIndexToUri turns them back into URIs.
        /// </summary>
        public const int CipherDirectionEncrypt = 0;
        public const int CipherDirectionDecrypt = 1;

        /// <summary>
        /// Names returned by CipherUriToAlgorithmName. TripleDesName is also its result for any URI
        /// it does not know.
        /// </summary>
        public const string TripleDesName = "3DES";
        public const string Aes128Name = "AES128";
        public const string Aes192Name = "AES192";
        public const string Aes256Name = "AES256";
        public const string DesName = "DES";
        public const string Aes128GcmName = "AES128GCM";
        public const string Aes192GcmName = "AES192GCM";
        public const string Aes256GcmName = "AES256GCM";

        // types
        public const string ElementTypeUri = "http://www.w3.org/2001/04/xmlenc#Element";
        public const string ContentTypeUri = "http://www.w3.org/2001/04/xmlenc#Content";

        // other
        public const string ListSeparator = ",";

        public const int OptionOff = 0;
        public const int OptionOn = 1;

        public const int ReferenceKindNone = 0;
        public const int ReferenceKindUri = 1;
        public const int ReferenceKindXPointer = 2;
        public const int ReferenceKindId = 3;

        public const int PositionBefore = 0;
        public const int PositionAfter = 1;
        public const int PositionInside = 2;

        public const int ThresholdNone = 0;
        /// <summary>
        /// ThresholdNone to ThresholdMax span 0 to 100, and every threshold, score, weight, step,
        /// count, margin and limit value below lies inside that range.
        /// </summary>
        public const int ThresholdMax = 100;
        public const int ThresholdSmall = 5;
        public const int ThresholdA = 45;

        // progress
        public const int ThresholdB = 50;
        public const int ThresholdC = 70;
        public const int ThresholdD = 75;
        public const int ThresholdE = 95;

        /// <summary>
        /// GetSyncLock and GetPosition2 return ScoreZero while no Context is set.
        /// </summary>
        public const int ScoreZero = 0;
        public const int ScoreHundred = 100;
        public const int ScoreForty = 40;
        public const int ScoreEighty = 80;
        public const int WeightSmall = 5;
        public const int WeightA = 45;
        public const int WeightB = 50;
        public const int WeightC = 95;
        public const int StepTen = 10;
        public const int StepThirty = 30;
        public const int StepThirtyFive = 35;
        public const int StepSixtyFive = 65;
        public const int StepSeventy = 70;
        public const int StepNinety = 90;
        public const int CountFive = 5;
        public const int CountSeventy = 70;
        public const int CountSeventyFive = 75;
        public const int CountNinetyFive = 95;
        public const int MarginSmall = 5;
        public const int MarginTwenty = 20;
        public const int MarginTwentyFive = 25;
        public const int LimitForty = 40;
        public const int LimitFortyFive = 45;
        public const int LimitFiftyFive = 55;
        public const int LimitSixty = 60;
        public const int LimitNinetyFive = 95;

        //// data members

        protected internal IConfigStore Context;
        /// <summary>
        /// Scratch buffer shared by ContainsText, the Format helpers, AppendText, TruncateTo,
        /// ReplaceRange and IndexOfFrom. Each of these loads it with SetText first, so no value
        /// carries over between calls, but calls on the same instance must not overlap.
        /// </summary>
        private TextBuffer workBuffer = new TextBuffer();
        protected internal TextBuffer leftBuffer = new TextBuffer();
        protected internal TextBuffer rightBuffer = new TextBuffer();
        //// class constructors

        public XmlCryptoUtilities() : base(null, new System.Object())
        {
            // The parameterless form gives base a null first argument and a fresh object as the
            // second. Context starts null, so every notify and progress method does nothing until
            // SetContext supplies one.
            this.Context = null;
        }

        public XmlCryptoUtilities(System.Object goo, System.Object name) : base(goo, name)
        {
            // Same null start for Context as the parameterless constructor.
            this.Context = null;
        }

        /**
         * Dig c14n method URI -> text format
         */
        public void MapAlgorithmUriToName(string goo, TextBuffer bar)
        {
            // Covers the two transforms and the six canonicalization URIs. Feeding the result to
            // MapC14nNameToUri gives back any of these eight URIs, and unknown URIs pass through
            // both methods unchanged.
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.EnvelopedSignatureUri))
            {
                bar.SetText(XmlCryptoUtilities.EnvelopedName);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Base64TransformUri))
            {
                bar.SetText(XmlCryptoUtilities.Base64Name);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.C14nUri))
            {
                bar.SetText(XmlCryptoUtilities.C14nName);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.C14nWithCommentsUri))
            {
                bar.SetText(XmlCryptoUtilities.C14nCommentsName);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.C14n11Uri))
            {
                bar.SetText(XmlCryptoUtilities.C14n11Name);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.C14n11WithCommentsUri))
            {
                bar.SetText(XmlCryptoUtilities.C14n11CommentsName);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.ExcC14nNamespace))
            {
                bar.SetText(XmlCryptoUtilities.ExcC14nName);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.ExcC14nWithCommentsUri))
            {
                bar.SetText(XmlCryptoUtilities.ExcC14nCommentsName);
                return;
            }
            // Unknown input is copied into bar, so this method writes bar on every path.
            bar.SetText(goo);
        }

        /**
         * Dig digest method URI -> text format
         */
        public void MapDigestUriToName(string goo, TextBuffer bar)
        {
            // Five digest URIs are matched. Md5DigestUri and any unknown URI reach the end without
            // a SetText, so bar keeps whatever it held before the call.
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Sha1DigestUri))
            {
                bar.SetText(XmlCryptoUtilities.Sha1Name);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Sha224DigestUri))
            {
                bar.SetText(XmlCryptoUtilities.Sha224Name);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Sha256EncUri))
            {
                bar.SetText(XmlCryptoUtilities.Sha256Name);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Sha384DigestUri))
            {
                bar.SetText(XmlCryptoUtilities.Sha384Name);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Sha512EncUri))
            {
                bar.SetText(XmlCryptoUtilities.Sha512Name);
                return;
            }
        }

        /**
         * MGF method URI -> text format
         */
        public void MapMgfUriToName(string goo, TextBuffer bar)
        {
            // Writes the bare digest name, for example the mgf1sha384 URI becomes SHA384. Any URI
            // other than the five MGF1 forms leaves bar untouched.
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Mgf1Sha1Uri))
            {
                bar.SetText(XmlCryptoUtilities.Sha1Name);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Mgf1Sha224Uri))
            {
                bar.SetText(XmlCryptoUtilities.Sha224Name);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Mgf1Sha256Uri))
            {
                bar.SetText(XmlCryptoUtilities.Sha256Name);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Mgf1Sha384Uri))
            {
                bar.SetText(XmlCryptoUtilities.Sha384Name);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Mgf1Sha512Uri))
            {
                bar.SetText(XmlCryptoUtilities.Sha512Name);
                return;
            }
        }

        /**
         * C14N method URI -> text format
         */
        public void MapC14nUriToNameStrict(string goo, TextBuffer bar)
        {
            // Same six canonicalization cases as MapAlgorithmUriToName. Transform URIs and unknown
            // URIs write nothing, so a caller can preset bar to detect a miss.
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.C14nUri))
            {
                bar.SetText(XmlCryptoUtilities.C14nName);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.C14nWithCommentsUri))
            {
                bar.SetText(XmlCryptoUtilities.C14nCommentsName);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.C14n11Uri))
            {
                bar.SetText(XmlCryptoUtilities.C14n11Name);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.C14n11WithCommentsUri))
            {
                bar.SetText(XmlCryptoUtilities.C14n11CommentsName);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.ExcC14nNamespace))
            {
                bar.SetText(XmlCryptoUtilities.ExcC14nName);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.ExcC14nWithCommentsUri))
            {
                bar.SetText(XmlCryptoUtilities.ExcC14nCommentsName);
                return;
            }
        }

        /**
         * Signature method URI -> text format
         */
        public void MapSignatureUriToName(string goo, TextBuffer bar)
        {
            // Four URIs are known. The SHA-224, SHA-384, SHA-512 and MD5 RSA URIs, like any other
            // input, leave bar unchanged.
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.RsaSha1Uri))
            {
                bar.SetText(XmlCryptoUtilities.RsaSha1Name);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.RsaSha256Uri))
            {
                bar.SetText(XmlCryptoUtilities.RsaSha256Name);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.DsaSha1Uri))
            {
                bar.SetText(XmlCryptoUtilities.DsaSha1Name);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.HmacSha1Uri))
            {
                bar.SetText(XmlCryptoUtilities.HmacSha1Name);
                return;
            }
        }

        /**
         * Text format -> C14N method URI
         */
        public void MapC14nNameToUri(string goo, TextBuffer bar)
        {
            // Inverse of MapAlgorithmUriToName, including the ENVELOPED and BASE64 transform
            // names. An unknown name is copied through, so a full URI passed here comes back
            // unchanged.
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.EnvelopedName))
            {
                bar.SetText(XmlCryptoUtilities.EnvelopedSignatureUri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Base64Name))
            {
                bar.SetText(XmlCryptoUtilities.Base64TransformUri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.C14nName))
            {
                bar.SetText(XmlCryptoUtilities.C14nUri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.C14nCommentsName))
            {
                bar.SetText(XmlCryptoUtilities.C14nWithCommentsUri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.C14n11Name))
            {
                bar.SetText(XmlCryptoUtilities.C14n11Uri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.C14n11CommentsName))
            {
                bar.SetText(XmlCryptoUtilities.C14n11WithCommentsUri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.ExcC14nName))
            {
                bar.SetText(XmlCryptoUtilities.ExcC14nNamespace);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.ExcC14nCommentsName))
            {
                bar.SetText(XmlCryptoUtilities.ExcC14nWithCommentsUri);
                return;
            }
            bar.SetText(goo);
        }

        /**
         * Text format -> Dig digest method URI
         */
        public void MapDigestNameToUri(string goo, TextBuffer bar)
        {
            // Accepts six names, MD5 included; for example SHA256 yields the xmlenc sha256 URI.
            // Any other name leaves bar as it was.
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Sha1Name))
            {
                bar.SetText(XmlCryptoUtilities.Sha1DigestUri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Sha224Name))
            {
                bar.SetText(XmlCryptoUtilities.Sha224DigestUri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Sha256Name))
            {
                bar.SetText(XmlCryptoUtilities.Sha256EncUri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Sha384Name))
            {
                bar.SetText(XmlCryptoUtilities.Sha384DigestUri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Sha512Name))
            {
                bar.SetText(XmlCryptoUtilities.Sha512EncUri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Md5Name))
            {
                bar.SetText(XmlCryptoUtilities.Md5DigestUri);
                return;
            }
        }

        /**
         * Text format -> Signature method URI
         */
        public void MapDigestNameToUriCompat(string goo, TextBuffer bar)
        {
            // Takes a digest name and writes the RSA signature URI for that hash, for example
            // SHA384 becomes the rsa-sha384 URI. No DSA or HMAC URI is produced here, and an
            // unknown name leaves bar untouched.
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Sha1Name))
            {
                bar.SetText(XmlCryptoUtilities.RsaSha1Uri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Sha224Name))
            {
                bar.SetText(XmlCryptoUtilities.RsaSha224Uri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Sha256Name))
            {
                bar.SetText(XmlCryptoUtilities.RsaSha256Uri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Sha384Name))
            {
                bar.SetText(XmlCryptoUtilities.RsaSha384Uri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Sha512Name))
            {
                bar.SetText(XmlCryptoUtilities.RsaSha512Uri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Md5Name))
            {
                bar.SetText(XmlCryptoUtilities.RsaMd5Uri);
                return;
            }
        }

        /**
         * Text format -> C14N method URI
         */
        public void MapC14nNameToUriStrict(string goo, TextBuffer bar)
        {
            // Handles the six canonicalization names only. ENVELOPED, BASE64 and unknown names
            // write nothing, whereas MapC14nNameToUri copies them through.
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.C14nName))
            {
                bar.SetText(XmlCryptoUtilities.C14nUri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.C14nCommentsName))
            {
                bar.SetText(XmlCryptoUtilities.C14nWithCommentsUri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.C14n11Name))
            {
                bar.SetText(XmlCryptoUtilities.C14n11Uri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.C14n11CommentsName))
            {
                bar.SetText(XmlCryptoUtilities.C14n11WithCommentsUri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.ExcC14nName))
            {
                bar.SetText(XmlCryptoUtilities.ExcC14nNamespace);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.ExcC14nCommentsName))
            {
                bar.SetText(XmlCryptoUtilities.ExcC14nWithCommentsUri);
                return;
            }
        }

        /**
         * Text format -> Signature method URI
         */
        public void MapSignatureNameToUri(string goo, TextBuffer bar)
        {
            // Inverse of MapSignatureUriToName over the same four names; any other name leaves bar
            // unchanged.
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.RsaSha1Name))
            {
                bar.SetText(XmlCryptoUtilities.RsaSha1Uri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.RsaSha256Name))
            {
                bar.SetText(XmlCryptoUtilities.RsaSha256Uri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.DsaSha1Name))
            {
                bar.SetText(XmlCryptoUtilities.DsaSha1Uri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.HmacSha1Name))
            {
                bar.SetText(XmlCryptoUtilities.HmacSha1Uri);
                return;
            }
        }

        /**
         * C14n method name -> algorithm constant
         */
        public int SetEncoding(string goo)
        {
            // Returns the index of a canonicalization name: C14N gives 0, C14N_COMMENTS gives 1,
            // and so on up to EXC_C14N_COMMENTS, which gives 5. C14nIndexToName maps back. Unknown
            // names also give 0, so the result alone cannot tell them apart from C14N.
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.C14nName))
            {
                return XmlCryptoUtilities.DigestKindNone;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.C14nCommentsName))
            {
                return XmlCryptoUtilities.DigestKindSha1;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.C14n11Name))
            {
                return XmlCryptoUtilities.DigestKindSha224;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.C14n11CommentsName))
            {
                return XmlCryptoUtilities.DigestKindSha256;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.ExcC14nName))
            {
                return XmlCryptoUtilities.DigestKindSha384;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.ExcC14nCommentsName))
            {
                return XmlCryptoUtilities.DigestKindSha512;
            }
            return XmlCryptoUtilities.DigestKindNone;
        }

        /**
         Algorithm constant -> C14n method name
         */
        public void C14nIndexToName(int goo, TextBuffer bar)
        {
            // Inverse of SetEncoding. Any index outside 0 to 5, such as -1 or 6, falls through to
            // C14N, so bar is written on every path.
            if (goo == XmlCryptoUtilities.DigestKindNone)
            {
                bar.SetText(XmlCryptoUtilities.C14nName);
                return;
            }
            if (goo == XmlCryptoUtilities.DigestKindSha1)
            {
                bar.SetText(XmlCryptoUtilities.C14nCommentsName);
                return;
            }
            if (goo == XmlCryptoUtilities.DigestKindSha224)
            {
                bar.SetText(XmlCryptoUtilities.C14n11Name);
                return;
            }
            if (goo == XmlCryptoUtilities.DigestKindSha256)
            {
                bar.SetText(XmlCryptoUtilities.C14n11CommentsName);
                return;
            }
            if (goo == XmlCryptoUtilities.DigestKindSha384)
            {
                bar.SetText(XmlCryptoUtilities.ExcC14nName);
                return;
            }
            if (goo == XmlCryptoUtilities.DigestKindSha512)
            {
                bar.SetText(XmlCryptoUtilities.ExcC14nCommentsName);
                return;
            }
            bar.SetText(XmlCryptoUtilities.C14nName);
        }

        /**
         MGF text format -> MGF URI 
         */
        public static void MapDigestNameToMgfUri(string goo, TextBuffer bar)
        {
            // Static, so it can be called without an instance. SHA1 has no branch of its own, so
            // it and every unknown name reach the final line and get the MGF1 SHA-1 URI. For
            // example, SHA512 gives mgf1sha512, while MD5 gives mgf1sha1.
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Sha224Name))
            {
                bar.SetText(XmlCryptoUtilities.Mgf1Sha224Uri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Sha256Name))
            {
                bar.SetText(XmlCryptoUtilities.Mgf1Sha256Uri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Sha384Name))
            {
                bar.SetText(XmlCryptoUtilities.Mgf1Sha384Uri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Sha512Name))
            {
                bar.SetText(XmlCryptoUtilities.Mgf1Sha512Uri);
                return;
            }
            bar.SetText(XmlCryptoUtilities.Mgf1Sha1Uri);
        }


        /**
         * Cipher Java alg name
         */
        public string CipherUriToAlgorithmName(string goo)
        {
            // Returns the name rather than writing it into a buffer; for example the aes192-gcm
            // URI gives AES192GCM. Any unmatched URI, including the RSA key-transport URIs,
            // returns 3DES, the same result as the tripledes-cbc URI.
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.TripleDesCbcUri))
            {
                return XmlCryptoUtilities.TripleDesName;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Aes128CbcUri))
            {
                return XmlCryptoUtilities.Aes128Name;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Aes192CbcUri))
            {
                return XmlCryptoUtilities.Aes192Name;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Aes256CbcUri))
            {
                return XmlCryptoUtilities.Aes256Name;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.DesCbcUri))
            {
                return XmlCryptoUtilities.DesName;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Aes128GcmUri))
            {
                return XmlCryptoUtilities.Aes128GcmName;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Aes192GcmUri))
            {
                return XmlCryptoUtilities.Aes192GcmName;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Aes256GcmUri))
            {
                return XmlCryptoUtilities.Aes256GcmName;
            }
            return XmlCryptoUtilities.TripleDesName;
        }

        /// <summary>
        /// Inverse of CipherUriToAlgorithmName for its eight names. An unknown name leaves bar
        /// unchanged instead of defaulting to 3DES.
        /// </summary>
        public void CipherNameToUri(string goo, TextBuffer bar)
        {
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.TripleDesName))
            {
                bar.SetText(XmlCryptoUtilities.TripleDesCbcUri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Aes128Name))
            {
                bar.SetText(XmlCryptoUtilities.Aes128CbcUri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Aes192Name))
            {
                bar.SetText(XmlCryptoUtilities.Aes192CbcUri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Aes256Name))
            {
                bar.SetText(XmlCryptoUtilities.Aes256CbcUri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Aes128GcmName))
            {
                bar.SetText(XmlCryptoUtilities.Aes128GcmUri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Aes192GcmName))
            {
                bar.SetText(XmlCryptoUtilities.Aes192GcmUri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Aes256GcmName))
            {
                bar.SetText(XmlCryptoUtilities.Aes256GcmUri);
                return;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.DesName))
            {
                bar.SetText(XmlCryptoUtilities.DesCbcUri);
                return;
            }
        }

        /**
         * type URI - algorithm ID
         */
        public int ElementTypeToIndex(string goo)
        {
            // The Element type URI and any unknown string give 0, and only the Content type URI
            // gives 1.
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.ElementTypeUri))
            {
                return XmlCryptoUtilities.CipherDirectionEncrypt;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.ContentTypeUri))
            {
                return XmlCryptoUtilities.CipherDirectionDecrypt;
            }
            return XmlCryptoUtilities.CipherDirectionEncrypt;
        }

        /// <summary>
        /// Inverse of ElementTypeToIndex; values other than 0 and 1 leave bar unchanged.
        /// </summary>
        public void ElementIndexToUri(int goo, TextBuffer bar)
        {
            if (goo == XmlCryptoUtilities.CipherDirectionEncrypt)
            {
                bar.SetText(XmlCryptoUtilities.ElementTypeUri);
                return;
            }
            if (goo == XmlCryptoUtilities.CipherDirectionDecrypt)
            {
                bar.SetText(XmlCryptoUtilities.ContentTypeUri);
                return;
            }
        }

        /**
         * digest method URI - algorithm id 
         */
        public int DigestNameToIndex(string goo)
        {
            // Input that matches none of the cases returns 0, the same result as the first case.
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Sha1DigestUri))
            {
                return XmlCryptoUtilities.DigestKindNone;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Sha224Name))
            {
                return XmlCryptoUtilities.CipherDirectionDecrypt;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Sha384Name))
            {
                return XmlCryptoUtilities.DigestKindSha256;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Sha256Name))
            {
                return XmlCryptoUtilities.DigestKindSha224;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Sha512Name))
            {
                return XmlCryptoUtilities.DigestKindSha384;
            }
            if (XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.Md5Name))
            {
                return XmlCryptoUtilities.LevelVerbose;
            }
            return XmlCryptoUtilities.DigestKindNone;
        }


        /**
        * id string - uri and id
        */
        public void SplitPrefixedName(string goo, TextBuffer bar, TextBuffer foo)
        {
            // Both outputs start as the full input and are then cut around the first colon. For
            // "ds:Signature" the colon is at index 2, so foo drops three characters to leave
            // "Signature" and bar keeps the range from 0 to 2, "ds".
            foo.SetText(goo);
            bar.SetText(goo);
            int i = foo.IndexOf(":");
            if (i > 0)
            {
                foo.DropFirst(i + 1);
                bar.KeepRange(0, i);
                return;
            }
            // A leading colon, as in ":id", gives foo "id" and an empty bar.
            if (i == 0)
            {
                foo.DropFirst(1);
                bar.Clear();
                return;
            }
            // Any other IndexOf result, meaning no colon, leaves foo holding the whole input and
            // bar empty.
            bar.Clear();
        }

        /**
             * break list string to string vector by space
             */
        public void WriteNonEmptyTokens(string goo, string bar, ValueStack foo)
        {
            // foo is cleared first, so it ends up holding only this call's tokens. Each token is
            // trimmed and pushed only if something remains, so a token made only of spaces is
            // dropped.
            TextBuffer k = new TextBuffer();
            StringTokenizer x = new StringTokenizer();
            foo.Clear();
            x.Initialize(goo, bar);
            while (x.HasMoreTokens())
            {
                k.SetText(x.NextToken());
                k.Trim();
                if (k.GetLength() > 0)
                {
                    foo.PushString(k.GetText());
                }
            }
        }

        /**
                 * break list string to string vector by space
                 */
        public void WriteAllTokens(string goo, string bar, ValueStack foo)
        {
            TextBuffer k = new TextBuffer();
            StringTokenizer x = new StringTokenizer();
            foo.Clear();
            x.Initialize(goo, bar);
            // Unlike WriteNonEmptyTokens, this turns delimiter skipping off and pushes every
            // trimmed token, empty ones included.
            x.SetSkipDelimiters(false);
            while (x.HasMoreTokens())
            {
                k.SetText(x.NextToken());
                k.Trim();
                foo.PushString(k.GetText());
            }
        }

        /**
         * combine string vector to string by seperator
         */
        public void JoinWithSeparator(ValueStack goo, string bar, TextBuffer foo)
        {
            // The separator goes before every item except the first: items a, b and c with ","
            // give "a,b,c". An empty stack leaves foo empty, and a single item gives just that
            // item.
            foo.Clear();
            for (int i = 0; i < goo.Count(); i++)
            {
                if (i > 0)
                {
                    foo.Append(bar);
                }
                foo.Append(goo.ItemAsText(i));
            }
        }

        /**
         * check if strings are equal
         */
        public static bool CompareOrdinal(string goo, string bar)
        {
            // Uses a fresh TextBuffer rather than workBuffer, so the mapping methods never disturb
            // the shared scratch buffer. The result is whatever TextBuffer.IsEqual decides for the
            // two texts.
            TextBuffer foo = new TextBuffer();
            foo.SetText(goo);
            return foo.IsEqual(bar);
        }

        /**
         * check if string starts with
         */
        public bool StartsWithValue(string goo, string bar)
        {
            // Also uses a local buffer, so workBuffer is left alone.
            TextBuffer foo = new TextBuffer();
            foo.SetText(goo);
            return foo.StartsWith(bar);
        }

        /**
             * check if string contains
             */
        public bool ContainsText(string goo, string bar)
        {
            // Unlike the two checks above, this loads goo into workBuffer and overwrites its
            // previous content.
            this.workBuffer.SetText(goo);
            return this.workBuffer.Contains(bar);
        }


        /**
         * combine string
         */
        public string FormatOne(string goo, string bar)
        {
            // Puts bar in place of the {0} placeholder in the goo template; for example "Key {0}
            // missing" with "rsa" gives "Key rsa missing". Other placeholders are left as they
            // are.
            this.workBuffer.SetText(goo);
            this.workBuffer.Replace("{0}", bar);
            return this.workBuffer.GetText();
        }

        public string FormatTwo(string goo, string bar, string foo)
        {
            // The replacements run in order, so if bar itself contains "{1}", that text is then
            // replaced by foo.
            this.workBuffer.SetText(goo);
            this.workBuffer.Replace("{0}", bar);
            this.workBuffer.Replace("{1}", foo);
            return this.workBuffer.GetText();
        }

        public string FormatThreeWithIndex(string goo, string bar, string foo, int o)
        {
            // The integer o is turned into text in a separate TextBuffer with SetInt before
            // substitution. For example, the template "{0}/{1} #{2}" with a, b and 3 gives "a/b
            // #3".
            TextBuffer k = new TextBuffer();
            k.SetInt(o);

            this.workBuffer.SetText(goo);
            this.workBuffer.Replace("{0}", bar);
            this.workBuffer.Replace("{1}", foo);
            this.workBuffer.Replace("{2}", k.GetText());
            return this.workBuffer.GetText();
        }

        public string FormatFour(string goo, string bar, string foo, string k)
        {
            // Same as FormatThreeWithIndex, except that {2} takes a string.
            this.workBuffer.SetText(goo);
            this.workBuffer.Replace("{0}", bar);
            this.workBuffer.Replace("{1}", foo);
            this.workBuffer.Replace("{2}", k);
            return this.workBuffer.GetText();
        }

        /// <summary>
        /// Concatenates the two strings through workBuffer.
        /// </summary>
        public string AppendText(string goo, string bar)
        {
            this.workBuffer.SetText(goo);
            this.workBuffer.Append(bar);
            return this.workBuffer.GetText();
        }

        /// <summary>
        /// Removes the first bar characters and returns the rest: "abcdef" with 2 gives "cdef". Any
        /// bar at or past the length, 6 or more here, returns the text of the cleared buffer.
        /// </summary>
        public string TruncateTo(string goo, int bar)
        {
            this.workBuffer.SetText(goo);
            if (bar >= this.workBuffer.GetLength())
            {
                this.workBuffer.Clear();
                return this.workBuffer.GetText();
            }
            this.workBuffer.DropFirst(bar);
            return this.workBuffer.GetText();
        }

        /// <summary>
        /// Loads goo and keeps only the range that KeepRange selects with bar and foo.
        /// SplitPrefixedName makes the same call with start 0 to keep a prefix.
        /// </summary>
        public string ReplaceRange(string goo, int bar, int foo)
        {
            this.workBuffer.SetText(goo);
            this.workBuffer.KeepRange(bar, foo);
            return this.workBuffer.GetText();
        }

        /**
         * int to string with format '{n}'
         */
        public string FormatWithValue(string goo, int bar)
        {
            // Turns bar into text in a local buffer and hands off to FormatOne, so only {0} is
            // filled and workBuffer ends up holding the result.
            TextBuffer k = new TextBuffer();
            k.SetInt(bar);
            return this.FormatOne(goo, k.GetText());
        }

        public int IndexOfFrom(string goo, string bar, int foo)
        {
            this.workBuffer.SetText(goo);
            return this.workBuffer.IndexOfFrom(bar, foo);
        }

        /// <summary>
        /// Returns true only when goo equals one of the two RSA-OAEP key-transport URIs, the xmlenc
        /// rsa-oaep-mgf1p form or the xmlenc11 rsa-oaep form. The RSA 1.5 URI and all other input
        /// give false.
        /// </summary>
        public static bool ParseIntLenient(string goo)
        {
            return XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.RsaOaepMgf1pUri) || XmlCryptoUtilities.CompareOrdinal(goo, XmlCryptoUtilities.RsaOaepUri);
        }

        /**
         * Return executor of this class.
         */
        public IConfigStore GetContext()
        {
            // Returns null until SetContext is called, because both constructors clear it.
            return this.Context;
        }

        /**
         * Set executor of this class for operate in background.
         */
        public void SetContext(IConfigStore goo)
        {
            // Passing null turns all notification and progress forwarding off again.
            this.Context = goo;
        }


        /**
         * Notify current progress.
         */
        public void NotifyWithLevel(string goo, int bar)
        {
            // All the notify helpers end up here. With no Context the message is dropped;
            // otherwise the context's ReportIfLevel receives both the text and the level.
            if (this.Context != null)
            {
                this.Context.ReportIfLevel(goo, bar);
            }
        }

        /**
         * Notify operating step.
         */
        public void NotifyInfo(string goo)
        {
            // Level 1, the value of LevelLow.
            this.NotifyWithLevel(goo, 1);
        }

        /**
         * Notify sub-operating step.
         */
        public void ParseLong(string goo)
        {
            // Level 2, the value of LevelMedium.
            this.NotifyWithLevel(goo, 2);
        }

        /**
         * Notify verbose message.
         */
        public void NotifyError(string goo)
        {
            // Level 3, the value of LevelHigh.
            this.NotifyWithLevel(goo, 3);
        }

        /**
         * Set begin process rate.
         */
        public void ReadAhead(int goo)
        {
            // Stores the start of the progress span in the Context, where GetSyncLock and
            // ProcessWithFlag read it back through GetStartProgress. Without a Context the value
            // is lost.
            if (this.Context != null)
            {
                this.Context.SetStartProgress(goo);
            }
        }

        /**
         * Set end process rate.
         */
        public void WriteBits(int goo)
        {
            // Stores the end of the span, which GetPosition2 and ProcessWithFlag read back through
            // GetEndProgress.
            if (this.Context != null)
            {
                this.Context.SetEndProgress(goo);
            }
        }

        /**
         * Get begin process rate.
         */
        public int GetSyncLock()
        {
            // With no Context this returns 0 and not the value last passed to ReadAhead, because
            // that value lives only in the Context.
            if (this.Context != null)
            {
                return this.Context.GetStartProgress();
            }
            return XmlCryptoUtilities.ScoreZero;
        }

        /**
         * Get end process rate.
         */
        public int GetPosition2()
        {
            // Returns 0 with no Context, like GetSyncLock.
            if (this.Context != null)
            {
                return this.Context.GetEndProgress();
            }
            return XmlCryptoUtilities.ScoreZero;
        }

        /**
         * Notifies the current progress.
         */
        public void ProcessBlock(int goo, int bar, bool[] foo)
        {
            // Passes the caller's own flag array to the context, not a fresh one as the methods
            // below do.
            if (this.Context != null)
            {
                this.Context.ReportCurrentProgress(goo, bar, foo);
            }
        }

        /**
         * Notifies the current progress.
         */
        public void ProcessWithFlag(int goo, int bar)
        {
            if (this.Context != null)
            {
                // Builds the full call from Context state: total byte count, then the stored start
                // and end, then goo and bar. The two-element flag array is local and is not read
                // after the call, so any flag the context sets is discarded.
                bool[] foo = new bool[2];
                foo[0] = false;
                this.Context.UpdateProgress(this.Context.GetTotalBytes(), this.Context.GetStartProgress(), this.Context.GetEndProgress(), goo, bar, foo);
            }
        }

        /**
         * Notifies the current progress.
         */
        public void ProcessRange(int goo, int bar, int foo, int o)
        {
            if (this.Context != null)
            {
                // Same call as ProcessWithFlag, but the caller supplies the start and end as goo
                // and bar instead of the stored span, and foo and o fill the last two int slots.
                bool[] k = new bool[2];
                k[0] = false;
                this.Context.UpdateProgress(this.Context.GetTotalBytes(), goo, bar, foo, o, k);
            }
        }

        /**
         * Notifies the current progress.
         */
        public void SeekAndProcess(long goo, int bar)
        {
            if (this.Context != null)
            {
                bool[] foo = new bool[2];
                foo[0] = false;
                // Adds goo to the running byte total before reporting, so the reported figure is
                // the new total: 1000 bytes so far plus 500 gives 1500. A negative goo lowers the
                // total.
                this.Context.SetTotalBytes(this.Context.GetTotalBytes() + goo);
                this.Context.ReportByteProgress(this.Context.GetTotalBytes(), bar, foo);
            }
        }

        //// public methods

        /**
         * Return XML attribute if attribute exist.
         */
        public void ReadAttributeInto(XmlStreamParser goo, string bar, string foo, TextBuffer o)
        {
            // The HasNode check guards ExpectXPath, so a missing path leaves o unchanged and
            // callers can preset a default. On a hit, ExpectXPath is called with the same path
            // before the attribute foo is read, with true as the second argument of
            // GetAttributeValue.
            if (goo.HasNode(bar))
            {
                goo.ExpectXPath(bar);
                o.SetText(goo.GetAttributeValue(foo, true));
            }
        }

        /**
         * Return XML content if element exist.
         */
        public void ReadContentInto(XmlStreamParser goo, string bar, TextBuffer foo)
        {
            // Same guard as ReadAttributeInto; fills foo from GetDomText, whereas ReadValueInto
            // uses GetContentText.
            if (goo.HasNode(bar))
            {
                goo.ExpectXPath(bar);
                foo.SetText(goo.GetDomText());
            }
        }

        /**
         * Return XML text if element exist.
         */
        public void ReadValueInto(XmlStreamParser goo, string bar, TextBuffer foo)
        {
            // Same guard; fills foo from GetContentText.
            if (goo.HasNode(bar))
            {
                goo.ExpectXPath(bar);
                foo.SetText(goo.GetContentText());
            }
        }

        /**
         * Save current position if position is new position. 
         */
        public void EnsureSlotValue(ByteBuffer3 goo, int bar)
        {
            // If the current value already equals bar, this calls Advance instead of setting it.
            // After one call that sets bar, a second call with the same bar takes the Advance
            // branch if GetCurrent then reports bar.
            if (goo.GetCurrent() == bar)
            {
                goo.Advance();
                return;
            }
            goo.SetCurrent(bar);
        }

        public bool HasReferenceData(CertificateManager2 goo)
        {
            // True when any one of the subject name, the public key bytes or the private key XML
            // is non-empty. The checks run in that order and stop at the first hit.
            return goo.GetSubjectNameText().Length > 0 || goo.GetPublicBytes().Length != 0 || goo.GetPrivateKeyXmlText().Length > 0;
        }

        /**
             * Return temp file name.
             */
        public void CreateTempFileName(TextBuffer goo)
        {
            // Creates a real temporary file with the prefix ipw and the suffix tmp, keeps its full
            // path and then deletes the file, so goo receives the path of a file that no longer
            // exists.
            FilePath x = FilePath.CreateTempFile("ipw", "tmp");
            string foo = x.GetFullPath();

            x.Delete();
            goo.SetText(foo);
        }

        /**
             * Remove temp file.
             */
        public void DeleteFileQuietly(string goo)
        {
            // A null or empty name returns at once. Any exception from building the path or
            // deleting the file is swallowed, so the caller learns nothing about a failure.
            if (goo == null || goo.Length == 0)
            {
                return;
            }
            try
            {
                FilePath foo = new FilePath(goo);
                foo.Delete();
            }
            catch (System.Exception)
            {
            }
        }

        /**
         * Get the elements in a vector.
         */
        public void ReadDataInto(XmlStreamParser goo, string bar, ByteBuffer3 foo)
        {
            // Appends to foo with AddText instead of replacing its content, so repeated calls
            // collect values. Like ReadContentInto it reads GetDomText, and it adds nothing when
            // the path is absent.
            if (goo.HasNode(bar))
            {
                goo.ExpectXPath(bar);
                foo.AddText(goo.GetDomText());
            }
        }

        /**
         * Get the attributes in a vector.
         */
        public void ReadTextInto(XmlStreamParser goo, string bar, ByteBuffer3 foo)
        {
            // Appending counterpart of ReadValueInto, using GetContentText; a missing path adds
            // nothing to foo.
            if (goo.HasNode(bar))
            {
                goo.ExpectXPath(bar);
                foo.AddText(goo.GetContentText());
            }
        }
    }
}
