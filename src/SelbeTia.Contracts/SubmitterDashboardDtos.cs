/*
 * Immutable records that carry a submitter's referral links and the grant, link and redemption
 * counts shown on their dashboard.
 */
namespace SelbeTia.Contracts;

public sealed record ReferralLinkDto(
    Guid Id,
    string? Label,
    string TokenPreview,
    bool IsBootstrap,
    bool IsRevoked,
    DateTimeOffset CreatedAtUtc,
    DateTimeOffset? RevokedAtUtc);

/// <summary>
/// ReferralLinkLimit and RemainingReferralLinkCount are nullable, while every other count here is a
/// plain int.
/// </summary>
public sealed record SubmitterDashboardDto(
    Guid SubmitterProfileId,
    string DisplayName,
    int GrantCount,
    int ActiveGrantCount,
    int ActiveReferralLinkCount,
    int TotalReferralLinkCount,
    int RedemptionCount,
    int? ReferralLinkLimit,
    int? RemainingReferralLinkCount);
