/*
 * Immutable admin-facing records for submitter grants, secret rotation results, subject summaries
 * and subject names; they only carry values and contain no logic.
 */
namespace SelbeTia.Contracts;

/// <summary>
/// The last three parameters default to null, so callers may omit them when constructing the record
/// positionally.
/// </summary>
public sealed record SubmitterGrantDto(
    Guid Id,
    string SubmitterKey,
    string DisplayName,
    bool IsTrusted,
    bool IsRevoked,
    string? Notes,
    DateTimeOffset CreatedAtUtc,
    DateTimeOffset? RevokedAtUtc,
    int BatchCount,
    int PendingBatchCount,
    Guid? SubmitterProfileId = null,
    string? SubmitterOwnerDisplayName = null,
    string? InviterDisplayName = null);

public sealed record RotateSubmitterSecretResponse(
    Guid Id,
    string SubmitterKey,
    string Secret,
    DateTimeOffset RotatedAtUtc);

/// <summary>
/// Game and retirement fields are nullable and may be absent.
/// </summary>
public sealed record SubjectSummaryDto(
    Guid Id,
    string Kind,
    string DisplayName,
    int NameCount,
    Guid? GameSubjectId,
    string? GameDisplayName,
    bool IsRetired,
    DateTimeOffset CreatedAtUtc,
    DateTimeOffset? RetiredAtUtc);

public sealed record SubjectNameDto(
    Guid Id,
    string Name,
    string NormalizedName,
    bool IsPrimary,
    DateTimeOffset CreatedAtUtc);
