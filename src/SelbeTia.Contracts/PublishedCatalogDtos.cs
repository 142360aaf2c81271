/*
 * Declares four sealed positional records with value equality and no logic, each carrying an Href
 * string beside names and counts.
 */
namespace SelbeTia.Contracts;

public sealed record VersionSummaryDto(
    string Version,
    int DataPointCount,
    string Href);

/// <summary>
/// Carries two separate link strings, GameHref for the game and Href for the version itself.
/// </summary>
public sealed record VersionPublishedEntryDto(
    string GameName,
    string GameHref,
    string VersionName,
    string Href,
    int DataPointCount,
    DateTimeOffset LastObservedAtUtc);

public sealed record RelatedLinkDto(
    string Name,
    string Href,
    int DataPointCount);

public sealed record PublishedEntryDto(
    string Name,
    int GameCount,
    int DataPointCount,
    DateTimeOffset LastObservedAtUtc,
    string Href);
