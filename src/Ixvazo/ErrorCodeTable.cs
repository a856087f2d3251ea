/*
 * Integer error codes grouped by area: input, headers and trailers, elements, files, composites,
 * loops, repeats, schemas, maps, rules, code lists, qualifiers, envelopes, options, network,
 * authorization, cache, transforms, mappings, stages, limits and severities. All members are
 * constants, so the class carries no state and needs no call order. Values are not unique. Several
 * names share a number, and some numbers also appear in ErrorAndCharCodes, so a code alone does
 * not say which table it came from.
 */
namespace Ixvazo
{
	/// <summary> Error Constants</summary>
	internal sealed class ErrorCodeTable
	{
		/// <summary>
		/// Codes come in small blocks per area, mostly ascending within a block, but the table as a
		/// whole is not sorted.
		/// </summary>
		public const int ErrorNoInput = 501;
		public const int ErrorBadInput = 502;
		public const int ErrorMissingHeader = 511;
		public const int ErrorMissingTrailer = 521;
		public const int ErrorHeaderMismatch = 522;
		public const int ErrorTrailerMismatch = 523;
		public const int ErrorSegmentCount = 524;
		public const int ErrorSegmentSequence = 525;
		public const int ErrorElementCount = 531;
		public const int ErrorElementValue = 532;
		public const int ErrorElementKind = 533;
		public const int ErrorFileOpen = 600;
		public const int ErrorFileRead = 601;
		public const int ErrorFileWrite = 602;
		public const int ErrorCompositeCount = 611;
		public const int ErrorCompositeValue = 612;
		public const int ErrorCompositeKind = 613;
		public const int ErrorCompositeLength = 614;
		public const int ErrorCompositeRequired = 615;
		public const int ErrorLoopCount = 621;
		public const int ErrorLoopOrder = 622;
		/// <summary>
		/// Each Alt constant repeats the value of the same name without the suffix (611 to 615), so
		/// both names raise identical codes.
		/// </summary>
		public const int ErrorCompositeCountAlt = 611;
		public const int ErrorCompositeValueAlt = 612;
		public const int ErrorCompositeKindAlt = 613;
		public const int ErrorCompositeLengthAlt = 614;
		public const int ErrorCompositeRequiredAlt = 615;
		public const int ErrorRepeatCount = 616;
		public const int ErrorRepeatValue = 617;
		/// <summary>
		/// ErrorRepeatKind is 619 and ErrorRepeatOrder is 618, so the repeat block is not in
		/// declaration order.
		/// </summary>
		public const int ErrorRepeatKind = 619;
		public const int ErrorRepeatOrder = 618;
		public const int ErrorSchemaMissing = 701;
		public const int ErrorSchemaInvalid = 702;
		public const int ErrorSchemaVersion = 703;
		public const int ErrorSchemaLoad = 704;
		public const int ErrorSchemaSave = 705;
		public const int ErrorMapMissing = 711;
		public const int ErrorMapInvalid = 712;
		/// <summary>
		/// Same value, 712, as ErrorMapInvalid.
		/// </summary>
		public const int ErrorMapInvalidAlt = 712;
		public const int ErrorRuleMissing = 721;
		public const int ErrorRuleInvalid = 731;
		public const int ErrorRuleOrder = 732;
		public const int ErrorRuleValue = 733;
		public const int ErrorRuleKind = 734;
		public const int ErrorRuleLength = 741;
		public const int ErrorCodeListMissing = 751;
		public const int ErrorCodeListInvalid = 761;
		public const int ErrorCodeListValue = 762;
		public const int ErrorCodeListKind = 771;
		public const int ErrorCodeListLength = 772;
		public const int ErrorCodeListOrder = 773;
		public const int ErrorCodeListRequired = 774;
		public const int ErrorCodeListExtra = 775;
		public const int ErrorCodeListDuplicate = 776;
		public const int ErrorCodeListMissingValue = 777;
		public const int ErrorCodeListBadValue = 778;
		public const int ErrorCodeListUnknown = 801;
		public const int ErrorQualifierMissing = 901;
		public const int ErrorQualifierInvalid = 902;
		public const int ErrorQualifierValue = 903;
		public const int ErrorQualifierKind = 904;
		/// <summary>
		/// 1001 and 1002 are also ErrorElementMissing and ErrorElementTooLong in ErrorAndCharCodes.
		/// ErrorQualifierRequired 1101 below equals ErrorNotSupported there.
		/// </summary>
		public const int ErrorQualifierOrder = 1001;
		public const int ErrorQualifierLength = 1002;
		public const int ErrorQualifierRequired = 1101;
		public const int ErrorEnvelopeMissing = 651;
		public const int ErrorEnvelopeInvalid = 661;
		public const int ErrorEnvelopeValue = 662;
		public const int ErrorEnvelopeKind = 663;
		public const int ErrorEnvelopeOrder = 664;
		public const int ErrorEnvelopeLength = 665;
		public const int ErrorEnvelopeRequired = 666;
		public const int ErrorEnvelopeCount = 667;
		/// <summary>
		/// Options and network codes run without gaps from 3000 to 3010, then continue at 4000.
		/// </summary>
		public const int ErrorOptionsMissing = 3000;
		public const int ErrorOptionsInvalid = 3001;
		public const int ErrorOptionsValue = 3002;
		public const int ErrorOptionsKind = 3003;
		public const int ErrorOptionsOrder = 3004;
		public const int ErrorOptionsLength = 3005;
		public const int ErrorOptionsRequired = 3006;
		public const int ErrorNetworkTimeout = 3007;
		public const int ErrorNetworkRetry = 3008;
		public const int ErrorNetworkClosed = 3009;
		public const int ErrorNetworkReset = 3010;
		public const int ErrorNetworkRefused = 4000;
		public const int ErrorAuthMissing = 4001;
		/// <summary>
		/// PayloadHolder throws this code from ThrowIfUnavailable, GetRequestContext and
		/// LoadContent, each time with the message that the HTTP request context cannot be
		/// obtained.
		/// </summary>
		public const int ErrorAuthInvalid = 4002;
		public const int ErrorAuthExpired = 1201;
		/// <summary>
		/// ErrorAuthDenied is 432, apart from the 1201 to 1247 run that the surrounding names
		/// follow.
		/// </summary>
		public const int ErrorAuthDenied = 432;
		public const int ErrorAuthRevoked = 1202;
		public const int ErrorAuthLocked = 1203;
		public const int ErrorCacheMiss = 1204;
		public const int ErrorCacheFull = 1205;
		public const int ErrorCacheStale = 1206;
		public const int ErrorCacheWrite = 1207;
		public const int ErrorCacheRead = 1208;
		public const int ErrorCacheEvict = 1209;
		public const int ErrorCacheCorrupt = 1210;
		public const int ErrorTransformMissing = 1211;
		public const int ErrorTransformInvalid = 1212;
		public const int ErrorTransformValue = 1213;
		public const int ErrorTransformKind = 1214;
		public const int ErrorTransformOrder = 1215;
		public const int ErrorTransformLength = 1216;
		public const int ErrorTransformRequired = 1217;
		public const int ErrorMappingMissing = 1218;
		public const int ErrorMappingInvalid = 1219;
		public const int ErrorMappingValue = 1220;
		public const int ErrorMappingKind = 1221;
		public const int ErrorMappingOrder = 1222;
		public const int ErrorMappingLength = 1223;
		public const int ErrorMappingRequired = 1224;
		public const int ErrorStageNone = 1225;
		public const int ErrorStageRead = 1226;
		public const int ErrorStageParse = 1227;
		public const int ErrorStageValidate = 1228;
		public const int ErrorStageWrite = 1229;
		public const int ErrorStageFlush = 1230;
		public const int ErrorStageClose = 1231;
		public const int ErrorStageReset = 1232;
		public const int ErrorStageRetry = 1233;
		public const int ErrorStageAbort = 1234;
		public const int ErrorStageSkip = 1235;
		public const int ErrorStageDone = 1236;
		public const int ErrorStageHalt = 1237;
		public const int ErrorStageDefer = 1238;
		public const int ErrorStageUnknown = 1239;
		public const int ErrorLimitNone = 1240;
		public const int ErrorLimitSoft = 1241;
		public const int ErrorLimitHard = 1242;
		public const int ErrorLimitReached = 1243;
		public const int ErrorLimitExceeded = 1244;
		public const int ErrorLimitOverflow = 1245;
		public const int ErrorLimitReserved = 1246;
		public const int ErrorLimitMax = 1247;

		// Format validation issues.
		public const int ErrorSeverityInfo = 670;
		public const int ErrorSeverityWarning = 671;
		public const int ErrorSeverityFatal = 672;

		/// <summary>
		/// No state; the constants are read through the type name.
		/// </summary>
		public ErrorCodeTable()
		{
		}
	}
}
