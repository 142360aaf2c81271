/*
 * Positional records describing a preview of merging a source game into a target game, listing
 * each version with its suggested handling.
 */
namespace SelbeTia.Contracts;

/// <summary>
/// Both suggested-target fields are nullable, so a version's suggestion may name no target version.
/// </summary>
public sealed record GameMergePreviewVersionDto(
    Guid VersionSubjectId,
    string DisplayName,
    IReadOnlyList<string> Names,
    string SuggestedAction,
    Guid? SuggestedTargetVersionSubjectId,
    string? SuggestedTargetVersionDisplayName,
    IReadOnlyList<string> Blockers);

public sealed record GameMergePreviewDto(
    Guid SourceGameSubjectId,
    string SourceGameDisplayName,
    Guid TargetGameSubjectId,
    string TargetGameDisplayName,
    bool IsReadyToMerge,
    int UnresolvedVersionCount,
    IReadOnlyList<GameMergePreviewVersionDto> Versions);
