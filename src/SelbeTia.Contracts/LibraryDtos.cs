/*
 * Immutable positional records that carry a library's linked games and data points, and for one
 * data point its score, corroboration count and the source contributions with their evidence
 * summaries; the records have no behaviour beyond value equality.
 */
namespace SelbeTia.Contracts;

public sealed record LibraryDetailDto(
    string LibraryName,
    IReadOnlyList<RelatedLinkDto> Games,
    IReadOnlyList<DataPointDto> DataPoints,
    DateTimeOffset LastObservedAtUtc);

public sealed record EvidenceSummaryDto(
    string EvidenceType,
    string Path,
    string Version,
    string Notes);

public sealed record DataPointSourceDto(
    Guid SourceDataPointId,
    string SubmitterKey,
    string GameName,
    string GameVersion,
    DateTimeOffset ObservedAtUtc,
    decimal Confidence,
    IReadOnlyList<EvidenceSummaryDto> Evidence);

/// <summary>
/// Score, CorroborationCount and the source lists are carried exactly as supplied; nothing here
/// computes them or checks them against each other.
/// </summary>
public sealed record DataPointSourcesDto(
    Guid DataPointId,
    string Category,
    string Key,
    string Value,
    decimal Score,
    int CorroborationCount,
    DateTimeOffset LastObservedAtUtc,
    IReadOnlyList<Guid> SourceDataPointIds,
    IReadOnlyList<DataPointSourceDto> Contributions);
