/*
 * Immutable request record pairing a client batch key with collector build details.
 */
namespace SelbeTia.Contracts;

public sealed record CreateSubmissionBatchRequest(
    string ClientBatchKey,
    string ProtocolVersion,
    string CollectorVersion,
    string CollectorPackageSha256,
    string CollectorChannel);
