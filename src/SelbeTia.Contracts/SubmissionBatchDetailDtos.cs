/*
 * Immutable records that carry one submission batch's details, with its data points and moderation
 * history nested as read-only lists.
 */
namespace SelbeTia.Contracts;

/// <summary>
/// Record equality compares each list through the list's own Equals, which for arrays and
/// List&lt;T&gt; is reference equality, so equal items in separate lists still compare unequal.
/// </summary>
public sealed record SubmissionBatchDetailDto(
    Guid Id,
    string ClientBatchKey,
    string SubmitterDisplayName,
    string SubmitterKey,
    string Status,
    string ReviewState,
    bool AutoApproved,
    string CollectorProtocolVersion,
    string CollectorVersion,
    string CollectorPackageSha256,
    string CollectorChannel,
    string? MachineName,
    string? SubmitterOwnerDisplayName,
    string? InviterDisplayName,
    int DataPointCount,
    DateTimeOffset CreatedAtUtc,
    DateTimeOffset? FinalizedAtUtc,
    IReadOnlyList<SubmissionDataPointDto> DataPoints,
    IReadOnlyList<ModerationActionHistoryDto> ModerationHistory);

/// <summary>
/// Confidence is a decimal, so its value keeps exact base-10 digits.
/// </summary>
public sealed record SubmissionDataPointDto(
    Guid Id,
    string Category,
    string Key,
    string Value,
    decimal Confidence,
    string? GameName,
    string? GameVersion,
    string? EngineName,
    string? LibraryName,
    DateTimeOffset ObservedAtUtc,
    bool IsModerated,
    string? LatestModerationDecision,
    string? LatestModerationReason,
    IReadOnlyList<EvidenceDto> Evidence);
