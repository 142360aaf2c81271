/*
 * Shape of the version.json document that CollectorRuntimeMetadataProvider deserializes; four of
 * its fields are read there.
 */
namespace SelbeTia.Collector.Core;

public sealed record CollectorVersionFile(
    string Version,
    string ProtocolVersion,
    string PackageSha256,
    string PublishedAtUtc,
    string Channel,
    string DownloadUrl);
