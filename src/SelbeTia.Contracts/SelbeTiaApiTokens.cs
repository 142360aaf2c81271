/*
 * Immutable records for exchanging a submitter key and secret for an access token.
 */
namespace SelbeTia.Contracts;

public sealed record TokenExchangeRequest(string SubmitterKey, string Secret, string MachineName, string ProtocolVersion);

/// <summary>
/// ExpiresAtUtc is a point in time with an offset, not a lifetime duration.
/// </summary>
public sealed record TokenResponse(string AccessToken, DateTimeOffset ExpiresAtUtc, string TokenType, string SubmitterKey, string SubmitterDisplayName);
