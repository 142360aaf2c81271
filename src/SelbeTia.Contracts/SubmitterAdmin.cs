/*
 * Immutable request and response records for creating submitter grants and changing a submitter's
 * trust flag.
 */
namespace SelbeTia.Contracts;

public sealed record CreateSubmitterGrantRequest(
    string DisplayName,
    bool IsTrusted,
    string? Notes);

public sealed record CreateSubmitterGrantResponse(
    Guid Id,
    string SubmitterKey,
    string Secret);

/// <summary>
/// Carries only the new trust value, with no other grant fields.
/// </summary>
public sealed record UpdateSubmitterTrustRequest(bool IsTrusted);
