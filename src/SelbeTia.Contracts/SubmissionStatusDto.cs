/*
 * Immutable batch status snapshot whose Status and ReviewState are plain strings and whose
 * FinalizedAtUtc can be null.
 */
namespace SelbeTia.Contracts;

public sealed record SubmissionStatusDto(Guid BatchId, string Status, string ReviewState, int DataPointCount, DateTimeOffset CreatedAtUtc, DateTimeOffset? FinalizedAtUtc);
