/*
 * Immutable value-equal records that carry a site-wide overview and per-game, per-version and
 * per-engine detail views, each bundling lists of data points or related links.
 */
namespace SelbeTia.Contracts;

/// <summary>
/// The three counts sit beside the lists, and nothing here ties a count to a list's length.
/// </summary>
public sealed record PublicOverviewDto(
    int PublishedGameCount,
    int DataPointCount,
    int PendingBatchCount,
    IReadOnlyList<DataPointDto> RecentDataPoints,
    IReadOnlyList<PopularGameDto> PopularGames,
    IReadOnlyList<RecentUpdateDto> RecentUpdates);

/// <summary>
/// Record equality compares the list fields by reference, not by their contents.
/// </summary>
public sealed record GameDetailDto(
    string GameName,
    IReadOnlyList<DataPointDto> GameDataPoints,
    IReadOnlyList<VersionSummaryDto> Versions,
    IReadOnlyList<RelatedLinkDto> Engines,
    IReadOnlyList<RelatedLinkDto> Libraries,
    DateTimeOffset LastObservedAtUtc);

/// <summary>
/// Like the game detail, but keyed by both game name and version string.
/// </summary>
public sealed record VersionDetailDto(
    string GameName,
    string Version,
    IReadOnlyList<DataPointDto> DataPoints,
    IReadOnlyList<RelatedLinkDto> Engines,
    IReadOnlyList<RelatedLinkDto> Libraries,
    DateTimeOffset LastObservedAtUtc);

/// <summary>
/// Its related links point to games rather than to engines or libraries.
/// </summary>
public sealed record EngineDetailDto(
    string EngineName,
    IReadOnlyList<RelatedLinkDto> Games,
    IReadOnlyList<DataPointDto> DataPoints,
    DateTimeOffset LastObservedAtUtc);
