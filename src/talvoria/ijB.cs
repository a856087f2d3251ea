using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;

namespace talvoria
{
    /// <summary>
    /// TBucket, TObject and TPart are the item types built by rr, rO and rE; the iYi, iYG and iYT
    /// constraints let the decoders below call their setters and getters without knowing the
    /// concrete subclass.
    /// </summary>
    internal abstract class ijB<TBucket, TObject, TPart> : iQC
        where TBucket : iYi
        where TObject : iYG
        where TPart : iYT
    {
        public const int gcd = 0;
        public const int b = 1;
        public const int y = 2;
        public const int gce = 3;
        public const int i = 4;
        public const int V = 5;
        public const int gcf = 6;
        public const int gcg = 7;
        public const int gch = 8;
        public const int gci = 9;
        public const int gcj = 10;
        public const int N = 11;
        public const int o = 255;

        /// <summary>
        /// Body template for CreateBucket; Rk passes the same literal text to RBx.s, whose %s
        /// receives the location constraint.
        /// </summary>
        private const string CREATE_BUCKET_CONFIGURATION = "<CreateBucketConfiguration><LocationConstraint>%s</LocationConstraint></CreateBucketConfiguration>";
        private const string HEADER_ACL = "x-amz-acl";
        private const string HEADER_CONTENT_SHA256 = "x-amz-content-sha256";
        private const string HEADER_COPY_SOURCE = "x-amz-copy-source";
        private const string HEADER_COPY_SOURCE_RANGE = "x-amz-copy-source-range";
        private const string HEADER_METADATA_DIRECTIVE = "x-amz-metadata-directive";
        private const string HEADER_S3_VERSION = "x-amz-s3-version";
        private const string HEADER_SECURITY_TOKEN = "x-amz-security-token";
        private const string HEADER_SERVER_SIDE_ENCRYPTION = "x-amz-server-side-encryption";
        private const string HEADER_STORAGE_CLASS = "x-amz-storage-class";
        private const string HEADER_VERSION_ID = "x-amz-version-id";
        private const string HEADER_CONTENT_DISPOSITION = "Content-Disposition";
        private const string HEADER_GOOG_PROJECT_ID = "x-goog-project-id";
        private const string AMZ_HEADER_PREFIX = "x-amz-";
        private const string GOOG_HEADER_PREFIX = "x-goog-";
        /// <summary>
        /// Error code thrown by ComposeObject when the Objects list is empty.
        /// </summary>
        private const int ERR_INVALID_REQUEST = 700;
        private const string PARAM_ACCELERATE = "accelerate";
        private const string PARAM_ACL = "acl";
        private const string PARAM_CONTINUATION_TOKEN = "continuation-token";
        private const string PARAM_GENERATION = "generation";
        private const string PARAM_GENERATION_MARKER = "generation-marker";
        private const string PARAM_KEY_MARKER = "key-marker";
        private const string PARAM_LOCATION = "location";
        private const string MAX_KEYS = "max-keys";
        private const string MAX_UPLOADS = "max-uploads";
        private const string PARAM_PART_NUMBER = "partNumber";
        private const string PARAM_UPLOADS = "uploads";
        private const string PARAM_UPLOAD_ID = "uploadId";
        private const string UPLOAD_ID_MARKER = "upload-id-marker";
        private const string PARAM_VERSIONS = "versions";
        private const string PARAM_VERSION_ID = "versionId";
        private const string VERSION_ID_MARKER = "version-id-marker";
        private const string VERSIONING = "versioning";
        /// <summary>
        /// Canned ACL indexes that AddCannedAclHeader turns into x-amz-acl values; ACL_COUNT is the
        /// exclusive upper bound, so a cannedAcl outside 0 to 5 sends no ACL header at all.
        /// </summary>
        private const int ACL_PRIVATE = 0;
        private const int ACL_PUBLIC_READ = 1;
        private const int ACL_PUBLIC_READ_WRITE = 2;
        private const int ACL_AUTHENTICATED_READ = 3;
        private const int ACL_BUCKET_OWNER_READ = 4;
        private const int ACL_BUCKET_OWNER_FULL_CONTROL = 5;
        private const int ACL_COUNT = 6;
        private const string CANNED_ACL_PRIVATE = "private";
        private const string CANNED_ACL_PUBLIC_READ = "public-read";
        private const string CANNED_ACL_PUBLIC_READ_WRITE = "public-read-write";
        private const string CANNED_ACL_AUTHENTICATED_READ = "authenticated-read";
        private const string CANNED_ACL_BUCKET_OWNER_READ = "bucket-owner-read";
        private const string CANNED_ACL_BUCKET_OWNER_FULL_CONTROL = "bucket-owner-full-control";
        /// <summary>
        /// A custom URL may contain this token; UpdateServiceUrl replaces it with the current
        /// region, and FindRegion takes a custom URL containing it as a sign that the configured
        /// region applies without parsing the host.
        /// </summary>
        private const string REGION_PLACEHOLDER = "%region%";
        private const string S3_ACCELERATE_ENDPOINT = "s3-accelerate.amazonaws.com";
        private const string S3_API_VERSION = "2009-02-01";
        private const string DEFAULT_REGION = "us-east-1";
        private const string SIGNING_SERVICE = "s3";
        /// <summary>
        /// 26214400 bytes is 25 MiB, the default fragment size for multipart uploads; U rejects
        /// anything under MIN_FRAGMENT_SIZE, which is 5 MiB.
        /// </summary>
        private const int DEFAULT_FRAGMENT_SIZE = 26214400;
        private const int MIN_FRAGMENT_SIZE = 5242880;
        private const int MAX_FRAGMENT_SIZE = 2147483647;
        private const int LIST_OBJECTS = 0;
        private const int LIST_MULTIPART_UPLOADS = 1;
        private const int LIST_OBJECT_VERSIONS = 2;
        /// <summary>
        /// 104857600 bytes is 100 MiB, the same value ResetState writes into geu, so PutObject
        /// switches to multipart once the measured body exceeds this many bytes.
        /// </summary>
        private const long DEFAULT_SIMPLE_UPLOAD_LIMIT = 104857600L;
        /// <summary>
        /// SignRequest compares signatureVersion with this text to choose signer.I; any other value
        /// goes to signer.s.
        /// </summary>
        private const string SIGNATURE_VERSION_2 = "2";

        /// <summary>
        /// Name/value pairs of iYR items; AddMetadataHeaders sends each as an
        /// x-amz-meta-&lt;name&gt; header, and HeadObject refills the list from the meta headers of
        /// the reply.
        /// </summary>
        private RCi metadata;
        /// <summary>
        /// Caller-added query parameters from AddParam; AddQueryParams copies them into the
        /// per-request parameter list fpp just before the canonical URL is built.
        /// </summary>
        private RCi queryParams;
        private RBx accessKey;
        /// <summary>
        /// Index into the canned ACL names; see AddCannedAclHeader for how each value is sent.
        /// </summary>
        private int cannedAcl;
        private RBx accessPolicyBody;
        /// <summary>
        /// When false and a region is set, FindRegion returns that region as is instead of parsing
        /// one out of the host.
        /// </summary>
        private bool autoDetectSigningRegion;
        private RBx awsProfile;
        private RBx awsProfileDir;
        protected internal RBx W;
        private RBx contentDisposition;
        private RBx contentRange;
        private RBx contentType;
        private RBx copyPartRange;
        protected internal RBx gdv;
        protected internal RBx gdw;
        private bool enforceBucketNameRestrictions;
        private RBx eTag;
        /// <summary>
        /// ForceDeleteNonEmptyBuckets; DeleteBucket adds force_delete=true only when this is set
        /// and the provider code is 3.
        /// </summary>
        protected internal bool gdz;
        private RBx authorization;
        private RBx ifMatch;
        private bool includeContentMD5;
        /// <summary>
        /// IncludeObjectMD5: PutObject passes it to f as the MD5 flag, and GZ checks it for every
        /// multipart fragment.
        /// </summary>
        protected internal bool gec;
        private bool includePartMD5;
        /// <summary>
        /// -1 means no limit: ListItems only adds max-keys or max-uploads when the value is above
        /// zero, and maxParts works the same way for ListParts.
        /// </summary>
        private int maxObjects;
        private int maxParts;
        protected internal RBf C;
        private RBx delimiter;
        private RBx marker;
        private RBx listParamValue;
        private RBx oracleNamespace;
        private RBx partNumberMarker;
        private RBP prefixList;
        private RBx productToken;
        private RBx projectId;
        protected internal RBx gel;
        private RBx responseCacheControl;
        private RBx responseContentDisposition;
        private RBx responseContentEncoding;
        private RBx responseContentLanguage;
        private RBx responseContentType;
        private RBx responseExpires;
        private RBx secretKey;
        private bool sendObjectAcls;
        private RBx sessionToken;
        private RBx signatureVersion;
        protected internal bool ger;
        /// <summary>
        /// Handed to signer.v by InitializeSigner before every signature; ResetState sets it to 0.
        /// </summary>
        private long signingTime;
        /// <summary>
        /// SimpleUploadLimit in bytes; -1 turns off the switch to multipart uploads in PutObject.
        /// </summary>
        protected internal long geu;
        protected internal RBx lg;
        private bool storePrefixList;
        private RBx uploadId;
        private bool useEC2RoleCreds;
        private bool useFirewallForEC2Creds;
        private int imdsVersion;
        private long imdsSessionTokenDuration;
        private bool useECSRoleCreds;
        private RBx otherHeaders;
        private RBx userToken;
        /// <summary>
        /// UseLegacyListObjectsAPI: when true ListItems pages with marker, otherwise it sends
        /// list-type=2 and pages with continuation-token.
        /// </summary>
        protected internal bool gfa;
        private bool useServerSideEncryption;
        /// <summary>
        /// UseHTTPS; UpdateServiceUrl builds the scheme from it, and both LT and ResetState set it
        /// back to true.
        /// </summary>
        protected internal bool gfc;
        private bool useTransferAcceleration;
        /// <summary>
        /// UseVirtualHosting; read by UseVirtualHostedUrl, and forced on whenever transfer
        /// acceleration is switched on.
        /// </summary>
        protected internal bool gfe;
        private bool encodeSlashInObjectName;
        private RBx versionId;
        private RBx versionMarker;
        private RBx assumeRoleArn;
        private RBx assumeRoleSessionName;
        private int assumeRoleDuration;
        /// <summary>
        /// -1 after reset; Gm stores the STS credential expiry minus 60000 here and reuses the
        /// current keys while the value is still above RBH.B().
        /// </summary>
        private long assumeRoleExpiration;
        /// <summary>
        /// Copies of the caller's keys, filled by B, LE and LoadProfile; Gm signs its STS call with
        /// these because it overwrites accessKey, secretKey and sessionToken with the role
        /// credentials.
        /// </summary>
        private RBx signingAccessKey;
        private RBx signingSecretKey;
        private RBx signingSessionToken;
        /// <summary>
        /// Multipart progress: the upload id and the number of the next part to send; iD exports
        /// the pair, EU restores it, and MultipartUploadLargeObject clears both only after a
        /// successful completion.
        /// </summary>
        private RBx resumeUploadId;
        private int nextPartNumber;
        private iHs eventSink;
        /// <summary>
        /// Cached managed hash object and the algorithm id it was created for; -1 in
        /// hashAlgorithmId forces a new object on the next hash.
        /// </summary>
        private HashAlgorithm hashAlgorithm;
        private int hashAlgorithmId;
        private ilQ signer;
        private RmG cryptoUtils;
        /// <summary>
        /// Hex SHA-256 of the request body; f and GZ compute it before sending, CalculateBodyHash
        /// fills it only when still empty, and rd clears it after each request.
        /// </summary>
        protected internal RBx lR;
        private bool computeContentMD5;
        /// <summary>
        /// Guards LT: the provider can change only while this is true. It also makes z return the
        /// raw URL config for provider 255 and makes UpdateServiceUrl replace the scheme of the URL
        /// config.
        /// </summary>
        protected internal bool gfl;
        /// <summary>
        /// Operation code of the previous ListItems call; paging markers are sent only when the
        /// same operation runs again.
        /// </summary>
        private int lastListOperation;
        /// <summary>
        /// Query parameter names that BuildCanonicalUrl writes without '=' and value, such as acl;
        /// InitializeValuelessParams rebuilds it for the current provider.
        /// </summary>
        protected internal RBP gfm;
        /// <summary>
        /// Object name that GZ uploads to; it holds a value only for the duration of
        /// MultipartUploadLargeObject.
        /// </summary>
        private RBx uploadObjectName;
        private bool profileCredentialsLoaded;
        /// <summary>
        /// Provider code; LF maps it to a name, and it selects region defaults, host parts, URL
        /// style and which operations throw.
        /// </summary>
        private int serviceProvider;
        protected internal RBx lm;
        /// <summary>
        /// When true SignRequest returns without signing; SendCustomRequest sets it for one call
        /// when SignCustomRequest is off and clears it in finally.
        /// </summary>
        private bool anonymousAuthentication;

        /// <summary>
        /// Factories for new bucket, object and part items, which the decoders fill in before
        /// adding them to the lists.
        /// </summary>
        protected internal abstract TBucket rr();
        protected internal abstract TObject rO();
        protected internal abstract TPart rE();
        /// <summary>
        /// Lists holding decoded buckets, objects and parts; ResetState clears all three, and the
        /// Buckets, Objects and Parts getters return them directly.
        /// </summary>
        protected internal abstract RCi rQ();
        protected internal abstract RCi rk();
        protected internal abstract RCi rP();
        /// <summary>
        /// Part event, fired by DecodeParts for each decoded part when the caller asks for events,
        /// as ListParts does and CompleteMultipartUpload does not.
        /// </summary>
        public abstract void Cb(int partNumber, string objectName, string ownerId, long size, string partETag, string lastModified, string ownerName);

        /// <summary>
        /// Every RBx, RCi and RBP field is created here before ResetState runs, because ResetState
        /// calls clear methods on nearly all of them and would otherwise dereference null.
        /// </summary>
        public ijB(object socketclient, object stsocketclient, int provider)
            : base(socketclient, stsocketclient)
        {
            metadata = new RCi();
            queryParams = new RCi();
            this.accessKey = new RBx();
            this.accessPolicyBody = new RBx();
            awsProfile = new RBx();
            this.awsProfileDir = new RBx();
            this.W = new RBx();
            this.contentDisposition = new RBx();
            this.contentRange = new RBx();
            this.contentType = new RBx();
            this.copyPartRange = new RBx();
            this.gdv = new RBx();
            this.gdw = new RBx();
            this.eTag = new RBx();
            this.authorization = new RBx();
            this.ifMatch = new RBx();
            this.C = new RBf();
            this.delimiter = new RBx();
            this.marker = new RBx();
            this.listParamValue = new RBx();
            this.oracleNamespace = new RBx();
            this.partNumberMarker = new RBx();
            this.prefixList = new RBP();
            this.productToken = new RBx();
            this.projectId = new RBx();
            this.gel = new RBx();
            this.responseCacheControl = new RBx();
            this.responseContentDisposition = new RBx();
            this.responseContentEncoding = new RBx();
            this.responseContentLanguage = new RBx();
            this.responseContentType = new RBx();
            this.responseExpires = new RBx();
            this.secretKey = new RBx();
            this.sessionToken = new RBx();
            this.signatureVersion = new RBx();
            this.lg = new RBx();
            this.uploadId = new RBx();
            this.otherHeaders = new RBx();
            this.userToken = new RBx();
            this.versionId = new RBx();
            this.versionMarker = new RBx();
            this.assumeRoleArn = new RBx();
            this.assumeRoleSessionName = new RBx();
            this.signingAccessKey = new RBx();
            this.signingSecretKey = new RBx();
            this.signingSessionToken = new RBx();
            this.resumeUploadId = new RBx();
            this.lR = new RBx();
            gfm = new RBP();
            this.uploadObjectName = new RBx();
            this.lm = new RBx();

            // The event sink exists only when the socket client also implements iHs; with any
            // other client rN, Vl, K and iv do nothing.
            if (socketclient is iHs)
            {
                eventSink = (iHs)socketclient;
            }
            signer = new ilQ(stsocketclient);
            cryptoUtils = new RmG(socketclient, stsocketclient);

            // serviceProvider must be set before ResetState, which reads it for the default
            // region, the list API default and the virtual hosting default.
            serviceProvider = provider;
            gfl = false;

            ResetState();
        }

        /// <summary>
        /// Restores defaults without touching serviceProvider or the URL config in gdw. Scalars
        /// come first, then RG and the three item lists; ER with the provider's default region runs
        /// UpdateServiceUrl, so the service URL is rebuilt with the reset HTTPS flag. After the
        /// string fields are cleared, the valueless parameter list is rebuilt and the signer is
        /// reinitialised.
        /// </summary>
        private void ResetState()
        {
            cannedAcl = ACL_PRIVATE;
            autoDetectSigningRegion = true;
            this.computeContentMD5 = false;
            enforceBucketNameRestrictions = false;
            gdz = true;
            tW = DEFAULT_FRAGMENT_SIZE;
            includeContentMD5 = false;
            gec = false;
            includePartMD5 = false;
            lastListOperation = -1;
            maxObjects = -1;
            maxParts = -1;
            nextPartNumber = 0;
            prefixList.e();
            profileCredentialsLoaded = false;
            fps = true;
            sendObjectAcls = true;
            ger = true;
            signingTime = 0;
            // Same 100 MiB as DEFAULT_SIMPLE_UPLOAD_LIMIT.
            geu = 104857600;
            this.anonymousAuthentication = false;
            this.storePrefixList = false;
            this.useEC2RoleCreds = false;
            // Instance metadata defaults: version 1, and a token lifetime of 21600 seconds (six
            // hours) that LoadEC2RoleCredentials passes to u as tokenTtl.
            imdsVersion = 1;
            imdsSessionTokenDuration = 21600;
            useECSRoleCreds = false;
            this.useFirewallForEC2Creds = false;
            // Both depend on serviceProvider; LT recomputes gfa on a provider change, while gfe is
            // otherwise set only by Lv and the acceleration setters.
            this.gfa = this.DefaultUseLegacyListObjects();
            this.useServerSideEncryption = false;
            this.gfc = true;
            this.useTransferAcceleration = false;
            this.gfe = this.DefaultVirtualHosting();
            this.encodeSlashInObjectName = true;
            // Forces ComputeHashManaged to create a fresh hash object on its next call.
            hashAlgorithmId = -1;
            assumeRoleDuration = 0;
            assumeRoleExpiration = -1;

            // RG clears metadata, query parameters and other headers along with the state reached
            // through fpd.h and ikk's w.
            this.RG();

            rQ().Clear();
            rk().Clear();
            rP().Clear();
            ER(this.DefaultRegion());
            accessKey.w();
            accessPolicyBody.w();
            resumeUploadId.w();
            awsProfile.w();
            this.awsProfileDir.w();
            signer.e();
            this.lR.w();
            this.W.w();
            this.contentDisposition.w();
            this.contentRange.w();
            this.contentType.w();
            this.copyPartRange.w();
            this.gdv.w();
            this.eTag.w();
            this.authorization.w();
            cryptoUtils.J();
            this.ifMatch.w();
            this.C.a();
            this.delimiter.w();
            this.marker.w();
            this.listParamValue.w();
            this.oracleNamespace.w();
            this.partNumberMarker.w();
            this.uploadObjectName.w();
            this.productToken.w();
            this.projectId.w();
            fpg.w();
            this.responseCacheControl.w();
            this.responseContentDisposition.w();
            this.responseContentEncoding.w();
            this.responseContentLanguage.w();
            this.responseContentType.w();
            this.responseExpires.w();
            this.secretKey.w();
            this.sessionToken.w();
            this.lg.w();
            this.uploadId.w();
            this.userToken.w();
            this.versionId.w();
            this.versionMarker.w();
            this.assumeRoleArn.w();
            this.assumeRoleSessionName.w();
            this.signingAccessKey.w();
            this.signingSecretKey.w();
            this.signingSessionToken.w();

            // Must follow the clears above: InitializeSigner reads the access and secret key
            // getters, so the signer ends up holding the cleared keys.
            InitializeValuelessParams();
            InitializeSigner();
        }

        public string R()
        {
            // Access key
            return accessKey.f();
        }

        /// <summary>
        /// The Aq call keeps signingAccessKey in step with the new key, so a later AssumeRole still
        /// signs with this key after Gm has written role credentials into accessKey.
        /// </summary>
        public void B(string value)
        {
            // Access key
            accessKey.q(value);
            accessKey.Y();
            signingAccessKey.Aq(accessKey);
        }

        public int T()
        {
            // Canned ACL
            return cannedAcl;
        }

        public void L(int value)
        {
            // Canned ACL
            cannedAcl = value;
        }

        public string f()
        {
            // Authorization
            return authorization.f();
        }

        public void Y(string value)
        {
            // Authorization
            authorization.q(value);
        }

        public string w()
        {
            //ums: AWSProfile
            return awsProfile.f();
        }

        /// <summary>
        /// Clearing first matters: LoadProfile returns early while the signer reports a role and a
        /// session token is held, and ClearProfileCredentials empties the session token so the new
        /// profile is actually read. The name is stored after loading, so an exception from
        /// LoadProfile leaves the old name in place.
        /// </summary>
        public void v(string profile)
        {
            //ums: AWSProfile
            ClearProfileCredentials();
            this.LoadProfile(profile);
            awsProfile.q(profile);
        }

        public string e()
        {
            //ums: AWSProfileDir
            return awsProfileDir.f();
        }

        /// <summary>
        /// Only clears the loaded credentials; the new directory is read on the next
        /// InitializeRequest, which loads the profile named in awsProfile again.
        /// </summary>
        public void K(string dir)
        {
            //ums: AWSProfileDir
            this.ClearProfileCredentials();
            awsProfileDir.q(dir);
        }

        public string U()
        {
            //ums: Bucket
            return W.f();
        }

        /// <summary>
        /// Null or empty clears the bucket. Other names are stored unchanged unless
        /// enforceBucketNameRestrictions is on, in which case a failed rule throws RBi 604; an
        /// underscore is reported through FG instead of a throw, and checking then continues with
        /// the rules below.
        /// </summary>
        public void h(string value)
        {
            //ums: Bucket
            if ((value == null) || (((RHH)(this)).T(value) == 0))
            {
                W.q("");
            }
            else if (this.enforceBucketNameRestrictions)
            {
                RBx s = new RBx();
                s.q(value);
                if ((s.Ac(".-") >= 0) || (s.Ac("-.") >= 0))
                {
                    throw new RBi(604, "Bucket names cannot contain dashes next to periods.");
                }
                else if (s.z("-"))
                {
                    throw new RBi(604, "Bucket names should not end with a dash.");
                }
                else if ((s.n() > 63) || (s.n() < 3))
                {
                    throw new RBi(604, "Bucket names should be between 3 and 63 characters long.");
                }
                else if (s.Ao('_') >= 0)
                {
                    this.FG(604, "Bucket names should not contain underscores.");
                }
                if (s.Ac("..") >= 0)
                {
                    throw new RBi(604, "Bucket names should not contain two adjacent periods.");
                }
                else if (s.Ao(' ') >= 0)
                {
                    throw new RBi(604, "Bucket names should not contain spaces.");
                }
                // Character scan after the substring rules: upper case fails first, then anything
                // from '\0' to ',', between '9' and '^', the backquote, or above 'z'. Characters
                // '-' to '/', digits, '_' and lower-case letters pass; for example 'logs:2' fails
                // on ':', which lies between '9' and '^'.
                char x;
                for (int i = 0; i < s.n(); i++)
                {
                    x = s.Az(i);
                    if ((x >= 'A') && (x <= 'Z'))
                    {
                        throw new RBi(604, "Bucket names should not contain upper-case characters.");
                    }
                    else if (((x >= '\0') && (x <= ',')) || ((x > '9') && (x <= '^')) || ((x == '`') || (x > 'z')))
                    {
                        throw new RBi(604, "Bucket names may contain only lower-case characters, numbers, periods, underscores, and dashes.");
                    }
                }
                // The value is non-empty here because empty input returned earlier, so index 0
                // exists.
                x = s.Az(0);
                if ((x == '_') || (x == '-') || (x == '.'))
                {
                    throw new RBi(604, "Bucket names must start with a letter or number.");
                }
                else if (this.IsIpAddress(s.f()))
                {
                    // IsIpAddress accepts exactly four dot-separated groups of one to three
                    // digits, so a name made only of four such numeric groups is refused.
                    throw new RBi(604, "Bucket names must not be formatted as an IP address (eg: 192.168.5.4).");
                }
                else if (serviceProvider == 2)
                {
                    // Code 2 is the provider LF names GoogleStorage; only it gets the prefix and
                    // substring checks.
                    if (s.Af("goog"))
                    {
                        throw new RBi(604, "Bucket names must not begin with the \"goog\" prefix.");
                    }
                    else if (s.Ah("google"))
                    {
                        throw new RBi(604, "Bucket names must not contain \"google\" or close misspellings (eg: \"g00gle\").");
                    }
                }
            }
            W.q(value);
        }

        public RCi D()
        {
            //ums: Buckets
            return rQ();
        }

        public string Y()
        {
            //ums: ContentDisposition
            return this.contentDisposition.f();
        }

        public void s(string value)
        {
            //ums: ContentDisposition
            this.contentDisposition.q(value);
        }

        public string B()
        {
            //ums: ContentType
            return this.contentType.f();
        }

        public void M(string value)
        {
            //ums: ContentType
            this.contentType.q(value);
        }

        /// <summary>
        /// Returns the derived service URL unless gfl is set and the provider code is 255, in which
        /// case the URL config is returned exactly as stored.
        /// </summary>
        public string z()
        {
            //ums: URL
            if (!(this.gfl) || (this.serviceProvider != 255))
            {
                return this.il();
            }
            else
            {
                return this.gdw.f();
            }
        }

        /// <summary>
        /// Stores the URL config and overwrites the characters at the placeholder match with the
        /// exact text of REGION_PLACEHOLDER, so the exact-text replacement in UpdateServiceUrl
        /// finds it. A non-empty URL config then takes over the service URL in UpdateServiceUrl,
        /// whatever the provider.
        /// </summary>
        public void T(string value)
        {
            //ums: URL
            this.gdw.q(value);
            this.gdw.s();
            this.gdw.Aw('/');
            int pos = this.gdw.AL("%region%");
            if (pos >= 0)
            {
                for (int i = 0; i < ((RHH)(this)).T("%region%"); i++)
                {
                    this.gdw.v((i + pos), "%region%"[i]);
                }
            }
            this.UpdateServiceUrl();
        }

        /// <summary>
        /// Reading this property makes a request: for provider 0 only, it fetches the bucket's
        /// accelerate configuration and returns true when Status is Enabled, turning virtual
        /// hosting on too. The flag is cleared first, so a disabled status or a throwing request
        /// leaves it false; other providers return false without a request.
        /// </summary>
        public bool @is()
        {
            //ums: EnableTransferAcceleration
            if (this.serviceProvider != 0)
            {
                return false;
            }
            this.useTransferAcceleration = false;
            RBx url = new RBx();
            this.Gx();
            // accelerate is passed as false so this query goes to the normal endpoint even while
            // acceleration is on.
            BuildUrl(W.f(), "", false, url);
            this.Qs("accelerate", "");
            ((iAD)(this)).g(url.f(), 1, "");
            if (this.R("/AccelerateConfiguration/Status") && (((RHH)(this)).K("Enabled", base.o()) == 0))
            {
                this.useTransferAcceleration = this.gfe = true;
            }
            return this.useTransferAcceleration;
        }

        /// <summary>
        /// Writes the accelerate configuration for the bucket on provider 0 only and mirrors the
        /// choice locally. Enabling also turns on virtual hosting, because BuildUrl uses the
        /// accelerate endpoint only on its virtual-hosted branch.
        /// </summary>
        public void R(bool enable)
        {
            //ums: EnableTransferAcceleration
            if (this.serviceProvider != 0)
            {
                return;
            }
            this.Gx();
            RBx url = new RBx();
            RBx sxml = new RBx();
            BuildUrl(W.f(), "", false, url);
            this.Qs("accelerate", "");
            sxml.s("<AccelerateConfiguration xmlns=\"http://s3.amazonaws.com/doc/2006-03-01/\"><Status>%s</Status></AccelerateConfiguration>",
                new object[] {(enable ? "Enabled" : "Suspended") });
            ((iAD)(this)).g(url.f(), 5, sxml.f());
            this.useTransferAcceleration = enable;
            if (this.useTransferAcceleration)
            {
                this.gfe = true;
            }
        }

        public int ii()
        {
            //ums: FragmentSize
            return tW;
        }

        /// <summary>
        /// The lower bound is 5242880 bytes; for example 1048576 throws RBi 202 and leaves the
        /// fragment size unchanged.
        /// </summary>
        public void U(int value)
        {
            //ums: FragmentSize
            if ((value < MIN_FRAGMENT_SIZE) || (value > int.MaxValue))
            {
                throw new RBi(202, "Valid values for FragmentSize are 5242880 to 2147483647, inclusive");
            }
            tW = value;
        }

        public RCi iR()
        {
            // Metadata
            return metadata;
        }

        public RCi iG()
        {
            // Objects
            return rk();
        }

        public byte[] iT()
        {
            return C.h();
        }

        public void EB(byte[] value)
        {
            C.o(value);
        }

        public string im()
        {
            // Delimiter
            return delimiter.f();
        }

        public void EL(string value)
        {
            // Delimiter
            delimiter.q(value);
        }

        public string ik()
        {
            // Marker
            return marker.f();
        }

        public void EY(string value)
        {
            // Marker
            marker.q(value);
        }

        public string iV()
        {
            return listParamValue.f();
        }

        public void Ev(string value)
        {
            listParamValue.q(value);
        }

        public string ix()
        {
            //ums: OracleNamespace
            return oracleNamespace.f();
        }

        public void EK(string value)
        {
            //ums: OracleNamespace
            oracleNamespace.q(value);
            oracleNamespace.s();
            this.UpdateServiceUrl();
        }

        public string @if()
        {
            // Other headers
            return otherHeaders.f();
        }

        public void Eh(string value)
        {
            // Other headers
            otherHeaders.q(value);
        }

        public RCi iN()
        {
            // Parts
            return rP();
        }

        public string iw()
        {
            // Part number marker
            return partNumberMarker.f();
        }

        public void Es(string value)
        {
            // Part number marker
            partNumberMarker.q(value);
        }

        public string iP()
        {
            // Project id
            return projectId.f();
        }
        public void EM(string value)
        {
            // Project id
            projectId.q(value);
        }

        public RCi iO()
        {
            // Query parameters
            return queryParams;
        }

        public string ie()
        {
            return fpg.f();
        }

        public void ET(string value)
        {
            fpg.q(value);
        }

        public string iU()
        {
            //ums: Region
            return this.gel.f();
        }

        /// <summary>
        /// An empty region falls back to DefaultRegion, which is itself empty for provider 255, and
        /// provider 0 maps 'eu' to eu-west-1. UpdateServiceUrl then rebuilds the service URL, so
        /// the host follows the region.
        /// </summary>
        virtual public void ER(string value)
        {
            //ums: Region
            this.gel.q(value);
            this.gel.ir();
            if (gel.n() == 0)
            {
                gel.q(this.DefaultRegion());
            }
            else if ((serviceProvider == 0) && gel.v("eu"))
            {
                gel.q("eu-west-1");
            }
            this.UpdateServiceUrl();
        }

        /// <summary>
        /// Serialises resume state as upload id, separator and next part number, e.g. id 'x9' with
        /// part 4 gives 'x9&lt;#[|]#&gt;4'. The result is empty when no part number is pending or
        /// no upload id is held, as after a completed upload. fpt is shared scratch space that many
        /// methods here overwrite.
        /// </summary>
        public string iD()
        {
            //ums: ResumableUploadState
            if ((this.nextPartNumber <= 0) || (this.resumeUploadId.n() == 0))
            {
                return "";
            }
            else
            {
                this.fpt.Aq(this.resumeUploadId);
                this.fpt.f("<#[|]#>");
                this.fpt.o(this.nextPartNumber);
                return this.fpt.f();
            }
        }

        /// <summary>
        /// Inverse of iD: the text must split on the separator into exactly two pieces and the
        /// second must be a positive part number, or RBi 202 is thrown.
        /// </summary>
        public void EU(string value)
        {
            //ums: ResumableUploadState
            RBP l = new RBP();
            base.n(value, "<#[|]#>", l);
            if (l.s() != 2)
            {
                throw new RBi(202, "Invalid ResumableUploadState value.");
            }
            else
            {
                this.resumeUploadId.q(l.L(0));
                this.nextPartNumber = l.D(1);
                if (this.nextPartNumber <= 0)
                {
                    throw new RBi(202, "Invalid ResumableUploadState value.");
                }
            }
        }

        public string il()
        {
            // Service URL
            return this.lm.f();
        }

        /// <summary>
        /// Keeps the service URL without a trailing '/', because BuildUrl appends its own separator
        /// before the bucket or object.
        /// </summary>
        public void LB(string value)
        {
            // Service URL
            this.lm.q(value);
            this.lm.s();
            if (this.lm.z("/"))
            {
                this.lm.p(0, (this.lm.n() - 1));
            }
        }

        public string iA()
        {
            // Secret key
            return secretKey.f();
        }

        /// <summary>
        /// Like B, keeps signingSecretKey in step so AssumeRole goes on signing with the caller's
        /// secret.
        /// </summary>
        public void LE(string value)
        {
            // Secret key
            secretKey.q(value);
            secretKey.Y();
            signingSecretKey.Aq(secretKey);
        }

        public long iQ()
        {
            //ums: SimpleUploadLimit
            return geu;
        }

        /// <summary>
        /// -1 turns the multipart switch off; 0 and above are byte limits, and anything below -1
        /// throws RBi 202. With 0, any non-empty PutObject body goes multipart.
        /// </summary>
        public void LL(long value)
        {
            //ums: SimpleUploadLimit
            if (value < -1)
            {
                throw new RBi(202, "Invalid SimpleUploadLimit value.");
            }
            else
            {
                geu = value;
            }
        }

        public bool ij()
        {
            //ums: StorePrefixList
            return this.storePrefixList;
        }

        public void Li(bool value)
        {
            //ums: StorePrefixList
            this.storePrefixList = value;
        }

        public bool iY()
        {
            //ums: UseServerSideEncryption
            return this.useServerSideEncryption;
        }

        public void LY(bool value)
        {
            //ums: UseServerSideEncryption
            this.useServerSideEncryption = value;
        }

        public bool iH()
        {
            // Use HTTPS
            return this.gfc;
        }

        /// <summary>
        /// Providers 1, 4 and 8 always use HTTPS, so the call is silently ignored for them;
        /// otherwise the scheme change takes effect by rebuilding the service URL.
        /// </summary>
        public void Ld(bool value)
        {
            // Use HTTPS
            if (this.ProviderRequiresHttps())
            {
                return;
            }
            this.gfc = value;
            this.UpdateServiceUrl();
        }

        public bool iB()
        {
            return this.gfe;
        }

        public void Lv(bool value)
        {
            //ums: UseVirtualHosting
            this.gfe = value;
        }

        /// <summary>
        /// Reports acceleration only for provider 0, even if the stored flag was set under another
        /// provider.
        /// </summary>
        public bool iC()
        {
            //ums: UseTransferAcceleration
            return ((this.serviceProvider == 0) && this.useTransferAcceleration);
        }

        /// <summary>
        /// Sets the flag without contacting the service, unlike R(bool); enabling forces virtual
        /// hosting just as R does.
        /// </summary>
        public void LG(bool value)
        {
            //ums: UseTransferAcceleration
            this.useTransferAcceleration = value;
            if (this.useTransferAcceleration)
            {
                this.gfe = true;
            }
        }

        public string iz()
        {
            // Version id
            return versionId.f();
        }

        public void LQ(string value)
        {
            // Version id
            versionId.q(value);
        }

        public string Rs()
        {
            // Version marker
            return this.versionMarker.f();
        }

        public void LK(string value)
        {
            // Version marker
            this.versionMarker.q(value);
        }

        /// <summary>
        /// False without a request when no bucket is set and true without a request for provider 4;
        /// otherwise true only when the versioning reply's Status is Enabled. Any exception,
        /// network errors included, gives false.
        /// </summary>
        public bool Ri()
        {
            // Versioning
            if (this.W.n() == 0)
            {
                return false;
            }
            else if (this.serviceProvider == 4)
            {
                return true;
            }
            try
            {
                RBx url = new RBx();
                BuildUrl(W.f(), "", false, url);
                this.Qs(VERSIONING, "");
                ((iAD)(this)).g(url.f(), 1, "");
                if (this.R("/VersioningConfiguration/Status") && (((RHH)(this)).K("Enabled", base.o()) == 0))
                {
                    return true;
                }
            } catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Sends a versioning configuration with Status Enabled or Suspended; unlike the getter,
        /// errors propagate to the caller.
        /// </summary>
        public void LO(bool enable)
        {
            // Versioning
            this.Gx();
            RBx url = new RBx();
            RBx sxml = new RBx();
            BuildUrl(W.f(), "", false, url);
            this.Qs(VERSIONING, "");
            sxml.s("<VersioningConfiguration xmlns=\"http://s3.amazonaws.com/doc/2006-03-01/\"><Status>%s</Status></VersioningConfiguration>",
                new object[] {(enable ? "Enabled" : "Suspended") });
            ((iAD)(this)).g(url.f(), 5, sxml.f());
        }

        public string RR()
        {
            //ums: ETag
            return this.eTag.f();
        }

        //PUBLIC METHODS

        public override void tC()
        {
            //ums: Reset
            base.tC();
            ResetState(); //resets all public properties
        }

        /// <summary>
        /// Clears only request-building state: metadata, query parameters, other headers and what
        /// fpd.h and ikk's w reach; bucket and credentials stay.
        /// </summary>
        public void RG()
        {
            //ums: ResetHTTPInterface
            fpd.h();
            this.metadata.Clear();
            this.queryParams.Clear();
            this.otherHeaders.w();

            ((ikk)(this)).w();
        }

        /// <summary>
        /// In each branch prop.T() true is a read that returns text; otherwise the value is
        /// applied, read as bool (U), int (D), long (Y) or string (w) to match the target field.
        /// Writes go through the public setters where they exist, so their checks apply, and return
        /// the empty string at the end. Names not listed fall through to base.QZ.
        /// </summary>
        protected internal override string QZ(RHB prop)
        {
            if (prop.w("AWSProfile"))
            {
                if (prop.T())
                {
                    return this.w();
                }
                else
                {
                    v(prop.w());
                }
            }
            else if (prop.w("AWSProfileDir"))
            {
                if (prop.T())
                {
                    return this.awsProfileDir.f();
                }
                else
                {
                    K(prop.w());
                }
            }
            else if (prop.w("AutoDetectSigningRegion"))
            {
                if (prop.T())
                {
                    if (!this.autoDetectSigningRegion)
                    {
                        return "False";
                    }
                    return "True";
                }
                else
                {
                    this.autoDetectSigningRegion = prop.U();
                }
            }
            else if (prop.w("ContentDisposition"))
            {
                if (prop.T())
                {
                    return this.Y();
                }
                else
                {
                    s(prop.w());
                }
            }
            else if (prop.w("ContentRange") && prop.T())
            {
                // Read-only: a write to ContentRange fails the T() test, matches no later branch
                // and ends in base.QZ. ETag, LastCanonicalRequest, LastStringToSign, PrefixCount
                // and Prefix behave the same way.
                return this.contentRange.f();
            }
            else if (prop.w("ContentType"))
            {
                if (prop.T())
                {
                    return this.B();
                }
                else
                {
                    M(prop.w());
                }
            }
            else if (prop.w("CopyPartRange"))
            {
                if (prop.T())
                {
                    return this.copyPartRange.f();
                }
                else
                {
                    this.copyPartRange.q(prop.w());
                }
            }
            else if (prop.w("CustomHTTPMethod"))
            {
                if (prop.T())
                {
                    return this.gdv.f();
                }
                else
                {
                    this.gdv.q(prop.w());
                }
            }
            else if (prop.w("EnableTransferAcceleration"))
            {
                // Reading EnableTransferAcceleration makes a network request through @is.
                if (prop.T())
                {
                    if (!this.@is())
                    {
                        return "False";
                    }
                    return "True";
                }
                else
                {
                    this.R(prop.U());
                }
            }
            else if (prop.w("EnforceBucketNameRestrictions"))
            {
                if (prop.T())
                {
                    if (!this.enforceBucketNameRestrictions)
                    {
                        return "False";
                    }
                    return "True";
                }
                else
                {
                    this.enforceBucketNameRestrictions = prop.U();
                }
            }
            else if (prop.w("ETag") && prop.T())
            {
                return this.eTag.f();
            }
            else if (prop.w("ForceDeleteNonEmptyBuckets"))
            {
                if (prop.T())
                {
                    // bool.ToString gives True or False, the same text the other flag branches
                    // return.
                    return this.gdz.ToString() ?? "";
                }
                else
                {
                    this.gdz = prop.U();
                }
            }
            else if (prop.w("FragmentSize"))
            {
                if (prop.T())
                {
                    return this.ii().ToString() ?? "";
                }
                else
                {
                    U(prop.D());
                }
            }
            else if (prop.w("IfMatch"))
            {
                if (prop.T())
                {
                    return this.ifMatch.f();
                }
                else
                {
                    this.ifMatch.q(prop.w());
                }
            }
            else if (prop.w("IncludeContentMD5"))
            {
                if (prop.T())
                {
                    if (!includeContentMD5)
                    {
                        return "False";
                    }
                    return "True";
                }
                else
                {
                    includeContentMD5 = prop.U();
                }
            }
            else if (prop.w("IncludeObjectMD5"))
            {
                if (prop.T())
                {
                    if (!gec)
                    {
                        return "False";
                    }
                    return "True";
                }
                else
                {
                    gec = prop.U();
                }
            }
            else if (prop.w("IncludePartMD5"))
            {
                if (prop.T())
                {
                    if (!includePartMD5)
                    {
                        return "False";
                    }
                    return "True";
                }
                else
                {
                    includePartMD5 = prop.U();
                }
            }
            else if (prop.w("LastCanonicalRequest") && prop.T())
            {
                return this.signer.w();
            }
            else if (prop.w("LastStringToSign") && prop.T())
            {
                return this.signer.c();
            }
            else if (prop.w("MaxObjects"))
            {
                if (prop.T())
                {
                    return maxObjects.ToString() ?? "";
                }
                else
                {
                    maxObjects = prop.D();
                }
            }
            else if (prop.w("MaxParts"))
            {
                if (prop.T())
                {
                    return this.maxParts.ToString() ?? "";
                }
                else
                {
                    this.maxParts = prop.D();
                }
            }
            else if (prop.w("OracleNamespace"))
            {
                if (prop.T())
                {
                    return this.ix();
                }
                else
                {
                    this.EK(prop.w());
                }
            }
            else if (prop.w("PrefixCount") && prop.T())
            {
                return prefixList.s().ToString() ?? "";
            }
            else if (prop.w("Prefix") && prop.T())
            {
                // The index comes from prop.s(); an index outside the stored prefix list returns
                // the empty string from the end of the method.
                int nth = prop.s();
                if ((nth >= 0) && (nth < prefixList.s()))
                {
                    return prefixList.L(nth);
                }
            }
            else if (prop.w("ProductToken"))
            {
                if (prop.T())
                {
                    return this.productToken.f();
                }
                else
                {
                    productToken.q(prop.w());
                }
            }
            else if (prop.w("Region"))
            {
                if (prop.T())
                {
                    return this.iU();
                }
                else
                {
                    this.ER(prop.w());
                }
            }
            else if (prop.w("ResponseCacheControl"))
            {
                if (prop.T())
                {
                    return this.responseCacheControl.f();
                }
                else
                {
                    responseCacheControl.q(prop.w());
                }
            }
            else if (prop.w("ResponseContentDisposition"))
            {
                if (prop.T())
                {
                    return this.responseContentDisposition.f();
                }
                else
                {
                    responseContentDisposition.q(prop.w());
                }
            }
            else if (prop.w("ResponseContentEncoding"))
            {
                if (prop.T())
                {
                    return this.responseContentEncoding.f();
                }
                else
                {
                    responseContentEncoding.q(prop.w());
                }
            }
            else if (prop.w("ResponseContentLanguage"))
            {
                if (prop.T())
                {
                    return this.responseContentLanguage.f();
                }
                else
                {
                    responseContentLanguage.q(prop.w());
                }
            }
            else if (prop.w("ResponseContentType"))
            {
                if (prop.T())
                {
                    return this.responseContentType.f();
                }
                else
                {
                    this.responseContentType.q(prop.w());
                }
            }
            else if (prop.w("ResponseExpires"))
            {
                if (prop.T())
                {
                    return this.responseExpires.f();
                }
                else
                {
                    this.responseExpires.q(prop.w());
                }
            }
            else if (prop.w("ResumableUploadState"))
            {
                if (prop.T())
                {
                    return this.iD();
                }
                else
                {
                    this.EU(prop.w());
                }
            }
            else if (prop.w("SendObjectACLs"))
            {
                if (prop.T())
                {
                    if (!sendObjectAcls)
                    {
                        return "False";
                    }
                    return "True";
                }
                else
                {
                    sendObjectAcls = prop.U();
                }
            }
            else if (prop.w("SessionToken"))
            {
                if (prop.T())
                {
                    return this.sessionToken.f();
                }
                else
                {
                    sessionToken.q(prop.w());
                }
            }
            else if (prop.w("SignatureVersion"))
            {
                if (prop.T())
                {
                    return this.signatureVersion.f();
                }
                else
                {
                    this.signatureVersion.q(prop.w());
                }
            }
            else if (prop.w("SignCustomRequest"))
            {
                if (prop.T())
                {
                    if (!this.ger)
                    {
                        return "False";
                    }
                    return "True";
                }
                else
                {
                    this.ger = prop.U();
                }
            }
            else if (prop.w("SigningTime"))
            {
                if (prop.T())
                {
                    return this.signingTime.ToString() ?? "";
                }
                else
                {
                    // Stored as given; InitializeSigner passes it to the signer on the next
                    // request.
                    signingTime = prop.Y();
                }
            }
            else if (prop.w("SimpleUploadLimit"))
            {
                if (prop.T())
                {
                    return this.iQ().ToString() ?? "";
                }
                else
                {
                    LL(prop.Y());
                }
            }
            else if (prop.w("StorageClass"))
            {
                if (prop.T())
                {
                    return this.lg.f();
                }
                else
                {
                    lg.q(prop.w());
                }
            }
            else if (prop.w("StorePrefixList"))
            {
                if (prop.T())
                {
                    if (!this.ij())
                    {
                        return "False";
                    }
                    return "True";
                }
                else
                {
                    this.Li(prop.U());
                }
            }
            else if (prop.w("URL"))
            {
                if (prop.T())
                {
                    return this.z();
                }
                else
                {
                    this.T(prop.w());
                }
            }
            else if (prop.w("UseEC2RoleCreds") || prop.w("UseEC2RoleCredentials"))
            {
                // Both spellings of the name reach the same flag; the ECS branch below does the
                // same.
                if (prop.T())
                {
                    if (!this.useEC2RoleCreds)
                    {
                        return "False";
                    }
                    return "True";
                }
                else
                {
                    this.useEC2RoleCreds = prop.U();
                }
            }
            else if (prop.w("UseECSRoleCreds") || prop.w("UseECSRoleCredentials"))
            {
                if (prop.T())
                {
                    if (!this.useECSRoleCreds)
                    {
                        return "False";
                    }
                    return "True";
                }
                else
                {
                    this.useECSRoleCreds = prop.U();
                }
            }
            else if (prop.w("UseAnonymousAuthentication"))
            {
                if (prop.T())
                {
                    if (!this.anonymousAuthentication)
                    {
                        return "False";
                    }
                    return "True";
                }
                else
                {
                    this.anonymousAuthentication = prop.U();
                }
            }
            else if (prop.w("UseFirewallForEC2CredsRetrieval"))
            {
                if (prop.T())
                {
                    if (!this.useFirewallForEC2Creds)
                    {
                        return "False";
                    }
                    return "True";
                }
                else
                {
                    this.useFirewallForEC2Creds = prop.U();
                }
            }
            else if (prop.w("IMDSVersion"))
            {
                if (prop.T())
                {
                    return this.imdsVersion.ToString() ?? "";
                }
                else
                {
                    // Version 2 makes u fetch a session token before asking for credentials.
                    this.imdsVersion = prop.D();
                }
            }
            else if (prop.w("IMDSv2SessionTokenDuration"))
            {
                if (prop.T())
                {
                    return this.imdsSessionTokenDuration.ToString() ?? "";
                }
                else
                {
                    this.imdsSessionTokenDuration = prop.Y();
                }
            }
            else if (prop.w("UseLegacyListObjectsAPI"))
            {
                if (prop.T())
                {
                    if (!this.gfa)
                    {
                        return "False";
                    }
                    return "True";
                }
                else
                {
                    this.gfa = prop.U();
                }
            }
            else if (prop.w("UseServerSideEncryption"))
            {
                if (prop.T())
                {
                    if (!this.iY())
                    {
                        return "False";
                    }
                    return "True";
                }
                else
                {
                    this.LY(prop.U());
                }
            }
            else if (prop.w("UserToken"))
            {
                if (prop.T())
                {
                    return this.userToken.f();
                }
                else
                {
                    userToken.q(prop.w());
                }
            }
            else if (prop.w("UseTransferAcceleration"))
            {
                if (prop.T())
                {
                    if (!this.useTransferAcceleration)
                    {
                        return "False";
                    }
                    return "True";
                }
                else
                {
                    this.LG(prop.U());
                }
            }
            else if (prop.w("UseVirtualHosting"))
            {
                if (prop.T())
                {
                    if (!this.iB())
                    {
                        return "False";
                    }
                    return "True";
                }
                else
                {
                    this.Lv(prop.U());
                }
            }
            else if (prop.w("EncodeSlashInObjectName"))
            {
                if (prop.T())
                {
                    if (!this.encodeSlashInObjectName)
                    {
                        return "False";
                    }
                    return "True";
                }
                else
                {
                    this.encodeSlashInObjectName = prop.U();
                }
            }
            else if (prop.w("AccessPolicyBody"))
            {
                if (prop.T())
                {
                    return this.accessPolicyBody.f();
                }
                else
                {
                    accessPolicyBody.q(prop.w());
                }
            }
            else if (prop.w("AssumeRoleARN"))
            {
                if (prop.T())
                {
                    return this.assumeRoleArn.f();
                }
                else
                {
                    this.assumeRoleArn.q(prop.w());
                }
            }
            else if (prop.w("AssumeRoleSessionName"))
            {
                if (prop.T())
                {
                    return this.assumeRoleSessionName.f();
                }
                else
                {
                    this.assumeRoleSessionName.q(prop.w());
                }
            }
            else if (prop.w("AssumeRoleDuration"))
            {
                if (prop.T())
                {
                    return this.assumeRoleDuration.ToString() ?? "";
                }
                else
                {
                    this.assumeRoleDuration = prop.D();
                }
            }
            else
            {
                return base.QZ(prop);
            }
            return "";
        }

        /// <summary>
        /// Not allowed for provider 2, where ThrowIfProvider throws; bucket and upload id are both
        /// required.
        /// </summary>
        public void h(string objectName, string uploadIdValue)
        {
            // AbortMultipartUpload
            this.ThrowIfProvider(2);
            this.Gx();
            this.QR(uploadIdValue, "UploadId must be specified when calling this method.");
            RBx url = new RBx();
            I(W.f(), objectName, url);
            this.Qs("uploadId", uploadIdValue);
            ((iAD)(this)).g(url.f(), 6, "");
        }

        /// <summary>
        /// The name is required; duplicate names are kept, and each entry becomes its own meta
        /// header.
        /// </summary>
        public void e(string name, string value)
        {
            // AddMetadata
            this.QR(name, "Name must be specified when calling this method.");
            iYR rh = new iYR();
            rh.w(name);
            rh.c(value);
            metadata.Add(rh);
        }

        /// <summary>
        /// Adds to queryParams, which AddQueryParams copies into every signed request and into
        /// presigned URLs.
        /// </summary>
        public void v(string name, string value)
        {
            //ums: AddParam
            v(this.queryParams, name, value, false);
        }

        /// <summary>
        /// An RBi from the request is inspected: status 404 means the bucket is missing and gives
        /// false, any other error is thrown again.
        /// </summary>
        public bool RT()
        {
            //ums: BucketExists
            this.Gx();
            RBx url = new RBx();
            BuildUrl(W.f(), "", false, url);
            try
            {
                ((iAD)(this)).g(url.f(), 3, "");
                return true;
            } catch (RBi ex)
            {
                if (((RHH)(this)).n(jE(dv())) == 404)
                {
                    return false;
                }
                throw ex;
            }
        }

        /// <summary>
        /// Errors from the request are swallowed and the reply is parsed anyway; the result is true
        /// only when ObjectLockEnabled reads Enabled. The object-lock parameter is added to
        /// queryParams and removed after the call, so it does not reach later requests.
        /// </summary>
        public bool Rm()
        {
            //ums: BucketLockExists
            this.Gx();
            RBx url = new RBx();
            this.v(this.queryParams, "object-lock", "", false);
            BuildUrl(W.f(), "", false, url);
            try
            {
                ((iAD)(this)).g(url.f(), 1, "");
            } catch (RBi)
            {
            }
            this.QJ(this.queryParams, "object-lock");
            RBx sxml = new RBx();
            Ie(sxml);
            this.Gm(sxml);
            if (base.b.bS("/ObjectLockConfiguration/ObjectLockEnabled"))
            {
                base.b.c("/ObjectLockConfiguration/ObjectLockEnabled");
                return RHz.It(base.b.jh(), "Enabled");
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Lists every uploaded part page by page with fpt as the marker, then posts them all in
        /// listing order. fpq stays true throughout so AO's finally skips Et for the inner
        /// requests; the finally resets it and rd clears per-request state even on failure.
        /// </summary>
        public void D(string objectName, string uploadIdValue)
        {
            //ums: CompleteMultipartUpload
            ThrowIfProvider(2);
            Gx();
            QR(objectName, "ObjectName must be specified when calling this method.");
            QR(uploadIdValue, "UploadId must be specified when calling this method.");
            try
            {
                this.fpq = true;
                this.Et();
                RCi parts = new RCi();
                fpt.w();
                // ListPartsPage clears parts on the first page, while the marker is empty, appends
                // later pages and empties fpt after the last page, which ends the loop.
                do
                {
                    ListPartsPage(objectName, uploadIdValue, -1, false, parts, fpt);
                } while (fpt.n() > 0);
                RBx url = new RBx();
                RBx post = new RBx();
                I(W.f(), objectName, url);
                Qs("uploadId", uploadIdValue);
                post.q("<CompleteMultipartUpload>");
                for (int i = 0; i < parts.T(); i++)
                {
                    TPart ys = (TPart)parts.s(i);
                    // Each part becomes, for example,
                    // <Part><PartNumber>3</PartNumber><ETag>"abc"</ETag></Part>.
                    post.T("<Part><PartNumber>%d</PartNumber><ETag>%s</ETag></Part>", new object[]{ys.h(),  ys.o()});
                }
                post.f("</CompleteMultipartUpload>");
                ((iAD)(this)).g(url.f(), 2, post.f());
                // A reply can still carry an Error element; CheckErrorResponse turns it into an
                // exception before the ETag is read.
                this.CheckErrorResponse();
                base.b.c("/CompleteMultipartUploadResult/ETag");
                eTag.q(base.b.jh());
            }
            finally
            {
                this.fpq = false;
                rd();
            }
        }

        /// <summary>
        /// Only providers 2 and 3 support compose; for any other provider ThrowIfProvider gets the
        /// current code, which always matches, so it throws. The source names come from the Objects
        /// list, which must be filled beforehand.
        /// </summary>
        public void LC(string objectName)
        {
            //ums: ComposeObject
            if ((this.serviceProvider != 2) && (this.serviceProvider != 3))
            {
                ThrowIfProvider(this.serviceProvider);
            }
            Gx();
            if (rk().T() == 0)
            {
                throw new RBi(ERR_INVALID_REQUEST, "You must supply the names of the Objects to compose together when calling this method.");
            }
            RBx url = new RBx();
            RBx compose_request_xml = new iww();
            I(W.f(), objectName, url);
            this.Qs("compose", "");
            // Provider 2 also receives metadata, ACL and object headers and names components with
            // <Name>; provider 3 gets only <Key> components.
            if (this.serviceProvider == 2)
            {
                if (metadata.T() > 0)
                {
                    base.n("x-amz-metadata-directive", "REPLACE");
                }
                if (this.sendObjectAcls)
                {
                    AddCannedAclHeader();
                }
                AddObjectHeaders();
            }
            compose_request_xml.q("<ComposeRequest>");
            for (int i = 0; i < rk().T(); i++)
            {
                TObject rh = (TObject)rk().s(i);
                if (this.serviceProvider == 2)
                {
                    compose_request_xml.T("<Component><Name>%s</Name></Component>", new object[]{rh.D()});
                }
                else
                {
                    compose_request_xml.T("<Component><Key>%s</Key></Component>", new object[]{rh.D()});
                }
            }
            compose_request_xml.f("</ComposeRequest>");
            ((iAD)(this)).g(url.f(), 5, compose_request_xml.f());
        }

        /// <summary>
        /// Copies srcObjectName from the current bucket to destBucket/destObjectName, where an
        /// empty destBucket means the current bucket. The copy source is '/' + bucket + '/' +
        /// object; non-2 providers append a versionId query, while provider 2 passes the version in
        /// its own header.
        /// </summary>
        public void w(string srcObjectName, string destBucket, string destObjectName)
        {
            //ums: CopyObject
            Gx();
            z(destObjectName, "DestObjectName must be specified when calling this method.", true);
            if (((RHH)(this)).T(destBucket) == 0)
            {
                destBucket = W.f();
            }
            RBx post = new RBx();
            RBx src = new RBx();
            I(destBucket, destObjectName, post );
            src.q("/");
            src.GL(W.f());
            src.w('/');
            src.GL(srcObjectName);
            if (versionId.n() > 0)
            {
                if (this.serviceProvider != 2)
                {
                    src.f("?versionId=");
                    src.GL(versionId.f());
                } else
                {
                    base.n("x-goog-copy-source-generation", versionId.f());
                }
            }
            // Provider 4 gets no ACL header and provider 7 no storage class header, in the upload
            // and copy paths of this class.
            if (sendObjectAcls && (serviceProvider != 4))
            {
                AddCannedAclHeader();
            }
            base.n("x-amz-copy-source", src.f());
            if ((lg.n() > 0) && (serviceProvider != 7))
            {
                base.n("x-amz-storage-class", lg.f());
            }
            // Any metadata switches the directive to REPLACE and sends the meta headers; with
            // none, the directive is left out and the source metadata applies.
            if (metadata.T() > 0)
            {
                base.n("x-amz-metadata-directive", "REPLACE");
                AddMetadataHeaders();
            }
            if (useServerSideEncryption && (serviceProvider == 0))
            {
                base.n("x-amz-server-side-encryption", "AES256");
            }
            ((iAD)(this)).g(post.f(), 5, "");
            CheckErrorResponse();
        }

        /// <summary>
        /// Uploads a byte range of an existing object as one part. copyPartRange is prefixed with
        /// 'bytes=', e.g. '0-5242879' becomes 'bytes=0-5242879'; src is reused for that value after
        /// the copy-source header has already been set.
        /// </summary>
        public void h(string srcObjectName, string destBucket, string destObjectName, int partNumber, string destUploadId)
        {
            //ums: CopyPart
            ThrowIfProvider(2);
            Gx();
            z(srcObjectName, "SrcObjectName must be specified when calling this method.", true);
            z(destBucket, "DestBucket must be specified when calling this method.", true);
            z(destObjectName, "DestObjectName must be specified when calling this method.", true);
            QR(destUploadId, "DestUploadId must be specified when calling this method.");
            RBx post = new RBx();
            RBx src = new RBx();
            I(destBucket, destObjectName, post );
            QI("partNumber", partNumber);
            this.Qs("uploadId", destUploadId);
            src.q("/");
            src.GL(W.f());
            src.w('/');
            src.GL(srcObjectName);
            base.n("x-amz-copy-source", src.f());
            if (copyPartRange.n() > 0)
            {
                src.q("bytes=");
                src.f(copyPartRange.f());
                base.n("x-amz-copy-source-range", src.f());
            }
            if (metadata.T() > 0)
            {
                base.n("x-amz-metadata-directive", "REPLACE");
            }
            ((iAD)(this)).g(post.f(), 5, "");
        }

        /// <summary>
        /// The configuration body is sent only when needed. Provider 7 sends one only with a
        /// storage class, built from the region (cut after a dot when there is one), '-' and the
        /// class, e.g. region 'us-south' and class 'smart' give 'us-south-smart'. Provider 1 and a
        /// region equal to the default send an empty body.
        /// </summary>
        public void Rk()
        {
            //ums: CreateBucket
            this.Gx();
            RBx url = new RBx();
            RBx post = new RBx();
            BuildUrl(W.f(), "", false, url);
            AddCannedAclHeader();
            if (this.serviceProvider == 7)
            {
                if (lg.n() > 0)
                {
                    fpt.q(this.gel.f());
                    int dot = -1;
                    if ((dot = fpt.AD('.')) >= 0)
                    {
                        fpt.R(dot + 1);
                    }
                    fpt.w('-');
                    fpt.f(lg.f());
                    post.s("<CreateBucketConfiguration><LocationConstraint>%s</LocationConstraint></CreateBucketConfiguration>", new object[]{ fpt.f() });
                }
            } else if ((this.serviceProvider != 1) && (this.gel.n() > 0) && !this.gel.v(DefaultRegion()))
            {
                post.s("<CreateBucketConfiguration><LocationConstraint>%s</LocationConstraint></CreateBucketConfiguration>", new object[]{gel.f()});
            }
            ((iAD)(this)).g(url.f(), 5, post.f());
        }

        /// <summary>
        /// With a simple upload limit set and a provider other than 2, the body size is measured
        /// first; with the default limit of 104857600 bytes a 150 MiB body goes to
        /// MultipartUploadLargeObject and this method returns. Otherwise one request goes through
        /// f, with gec deciding Content-MD5, and the reply's ETag is kept.
        /// </summary>
        public void LW(string objectName)
        {
            //ums: PutObject
            this.Gx();
            this.z(objectName, "ObjectName must be specified when calling this method", true);
            if ((this.geu != -1) && (this.serviceProvider != 2))
            {
                ES();
                long len = IJ(C);
                if (len > geu)
                {
                    MultipartUploadLargeObject(objectName, len);
                    return;
                }
            }
            RBx url = new RBx();
            I(W.f(), objectName, url);
            base.kW(contentType.f());
            AddObjectHeaders();
            if (this.sendObjectAcls && (this.serviceProvider != 4))
            {
                AddCannedAclHeader();
            }
            if ((lg.n() > 0) && (serviceProvider != 7))
            {
                base.n("x-amz-storage-class", lg.f());
            }
            f(url.f(), 5, this.gec);
            eTag.q(Il("ETag"));
        }

        /// <summary>
        /// Copy, then delete; the delete uses the current bucket and the current versionId, and a
        /// throwing copy leaves the source in place.
        /// </summary>
        public void c(string srcObjectName, string destBucket, string destObjectName)
        {
            // MoveObject
            this.w(srcObjectName, destBucket, destObjectName);
            this.Lh(srcObjectName);
        }

        public void RV()
        {
            //ums: DeleteBucket
            this.Gx();
            RBx url = new RBx();
            BuildUrl(W.f(), "", false, url);
            // force_delete is sent only to provider 3.
            if ((serviceProvider == 3) && gdz)
            {
                Qs("force_delete", "true");
            }
            ((iAD)(this)).g(url.f(), 6, "");
        }

        public void Lh(string objectName)
        {
            //ums: DeleteObject
            this.Gx();
            this.z(objectName, "ObjectName must be specified when calling this method", true);
            RBx url = new RBx();
            I(W.f(), objectName, url);
            this.QX(this.VersionParamName(), this.versionId.f());
            ((iAD)(this)).g(url.f(), 6, "");
        }

        public bool Rx()
        {
            return ((this.RU() == 0) || (this.RU() == 6) || (this.RU() == 7) || (this.RU() == 8));
        }

        /// <summary>
        /// Deletes up to 1000 keys in one request. Content-MD5 is forced on for it, and the finally
        /// restores both MD5 flags and removes the delete parameter. Keys are XML-escaped, e.g.
        /// 'a&amp;b' becomes 'a&amp;amp;b'; when base.s() is true and a DeleteResult/Error element
        /// exists, RBi 0 is thrown with jY's text.
        /// </summary>
        public void Ls(string[] objectNames)
        {
            //ums: DeleteObjects
            this.Gx();
            if (objectNames.Length > 1000)
            {
                throw new RBi(202, "The number of objects to be deleted cannot exceed 1000");
            }
            bool savedIncludeContentMD5 = includeContentMD5;
            bool savedComputeContentMD5 = computeContentMD5;
            try
            {
                this.includeContentMD5 = this.computeContentMD5 = true;
                v(queryParams, "delete", "", false);
                RBx url = new RBx();
                I(W.f(), "", url);
                base.Qa("Content-Disposition", contentDisposition.f());
                base.kW(this.contentType.f());
                RBx post = new RBx();
                post.f("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Delete>");
                for (int i = 0; i < objectNames.Length; i++)
                {
                    post.f("<Object><Key>" + SecurityElement.Escape(objectNames[i]) + "</Key></Object>");
                }
                post.f("<Quiet>true</Quiet></Delete>");
                T("DeleteObjects request data: " + post.f(), ikk.S);
                ((iAD)(this)).g(url.f(), 2, post.f());
            } finally
            {
                this.includeContentMD5 = savedIncludeContentMD5;
                this.computeContentMD5 = savedComputeContentMD5;
                QJ(this.queryParams, "delete");
            }
            if (base.s() && base.b.bS("/DeleteResult/Error"))
            {
                base.b.c("/DeleteResult/Error");
                throw new RBi(0, base.b.jY());
            }
        }

        /// <summary>
        /// Provider 7 has no location query: the extended bucket list is scanned for this bucket
        /// and its LocationConstraint is cut at the '-' that AD finds, undoing the
        /// region-dash-class form Rk builds. Other providers read the location reply; provider 0
        /// maps empty to us-east-1, and provider 9 returns the configured region, throwing when the
        /// reply is empty.
        /// </summary>
        public string Rf()
        {
            //ums: GetBucketLocation
            this.Gx();
            if (serviceProvider != 7)
            {
                RBx url = new RBx();
                I(W.f(), "", url);
                Qs("location", "");
                ((iAD)(this)).g(url.f(), 1, "");
                // Provider 5 wraps the constraint inside CreateBucketConfiguration.
                n((this.serviceProvider == 5 ? "/CreateBucketConfiguration/LocationConstraint" : "/LocationConstraint"));
                fpt.q(base.o());
                fpt.ir();
                if ((serviceProvider == 0) && (fpt.n() == 0))
                {
                    fpt.q("us-east-1");
                }
                if (serviceProvider == 9)
                {
                    if (fpt.n() == 0)
                    {
                        throw new RBi(600, "NoSuchBucket: The specified bucket does not exist.");
                    }
                    fpt.q(this.gel.f());
                }
                return fpt.f();
            }
            else
            {
                this.Qs("extended", "");
                ((iAD)(this)).g(this.il(), 1, "");
                int i;
                n("/ListAllMyBucketsResult/Buckets");
                i = base.w();
                for (int j = 1; j <= i; j++)
                {
                    a("/ListAllMyBucketsResult/Buckets", j, "/Name");
                    if (this.W.v(base.o()))
                    {
                        a("/ListAllMyBucketsResult/Buckets", j, "/LocationConstraint");
                        fpt.q(base.o());
                        fpt.p(0, fpt.AD('-'));
                        return fpt.f();
                    }
                }
                throw new RBi(600, "NoSuchBucket: The specified bucket does not exist.");
            }
        }

        /// <summary>
        /// Providers 2 and 8 throw. Version and response-* overrides and then the caller's
        /// parameters not already present go into the query; the signer gets the expiry, and
        /// BuildCanonicalUrl writes the final URL into fpt, which is returned after rd.
        /// </summary>
        public string a(string objectName, int expires)
        {
            // GetPresignedURL
            this.ThrowIfProvider(2);
            this.ThrowIfProvider(8);
            this.Gx();
            this.z(objectName, "ObjectName must be specified when calling this method", true);
            this.fpt.w();
            RBx url = new RBx();
            I(W.f(), objectName, url);
            try
            {
                RBx region = new RBx();
                this.QX(this.VersionParamName(), this.versionId.f());
                this.QX("response-cache-control", this.responseCacheControl.f());
                this.QX("response-content-disposition", this.responseContentDisposition.f());
                this.QX("response-content-encoding", this.responseContentEncoding.f());
                this.QX("response-content-language", this.responseContentLanguage.f());
                this.QX("response-content-type", this.responseContentType.f());
                this.QX("response-expires", this.responseExpires.f());
                AddQueryParams(true );
                FindRegion(url.f(), region);
                InitializeSigner();
                signer.e(expires);
                // Here signer.s receives true and UNSIGNED-PAYLOAD, where SignRequest passes false
                // and the hashed body.
                signer.s(true , "GET", region.f(), url.f(), fpp, fpo, "UNSIGNED-PAYLOAD", fpt);
                BuildCanonicalUrl(url.f(), fpt);
            }
            finally
            {
                rd();
            }
            return fpt.f();
        }

        /// <summary>
        /// Ig fills the Range value. After the request the data are taken through D and the reply's
        /// ETag and Content-Range are stored; a Content-Range of 'bytes 0-99/1000' is kept as
        /// '0-99/1000', since the six characters of 'bytes ' are skipped.
        /// </summary>
        public void LN(string objectName)
        {
            //ums: GetObject
            this.Gx();
            this.z(objectName, "ObjectName must be specified when calling this method", true);
            RBx url = new RBx();
            RBx range = new RBx();
            I(W.f(), objectName, url );
            this.QX(this.VersionParamName(), this.versionId.f());
            base.Qa("If-Match", this.ifMatch.f());
            Ig(range );
            base.Qa("Range", range.f());
            try
            {
                Iy(true);
                IA(true);
                this.e(url.f(), 1, "", false);
            }
            finally
            {
                this.EI();
            }
            this.D(C, true);
            this.eTag.q(Il("ETag"));
            this.contentRange.q(Il("Content-Range"));
            if (contentRange.n() > 0)
            {
                int pos = contentRange.Ac("bytes ");
                if (pos >= 0)
                {
                    contentRange.R(pos + 6);
                }
            }
        }

        /// <summary>
        /// Replaces the Objects list with the single decoded item and rebuilds Metadata from the
        /// reply's x-amz-meta- and x-goog-meta- headers, then fires one object event and one pair
        /// event per metadata entry.
        /// </summary>
        public void LM(string objectName)
        {
            //ums: HeadObject
            this.Gx();
            this.z(objectName, "ObjectName must be specified when calling this method", true);
            TObject ro = rO();
            HeadObjectInternal(objectName, this.versionId.f(), ro);
            rk().Clear();
            rk().Add(ro);
            this.metadata.Clear();
            this.CollectMetadataHeaders();
            O(W.f(), ro.D(), ro.s(), ro.n(), ro.g(), ro.J(), ro.T(), ro.z(), ro.QE(), ro.X(), ro.I());
            {
                iYR rh;
                for (int i = 0; i < metadata.T(); i++)
                {
                    rh = (iYR)metadata.s(i);
                    this.Vl(rh.D(), rh.B());
                }
            }
        }

        /// <summary>
        /// The result goes to Is with C only when fpd.s() is zero and fpm is null.
        /// </summary>
        public void LP(string objectName)
        {
            //ums: GetTorrent
            this.Gx();
            this.z(objectName, "ObjectName must be specified when calling this method", true);
            RBx url = new RBx();
            I(W.f(), objectName, url);
            try
            {
                Qs("torrent", "");
                IA(false);
                ((iAD)(this)).g(url.f(), 1, "");
            } finally
            {
                EI();
            }
            if ((fpd.s() == 0) && (fpm == null))
            {
                Is(C);
            }
        }

        /// <summary>
        /// Does not use BuildUrl, so the custom-URL and namespace checks are repeated here;
        /// provider 10 lists from a fixed host, other providers from the service URL. The bucket
        /// list is replaced, not appended to.
        /// </summary>
        public void RN()
        {
            //ums: ListBuckets
            if ((this.serviceProvider == 255) && (this.gdw.n() == 0))
            {
                throw new RBi(202, "The URL config must be set when the custom service provider is selected.");
            }
            if ((this.serviceProvider == 8) && (this.oracleNamespace.n() == 0))
            {
                throw new RBi(202, "OracleNamespace must be set before any requests can be made.");
            }
            RBx url = new RBx();
            if (this.serviceProvider == 10)
            {
                url.q("service.cos.myqcloud.com");
            }
            else
            {
                url.q(this.il());
            }
            ((iAD)(this)).g(url.f(), 1, "");
            this.rQ().Clear();
            this.DecodeBuckets();
        }

        /// <summary>
        /// ListMultipartUploads, ListObjects and ListObjectVersions differ only in the operation
        /// code passed to ListItems, which handles paging.
        /// </summary>
        public void Rw()
        {
            //ums: ListMultipartUploads
            ThrowIfProvider(2);
            Gx();
            ListItems(LIST_MULTIPART_UPLOADS);
        }

        public void RP()
        {
            //ums: ListObjects
            Gx();
            ListItems(LIST_OBJECTS);
        }

        /// <summary>
        /// Uses the public PartNumberMarker as the page marker, so repeated calls walk through the
        /// pages, and each part fires Cb.
        /// </summary>
        public void M(string objectName, string uploadIdValue)
        {
            //ums: ListParts
            ThrowIfProvider(2);
            Gx();
            z(objectName, "ObjectName must be specified when calling this method", true);
            QR(uploadIdValue, "UploadId must be specified when calling this method");
            ListPartsPage(objectName, uploadIdValue, maxParts, true, this.rP(), this.partNumberMarker);
        }

        public void RO()
        {
            //ums: ListObjectVersions
            Gx();
            ListItems(LIST_OBJECT_VERSIONS);
        }

        /// <summary>
        /// An object name needs a bucket; without a bucket the service URL itself is requested.
        /// base.a turns the method name into a code and only five codes pass. With
        /// SignCustomRequest off the request goes unsigned for this call only; with it on,
        /// IncludeContentMD5 makes the body's MD5 get computed.
        /// </summary>
        public void M(string httpMethod, string objectName, string requestBody)
        {
            // SendCustomRequest
            if ((W.n() == 0) && (((RHH)(this)).T(objectName) > 0))
            {
                throw new RBi(202, "The Bucket property must be set if ObjectName is non-empty.");
            }
            int method = base.a(httpMethod, 1);
            switch (method)
            {
                case 1:
                case 2:
                case 3:
                case 5:
                case 6:
                    break;
                default:
                    throw new RBi(202, "HttpMethod must be GET, HEAD, POST, PUT, or DELETE.");
            }
            RBx url = new RBx();
            try
            {
                if (W.n() == 0)
                {
                    url.q(il());
                }
                else
                {
                    I(W.f(), objectName, url);
                }
                if (((RHH)(this)).T(objectName) > 0)
                {
                    this.QX(this.VersionParamName(), this.versionId.f());
                }
                Qa("Content-Disposition", contentDisposition.f());
                base.kW(this.contentType.f());
                if (this.ger)
                {
                    if (this.includeContentMD5)
                    {
                        this.computeContentMD5 = true;
                    }
                }
                else
                {
                    this.anonymousAuthentication = true;
                }
                a(true , -1, false);
                ((iAD)(this)).g(url.f(), method, requestBody);
            }
            finally
            {
                this.anonymousAuthentication = false;
                this.rd();
            }
            this.D(C, true);
            this.eTag.q(Il("ETag"));
            this.contentRange.q(Il("Content-Range"));
            if (contentRange.n() > 0)
            {
                int pos = contentRange.Ac("bytes ");
                if (pos >= 0)
                {
                    contentRange.R(pos + 6);
                }
            }
            if (base.s())
            {
                RBx sxml = new RBx();
                Ie(sxml);
                this.Gm(sxml);
            }
        }

        /// <summary>
        /// Starts a multipart upload with the same object header, ACL and storage class rules as
        /// PutObject, and stores and returns the UploadId from the reply.
        /// </summary>
        public string Lx(string objectName)
        {
            //ums: InitializeMultipartUpload
            ThrowIfProvider(2);
            Gx();
            z(objectName, "ObjectName must be specified when calling this method", true);
            RBx post = new RBx();
            I(W.f(), objectName, post );
            Qs("uploads", "");
            base.kW(this.contentType.f());
            AddObjectHeaders();
            if (this.sendObjectAcls && (serviceProvider != 4))
            {
                AddCannedAclHeader();
            }
            if ((lg.n() > 0) && (serviceProvider != 7))
            {
                base.n("x-amz-storage-class", lg.f());
            }
            ((iAD)(this)).g(post.f(), 2, "");
            n("/InitiateMultipartUploadResult/UploadId");
            this.uploadId.q(base.o());
            return this.uploadId.f();
        }

        /// <summary>
        /// An AccessPolicyBody takes precedence: it becomes the request body and no canned ACL
        /// header is sent; otherwise the body is empty and x-amz-acl carries the canned ACL.
        /// </summary>
        public void Re()
        {
            //ums: PutBucketACLCanned
            Gx();
            RBx url = new RBx();
            RBx sxml = new RBx();
            I(W.f(), "", url);
            this.Qs("acl", "");
            if (this.accessPolicyBody.n() > 0)
            {
                sxml.q(this.accessPolicyBody.f());
            }
            else
            {
                AddCannedAclHeader();
            }
            ((iAD)(this)).g(url.f(), 5, sxml.f());
        }

        /// <summary>
        /// Same precedence as the bucket ACL call, applied to one object and to the version named
        /// in VersionId.
        /// </summary>
        public void Lj(string objectName)
        {
            //ums: PutObjectPublicACL
            Gx();
            z(objectName, "ObjectName must be specified when calling this method", true);
            RBx url = new RBx();
            RBx sxml = new RBx();
            I(W.f(), objectName, url);
            this.QX(this.VersionParamName(), this.versionId.f());
            this.Qs("acl", "");
            if (accessPolicyBody.n() > 0)
            {
                sxml.q(this.accessPolicyBody.f());
            }
            else
            {
                AddCannedAclHeader();
            }
            ((iAD)(this)).g(url.f(), 5, sxml.f());
        }

        /// <summary>
        /// Uploads C as part partNumber of an existing upload; when Eb() is true the call is
        /// refused with iAD.W. includePartMD5 decides Content-MD5 here, whereas GZ uses gec.
        /// </summary>
        public void J(string objectName, int partNumber, string uploadIdValue)
        {
            //ums: PutPart
            ThrowIfProvider(2);
            Gx();
            z(objectName, "ObjectName must be specified when calling this method", true);
            QR(uploadIdValue, "UploadId must be specified when calling this method");
            if (Eb())
            {
                throw new RBi(iAD.W, "Encryption is not supported for multipart uploads.");
            }
            RBx url = new RBx();
            I(W.f(), objectName, url);
            QI("partNumber", partNumber);
            Qs("uploadId", uploadIdValue);
            f(url.f(), 5, includePartMD5);
        }

        public int RU()
        {
            //ums: ServiceProvider
            return this.serviceProvider;
        }

        /// <summary>
        /// Needs gfl set; the same value is a no-op, and only codes 0 to 10 and 255 are accepted. A
        /// change resets resume state, paging markers, storage class, the list API default, the
        /// valueless parameters and HTTPS, then ER with the new default region rebuilds the service
        /// URL.
        /// </summary>
        public void LT(int provider)
        {
            //ums: ServiceProvider
            if (!this.gfl)
            {
                throw new RBi(iAD.W, "The S3 service provider cannot be changed from its current value.");
            }
            if (provider == this.serviceProvider)
            {
                return;
            }
            if ((provider < 0) || ((provider >= 11) && (provider != 255)))
            {
                throw new RBi(202, "Invalid service provider.");
            }
            this.serviceProvider = provider;
            this.nextPartNumber = 0;
            this.fpi = 0;
            this.resumeUploadId.w();
            this.marker.w();
            this.partNumberMarker.w();
            this.lg.w();
            this.versionMarker.w();
            this.gfa = this.DefaultUseLegacyListObjects();
            this.InitializeValuelessParams();
            this.gfc = true;
            this.ER(this.DefaultRegion());
        }

        /// <summary>
        /// Chooses the provider from a service URL: after ir, s and removal of a trailing '/', the
        /// end of the text is matched against each domain suffix for codes 0 to 10, e.g. a host
        /// ending in '.wasabisys.com' selects 3. Without a match the provider becomes 255 and the
        /// original text is stored as URL config; LT still throws unless gfl is set.
        /// </summary>
        public void LR(string serviceUrl)
        {
            RBx url = new RBx();
            url.q(serviceUrl);
            url.ir();
            url.s();
            if (url.z("/"))
            {
                url.p(0, url.n() - 1);
            }
            for (int i = 0; i < 11; i++)
            {
                if (url.z(DomainSuffix(i)))
                {
                    LT(i);
                    return;
                }
            }
            this.LT(255);
            this.T(serviceUrl);
        }

        /// <summary>
        /// Region used when none is set; provider 255 has none, so its region stays empty until
        /// configured.
        /// </summary>
        private string DefaultRegion()
        {
            switch (serviceProvider)
            {
                case 6:
                    return "oss-cn-beijing";
                case 4:
                    return "us-west-000";
                case 1:
                    return "nyc3";
                case 2:
                case 7:
                    return "us";
                case 5:
                    return "cn-north-1";
                case 8:
                    return "us-ashburn-1";
                case 10:
                    return "ap-beijing";
                case 255:
                    return "";
                default:
                    return "us-east-1";
            }
        }

        /// <summary>
        /// Display names for the provider codes, used in ThrowIfProvider messages; unlisted codes
        /// get the default name.
        /// </summary>
        public static string LF(int provider)
        {
            switch (provider)
            {
                case 6:
                    return "Alibaba";
                case 4:
                    return "BackblazeB2";
                case 1:
                    return "DigitalOcean";
                case 2:
                    return "GoogleStorage";
                case 5:
                    return "Huawei";
                case 7:
                    return "IBM";
                case 9:
                    return "Linode";
                case 8:
                    return "Oracle";
                case 10:
                    return "Tencent";
                case 255:
                    return "Custom";
                default:
                    return "AmazonS3";
            }
        }

        /// <summary>
        /// Host tail per provider: UpdateServiceUrl appends it, while LR and FindRegion search for
        /// it. Provider 2's suffix is a whole host and gets no region in front.
        /// </summary>
        private string DomainSuffix(int provider)
        {
            switch (provider)
            {
                case 6:
                    return ".aliyuncs.com";
                case 4:
                    return ".backblazeb2.com";
                case 1:
                    return ".digitaloceanspaces.com";
                case 2:
                    return "storage.googleapis.com";
                case 5:
                    return ".myhuaweicloud.com";
                case 7:
                    return ".cloud-object-storage.appdomain.cloud";
                case 9:
                    return ".linodeobjects.com";
                case 8:
                    return ".oraclecloud.com";
                case 3:
                    return ".wasabisys.com";
                case 10:
                    return ".myqcloud.com";
                case 255:
                    return "";
                default:
                    return ".amazonaws.com";
            }
        }

        /// <summary>
        /// Text placed between the scheme (plus namespace for provider 8) and the region in
        /// UpdateServiceUrl, and stripped from the host by FindRegion.
        /// </summary>
        private string HostPrefix()
        {
            switch (serviceProvider)
            {
                case 0:
                case 3:
                case 4:
                case 7:
                    return "s3.";
                case 5:
                    return "obs.";
                case 8:
                    return ".compat.objectstorage.";
                case 10:
                    return "cos.";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Providers whose HTTPS flag Ld refuses to change.
        /// </summary>
        private bool ProviderRequiresHttps()
        {
            return ((this.serviceProvider == 1) || (this.serviceProvider == 4) || (this.serviceProvider == 8));
        }

        /// <summary>
        /// Providers that default to the legacy marker-based object listing.
        /// </summary>
        private bool DefaultUseLegacyListObjects()
        {
            return ((this.serviceProvider == 6) || (this.serviceProvider == 1) || (this.serviceProvider == 2) || (this.serviceProvider == 5) || (this.serviceProvider == 10));
        }

        /// <summary>
        /// Throws RBi with iAD.W and a message naming the provider when the current provider equals
        /// the argument.
        /// </summary>
        private void ThrowIfProvider(int provider)
        {
            if (this.serviceProvider == provider)
            {
                this.fpt.s("This method is not supported by the %s provider.", new object[]{ ijB<TBucket, TObject, TPart>.LF(provider) });
                throw new RBi(iAD.W, this.fpt.f());
            }
        }

        /// <summary>
        /// Provider 6 always puts the bucket in the host and provider 8 never does; for others
        /// UseVirtualHosting decides.
        /// </summary>
        private bool UseVirtualHostedUrl()
        {
            return ((this.gfe || (this.serviceProvider == 6)) && (this.serviceProvider != 8));
        }

        /// <summary>
        /// With gfl set, virtual hosting defaults on for every provider; otherwise providers 1, 2
        /// and 3 default to path-style URLs.
        /// </summary>
        private bool DefaultVirtualHosting()
        {
            return gfl || !((serviceProvider == 1) || (serviceProvider == 2) || (serviceProvider == 3));
        }

        /// <summary>
        /// cannedAcl 0 lands in the default branch and sends 'private'; values outside 0 to 5
        /// return before any header is added.
        /// </summary>
        private void AddCannedAclHeader()
        {
            if ((this.cannedAcl < 0) || (this.cannedAcl >= ACL_COUNT))
            {
                return;
            }
            switch (this.cannedAcl)
            {
                case 1:
                    base.n("x-amz-acl", "public-read");
                    break;
                case 2:
                    base.n("x-amz-acl", "public-read-write");
                    break;
                case 3:
                    base.n("x-amz-acl", "authenticated-read");
                    break;
                case 4:
                    base.n("x-amz-acl", "bucket-owner-read");
                    break;
                case 5:
                    base.n("x-amz-acl", "bucket-owner-full-control");
                    break;
                default:
                    base.n("x-amz-acl", "private");
                    break;
            }
        }

        private void AddObjectHeaders()
        {
            if (this.contentDisposition.n() > 0)
            {
                base.n("Content-Disposition", this.contentDisposition.f());
            }
            AddMetadataHeaders();
            if ((useServerSideEncryption) && (this.serviceProvider == 0))
            {
                base.n("x-amz-server-side-encryption", "AES256");
            }
        }

        /// <summary>
        /// Each entry becomes one header, e.g. name 'author' with value 'x' gives
        /// x-amz-meta-author: x, for every provider.
        /// </summary>
        private void AddMetadataHeaders()
        {
            RBx header = new RBx();
            {
                iYR rh;
                for (int i = 0; i <= (this.metadata.T() - 1); i++)
                {
                    rh = (iYR)metadata.s(i);
                    header.q("x-amz-meta-");
                    header.f(rh.D());
                    base.n(header.f(), rh.B());
                }
            }
        }

        /// <summary>
        /// Builds the target with the current acceleration setting; callers that need the normal
        /// endpoint call BuildUrl directly with false.
        /// </summary>
        protected internal void I(string bucketName, string objectName, RBx result)
        {
            BuildUrl(bucketName, objectName, useTransferAcceleration, result);
        }

        /// <summary>
        /// Needs a URL config for provider 255, a namespace for provider 8 and a bucket. The
        /// virtual-hosted form puts the bucket before the host, e.g. bucket 'b' on
        /// 's3.us-west-2.amazonaws.com' gives 'b.s3.us-west-2.amazonaws.com/', while path style
        /// appends '/b/'. A '/' always ends the bucket part, and the encoded object name follows.
        /// </summary>
        private void BuildUrl(string bucketName, string objectName, bool accelerate, RBx result)
        {
            if ((this.serviceProvider == 255) && (this.gdw.n() == 0))
            {
                throw new RBi(202, "The URL config must be set when the custom service provider is selected.");
            }
            else if ((this.serviceProvider == 8) && (this.oracleNamespace.n() == 0))
            {
                throw new RBi(202, "OracleNamespace must be set before any requests can be made.");
            }
            if (((RHH)(this)).T(bucketName) == 0)
            {
                throw new RBi(RHH.A, "Virtual hosting is enabled, but no bucket name provided!");
            }
            RBx url = new RBx();
            url.q(il());
            if (this.UseVirtualHostedUrl())
            {
                RBx host = new RBx();
                int pos = url.Ac("://") + 3;
                host.f(bucketName);
                host.w('.');
                // The accelerate endpoint replaces the host only on provider 0, when acceleration
                // is requested and the target bucket is the configured one; copies into another
                // bucket keep the normal host.
                if (((this.serviceProvider == 0) && (accelerate) && (this.W.n() > 0) && (this.W.v(bucketName))))
                {
                    host.ir();
                    host.f(S3_ACCELERATE_ENDPOINT);
                }
                else
                {
                    host.f(url.Av(pos));
                }
                url.p(0, pos);
                url.f(host.f());
            }
            else
            {
                if (!url.z("/"))
                {
                    url.w('/');
                }
                url.GL(bucketName);
            }
            if (!url.z("/"))
            {
                url.w('/');
            }
            result.q(url.f());
            if (((RHH)(this)).T(objectName) > 0)
            {
                // For providers 5, 10 and 1, or when EncodeSlashInObjectName is off, encoded '%2F'
                // sequences are turned back into '/', so an object 'a/b.txt' keeps its slash in
                // the path.
                if (((this.serviceProvider == 5) || (this.serviceProvider == 10) || (this.serviceProvider == 1) || (!this.encodeSlashInObjectName)))
                {
                    RBx x = new RBx();
                    x.GL(objectName);
                    x.Jl("%2F", "/");
                    result.X(x.X());
                }
                else
                {
                    result.GL(objectName);
                }
            }
        }

        /// <summary>
        /// A non-empty URL config wins for any provider: with gfl set its scheme follows the HTTPS
        /// choice, then %region% is replaced by the region. Otherwise the URL is 'http', optional
        /// 's', '://', namespace (provider 8 only), HostPrefix, region (none for provider 2) and
        /// DomainSuffix; provider 0 in us-west-2 gives 's3.' + 'us-west-2' + '.amazonaws.com' after
        /// the scheme.
        /// </summary>
        private void UpdateServiceUrl()
        {
            RBx url = new RBx();
            if (this.gdw.n() > 0)
            {
                int ipos = 0;
                if (this.gfl)
                {
                    ipos = this.gdw.Ac("://");
                    if (ipos >= 0)
                    {
                        ipos += 3;
                    }
                    url.q((this.gfc ? "https://" : "http://"));
                }
                url.f(this.gdw.Av(ipos));
                url.Jl("%region%", this.gel.f());
                LB(url.f());
                return;
            }
            url.s("http%s://%s%s%s%s", new object[] { 
                (this.gfc ? "s" : ""),
                (this.serviceProvider == 8 ? oracleNamespace.f() : ""),
                HostPrefix(),
                (this.serviceProvider != 2 ? (this.gel.n() > 0 ? this.gel.f() : DefaultRegion()) : ""),
                DomainSuffix(serviceProvider)
            });
            // Provider 0 regions starting with 'cn-' get '.cn' appended, e.g. cn-north-1 ends in
            // '.amazonaws.com.cn'.
            if ((serviceProvider == 0) && (this.gel.Af("cn-")))
            {
                url.f(".cn");
            }
            LB(url.f());
        }

        /// <summary>
        /// Sends a HEAD-style request for one object version and decodes the result from the
        /// response headers only.
        /// </summary>
        private void HeadObjectInternal(string objectName, string version, TObject result)
        {
            //ums: HeadObject
            RBx url = new RBx();
            I(W.f(), objectName, url);
            this.QX(this.VersionParamName(), version);
            ((iAD)(this)).g(url.f(), 3, "");
            DecodeObjectHeaders(objectName, version, result);
        }

        /// <summary>
        /// base.V selects the managed path. Otherwise the first available input is hashed: an
        /// explicit buffer, then non-empty data, then the fpn stream (the value from Ec goes back
        /// to IP afterwards), then fpd when not empty, then C. Ids map through HashAlgorithmName,
        /// where 7 is md5 and 2 is sha256; base64 gives the Base64 form used for Content-MD5.
        /// </summary>
        private void ComputeHash(int algorithm, string data, RBf buffer, bool base64, RBx result)
        {
            //ums: HTTPComputeHash
            if (base.V)
            {
                ComputeHashManaged(algorithm, data, buffer, base64, result);
            }
            else
            {
                this.cryptoUtils.J();
                this.cryptoUtils.a(base.V);
                this.cryptoUtils.U(algorithm);
                this.cryptoUtils.e(!base64);
                this.cryptoUtils.M("CloseInputStreamAfterProcessing=False");
                long curIfVal = -1;
                if (buffer != null)
                {
                    this.cryptoUtils.Y(buffer.h());
                }
                else if (((RHH)(this)).T(data) > 0)
                {
                    this.cryptoUtils.h(data);
                }
                else if (this.fpn != null)
                {
                    curIfVal = Ec();
                    this.cryptoUtils.v(this.fpn);
                }
                else if (this.fpd.s() > 0)
                {
                    this.cryptoUtils.h(((iAD)(this)).f());
                }
                else
                {
                    this.cryptoUtils.Y(this.C.h());
                }
                this.cryptoUtils.n();
                IP(curIfVal);
                if (base64)
                {
                    result.q(RHz.HD(RHz.w(cryptoUtils.v(), false)));
                }
                else
                {
                    result.h(cryptoUtils.v());
                    result.ir();
                }
                cryptoUtils.J();
            }
        }

        /// <summary>
        /// Reuses the cached hash object when the algorithm id matches, after Initialize resets it;
        /// a different or first algorithm is created through Yx.iX. Any failure while hashing
        /// becomes RBi, and the RCH stream is closed in finally with close errors ignored.
        /// </summary>
        private void ComputeHashManaged(int algorithm, string data, RBf buffer, bool base64, RBx result)
        {
            try
            {
                if ((hashAlgorithm == null) || (algorithm != this.hashAlgorithmId))
                {
                    this.hashAlgorithm = Yx.iX(HashAlgorithmName(algorithm), 3);
                    this.hashAlgorithmId = algorithm;
                }
                else
                {
                    this.hashAlgorithm.Initialize();
                }
            }
            catch (YV ex)
            {
                throw new RBi(ex.Message);
            }
            byte[] digest = null;
            RCD ts = null;
            try
            {
                if (buffer != null)
                {
                    digest = this.hashAlgorithm.ComputeHash(buffer.q(), 0, buffer.w());
                }
                else if (data.Length > 0)
                {
                    ts = new RCH(data);
                    digest = this.hashAlgorithm.ComputeHash((Stream)ts);
                }
                else if (this.fpn != null)
                {
                    // The value from Ec goes back to IP after the stream has been read for
                    // hashing, before the upload reads it.
                    long curIfVal = Ec();
                    digest = this.hashAlgorithm.ComputeHash((Stream)this.fpn);
                    IP(curIfVal);
                }
                else if (this.fpd.s() > 0)
                {
                    ts = new RCH(((iAD)(this)).f());
                    digest = this.hashAlgorithm.ComputeHash((Stream)ts);
                }
                else
                {
                    digest = this.hashAlgorithm.ComputeHash(this.C.q(), 0, this.C.w());
                }
            }
            catch (Exception ex)
            {
                throw new RBi(ex);
            }
            finally
            {
                if (ts != null)
                {
                    try
                    {
                        ts.tG();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            if (base64)
            {
                result.q(RHz.HD(RHz.w(digest, false)));
            }
            else
            {
                result.w();
                result.Gq(digest);
                result.ir();
            }
        }

        /// <summary>
        /// Maps algorithm ids to names for Yx.iX; any id not listed throws.
        /// </summary>
        private string HashAlgorithmName(int algorithm)
        {
            switch (algorithm)
            {
                case 0:
                    return "sha1";
                case 1:
                    return "sha224";
                case 2:
                    return "sha256";
                case 3:
                    return "sha384";
                case 4:
                    return "sha512";
                case 21:
                    return "sha512/224";
                case 22:
                    return "sha512/256";
                case 5:
                    return "md2";
                case 6:
                    return "md4";
                case 7:
                    return "md5";
                case 8:
                    return "ripemd160";
                case 9:
                    return "md5sha1";
                case 10:
                    return "hmacmd5";
                case 16:
                    return "hmacripemd160";
                case 11:
                    return "hmacsha1";
                case 13:
                    return "hmacsha256";
                case 14:
                    return "hmacsha384";
                case 15:
                    return "hmacsha512";
                case 12:
                    return "hmacsha224";
                case 17:
                    return "sha3_224";
                case 18:
                    return "sha3_256";
                case 19:
                    return "sha3_384";
                case 20:
                    return "sha3_512";
                default:
                    throw new RBi("Unsupported algorithm");
            }
        }

        /// <summary>
        /// Reloads the signer with the current keys and service 's3', two flags chosen by provider,
        /// and signingTime; it runs before each signature so key changes take effect.
        /// </summary>
        private void InitializeSigner()
        {
            this.signer.v();

            this.signer.h(this.R(), this.iA(), "s3");
            this.signer.c((serviceProvider == 1 || serviceProvider == 2));
            this.signer.w(!(serviceProvider == 2));
            this.signer.v(signingTime);
        }

        /// <summary>
        /// Base list acl, versions and versioning plus provider extras; provider 8, for example,
        /// also lists delete, location, restore, tagging and uploads.
        /// </summary>
        private void InitializeValuelessParams()
        {
            this.gfm.e();
            this.gfm.p("acl");
            this.gfm.p("versions");
            this.gfm.p(VERSIONING);
            switch (serviceProvider)
            {
                case 7:
                    this.gfm.p("extended");
                    break;
                case 8:
                    this.gfm.p("delete");
                    this.gfm.p("location");
                    this.gfm.p("restore");
                    this.gfm.p("tagging");
                    this.gfm.p("uploads");
                    break;
                case 3:
                    this.gfm.p("append");
                    this.gfm.p("compliance");
                    this.gfm.p("compose");
                    break;
                case 5:
                case 6:
                case 10:
                    this.gfm.p("location");
                    break;
            }
        }

        /// <summary>
        /// True only for exactly four dot-separated groups of one to three digits each; '1.2.3' and
        /// '1.2.3.4.5' are false, and 'a.b.c.d' fails on its first group.
        /// </summary>
        private bool IsIpAddress(string value)
        {
            RBD ptrnArr = new RBD();
            ptrnArr.L(false);
            ptrnArr.D(value, ".");
            if (!ptrnArr.n())
            {
                return false;
            }
            string part = ptrnArr.J();
            if ((!IsNumeric(part)) || (((RHH)(this)).T(part) > 3))
            {
                return false;
            }
            if (!ptrnArr.n())
            {
                return false;
            }
            part = ptrnArr.J();
            if ((!IsNumeric(part)) || (((RHH)(this)).T(part) > 3))
            {
                return false;
            }
            if (!ptrnArr.n())
            {
                return false;
            }
            part = ptrnArr.J();
            if ((!IsNumeric(part)) || (((RHH)(this)).T(part) > 3))
            {
                return false;
            }
            if (!ptrnArr.n())
            {
                return false;
            }
            part = ptrnArr.J();
            if ((!IsNumeric(part)) || (((RHH)(this)).T(part) > 3))
            {
                return false;
            }
            if (ptrnArr.n())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Empty text is not numeric, and only the characters '0' to '9' count as digits.
        /// </summary>
        private bool IsNumeric(string text)
        {
            if (((RHH)(this)).T(text) == 0)
            {
                return false;
            }
            for (int i = 0; i < ((RHH)(this)).T(text); i++)
            {
                char ch = text[i];
                if ((ch < '0') || (ch > '9'))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs one page of a listing. Markers are sent only when the previous call was the same
        /// operation and a marker is pending: a non-empty marker, or for version listings also a
        /// non-empty versionMarker. The Objects list is kept for appending only when fow is set and
        /// this is such a continuation. After decoding, the next marker is saved or cleared by
        /// IsTruncated.
        /// </summary>
        private void ListItems(int operation)
        {
            RBx url = new RBx();
            // For example, two ListObjects calls after a truncated first page: the second sends
            // the saved marker, but a ListObjectVersions call in between starts the sequence over
            // because lastListOperation differs.
            bool restoreMarkers = (this.lastListOperation == operation) && ((operation == 2 && versionMarker.n() > 0) || this.marker.n() > 0);
            I(W.f(), "", url);
            QX("delimiter", this.delimiter.f());
            QX(rg, this.listParamValue.f());
            switch (operation)
            {
                case LIST_OBJECTS:
                    if (restoreMarkers)
                    {
                        // Legacy listing resumes with marker and the v2 API with
                        // continuation-token; v2 also asks for owner data.
                        Qs((this.gfa ? "marker" : "continuation-token"), marker.f() );
                    }
                    if (!this.gfa)
                    {
                        Qs("fetch-owner", "true");
                        QI("list-type", 2);
                    }
                    X((maxObjects > 0), "max-keys", maxObjects);
                    break;
                case LIST_MULTIPART_UPLOADS:
                    if (restoreMarkers)
                    {
                        RBP members = new RBP();
                        // The multipart marker is stored as key marker, separator and upload id
                        // marker; a value without the separator is used as the key marker alone.
                        base.n(marker.f() , "<#[|]#>", members);
                        if (members.s() > 1)
                        {
                            Qs("key-marker", members.L(0));
                            Qs(UPLOAD_ID_MARKER, members.L(1));
                        } else
                        {
                            Qs("key-marker", marker.f() );
                        }
                    }
                    X((maxObjects > 0), MAX_UPLOADS, maxObjects);
                    this.Qs("uploads", "");
                    break;
                case LIST_OBJECT_VERSIONS:
                    if (restoreMarkers)
                    {
                        RBP m1 = new RBP();
                        base.n(versionMarker.f() , "<#[|]#>", m1);
                        if (m1.s() > 1)
                        {
                            // Provider 2 uses marker and generation-marker where others use
                            // key-marker and version-id-marker.
                            Qs((this.serviceProvider != 2 ? "key-marker" : "marker"), m1.L(0));
                            Qs((this.serviceProvider != 2 ? VERSION_ID_MARKER : "generation-marker"), m1.L(1));
                        } else
                        {
                            Qs((this.serviceProvider != 2 ? "key-marker" : "marker"), versionMarker.f() );
                        }
                    }
                    X((maxObjects > 0), MAX_KEYS, maxObjects);
                    this.Qs("versions", "");
                    break;
            }
            ((iAD)(this)).g(url.f(), 1, "");
            if (!fow || this.lastListOperation != operation || !restoreMarkers)
            {
                this.rk().Clear();
            }
            switch (operation)
            {
                case LIST_OBJECTS:
                    if (this.storePrefixList)
                    {
                        this.prefixList.e();
                    }
                    DecodeObjects("/ListBucketResult", true);
                    if (this.R("/ListBucketResult/IsTruncated") && (v()))
                    {
                        // Legacy replies may omit NextMarker; the last key of the page then serves
                        // as the marker, or the marker is cleared when the page held no objects.
                        if (this.gfa)
                        {
                            if (this.R("/ListBucketResult/NextMarker"))
                            {
                                this.marker.q(base.o());
                            }
                            else
                            {
                                if (this.rk().T() > 0)
                                {
                                    TObject rh = (TObject)this.rk().s(this.rk().T() - 1);
                                    this.marker.q(rh.D());
                                }
                                else
                                {
                                    this.marker.w();
                                }
                            }
                        } else
                        {
                            n("/ListBucketResult/NextContinuationToken");
                            this.marker.q(base.o());
                        }
                    }
                    else
                    {
                        this.marker.w();
                    }
                    break;
                case LIST_MULTIPART_UPLOADS:
                    DecodeObjects("/ListMultipartUploadsResult", false);
                    if (this.R("/ListMultipartUploadsResult/IsTruncated") && (v()))
                    {
                        // Saved as key, separator, upload id, the form the restore branch above
                        // splits apart.
                        n("/ListMultipartUploadsResult/NextKeyMarker");
                        this.marker.q(base.o());
                        this.marker.f("<#[|]#>");
                        n("/ListMultipartUploadsResult/NextUploadIdMarker");
                        this.marker.f(base.o());
                    } else
                    {
                        this.marker.w();
                    }
                    break;
                case LIST_OBJECT_VERSIONS:
                    DecodeObjects((this.serviceProvider != 2 ? "/ListVersionsResult" : "/ListBucketResult"), true);
                    if (this.R((this.serviceProvider != 2 ? "/ListVersionsResult/IsTruncated" : "/ListBucketResult/IsTruncated")) && (v()))
                    {
                        n((this.serviceProvider != 2 ? "/ListVersionsResult/NextKeyMarker" : "/ListBucketResult/NextMarker"));
                        this.versionMarker.q(base.o());
                        this.versionMarker.f("<#[|]#>");
                        n((this.serviceProvider != 2 ? "/ListVersionsResult/NextVersionIdMarker" : "/ListBucketResult/NextGenerationMarker"));
                        this.versionMarker.f(base.o());
                    }
                    else
                    {
                        this.versionMarker.w();
                    }
                    break;
            }
            // Recorded last, so a throwing request leaves the previous operation code in place.
            this.lastListOperation = operation;
        }

        /// <summary>
        /// Fetches one page of parts. An empty partMarker starts a fresh listing and clears parts;
        /// otherwise the page is appended. partMarker is left at NextPartNumberMarker while more
        /// pages exist and emptied when the reply is not truncated or has no marker, which callers
        /// use to stop.
        /// </summary>
        private void ListPartsPage(string objectName, string uploadIdValue, int maxPartCount, bool fireEvents, RCi parts, RBx partMarker)
        {
            RBx url = new RBx();
            I(W.f(), objectName, url);
            Qs("uploadId", uploadIdValue);
            X((maxPartCount > 0), "max-parts", maxPartCount);
            QX("part-number-marker", partMarker.f());
            ((iAD)(this)).g(url.f(), 1, "");
            if (partMarker.n() == 0)
            {
                parts.Clear();
            }
            DecodeParts(parts, fireEvents);
            if (!this.R("/ListPartsResult/IsTruncated") || !v() || !c("/ListPartsResult/NextPartNumberMarker", partMarker))
            {
                partMarker.w();
            }
        }

        /// <summary>
        /// Skipped while the signer reports a role and a session token is held. Otherwise the
        /// profile is read from awsProfileDir; when it yields an access key, the keys go through B
        /// and LE so the signing copies follow, a session token is copied, and a role ARN is stored
        /// with a generated session name if none is set. A region from the profile replaces the
        /// current one through ER.
        /// </summary>
        private void LoadProfile(string profile)
        {
            if ((((RHH)(this)).T(this.signer.J()) > 0) && (this.sessionToken.n() > 0))
            {
                return;
            }
            this.signer.a(profile, this.awsProfileDir.f());
            this.profileCredentialsLoaded = (((RHH)(this)).T(this.signer.D()) > 0);
            if (this.profileCredentialsLoaded)
            {
                B(this.signer.D());
                LE(this.signer.o());
                if (((RHH)(this)).T(signer.M()) > 0)
                {
                    this.sessionToken.q(this.signer.M());
                    this.signingSessionToken.Aq(this.sessionToken);
                }
                if (((RHH)(this)).T(signer.J()) > 0)
                {
                    this.assumeRoleArn.q(this.signer.J());
                    if (this.assumeRoleSessionName.n() == 0)
                    {
                        this.assumeRoleSessionName.L(RBR.f());
                    }
                }
            }
            if (((RHH)(this)).T(this.signer.R()) > 0)
            {
                this.ER(this.signer.R());
            }
        }

        /// <summary>
        /// Empties the session token and calls signer.e; the access and secret keys stay as they
        /// are.
        /// </summary>
        private void ClearProfileCredentials()
        {
            this.sessionToken.w();
            this.signer.e();
        }

        /// <summary>
        /// Called by InitializeRequest; proxy and firewall settings are passed only when
        /// UseFirewallForEC2CredsRetrieval is on. A tokenExpiration of 0 makes version 2 always
        /// fetch a fresh token, and results go straight into accessKey, secretKey and sessionToken
        /// rather than the signing copies.
        /// </summary>
        private void LoadEC2RoleCredentials()
        {
            u(imdsVersion, 0, imdsSessionTokenDuration, (useFirewallForEC2Creds ? this.BT() : null), (useFirewallForEC2Creds ? this.Ki() : null),
                new RBx(),
                new long[] {0},
                accessKey,
                this.secretKey,
                this.sessionToken,
                new long[] {0}
            );
        }

        /// <summary>
        /// Fetches role credentials from the instance metadata service with a fresh ikk and iVA.
        /// For version 2 a new token is requested once the current time passes tokenExpiration, and
        /// the new expiry is now plus (tokenTtl - 60) * 1000, e.g. 21600 gives now + 21540000. Any
        /// failure is thrown again as RBi 202 with a prefix.
        /// </summary>
        public void u(int imdsVersionValue, long tokenExpiration, long tokenTtl, ime proxySettings, ifi firewall, RBx imdsToken, long[] newTokenExpiration, RBx accessKeyResult, RBx secretKeyResult, RBx sessionTokenResult, long[] credentialsExpiration)
        {
            //ums: GetEC2RoleCredentials
            RBx v = new RBx();
            ikk http = new ikk(null, new object());
            iVA json = new iVA(null, new object());
            if (proxySettings != null)
            {
                http.hi(proxySettings);
            }
            if (firewall != null)
            {
                http.jX(firewall);
            }
            if (imdsVersionValue == 2)
            {
                long adjusted_time = RBR.f();
                if (adjusted_time > tokenExpiration)
                {
                    newTokenExpiration[0] = 0;
                    imdsToken.w();
                    try
                    {
                        v.q("X-aws-ec2-metadata-token-ttl-seconds: ");
                        v.J(tokenTtl);
                        http.kA(v.f());
                        http.Pr("");
                        imdsToken.h(http.dC());
                        newTokenExpiration[0] = adjusted_time + ((tokenTtl - 60) * 1000);
                    }
                    catch (Exception ex)
                    {
                        v.q("Failed to retrieve session token from EC2 instance: ");
                        v.f(RBi.U(ex));
                        throw new RBi(202, v.f());
                    }
                }
            }
            try
            {
                http.tC();
                if (imdsVersionValue == 2)
                {
                    v.q("X-aws-ec2-metadata-token:");
                    v.f(imdsToken.f());
                    http.kA(v.f());
                }
                json.q(true);
                json.p(3);
                // Two GETs: the reply to the credentials path is added to v by X, v then names the
                // second request, and that reply's body is parsed as JSON.
                v.q("http://169.254.169.254/latest/meta-data/iam/security-credentials/");
                http.kC(v.f());
                v.X(http.dC());
                http.kC(v.f());
                v.h(http.dC());
                json.ba(v.f());
                json.bV("/json/AccessKeyId");
                accessKeyResult.q(json.Ah());
                json.bV("/json/SecretAccessKey");
                secretKeyResult.q(json.Ah());
                json.bV("/json/Token");
                sessionTokenResult.q(json.Ah());
                json.bV("/json/Expiration");
                DateTime t = iGj.D(json.Ah(), new string[] { "yyyy-MM-ddTHH:mm:ssZ", "yyyy-MM-ddTHH:mm:ss.fffZ" }, false);
                // The expiration is accepted with or without milliseconds; 60000 is subtracted so
                // the stored expiry comes before the one the service gave.
                credentialsExpiration[0] = new iGj(t).n() - 60000;
            }
            catch (Exception ex)
            {
                v.q("Failed to retrieve temporary security credentials from EC2 instance: ");
                v.f(RBi.U(ex));
                throw new RBi(202, v.f());
            }
        }

        /// <summary>
        /// Reads container credentials from the URI in AWS_CONTAINER_CREDENTIALS_RELATIVE_URI, and
        /// a missing variable throws. The JSON reply replaces accessKey, secretKey and
        /// sessionToken; the signing copies are untouched and no expiration is kept. Errors become
        /// RBi 202.
        /// </summary>
        public void GT()
        {
            //ums: GetECSRoleCredentials
            RBx log = new RBx();
            RBx abs_url = new RBx();
            KG("Try to retrieve temporary security credentials from ECS container");
            try
            {
                string relativeUri = Environment.GetEnvironmentVariable("AWS_CONTAINER_CREDENTIALS_RELATIVE_URI");
                if (RHz.Lx(relativeUri))
                {
                    throw new RBi("Environment variable \"AWS_CONTAINER_CREDENTIALS_RELATIVE_URI\" is not available");
                }
                ikk http = new ikk(null, new object());
                iVA json = new iVA(null, new object());
                if (dei != null)
                {
                    http.hi(dei);
                }
                if (cxd != null)
                {
                    http.jX(cxd);
                }
                json.q(true);
                json.p(3);
                abs_url.q("");
                abs_url.f(relativeUri);
                log.s("Get url: %s\r\n", new object[]{ abs_url.f() });
                http.kC(abs_url.f());
                log.f(http.dw());
                log.f(RHH.d);
                abs_url.h(http.dC());
                T(log.f(), "Info");
                json.ba(abs_url.f());
                json.bV("/json/AccessKeyId");
                accessKey.q(json.Ah());
                json.bV("/json/SecretAccessKey");
                secretKey.q(json.Ah());
                json.bV("/json/Token");
                sessionToken.q(json.Ah());
            } catch (Exception ex)
            {
                abs_url.q("Failed to retrieve temporary security credentials from ECS container: ");
                abs_url.f(RBi.U(ex));
                throw new RBi(202, abs_url.f());
            }
            KG("Retrieve temporary security credentials successfully");
        }

        /// <summary>
        /// Reuses the current keys while assumeRoleExpiration is still ahead of RBH.B(); otherwise
        /// sends a signed GET to STS with Version, Action, RoleSessionName, RoleArn and a positive
        /// DurationSeconds. It signs with the signing copies and service 'sts' in us-east-1, since
        /// accessKey, secretKey and sessionToken are then replaced by the role credentials.
        /// </summary>
        public void Gm()
        {
            //ums: AssumeRole
            RBx tips = new RBx();
            tips.s("AssumeRole: AssumeRoleARN=%s,AssumeRoleSessionName=%s,AssumeRoleDuration=%d", new object[]{ assumeRoleArn.f(), assumeRoleSessionName.f(), assumeRoleDuration });
            ((ikk)this).L(tips.f(), "Info");
            if (this.assumeRoleExpiration > 0)
            {
                if (this.assumeRoleExpiration > RBH.B())
                {
                    ((ikk)this).L("AssumeRole: The current access key and secret key is not expired, reuse it", "Info");
                    return;
                }
                else
                {
                    ((ikk)this).L("AssumeRole: The current access key and secret key is expired, get a new one", "Info");
                }
            }
            // Zeroed before the request, so a failure below leaves no reusable expiry and the next
            // call tries again.
            this.assumeRoleExpiration = 0;
            ikk http = new ikk(null, new object());
            iNz xml = new iNz(null, new object());
            RBx request = new RBx();
            RBx request_payload = new RBx();
            RBx canonical_request = new RBx();
            RBx signed_headers = new RBx();
            RBx res = new RBx();
            RCi stsHeaders = new RCi();
            RCi stsParams = new RCi();
            http.K();
            xml.fn(true);
            request_payload.f("");
            request.f("https://sts.amazonaws.com/");
            v(stsParams, "Version", "2011-06-15", false);
            v(stsParams, "Action", "AssumeRole", false);
            v(stsParams, "RoleSessionName", assumeRoleSessionName.f(), false);
            v(stsParams, "RoleArn", assumeRoleArn.f(), false);
            X((assumeRoleDuration > 0), "DurationSeconds", assumeRoleDuration);
            if (assumeRoleDuration > 0)
            {
                RBx dur = new RBx();
                dur.o(assumeRoleDuration);
                v(stsParams, "DurationSeconds", dur.f(), false);
            }
            for (int i = 0; i < stsParams.T(); i++)
            {
                ijH param = (ijH)stsParams.s(i);
                request.w((i > 0 ? '&' : '?'));
                request.GL(param.L());
                request.w('=');
                request.GL(param.J());
            }
            // The caller's session token is signed as x-amz-security-token on every provider
            // except 2.
            if ((signingSessionToken.n() > 0) && (this.serviceProvider != 2))
            {
                v(stsHeaders, "x-amz-security-token", signingSessionToken.f(), false);
            }
            v(stsHeaders, "x-amz-content-sha256", request_payload.f(), false);
            this.InitializeSigner();
            signer.h(signingAccessKey.f(), signingSecretKey.f(), "sts");
            signer.s(false, "GET", "us-east-1", request.f(), stsParams, stsHeaders, request_payload.f(), canonical_request);
            http.jS(canonical_request.f());
            // Only date, x-amz-date, x-amz-content-sha256 and x-amz-security-token from the signed
            // header list are sent as extra headers.
            for (int i2 = 0; i2 < stsHeaders.T(); i2++)
            {
                ijH header = (ijH)stsHeaders.s(i2);
                if ((((RHH)(this)).q(header.L(), "date") == 0) || (((RHH)(this)).q(header.L(), "x-amz-date") == 0) || (((RHH)(this)).q(header.L(), "x-amz-content-sha256") == 0) || (((RHH)(this)).q(header.L(), "x-amz-security-token") == 0))
                {
                    signed_headers.f(header.L());
                    signed_headers.f(": ");
                    signed_headers.f(header.J());
                    signed_headers.f(RHH.d);
                }
            }
            http.kA(signed_headers.f());
            http.jV(request.f());
            http.jl(RHH.kzw);
            http.Pk(1);
            byte[] buf = http.dC();
            // When RBV.B matches buf against iAD.fov, decoding skips fov.Length leading bytes.
            if (RBV.B(buf, iAD.fov))
            {
                res.q(((RHH)(this)).u.J(buf, iAD.fov.Length, (buf.Length - iAD.fov.Length)));
            }
            else
            {
                res.q(((RHH)(this)).u.X(buf));
            }
            tips.q("AssumeRole: receive response \n");
            T(tips.f(), "Info");
            xml.Si(res.f());
            xml.Bj("/AssumeRoleResponse/AssumeRoleResult/Credentials/AccessKeyId");
            accessKey.q(xml.FY());
            xml.Bj("/AssumeRoleResponse/AssumeRoleResult/Credentials/SecretAccessKey");
            secretKey.q(xml.FY());
            xml.Bj("/AssumeRoleResponse/AssumeRoleResult/Credentials/SessionToken");
            sessionToken.q(xml.FY());
            xml.Bj("/AssumeRoleResponse/AssumeRoleResult/Credentials/Expiration");
            DateTime exptd = iGj.D(xml.FY(), new string[] { "yyyy-MM-ddTHH:mm:ssZ", "yyyy-MM-ddTHH:mm:ss.fffZ" }, false);
            // As in u, 60000 is subtracted from the parsed expiry before it is kept for the reuse
            // test above.
            assumeRoleExpiration = new iGj(exptd).n() - 60000;
        }

        /// <summary>
        /// Owner ID and display name are read once and shared by every bucket; children are indexed
        /// from 1, and each bucket fires rN and then Ex.
        /// </summary>
        private void DecodeBuckets()
        {
            string owner_id = this.R("/ListAllMyBucketsResult/Owner/ID") ? base.o() : "";
            string owner_name = this.R("/ListAllMyBucketsResult/Owner/DisplayName") ? base.o() : "";
            RBx rs = new RBx();
            n("/ListAllMyBucketsResult/Buckets");
            int count = base.w();
            for (int i = 1; i <= count; i++)
            {
                TBucket bucket = rr();
                rs.s("/ListAllMyBucketsResult/Buckets/[%d]", new object[] { i });
                DecodeBucket(rs.f(), owner_id, owner_name , bucket);
                this.rQ().Add(bucket);
                rN(bucket.L(), bucket.q(), bucket.p(), bucket.c());
                Ex();
            }
        }

        private void DecodeBucket(string path, string ownerId, string ownerName, TBucket bucket)
        {
            if (K(path, "/CreationDate"))
            {
                bucket.T(base.o());
            }
            if (this.K(path, "/Name"))
            {
                bucket.U(base.o());
            }
            bucket.v(ownerName);
            bucket.p(ownerId);
        }

        /// <summary>
        /// Copies response headers whose first 11 or 12 characters are 'x-amz-meta-' or
        /// 'x-goog-meta-' into Metadata, keeping the full header name.
        /// </summary>
        private void CollectMetadataHeaders()
        {
            RCi responseHeaders = this.dO();
            for (int i = 0; i < responseHeaders.T(); i++)
            {
                iks t = (iks)responseHeaders.s(i);
                string name = t.U();
                if ((((RHH)(this)).p("x-amz-meta-", name, 11) == 0) || (((RHH)(this)).p("x-goog-meta-", name, 12) == 0))
                {
                    this.e(name, t.T());
                }
            }
        }

        /// <summary>
        /// Walks the children of path from 1; a child with a Key becomes an object item that is
        /// stored and reported. With collectPrefixes, CommonPrefixes children are reported as
        /// prefixes and, when StorePrefixList is on, kept for PrefixCount and Prefix.
        /// </summary>
        private void DecodeObjects(string path, bool collectPrefixes)
        {
            //ums: DecodeObjects
            RBx xmlSub = new RBx();
            n(path);
            int count = base.w();
            for (int i = 1; i <= count; i++)
            {
                xmlSub.s("%s/[%d]", new object[]{path, i});
                n(xmlSub.f());
                if (base.M(xmlSub.f(), "/Key"))
                {
                    TObject pj = rO();
                    DecodeObject(xmlSub.f(), pj);
                    rk().Add(pj);
                    O(W.f(), pj.D(), pj.s(), pj.n(), pj.g(), pj.J(), pj.T(), pj.z(), pj.QE(), pj.X(), pj.I());
                    Ex();
                }
                else if (collectPrefixes && (((RHH)(this)).K("CommonPrefixes", g()) == 0))
                {
                    int num_prefixes = base.w();
                    for (int j = 1; j <= num_prefixes; j++)
                    {
                        {
                            this.e(xmlSub.f(), j);
                            VC(W.f(), base.o());
                            if (storePrefixList)
                            {
                                prefixList.p(base.o());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An item counts as versioned when its element is Version or the reply carries
        /// x-amz-version-id. It is a delete marker when an unversioned element is DeleteMarker, or
        /// a versioned one has a non-empty DeletedTime.
        /// </summary>
        private void DecodeObject(string path, TObject result)
        {
            //ums: DecodeObject
            n(path);
            bool foundVersionID = (((RHH)(this)).K("Version", g()) == 0);
            string versionIDFromHeader = "";
            if (!foundVersionID)
            {
                versionIDFromHeader = this.Il("x-amz-version-id");
                if (((RHH)(this)).T(versionIDFromHeader) != 0)
                {
                    foundVersionID = true;
                }
            }
            if ((!foundVersionID && (((RHH)(this)).K("DeleteMarker", g()) == 0)) || (foundVersionID && (K(path, "/DeletedTime") && (((RHH)(this)).T(base.o()) > 0))))
            {
                // result.f receives the value of the assignment, true, so a delete marker also
                // counts as versioned from here on.
                result.f(foundVersionID = true);
            }
            if (K(path, "/ETag"))
            {
                result.B(base.o());
            }
            if (K(path, "/LastModified"))
            {
                result.o(base.o());
            }
            if (K(path, "/Key"))
            {
                result.c(base.o());
            }
            if (K(path, "/Owner/DisplayName"))
            {
                result.X(base.o());
            }
            if (K(path, "/Owner/ID"))
            {
                result.a(base.o());
            }
            if (K(path, "/Size"))
            {
                result.q(this.xx());
            }
            if (K(path, "/StorageClass"))
            {
                result.U(base.o());
            }
            if (K(path, "/UploadId"))
            {
                result.w(base.o());
            }
            if (foundVersionID)
            {
                if (K(path, "/IsLatest"))
                {
                    result.I(v());
                }
                if (K(path, (this.serviceProvider != 2 ? "/VersionId" : "/Generation")))
                {
                    result.e(base.o());
                }
                // When the element had no version id, the value from the response header is used
                // instead.
                if (((RHH)(this)).T(result.QE()) == 0)
                {
                    result.e(versionIDFromHeader);
                }
            }
        }

        /// <summary>
        /// The delete marker flag comes from x-amz-delete-marker equal to 'true' and the size from
        /// Content-Length; the caller's version wins over the header, and a missing storage class
        /// becomes STANDARD.
        /// </summary>
        private void DecodeObjectHeaders(string objectName, string version, TObject result)
        {
            result.f(((RHH)(this)).q("true", Il("x-amz-delete-marker")) == 0);
            result.B(Il("ETag"));
            result.o(Il("Last-Modified"));
            result.c(objectName);
            result.q(((RHH)(this)).U(Il("Content-Length")));
            result.U(Il((this.serviceProvider != 2 ? "x-amz-storage-class" : "x-goog-storage-class")));
            result.e(((RHH)(this)).T(version) == 0 ? Il("x-amz-version-id") : version);
            if (((RHH)(this)).T(result.R()) == 0)
            {
                result.U("STANDARD");
            }
        }

        /// <summary>
        /// Key and owner fields are read once for all parts; only children named Part become items.
        /// </summary>
        private void DecodeParts(RCi parts, bool fireEvents)
        {
            string object_name = this.R("/ListPartsResult/Key") ? base.o() : "";
            string owner_id = this.R("/ListPartsResult/Owner/ID") ? base.o() : "";
            string owner_name = this.R("/ListPartsResult/Owner/DisplayName") ? base.o() : "";
            RBx rs = new RBx();
            n("/ListPartsResult");
            int count = base.w();
            for (int i = 1; i <= count; i++)
            {
                rs.s("/ListPartsResult/[%d]", new object[]{i});
                n(rs.f());
                if (((RHH)(this)).K("Part", g()) == 0)
                {
                    TPart part = rE();
                    DecodePart(rs.f(), object_name, owner_id, owner_name, part);
                    parts.Add(part);
                    if (fireEvents)
                    {
                        Cb(part.h(), part.B(), part.p(), part.v(), part.o(), part.T(), part.q());
                    }
                }
            }
        }

        private void DecodePart(string path, string objectName, string ownerId, string ownerName, TPart part)
        {
            if (K(path, "/ETag"))
            {
                part.D(base.o());
            }
            if (K(path, "/LastModified"))
            {
                part.o(base.o());
            }
            part.B(objectName);
            part.R(ownerName);
            part.h(ownerId);
            if (K(path, "/PartNumber"))
            {
                part.v(this.xe());
            }
            if (K(path, "/Size"))
            {
                part.I(this.xx());
            }
        }

        private void MultipartUploadLargeObject(string objectName, long length)
        {
            //ums: MultipartUploadLargeObject
            RBx tempFile = new RBx();
            bool weStartedUpload = false;
            try
            {
                this.fpq = true;
                this.Et();
                if ((resumeUploadId.n() == 0))
                {
                    resumeUploadId.q(Lx(objectName));
                    nextPartNumber = 1;
                }
                if ((this.fpi < length))
                {
                    if ((length > 0) || (this.fpn != null))
                    {
                        if (Eb())
                        {
                            Ix(tempFile);
                            h(tempFile.f(), true, C, fpn);
                            weStartedUpload = true;
                            length = Iu(tempFile.f());
                        }
                    }
                    this.uploadObjectName.q(objectName);
                    I(length, C, tempFile.f());
                }
                this.D(objectName, resumeUploadId.f());
                fpi = 0;
                nextPartNumber = 0;
                resumeUploadId.w();
            }
            finally
            {
                this.fpq = false;
                this.uploadObjectName.w();
                if (weStartedUpload)
                {
                    Ic(tempFile.f());
                }
                rd();
            }
        }

        /// <summary>
        /// Single-request upload: when Eb() is true the body goes through tempFile and its length
        /// is taken from there. Content-MD5 is added on request, and the SHA-256 goes into lR
        /// before sending, so CalculateBodyHash does not hash the buffer again. Iv decides between
        /// AO with C's bytes and iAD's g.
        /// </summary>
        protected internal void f(string url, int method, bool includeMD5)
        {
            //ums: HTTPSimpleUpload
            ES();
            RBx tempFile = new RBx();
            bool weStartedUpload = false;
            long length = IJ(C);
            if ((length > 0) || (this.fpn != null))
            {
                if (Eb())
                {
                    Ix(tempFile);
                    h(tempFile.f(), true, C, fpn);
                    weStartedUpload = true;
                    length = Iu(tempFile.f());
                }
            }
            try
            {
                IQ(length);
                if (includeMD5)
                {
                    RBx md5 = new RBx();
                    ComputeHash(7, tempFile.f(), null, true, md5);
                    base.n("Content-MD5", md5.f());
                }
                ComputeHash(2, tempFile.f(), null, false, this.lR);
                if (Iv(tempFile.f()))
                {
                    AO(url, method, C.q(), C.w(), true);
                }
                else
                {
                    ((iAD)(this)).g(url, method, "");
                }
            }
            finally
            {
                EO();
                if (weStartedUpload)
                {
                    Ic(tempFile.f());
                }
                this.fpq = false;
                rd();
            }
        }

        /// <summary>
        /// Most operations start here; RBi 604 is thrown while no bucket is set.
        /// </summary>
        protected internal void Gx()
        {
            if ((W.n() == 0))
            {
                throw new RBi(604, "Bucket must be set before attempting this action.");
            }
        }

        /// <summary>
        /// Uploads one fragment as part nextPartNumber of resumeUploadId. fpi and nextPartNumber
        /// advance only after AO returns, so a failed part is sent again under the same number on
        /// resume; after two 25 MiB parts fpi is 52428800 and the next part is 3.
        /// </summary>
        protected internal override void GZ(RBf buffer, long position)
        {
            //ums: UploadPart
            try
            {
                RBx url = new RBx();
                I(W.f(), this.uploadObjectName.f(), url);
                QI("partNumber", nextPartNumber);
                this.Qs("uploadId", this.resumeUploadId.f());
                if (gec)
                {
                    RBx mcmd5 = new RBx();
                    ComputeHash(7, "", buffer, true, mcmd5);
                    base.n("Content-MD5", mcmd5.f());
                }
                ComputeHash(2, "", buffer, false, this.lR);
                this.AO(url.f(), 5, buffer.h(), buffer.w(), true);
                fpi += buffer.w();
                nextPartNumber++;
            }
            finally
            {
                rd();
            }
        }

        /// <summary>
        /// Provider 2 names versions by generation; all others by versionId.
        /// </summary>
        private string VersionParamName()
        {
            if (serviceProvider == 2)
            {
                return "generation";
            }
            else
            {
                return PARAM_VERSION_ID;
            }
        }

        /// <summary>
        /// Opens a streaming download by hand in the order AO uses: canonical URL, hash of an empty
        /// body, credentials, signature, headers. When fpg is empty and fpi is above zero a Range
        /// resumes the transfer, e.g. fpi 1048576 gives 'bytes=1048576-'. The status must start
        /// with '2' or RBi 151 is thrown.
        /// </summary>
        public void iY(string objectName)
        {
            //ums: HTTPOpenDownload
            this.Gx();
            this.z(objectName, "ObjectName must be specified when calling this method", true);
            RBx url = new RBx();
            I(W.f(), objectName, url);
            this.Iy(true );
            this.fpo.Clear();
            this.fpp.Clear();
            string statusLine;
            if ((this.fpg.n() == 0) && (this.fpi > 0))
            {
                RBx range = new RBx();
                range.q("bytes=");
                range.J(this.fpi);
                range.w('-');
                base.n("Range", range.f());
            }
            if (ifMatch.n() > 0)
            {
                base.n("If-Match", ifMatch.f());
            }
            ((ikk)(this)).c(this.fpg.f());
            IA(true );
            RBx canonicalUrl = new RBx();
            BuildCanonicalUrl(url.f(), canonicalUrl);
            CalculateBodyHash(RHH.kzw, 0);
            this.InitializeRequest();
            this.SignRequest(1, canonicalUrl.f());
            this.ApplyHeaders();
            this.jV(canonicalUrl.f());
            B(RHH.kzw, 0, 0);
            ((ikk)this).w("GET");
            if (!(this.Ay()))
            {
                WG();
            }
            statusLine = base.o("GET");
            T(statusLine, "Info");
            Gr(((RHH)this).u.c(statusLine), 1);
            base.q(true, 0);
            while (this.Ay() && this.Bd == 0)
            {
                this.tS = this.e(0, this.se());
                if (!this.jE(tS).StartsWith("2", StringComparison.Ordinal))
                {
                    throw new RBi(151, this.tS);
                }
                this.Bd = 1;
                dA(true);
            }
        }

        public void GN()
        {
            //ums: HTTPCloseDownload
            EI();
        }

        /// <summary>
        /// With skipExisting true, parameters already present in fpp are left alone, as the
        /// presigned URL path needs after adding its own.
        /// </summary>
        private void AddQueryParams(bool skipExisting)
        {
            for (int i = 0; i < queryParams.T(); i++)
            {
                ijH param = (ijH)queryParams.s(i);
                if (!skipExisting || !this.QD(fpp, param.L()))
                {
                    Qs(param.L(), param.J());
                }
            }
        }

        /// <summary>
        /// Moves any query string in url into the parameter list: 'a=b' becomes name a and value b,
        /// a piece without '=' gets an empty value, and a piece starting with '=' is dropped. The
        /// URL is then rebuilt from all parameters, with valueless names written alone, e.g. '?acl'
        /// rather than '?acl='.
        /// </summary>
        private void BuildCanonicalUrl(string url, RBx result)
        {
            //ums: BuildCanonicalURL
            result.q(url);
            result.s();
            int pos = result.Ao('?');
            if (pos > -1)
            {
                RBP stparams = new RBP();
                base.n(result.Av(pos + 1 ), "&", stparams);
                result.p(0, pos);
                RBx stp = new RBx();
                RBx stv = new RBx();
                for (int i = 0; i < stparams.s(); i++)
                {
                    stp.q(stparams.L(i));
                    int equals = stp.Ao('=');
                    if (equals < 0 || equals >= (stp.n() - 1))
                    {
                        stv.w();
                    }
                    else if (equals == 0)
                    {
                        continue;
                    }
                    else
                    {
                        stv.q(stp.Av(equals + 1 ));
                        stp.p(0, equals);
                    }
                    Qs(stp.f(), stv.f());
                }
            }
            // For provider 1, '%7E' in the uploadId value becomes '~' before the URL is rebuilt.
            if (this.serviceProvider == 1)
            {
                int paramidx = QT(fpp, "uploadId");
                if (paramidx > -1)
                {
                    ijH upidp = (ijH)fpp.s(paramidx);
                    RBx spup = new RBx();
                    spup.q(upidp.J());
                    spup.Jl("%7E", "~");
                    upidp.e(spup.f());
                }
            }
            for (int i = 0; i < fpp.T(); i++)
            {
                ijH param = (ijH)fpp.s(i);
                result.w((i > 0 ? '&' : '?'));
                result.GL(param.L());
                if (this.gfm.J(param.L()) < 0)
                {
                    result.w('=');
                    result.GL(param.J());
                }
            }
        }

        /// <summary>
        /// The MD5 runs only when computeContentMD5 is set; the SHA-256 is computed here only when
        /// lR is still empty, and x-amz-content-sha256 is always sent with lR.
        /// </summary>
        private void CalculateBodyHash(byte[] data, int length)
        {
            //ums: CalcRequestBodyHash
            if (this.computeContentMD5)
            {
                RBf l27 = new RBf();
                l27.q(data, length);
                ComputeHash(7, "", l27, true, this.fpt);
                base.n("Content-MD5", this.fpt.f());
            }
            if (this.lR.n() == 0)
            {
                RBx body = new RBx();
                body.K(data, length);
                ilQ.J(body, this.lR);
            }
            base.n("x-amz-content-sha256", this.lR.f());
        }

        /// <summary>
        /// Gathers credentials in order: profile, instance role (only when no profile keys were
        /// loaded), container role, then AssumeRole when both ARN and session name are set; the
        /// last three run for provider 0 only. Fixed and token headers follow, then OtherHeaders is
        /// parsed.
        /// </summary>
        private void InitializeRequest()
        {
            //ums: HTTPInitializeBasics
            RBx header = new RBx();
            if (awsProfile.n() > 0)
            {
                this.LoadProfile(awsProfile.f());
            }
            if (this.useEC2RoleCreds && serviceProvider == 0 && !profileCredentialsLoaded)
            {
                LoadEC2RoleCredentials();
            }
            if (useECSRoleCreds && serviceProvider == 0)
            {
                GT();
            }
            if (assumeRoleArn.n() > 0 && assumeRoleSessionName.n() > 0 && serviceProvider == 0)
            {
                Gm();
            }
            base.n("x-amz-s3-version", S3_API_VERSION);
            if (userToken.n() > 0 && serviceProvider == 0)
            {
                header.s("{UserToken}%s", new object[]{userToken.f()});
                base.n("x-amz-security-token", header.f());
            }
            if (this.productToken.n() > 0 && serviceProvider == 0)
            {
                header.s("{ProductToken}%s", new object[]{productToken.f()});
                base.n("x-amz-security-token", header.f());
            }
            if (sessionToken.n() > 0 && serviceProvider != 2)
            {
                base.n("x-amz-security-token", sessionToken.f());
            }
            // OtherHeaders lines split on RHH.d: a line with ':' starts a header split at the
            // first ':', and a line without ':' is appended after a space to the previous header's
            // value; such a line before any header is ignored.
            RBD ptrnArr = new RBD();
            ijH bfB = null;
            ptrnArr.D(otherHeaders.f(), RHH.d);
            ptrnArr.L(true);
            while (ptrnArr.n())
            {
                header.q(ptrnArr.f());
                int pos = header.Ao(':');
                if (pos >= 0)
                {
                    bfB = new ijH();
                    bfB.U(header.f(), pos);
                    header.GX(pos + 1);
                    header.Y();
                    bfB.e(header.f());
                    fpo.Add(bfB);
                }
                else if (bfB != null)
                {
                    header.Y();
                    bfB.q(" ");
                    bfB.q(header.f());
                }
            }
            // With a provider 2 Authorization and project id, x-amz- prefixes in the header names
            // are changed to x-goog-.
            if (this.serviceProvider == 2 && this.authorization.n() > 0 && projectId.n() > 0)
            {
                for (int i = 0; i < fpo.T(); i++)
                {
                    bfB = (ijH)fpo.s(i);
                    bfB.T(AMZ_HEADER_PREFIX, GOOG_HEADER_PREFIX);
                }
            }
        }

        /// <summary>
        /// An explicit region wins when auto-detection is off; provider 2, and custom URLs with
        /// %region%, use the configured region. Otherwise scheme, bucket and known S3 prefixes are
        /// stripped and the text before the provider suffix is the region;
        /// 'b.s3.us-west-2.amazonaws.com' with virtual hosting loses 'b.' and 's3.' and yields
        /// 'us-west-2'. Fallbacks are the configured then default region, and an empty result
        /// throws.
        /// </summary>
        private void FindRegion(string url, RBx region)
        {
            //ums: FindRegion
            if (!this.autoDetectSigningRegion && this.gel.n() > 0)
            {
                region.q(this.gel.f());
                return;
            }
            RBx host = new RBx();
            if (this.serviceProvider == 2 || this.serviceProvider == 255 && this.gdw.Ah("%region%"))
            {
                region.q(this.gel.f());
                return;
            }
            host.q(url);
            host.ir();
            int pos = host.Ac("://");
            if (pos >= 0)
            {
                host.R(pos + 3);
            }
            region.w();
            // Accelerate and global hosts carry no region, so configured or default values are
            // used.
            if (host.Ah(S3_ACCELERATE_ENDPOINT))
            {
                region.q(this.gel.n() > 0 ? this.gel.f() : "us-east-1");
                return;
            }
            else if (host.Ah("s3.amazonaws.com") || host.Ah("s3.wasabisys.com"))
            {
                region.q(DefaultRegion());
                return;
            }
            if (UseVirtualHostedUrl() && W.n() > 0)
            {
                pos = host.Ac(W.f());
                if (pos >= 0 && host.Az(pos + this.W.n()) == '.')
                {
                    host.R(pos + this.W.n() + 1);
                }
            }
            // Provider 0 host variants: the first pattern found in the host part before any '/' is
            // cut off together with everything before it.
            if (serviceProvider == 0)
            {
                RBx URL_NO_HTTP_S = new RBx();
                URL_NO_HTTP_S.Aq(host);
                pos = URL_NO_HTTP_S.Ac("/");
                if (pos > 0)
                {
                    URL_NO_HTTP_S.p(0, pos);
                }
                if ((pos = URL_NO_HTTP_S.Ac("s3.dualstack.")) >= 0)
                {
                    host.R(pos + 13);
                }
                else if ((pos = URL_NO_HTTP_S.Ac("s3-accesspoint.")) >= 0)
                {
                    host.R(pos + 15);
                }
                else if ((pos = URL_NO_HTTP_S.Ac("s3-website-")) >= 0)
                {
                    host.R(pos + 11);
                }
                else if ((pos = URL_NO_HTTP_S.Ac("s3-website.")) >= 0)
                {
                    host.R(pos + 11);
                }
                else if ((pos = URL_NO_HTTP_S.Ac("s3-fips-")) >= 0)
                {
                    host.R(pos + 8);
                }
                else if ((pos = URL_NO_HTTP_S.Ac("s3-fips.")) >= 0)
                {
                    host.R(pos + 8);
                }
                else if ((pos = URL_NO_HTTP_S.Ac("s3-")) >= 0)
                {
                    host.R(pos + 3);
                }
            }
            if (this.HostPrefix().Length > 0)
            {
                if ((pos = host.Ac(this.HostPrefix())) >= 0)
                {
                    host.R(pos + this.HostPrefix().Length);
                }
            }
            bool found = false;
            if (DomainSuffix(serviceProvider).Length > 0)
            {
                if ((pos = host.Ac(DomainSuffix(serviceProvider)) ) > 0)
                {
                    host.p(0, pos);
                    region.q(host.f());
                    // external-1 is reported as us-east-1.
                    if (serviceProvider == 0 && region.v("external-1"))
                    {
                        region.q("us-east-1");
                    }
                    found = true;
                }
            }
            // Unknown suffix: after any 's3.', the first label is used, but only when the host
            // still has more than one dot.
            if (!found)
            {
                if ((pos = host.Ac("s3.")) >= 0)
                {
                    host.R(pos + 3);
                }
                pos = host.Ao('.');
                if (pos >= 0 && pos != host.AD('.'))
                {
                    host.p(0, pos);
                    region.q(host.f());
                }
            }
            if (region.n() == 0)
            {
                region.q(this.gel.n() > 0 ? gel.f() : DefaultRegion());
            }
            if (region.n() == 0)
            {
                throw new RBi(202, "Unable to detect region string to use for signature calculation; please set the Region property.");
            }
        }

        /// <summary>
        /// Provider 2 with Authorization and project id sends the given Authorization unchanged,
        /// and anonymous requests go unsigned. Otherwise region and signer are prepared; signature
        /// version '2' uses signer.I, and any other value uses signer.s with the body hash in lR.
        /// </summary>
        private void SignRequest(int method, string url)
        {
            //ums: SignRequest
            if (this.serviceProvider == 2 && this.authorization.n() > 0 && projectId.n() > 0)
            {
                base.n("x-goog-project-id", projectId.f());
                jS(this.authorization.f());
                return;
            }
            else if (this.anonymousAuthentication)
            {
                return;
            }
            RBx httpMethod = new RBx();
            RBx region = new RBx();
            RBx signature = new RBx();
            I(method, httpMethod);
            FindRegion(url, region);
            this.InitializeSigner();
            if (this.signatureVersion.v(SIGNATURE_VERSION_2))
            {
                signer.I(httpMethod.f(), url, base.tA(), fpp, fpo, signature );
                jS(signature.f());
            }
            else
            {
                signer.s(false, httpMethod.f(), region.f(), url, fpp, fpo, this.lR.f(), signature );
                jS(signature.f());
            }
        }

        /// <summary>
        /// Writes every header in fpo as 'Name: value' lines joined by RHH.d and hands the block to
        /// base.kA; it runs after signing.
        /// </summary>
        private void ApplyHeaders()
        {
            {
                RBx headers = new RBx();
                ijH header = null;
                for (int i = 0; i < fpo.T(); i++)
                {
                    header = (ijH)fpo.s(i);
                    headers.f(header.L());
                    headers.f(": ");
                    headers.f(header.J());
                    headers.f(RHH.d);
                }
                base.kA(headers.f());
            }
        }

        /// <summary>
        /// Common send path in an order that matters: caller parameters, BuildCanonicalUrl (which
        /// parses the query into fpp), body hash, credentials, signature over the canonical URL,
        /// then headers. A negative length means the whole array. The finally always runs Ek and
        /// rd, and runs Et only outside multi-step operations that set fpq.
        /// </summary>
        protected internal override void AO(string url, int method, byte[] data, int length, bool readResponse)
        {
            //ums: HTTPCommonUpload
            if (length < 0)
            {
                length = data.Length;
            }
            try
            {
                RBx canonicalUrl = new RBx();
                {
                    AddQueryParams(false);
                    BuildCanonicalUrl(url, canonicalUrl);
                    CalculateBodyHash(data, length);
                    InitializeRequest();
                    SignRequest(method, canonicalUrl.f());
                    ApplyHeaders();
                    jV(canonicalUrl.f());
                    if (length > 0)
                    {
                        g(new RCj(data, 0, length));
                    }
                    else
                    {
                        jl(RHH.kzw);
                    }
                    J(method, readResponse);
                }
            } finally
            {
                if (!this.fpq)
                {
                    Et();
                }
                Ek();
                rd();
            }
        }

        /// <summary>
        /// Clears per-request state after each request: body hash, MD5 flag, and the values passed
        /// to jS, kW, kA and ikk's c.
        /// </summary>
        protected internal override void rd()
        {
            //ums: Reset_HTTPInterface_CommonVariables
            base.rd();
            this.lR.w();
            this.computeContentMD5 = false;
            base.jS("");
            base.kW("");
            base.kA("");
            ((ikk)this).c("");
        }

        /// <summary>
        /// Builds 'Code: Message (Details: d) (Endpoint: e)' from an XML error body, e.g.
        /// 'NoSuchKey: The specified key does not exist.', and throws it as RBi 600; a body that
        /// cannot be parsed returns without throwing.
        /// </summary>
        protected internal override void Gd(RBx response)
        {
            //ums: ExtraErrorHandling
            RBx error = new RBx();
            M();
            try
            {
                base.b.g(response.f());
                base.b.ja();
                n("/Error/Code");
                error.q(base.o());
                if (this.R("/Error/Message"))
                {
                    error.f(": ");
                    error.f(base.o());
                }
                if (this.R("/Error/Details"))
                {
                    error.f(" (Details: ");
                    error.f(base.o());
                    error.w(')');
                }
                if (this.R("/Error/Endpoint"))
                {
                    error.T(" (Endpoint: %s)", new object[] {base.o()});
                }
            }
            catch (Exception)
            {
                return;
            }
            throw new RBi(600, error.f());
        }

        /// <summary>
        /// Throws through Gd when the reply contains /Error/Code.
        /// </summary>
        private void CheckErrorResponse()
        {
            //ums: HTTPDescribeAnyError
            if (J("/Error/Code"))
            {
                this.fpt.w();
                Ie(fpt);
                fpt.Y();
                Gd(fpt);
            }
        }

        /// <summary>
        /// Replaces every occurrence of the access key in text with '******' when a key is set and
        /// Wi() is true.
        /// </summary>
        protected internal override string PQ(string text)
        {
            if ((this.accessKey.n() > 0) && Wi())
            {
                return text.Replace(accessKey.f(), "******");
            }
            return text;
        }


        /// <summary>
        /// Each event forwarder does nothing without an iHs event sink; being virtual, a subclass
        /// can override them.
        /// </summary>
        public virtual void rN(string name, string ownerId, string ownerName, string creationDate)
        {
            //ums: Abstract_AddBucket
            if (eventSink != null)
            {
                eventSink.tr(name, ownerId, ownerName, creationDate);
            }
        }

        public virtual void Vl(string name, string value)
        {
            //ums: Abstract_AddObjectListPair
            if (this.eventSink != null)
            {
                this.eventSink.AC(name, value);
            }
        }

        /// <summary>
        /// Drops bucketName and forwards the rest to K.
        /// </summary>
        public virtual void O(string bucketName, string objectName, string lastModified, long size, string objectETag, string storageClass, string ownerId, string ownerName, string objectVersionId, bool deleted, bool isLatest)
        {
            //ums: HandleObjectExtra
            K(objectName, lastModified, size, objectETag, storageClass, ownerId, ownerName, objectVersionId, deleted, isLatest);
        }

        public virtual void K(string objectName, string lastModified, long size, string objectETag, string storageClass, string ownerId, string ownerName, string objectVersionId, bool deleted, bool isLatest)
        {
            if (this.eventSink != null)
            {
                eventSink.A(objectName, lastModified, size, objectETag, storageClass, ownerId, ownerName, objectVersionId, deleted, isLatest);
            }
        }

        /// <summary>
        /// Drops bucketName and forwards the prefix to iv.
        /// </summary>
        public virtual void VC(string bucketName, string prefix)
        {
            //ums: Abstract_AddPrefix
            iv(prefix);
        }

        public virtual void iv(string prefix)
        {
            if (this.eventSink != null)
            {
                this.eventSink.tt(prefix);
            }
        }

    }

}
