/*
 * Immutable request and response records for administrative actions: moving a version subject
 * under another game subject, listing users with roles and submitter details, and setting admin or
 * moderator flags.
 */
namespace SelbeTia.Contracts;

public sealed record ReparentVersionSubjectRequest(
    Guid TargetGameSubjectId,
    Guid? TargetVersionSubjectId,
    string Reason);

public sealed record AdminUserDto(
    Guid Id,
    string Email,
    bool EmailConfirmed,
    DateTimeOffset CreatedAtUtc,
    IReadOnlyList<string> Roles,
    Guid? SubmitterProfileId,
    string? SubmitterDisplayName,
    string? InviterDisplayName);

public sealed record UpdateAdminUserRolesRequest(
    bool IsAdmin,
    bool IsModerator);
