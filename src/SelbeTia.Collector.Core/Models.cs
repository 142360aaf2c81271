/*
 * Immutable records describing a discovered game, its scan result with data points and a
 * fingerprint, an analysis context built on a file index, a registry subkey's name and values,
 * collector build metadata, and a policy decision's flags and message.
 */
using SelbeTia.Contracts;

namespace SelbeTia.Collector.Core;

public sealed record DiscoveredGame(
    string DisplayName,
    string InstallPath,
    string Store,
    string DiscoveryMethod,
    IReadOnlyList<string> EvidencePaths,
    IReadOnlyList<string> RelatedDirectories);

public sealed record ScanResult(
    DiscoveredGame Game,
    IReadOnlyList<ObservedDataPointDto> DataPoints,
    string Fingerprint);

public sealed record GameAnalysisContext(
    DiscoveredGame Game,
    BoundedFileIndex FileIndex,
    IReadOnlyList<string> RelatedDirectories);

public sealed record RegistrySubKey(
    string Name,
    IReadOnlyDictionary<string, string> Values);

public sealed record CollectorRuntimeMetadata(
    string Version,
    string ProtocolVersion,
    string PackageSha256,
    string Channel);

public sealed record CollectorPolicyDecision(
    bool ShouldBlock,
    bool ShouldWarn,
    bool SwitchToPreviewScan,
    string Message);
