namespace SelbeTia.Contracts;

/// <summary>
/// A subject that is a valid source for a split-out (merge-invert) operation. The shape
/// is the same as a merge candidate; the operator checks off the names to extract.
/// </summary>
/// <param name="Id">Subject identifier.</param>
/// <param name="DisplayName">Canonical display name.</param>
/// <param name="NameCount">Number of names on the subject (so it can group/sort).</param>
/// <param name="IsRetired">True if the subject itself has been merged into another.</param>
/// <param name="Names">The subject's name strings (canonical first, then aliases, sorted).</param>
public sealed record SubjectNameExtractionCandidateDto(
    Guid Id,
    string DisplayName,
    int NameCount,
    bool IsRetired,
    IReadOnlyList<string> Names);
