/*
 * Describes a preview of name extraction from one subject: its current names, candidate entries
 * and an optional game.
 */
namespace SelbeTia.Contracts;

public sealed record SubjectNameExtractionPreviewDto(
    Guid SourceSubjectId,
    string Kind,
    string SourceDisplayName,
    Guid? GameSubjectId,
    string? GameDisplayName,
    IReadOnlyList<SubjectNameDto> Names,
    IReadOnlyList<SubjectNameExtractionCandidateDto> Candidates);
