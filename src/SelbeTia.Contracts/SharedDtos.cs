/*
 * Immutable records for submission batches and observed data points that carry evidence.
 */
namespace SelbeTia.Contracts;

/// <summary>
/// Status is plain text, and FinalizedAtUtc may be null.
/// </summary>
public sealed record SubmissionBatchDto(
    Guid Id,
    string ClientBatchKey,
    string SubmitterDisplayName,
    string Status,
    bool AutoApproved,
    string CollectorProtocolVersion,
    string CollectorVersion,
    string CollectorPackageSha256,
    string CollectorChannel,
    DateTimeOffset CreatedAtUtc,
    DateTimeOffset? FinalizedAtUtc);

/// <summary>
/// Only EvidenceType is non-nullable.
/// </summary>
public sealed record EvidenceDto(
    string EvidenceType,
    string? Path,
    string? Sha256,
    string? Version,
    string? Notes);

/// <summary>
/// Game, engine and library context are each optional, and Evidence is exposed read-only.
/// </summary>
public sealed record ObservedDataPointDto(
    string Category,
    string Key,
    string Value,
    decimal Confidence,
    string? GameName,
    string? GameVersion,
    string? EngineName,
    string? LibraryName,
    DateTimeOffset ObservedAtUtc,
    IReadOnlyList<EvidenceDto> Evidence);
