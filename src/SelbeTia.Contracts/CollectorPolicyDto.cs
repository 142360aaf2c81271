/*
 * Immutable record of collector version requirements, expected package SHA-256 hash, download URL,
 * channel and message.
 */
namespace SelbeTia.Contracts;

public sealed record CollectorPolicyDto(
    string RequiredProtocolVersion,
    string MinimumAcceptedVersion,
    string RecommendedVersion,
    string PackageSha256,
    string DownloadUrl,
    string Channel,
    string Message);
