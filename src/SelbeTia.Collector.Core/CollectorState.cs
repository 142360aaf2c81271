/*
 * Records one game's collector state, including its install path, last successful submission time
 * and batch id, and a document that groups the states of all games.
 */
namespace SelbeTia.Collector.Core;

public sealed record CollectorGameState(
    string InstallPath,
    string? Fingerprint,
    string? CollectorPackageSha256,
    DateTimeOffset LastSuccessfulSubmissionUtc,
    Guid LastSuccessfulBatchId,
    string? BaseUrl,
    string? SubmitterKey);

public sealed record CollectorStateDocument(IReadOnlyList<CollectorGameState> Games);
