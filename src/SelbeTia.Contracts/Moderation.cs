/*
 * Declares immutable positional records that carry moderation data: a queued submission with its
 * collector details, a decision to apply, and a recorded decision with its moderator. None of them
 * checks its values.
 */
namespace SelbeTia.Contracts;

public sealed record SubmissionQueueItemDto(
    Guid Id,
    string ClientBatchKey,
    string SubmitterDisplayName,
    string SubmitterKey,
    string Status,
    string ReviewState,
    string CollectorProtocolVersion,
    string CollectorVersion,
    string CollectorPackageSha256,
    string CollectorChannel,
    string MachineName,
    string SubmitterOwnerDisplayName,
    string InviterDisplayName,
    int DataPointCount,
    DateTimeOffset CreatedAtUtc,
    DateTimeOffset? FinalizedAtUtc);

/// <summary>
/// Both target IDs are nullable, and the record itself does not require either one to be set.
/// </summary>
public sealed record ModerationDecisionDto(
    Guid? BatchId,
    Guid? DataPointId,
    string DecisionType,
    string? Reason,
    string? Notes);

public sealed record ModerationActionHistoryDto(
    Guid Id,
    Guid? BatchId,
    Guid? DataPointId,
    string DecisionType,
    string? Reason,
    string? Notes,
    string ModeratorUserId,
    DateTimeOffset CreatedAtUtc);
