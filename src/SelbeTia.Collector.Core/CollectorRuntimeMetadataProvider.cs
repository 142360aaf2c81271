/*
 * Reads the collector's version, protocol, package hash and channel from version.json in a base
 * directory. If the file is missing or unreadable, the version and channel supplied to the
 * constructor are used instead, along with the default protocol and "dev" as the hash.
 * GetAssemblyVersion gives another way to get a version, from assembly attributes.
 */
using System.Reflection;
using System.Text.Json;
using SelbeTia.Contracts;

namespace SelbeTia.Collector.Core;

public sealed class CollectorRuntimeMetadataProvider
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly string _baseDirectory;
    private readonly string _fallbackVersion;
    private readonly string _fallbackChannel;

    public CollectorRuntimeMetadataProvider(string baseDirectory, string fallbackVersion, string fallbackChannel = "dev")
    {
        _baseDirectory = baseDirectory;
        _fallbackVersion = fallbackVersion;
        _fallbackChannel = fallbackChannel;
    }

    public CollectorRuntimeMetadata Load()
    {
        var versionFilePath = Path.Combine(_baseDirectory, "version.json");
        if (!File.Exists(versionFilePath))
        {
            return new CollectorRuntimeMetadata(_fallbackVersion, CollectorProtocolDefaults.Version, "dev", _fallbackChannel);
        }

        // Any read or parse error gives the same full fallback as a missing file.
        try
        {
            using var stream = File.OpenRead(versionFilePath);
            // Web defaults match property names case-insensitively. Each field that is absent or
            // null falls back on its own, so a partial file still supplies the values it does
            // have.
            var document = JsonSerializer.Deserialize<CollectorVersionFile>(stream, JsonOptions);
            return new CollectorRuntimeMetadata(
                document?.Version ?? _fallbackVersion,
                document?.ProtocolVersion ?? CollectorProtocolDefaults.Version,
                document?.PackageSha256 ?? "dev",
                document?.Channel ?? _fallbackChannel);
        }
        catch
        {
            return new CollectorRuntimeMetadata(_fallbackVersion, CollectorProtocolDefaults.Version, "dev", _fallbackChannel);
        }
    }

    public static string GetAssemblyVersion(Assembly assembly)
    {
        var informationalVersion = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        if (informationalVersion is not null)
        {
            // Build metadata after '+' is removed, so "1.4.2+build.7" becomes "1.4.2".
            var plusIndex = informationalVersion.IndexOf('+');
            return plusIndex >= 0
                ? informationalVersion[..plusIndex]
                : informationalVersion;
        }

        // Without an informational version, the assembly version is used, and failing that a fixed
        // "0.1.0".
        return assembly.GetName().Version?.ToString() ?? "0.1.0";
    }
}
