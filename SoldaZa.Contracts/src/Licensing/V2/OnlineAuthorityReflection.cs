#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace SoldaZa.Contracts.Licensing.V2 {

  /// <summary>Holder for reflection information generated from online_authority.proto</summary>
  public static partial class OnlineAuthorityReflection {

    #region Descriptor
    /// <summary>
    /// Backing field for Descriptor, assigned only in the static constructor. The CLR runs that
    /// constructor before any static member of the class is used, so callers never see it null. If
    /// the constructor throws, every later access raises TypeInitializationException instead.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Returns the same FileDescriptor instance on every call; nothing here replaces it after type
    /// initialization. Reflection over the contract, such as looking up message or enum descriptors
    /// by name or walking field lists, starts from this object.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    /// <summary>
    /// Runs exactly once per application domain, and the CLR serializes type initialization, so
    /// concurrent first readers of Descriptor all wait for the single build. Any failure here,
    /// whether from a malformed Base64 text or a descriptor that cannot be built, is not retried.
    /// It permanently poisons the type for the rest of the process.
    /// </summary>
    static OnlineAuthorityReflection() {
      // string.Concat joins the chunks in order with no separator, so together they must form one
      // valid Base64 text whose total length is a multiple of four with the padding only at the
      // very end. Reordering, dropping or editing a single chunk changes the decoded bytes. That
      // makes FromBase64String throw FormatException or hands FromGeneratedCode a descriptor that
      // no longer matches the type list below.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChZvbmxpbmVfYXV0aG9yaXR5LnByb3RvEhZjb3JlbWFtYmEubGljZW5zaW5n",
            "LnYyIkgKE1NpZ25lZEJvb3N0U3RyYXRlZ3kSDgoGY2xhaW1zGAEgASgMEhEK",
            "CXNpZ25hdHVyZRgCIAEoDBIOCgZrZXlfaWQYAyABKA0iRQoQU2lnbmVkUmVs",
            "YXlHcmFudBIOCgZjbGFpbXMYASABKAwSEQoJc2lnbmF0dXJlGAIgASgMEg4K",
            "BmtleV9pZBgDIAEoDSLbAQoQQXV0aG9yaXR5QmluZGluZxIPCgdzdWJqZWN0",
            "GAEgASgJEhEKCWRldmljZV9pZBgCIAEoCRIdChVkZXZpY2Vfa2V5X3RodW1i",
            "cHJpbnQYAyABKAwSGgoSZGVza3RvcF9zZXNzaW9uX2lkGAQgASgJEhoKEmxp",
            "Y2Vuc2Vfc2Vzc2lvbl9pZBgFIAEoCRIaChJzZXJ2aWNlX2Jvb3Rfbm9uY2UY",
            "BiABKAwSGQoRYnVzaW5lc3NfcmV2aXNpb24YByABKAQSFQoNcmVxdWVzdF9u",
            "b25jZRgIIAEoDCKhAQoNQ3B1RGVzY3JpcHRvchISCgpjcHVfc2V0X2lkGAEg",
            "ASgNEhcKD3Byb2Nlc3Nvcl9ncm91cBgCIAEoDRIVCg1sb2dpY2FsX2luZGV4",
            "GAMgASgNEhIKCmNvcmVfaW5kZXgYBCABKA0SGAoQZWZmaWNpZW5jeV9jbGFz",
            "cxgFIAEoDRIeChZsYXN0X2xldmVsX2NhY2hlX2luZGV4GAYgASgNIlwKDU1l",
            "YXN1cmVkQ2FjaGUSFwoPcHJvY2Vzc29yX2dyb3VwGAEgASgNEh4KFmxhc3Rf",
            "bGV2ZWxfY2FjaGVfaW5kZXgYAiABKA0SEgoKc2l6ZV9ieXRlcxgDIAEoBCJa",
            "ChVNZWFzdXJlZENvcmVGcmVxdWVuY3kSFwoPcHJvY2Vzc29yX2dyb3VwGAEg",
            "ASgNEhIKCmNvcmVfaW5kZXgYAiABKA0SFAoMYWNoaWV2ZWRfbWh6GAMgASgB",
            "IroDCgxCb29zdENvbnRleHQSDwoHdmVyc2lvbhgBIAEoDRIzCgRjcHVzGAIg",
            "AygLMiUuY29yZW1hbWJhLmxpY2Vuc2luZy52Mi5DcHVEZXNjcmlwdG9yEhoK",
            "EnRvdGFsX21lbW9yeV9ieXRlcxgDIAEoBBIQCghnYW1lX3BpZBgEIAEoDRIa",
            "ChJnYW1lX2NyZWF0aW9uX3RpbWUYBSABKAQSHgoWZ2FtZV9leGVjdXRhYmxl",
            "X3NoYTI1NhgGIAEoDBIXCg9nYW1lX2NhdGFsb2dfaWQYByABKAkSHAoUcHJl",
            "ZmVyZW5jZXNfcmV2aXNpb24YCCABKAQSMQoEa2luZBgJIAEoDjIjLmNvcmVt",
            "YW1iYS5saWNlbnNpbmcudjIuQ29udGV4dEtpbmQSPgoPbWVhc3VyZWRfY2Fj",
            "aGVzGAogAygLMiUuY29yZW1hbWJhLmxpY2Vuc2luZy52Mi5NZWFzdXJlZENh",
            "Y2hlElAKGW1lYXN1cmVkX2NvcmVfZnJlcXVlbmNpZXMYCyADKAsyLS5jb3Jl",
            "bWFtYmEubGljZW5zaW5nLnYyLk1lYXN1cmVkQ29yZUZyZXF1ZW5jeSKfAQoM",
            "Q3B1UGxhY2VtZW50EjMKBG1vZGUYASABKA4yJS5jb3JlbWFtYmEubGljZW5z",
            "aW5nLnYyLlBsYWNlbWVudE1vZGUSEwoLY3B1X3NldF9pZHMYAiADKA0SFwoP",
            "cHJvY2Vzc29yX2dyb3VwGAMgASgNEhoKDWFmZmluaXR5X21hc2sYBCABKARI",
            "AIgBAUIQCg5fYWZmaW5pdHlfbWFzayLHAQoOQ2F0ZWdvcnlQb2xpY3kSOQoI",
            "Y2F0ZWdvcnkYASABKA4yJy5jb3JlbWFtYmEubGljZW5zaW5nLnYyLlNpZGVB",
            "cHBDYXRlZ29yeRI8CglwbGFjZW1lbnQYAiABKA4yKS5jb3JlbWFtYmEubGlj",
            "ZW5zaW5nLnYyLkNhdGVnb3J5UGxhY2VtZW50EjwKCmVmZmljaWVuY3kYAyAB",
            "KA4yKC5jb3JlbWFtYmEubGljZW5zaW5nLnYyLkVmZmljaWVuY3lQb2xpY3ki",
            "9QEKDE1lbW9yeVBvbGljeRIwCgRtb2RlGAEgASgOMiIuY29yZW1hbWJhLmxp",
            "Y2Vuc2luZy52Mi5NZW1vcnlNb2RlEiEKGXRyaWdnZXJfYXZhaWxhYmxlX3Bl",
            "cmNlbnQYAiABKA0SIAoYdGFyZ2V0X2F2YWlsYWJsZV9wZXJjZW50GAMgASgN",
            "EhwKFG1pbl90cmltX2ludGVydmFsX21zGAQgASgNEh4KFm1heF9wcm9jZXNz",
            "ZXNfcGVyX3Bhc3MYBSABKA0SMAoobWF4X2NhbmRpZGF0ZV93b3JraW5nX3Nl",
            "dF9ieXRlc19wZXJfcGFzcxgGIAEoBCKYBQoTQm9vc3RTdHJhdGVneUNsYWlt",
            "cxIPCgd2ZXJzaW9uGAEgASgNEg8KB3B1cnBvc2UYAiABKAkSOQoHYmluZGlu",
            "ZxgDIAEoCzIoLmNvcmVtYW1iYS5saWNlbnNpbmcudjIuQXV0aG9yaXR5Qmlu",
            "ZGluZxITCgtzdHJhdGVneV9pZBgEIAEoCRIUCgxjb250ZXh0X2hhc2gYBSAB",
            "KAwSEAoIZmVhdHVyZXMYBiADKAkSFAoMaXNzdWVkX2F0X21zGAcgASgDEhUK",
            "DWV4cGlyZXNfYXRfbXMYCCABKAMSPAoOZ2FtZV9wbGFjZW1lbnQYCSABKAsy",
            "JC5jb3JlbWFtYmEubGljZW5zaW5nLnYyLkNwdVBsYWNlbWVudBI8Cg5zaWRl",
            "X3BsYWNlbWVudBgKIAEoCzIkLmNvcmVtYW1iYS5saWNlbnNpbmcudjIuQ3B1",
            "UGxhY2VtZW50EjoKCmNhdGVnb3JpZXMYCyADKAsyJi5jb3JlbWFtYmEubGlj",
            "ZW5zaW5nLnYyLkNhdGVnb3J5UG9saWN5EjQKBm1lbW9yeRgMIAEoCzIkLmNv",
            "cmVtYW1iYS5saWNlbnNpbmcudjIuTWVtb3J5UG9saWN5Ek0KE3Jlc291cmNl",
            "X3Byb3RlY3Rpb24YDSABKAsyMC5jb3JlbWFtYmEubGljZW5zaW5nLnYyLlJl",
            "c291cmNlUHJvdGVjdGlvblBvbGljeRJHChBzZXNzaW9uX2FuYWx5c2lzGA4g",
            "ASgLMi0uY29yZW1hbWJhLmxpY2Vuc2luZy52Mi5TZXNzaW9uQW5hbHlzaXNQ",
            "b2xpY3kSGQoRZ2FtZV9jcHVfcHJpb3JpdHkYDyABKA0SGQoRZ2FtZV9ncHVf",
            "cHJpb3JpdHkYECABKA0idwoYUmVzb3VyY2VQcm90ZWN0aW9uVGFyZ2V0Eg4K",
            "BnRhcmdldBgBIAEoDRIMCgRtb2RlGAIgASgNEhkKEWNwdV9saW1pdF9wZXJj",
            "ZW50GAMgASgNEiIKGmRvd25sb2FkX2xpbWl0X2tpYl9wZXJfc2VjGAQgASgN",
            "Il0KGFJlc291cmNlUHJvdGVjdGlvblBvbGljeRJBCgd0YXJnZXRzGAEgAygL",
            "MjAuY29yZW1hbWJhLmxpY2Vuc2luZy52Mi5SZXNvdXJjZVByb3RlY3Rpb25U",
            "YXJnZXQivAIKFVNlc3Npb25BbmFseXNpc1BvbGljeRIfChdjcHVfcml2YWxf",
            "cGVybWlsbGVfY29yZRgBIAEoDRIdChVtZW1vcnlfcml2YWxfcGVybWlsbGUY",
            "AiABKA0SGQoRZ3B1X3JpdmFsX3BlcmNlbnQYAyABKA0SIAoYbmVpZ2hib3Jf",
            "c3VzdGFpbl9zYW1wbGVzGAQgASgNEhwKFG1heF90YXJnZXRzX3Blcl9ydWxl",
            "GAUgASgNEigKIHN0dXR0ZXJfcGVha19zaW5nbGVfY29yZV9wZXJjZW50GAYg",
            "ASgNEiIKGmRvd25sb2FkZXJfbmV0X2J5dGVzX2Zsb29yGAcgASgEEhgKEHBy",
            "ZXNzdXJlX3BlcmNlbnQYCCABKA0SIAoYcHJlc3N1cmVfc3VzdGFpbl9zYW1w",
            "bGVzGAkgASgNIqACChBSZWxheUdyYW50Q2xhaW1zEg8KB3ZlcnNpb24YASAB",
            "KA0SDwoHcHVycG9zZRgCIAEoCRI5CgdiaW5kaW5nGAMgASgLMiguY29yZW1h",
            "bWJhLmxpY2Vuc2luZy52Mi5BdXRob3JpdHlCaW5kaW5nEhAKCGdyYW50X2lk",
            "GAQgASgJEhAKCHJlbGF5X2lkGAUgASgNEhcKD3BlZXJfcHVibGljX2tleRgG",
            "IAEoDBIWCg50dW5uZWxfYWRkcmVzcxgHIAEoDBIQCghmZWF0dXJlcxgIIAMo",
            "CRIUCgxpc3N1ZWRfYXRfbXMYCSABKAMSFQoNZXhwaXJlc19hdF9tcxgKIAEo",
            "AxIbChNjYXRhbG9nX3Bhc3N0aHJvdWdoGAsgASgIKlsKC0NvbnRleHRLaW5k",
            "EhwKGENPTlRFWFRfS0lORF9VTlNQRUNJRklFRBAAEhUKEUNPTlRFWFRfS0lO",
            "RF9HQU1FEAESFwoTQ09OVEVYVF9LSU5EX1NZU1RFTRACKosBCg1QbGFjZW1l",
            "bnRNb2RlEh4KGlBMQUNFTUVOVF9NT0RFX1VOU1BFQ0lGSUVEEAASGwoXUExB",
            "Q0VNRU5UX01PREVfUFJFU0VSVkUQARIbChdQTEFDRU1FTlRfTU9ERV9DUFVf",
            "U0VUUxACEiAKHFBMQUNFTUVOVF9NT0RFX0hBUkRfQUZGSU5JVFkQAyrmAgoP",
            "U2lkZUFwcENhdGVnb3J5EiEKHVNJREVfQVBQX0NBVEVHT1JZX1VOU1BFQ0lG",
            "SUVEEAASHQoZU0lERV9BUFBfQ0FURUdPUllfVU5LTk9XThABEiAKHFNJREVf",
            "QVBQX0NBVEVHT1JZX1ZPSUNFX0NIQVQQAhIdChlTSURFX0FQUF9DQVRFR09S",
            "WV9DQVBUVVJFEAMSJgoiU0lERV9BUFBfQ0FURUdPUllfQVVESU9fUFJPQ0VT",
            "U0lORxAEEiYKIlNJREVfQVBQX0NBVEVHT1JZX1BFUklQSEVSQUxfU1VJVEUQ",
            "BRIeChpTSURFX0FQUF9DQVRFR09SWV9MQVVOQ0hFUhAGEh0KGVNJREVfQVBQ",
            "X0NBVEVHT1JZX09WRVJMQVkQBxIdChlTSURFX0FQUF9DQVRFR09SWV9CUk9X",
            "U0VSEAgSIgoeU0lERV9BUFBfQ0FURUdPUllfU0VMRl9QUk9EVUNUEAkqegoR",
            "Q2F0ZWdvcnlQbGFjZW1lbnQSIgoeQ0FURUdPUllfUExBQ0VNRU5UX1VOU1BF",
            "Q0lGSUVEEAASHwobQ0FURUdPUllfUExBQ0VNRU5UX1BSRVNFUlZFEAESIAoc",
            "Q0FURUdPUllfUExBQ0VNRU5UX1NJREVfUE9PTBACKnMKEEVmZmljaWVuY3lQ",
            "b2xpY3kSIQodRUZGSUNJRU5DWV9QT0xJQ1lfVU5TUEVDSUZJRUQQABIeChpF",
            "RkZJQ0lFTkNZX1BPTElDWV9QUkVTRVJWRRABEhwKGEVGRklDSUVOQ1lfUE9M",
            "SUNZX0VOQUJMRRACKmIKCk1lbW9yeU1vZGUSGwoXTUVNT1JZX01PREVfVU5T",
            "UEVDSUZJRUQQABIYChRNRU1PUllfTU9ERV9ESVNBQkxFRBABEh0KGU1FTU9S",
            "WV9NT0RFX1BSRVNTVVJFX1RSSU0QAkIjqgIgQ29yZU1hbWJhLkNvbnRyYWN0",
            "cy5MaWNlbnNpbmcuVjJiBnByb3RvMw=="));
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::SoldaZa.Contracts.Licensing.V2.ContextKind), typeof(global::SoldaZa.Contracts.Licensing.V2.PlacementMode), typeof(global::SoldaZa.Contracts.Licensing.V2.SideAppCategory), typeof(global::SoldaZa.Contracts.Licensing.V2.CategoryPlacement), typeof(global::SoldaZa.Contracts.Licensing.V2.EfficiencyPolicy), typeof(global::SoldaZa.Contracts.Licensing.V2.MemoryMode), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::SoldaZa.Contracts.Licensing.V2.SignedBoostStrategy), global::SoldaZa.Contracts.Licensing.V2.SignedBoostStrategy.Parser, new[]{ "Claims", "Signature", "KeyId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SoldaZa.Contracts.Licensing.V2.SignedRelayGrant), global::SoldaZa.Contracts.Licensing.V2.SignedRelayGrant.Parser, new[]{ "Claims", "Signature", "KeyId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SoldaZa.Contracts.Licensing.V2.AuthorityBinding), global::SoldaZa.Contracts.Licensing.V2.AuthorityBinding.Parser, new[]{ "Subject", "DeviceId", "DeviceKeyThumbprint", "DesktopSessionId", "LicenseSessionId", "ServiceBootNonce", "BusinessRevision", "RequestNonce" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SoldaZa.Contracts.Licensing.V2.CpuDescriptor), global::SoldaZa.Contracts.Licensing.V2.CpuDescriptor.Parser, new[]{ "CpuSetId", "ProcessorGroup", "LogicalIndex", "CoreIndex", "EfficiencyClass", "LastLevelCacheIndex" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SoldaZa.Contracts.Licensing.V2.MeasuredCache), global::SoldaZa.Contracts.Licensing.V2.MeasuredCache.Parser, new[]{ "ProcessorGroup", "LastLevelCacheIndex", "SizeBytes" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SoldaZa.Contracts.Licensing.V2.MeasuredCoreFrequency), global::SoldaZa.Contracts.Licensing.V2.MeasuredCoreFrequency.Parser, new[]{ "ProcessorGroup", "CoreIndex", "AchievedMhz" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SoldaZa.Contracts.Licensing.V2.BoostContext), global::SoldaZa.Contracts.Licensing.V2.BoostContext.Parser, new[]{ "Version", "Cpus", "TotalMemoryBytes", "GamePid", "GameCreationTime", "GameExecutableSha256", "GameCatalogId", "PreferencesRevision", "Kind", "MeasuredCaches", "MeasuredCoreFrequencies" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SoldaZa.Contracts.Licensing.V2.CpuPlacement), global::SoldaZa.Contracts.Licensing.V2.CpuPlacement.Parser, new[]{ "Mode", "CpuSetIds", "ProcessorGroup", "AffinityMask" }, new[]{ "AffinityMask" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SoldaZa.Contracts.Licensing.V2.CategoryPolicy), global::SoldaZa.Contracts.Licensing.V2.CategoryPolicy.Parser, new[]{ "Category", "Placement", "Efficiency" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SoldaZa.Contracts.Licensing.V2.MemoryPolicy), global::SoldaZa.Contracts.Licensing.V2.MemoryPolicy.Parser, new[]{ "Mode", "TriggerAvailablePercent", "TargetAvailablePercent", "MinTrimIntervalMs", "MaxProcessesPerPass", "MaxCandidateWorkingSetBytesPerPass" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SoldaZa.Contracts.Licensing.V2.BoostStrategyClaims), global::SoldaZa.Contracts.Licensing.V2.BoostStrategyClaims.Parser, new[]{ "Version", "Purpose", "Binding", "StrategyId", "ContextHash", "Features", "IssuedAtMs", "ExpiresAtMs", "GamePlacement", "SidePlacement", "Categories", "Memory", "ResourceProtection", "SessionAnalysis", "GameCpuPriority", "GameGpuPriority" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SoldaZa.Contracts.Licensing.V2.ResourceProtectionTarget), global::SoldaZa.Contracts.Licensing.V2.ResourceProtectionTarget.Parser, new[]{ "Target", "Mode", "CpuLimitPercent", "DownloadLimitKibPerSec" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SoldaZa.Contracts.Licensing.V2.ResourceProtectionPolicy), global::SoldaZa.Contracts.Licensing.V2.ResourceProtectionPolicy.Parser, new[]{ "Targets" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SoldaZa.Contracts.Licensing.V2.SessionAnalysisPolicy), global::SoldaZa.Contracts.Licensing.V2.SessionAnalysisPolicy.Parser, new[]{ "CpuRivalPermilleCore", "MemoryRivalPermille", "GpuRivalPercent", "NeighborSustainSamples", "MaxTargetsPerRule", "StutterPeakSingleCorePercent", "DownloaderNetBytesFloor", "PressurePercent", "PressureSustainSamples" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SoldaZa.Contracts.Licensing.V2.RelayGrantClaims), global::SoldaZa.Contracts.Licensing.V2.RelayGrantClaims.Parser, new[]{ "Version", "Purpose", "Binding", "GrantId", "RelayId", "PeerPublicKey", "TunnelAddress", "Features", "IssuedAtMs", "ExpiresAtMs", "CatalogPassthrough" }, null, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
