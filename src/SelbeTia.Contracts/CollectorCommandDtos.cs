/*
 * Positional records with value equality, carrying a collector command token exchange request and
 * a submitter's command details.
 */
namespace SelbeTia.Contracts;

public sealed record CollectorCommandTokenExchangeRequest(
    string CommandToken,
    string MachineName,
    string ProtocolVersion);

public sealed record SubmitterCollectorCommandDto(
    string Command,
    string CommandToken,
    DateTimeOffset ExpiresAtUtc,
    string SubmitterKey,
    string SubmitterDisplayName);
