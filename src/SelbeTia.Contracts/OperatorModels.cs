/*
 * Immutable positional records carrying operator status and game listing data; each gets value
 * equality from the record type and has no behavior.
 */
namespace SelbeTia.Contracts;

/// <summary>
/// The last three parameters default to not stale, with no timestamp or reason, so callers may
/// leave them out.
/// </summary>
public sealed record OperatorStatusDto(
    string AppVersion,
    string DatabasePath,
    int PendingMigrationCount,
    AggregationRunDto? LastAggregationRun,
    int DataPointCount,
    int PendingSubmissionCount,
    string LogPath,
    string SnapshotPath,
    CollectorPolicyDto CollectorPolicy,
    bool DerivedStateIsStale = false,
    DateTimeOffset? StaleSinceUtc = null,
    string? StaleReason = null);

public sealed record GameSummaryDto(
    string GameName,
    int VersionCount,
    IReadOnlyList<string> Engines,
    IReadOnlyList<string> Libraries,
    DateTimeOffset LastObservedAtUtc);

/// <summary>
/// Engines and Libraries come after the timestamp here, unlike GameSummaryDto, so positional
/// arguments must follow this order.
/// </summary>
public sealed record PopularGameDto(
    string GameName,
    string Href,
    int DataPointCount,
    int VersionCount,
    DateTimeOffset LastObservedAtUtc,
    IReadOnlyList<string> Engines,
    IReadOnlyList<string> Libraries);

public sealed record RecentUpdateDto(
    string Kicker,
    string Title,
    string Detail,
    string Href,
    DateTimeOffset LastObservedAtUtc);
