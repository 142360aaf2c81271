/*
 * Immutable record types carry the data for creating referral links, reading an invite's
 * registration context and registering an invited submitter; they hold no behavior.
 */
namespace SelbeTia.Contracts;

public sealed record CreateReferralLinkRequest(string Label);

public sealed record CreateReferralLinkResponse(
    Guid Id,
    string Label,
    string TokenPreview,
    string InviteUrl,
    DateTimeOffset CreatedAtUtc);

/// <summary>
/// The link is identified by LinkId, with its Secret sent alongside as a separate value.
/// </summary>
public sealed record RegisterInvitedSubmitterRequest(
    Guid LinkId,
    string Secret,
    string Email,
    string Password,
    string DisplayName);

/// <summary>
/// InviterDisplayName is nullable, so callers must handle a context without one.
/// </summary>
public sealed record InviteRegistrationContextDto(
    Guid LinkId,
    string Label,
    bool IsBootstrap,
    bool IsRevoked,
    string? InviterDisplayName);

public sealed record RegisterInvitedSubmitterResponse(
    Guid UserId,
    Guid SubmitterProfileId,
    Guid SubmitterGrantId,
    string SubmitterKey,
    string SubmitterSecret,
    string DisplayName);
