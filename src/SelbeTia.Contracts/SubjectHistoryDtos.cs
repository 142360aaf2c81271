namespace SelbeTia.Contracts;

/// <summary>
/// Canonical merge record.
/// </summary>
/// <param name="Id">Canonical operation identifier.</param>
/// <param name="Kind">Operation kind.</param>
/// <param name="SourceSubjectId">The retired subject.</param>
/// <param name="SourceDisplayName">Resolved canonical display name of the retired subject.</param>
/// <param name="TargetSubjectId">The surviving subject.</param>
/// <param name="TargetDisplayName">Resolved canonical display name of the surviving subject.</param>
/// <param name="Reason">Operator-supplied reason text.</param>
/// <param name="CreatedAtUtc">UTC timestamp the canonical operation was created.</param>
/// <param name="CreatedByUserId">Operator identifier.</param>
public sealed record SubjectMergedDto(
    Guid Id,
    string Kind,
    Guid SourceSubjectId,
    string SourceDisplayName,
    Guid TargetSubjectId,
    string TargetDisplayName,
    string Reason,
    DateTimeOffset CreatedAtUtc,
    string CreatedByUserId);

/// <summary>
/// Canonical split-out record.
/// </summary>
/// <param name="Id">Canonical operation identifier.</param>
/// <param name="Kind">Operation kind.</param>
/// <param name="SourceSubjectId">The original subject the names left.</param>
/// <param name="SourceDisplayName">Resolved canonical display name of the source subject.</param>
/// <param name="TargetSubjectId">The newly-created subject.</param>
/// <param name="TargetDisplayName">Resolved canonical display name of the target subject.</param>
/// <param name="Reason">Operator-supplied reason text.</param>
/// <param name="CreatedAtUtc">UTC timestamp the canonical operation was created.</param>
/// <param name="CreatedByUserId">Operator identifier.</param>
/// <param name="ExtractedNames">The names that moved onto the new subject.</param>
public sealed record SubjectNameExtractionDto(
    Guid Id,
    string Kind,
    Guid SourceSubjectId,
    string SourceDisplayName,
    Guid TargetSubjectId,
    string TargetDisplayName,
    string Reason,
    DateTimeOffset CreatedAtUtc,
    string CreatedByUserId,
    IReadOnlyList<ExtractedSubjectNameDto> ExtractedNames);

/// <summary>A name that was moved by a split-out operation.</summary>
/// <param name="SubjectNameId">The <see cref="SubjectNameDto.Id"/> of the moved name.</param>
/// <param name="Name">Display text of the name.</param>
/// <param name="NormalizedName">Canonical lowercase form.</param>
public sealed record ExtractedSubjectNameDto(
    Guid SubjectNameId,
    string Name,
    string NormalizedName);
