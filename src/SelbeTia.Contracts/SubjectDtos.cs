namespace SelbeTia.Contracts;

/// <summary>The full picture of one subject: the subject itself, its names/aliases, and its merge/extraction history.</summary>
/// <param name="Id">The <c>subject</c> row id.</param>
/// <param name="Kind">The kind (from <c>ref.subject_kind</c>; only <c>"Pokemon"</c> in v1).</param>
/// <param name="DisplayName">The canonical display name.</param>
/// <param name="NormalizedDisplayName">The normalized form, unique per kind (Ignore/Surface rule checks read this).</param>
/// <param name="GameSubjectId">The game this creature belongs to, or <c>null</c> if unattributed.</param>
/// <param name="GameDisplayName">The game's display name, or <c>null</c> when <see cref="GameSubjectId"/> is <c>null</c> or dangling.</param>
/// <param name="IsRetired"><c>true</c> if this subject has been merged away (soft-retired).</param>
/// <param name="CreatedAtUtc">When the subject was created.</param>
/// <param name="RetiredAtUtc">When the subject was retired (merged), or <c>null</c> if it's still live.</param>
/// <param name="Names">Every name/alias on this subject, oldest first.</param>
/// <param name="MergeHistory">Merges this subject was the source of — "what got merged into this".</param>
/// <param name="SplitHistory">Extractions/re-points on this subject's single-player parent assignments — "what was pulled off this subject".</param>
public sealed record SubjectDetailDto(
    Guid Id,
    string Kind,
    string DisplayName,
    string NormalizedDisplayName,
    Guid? GameSubjectId,
    string? GameDisplayName,
    bool IsRetired,
    DateTimeOffset CreatedAtUtc,
    DateTimeOffset? RetiredAtUtc,
    IReadOnlyList<SubjectNameDto> Names,
    IReadOnlyList<SubjectMergedDto> MergeHistory,
    IReadOnlyList<SubjectNameExtractionDto> SplitHistory);

/// <summary>Request body for creating a subject.</summary>
/// <param name="DisplayName">The display name — not unique; two distinct creatures can share one.</param>
public sealed record CreateSubjectRequest(string DisplayName);

/// <summary>Request body for renaming a subject.</summary>
/// <param name="DisplayName">The new display name.</param>
public sealed record RenameSubjectRequest(string DisplayName);

/// <summary>Request body for adding an alias to a subject.</summary>
/// <param name="Name">The alias name to add.</param>
public sealed record AddSubjectNameRequest(string Name);

/// <summary>Request body for merging a source subject into a target.</summary>
/// <param name="SourceSubjectId">The subject to merge away (gets retired).</param>
/// <param name="TargetSubjectId">The subject that survives.</param>
/// <param name="Reason">Optional; must be non-blank if non-null (500 cap).</param>
public sealed record MergeSubjectsRequest(Guid SourceSubjectId, Guid TargetSubjectId, string? Reason);

/// <summary>Request body for splitting named <c>subject_name</c> rows off one subject onto a target — existing or a fresh <see cref="CreateSubjectRequest"/>-style one.</summary>
/// <param name="TargetSubjectId">The existing subject to move names onto; mutually exclusive with <see cref="NewSubjectDisplayName"/> (exactly one must be set).</param>
/// <param name="NewSubjectDisplayName">Create this as a brand-new subject of the source's kind (and game attribution) and move there; mutually exclusive with <see cref="TargetSubjectId"/>.</param>
/// <param name="SubjectNameIds">Which <c>subject_name</c> rows on the source to move.</param>
/// <param name="TargetAdditionalNames">Optional extra aliases to attach to the target; <c>null</c>/empty means "target gets just the moved names".</param>
/// <param name="Reason">Optional; must be non-blank if non-null (500 cap).</param>
public sealed record SplitSubjectRequest(
    Guid? TargetSubjectId,
    string? NewSubjectDisplayName,
    IReadOnlyList<Guid> SubjectNameIds,
    IReadOnlyList<string>? TargetAdditionalNames,
    string? Reason);
