/*
 * Reports installed programs from the Windows Uninstall registry key, checking LocalMachine and
 * then CurrentUser, and keeps only entries that have both a display name and an existing install
 * folder. These records carry the generic registry/uninstall-key pair, which scores 700, so during
 * merging a higher-scoring record for the same folder, such as Steam's or GOG's, takes its place
 * while the evidence is kept.
 */
using System.Runtime.Versioning;

namespace SelbeTia.Collector.Core;

[SupportedOSPlatform("windows")]
public sealed class UninstallRegistryInstallSource : IGameInstallSource
{
    private const string UninstallKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
    private readonly IRegistryReader _registryReader;
    private readonly RelatedDirectoryResolver _relatedDirectoryResolver;
    public UninstallRegistryInstallSource(IRegistryReader registryReader, RelatedDirectoryResolver relatedDirectoryResolver)
    {
        _registryReader = registryReader;
        _relatedDirectoryResolver = relatedDirectoryResolver;
    }
    public Task<IReadOnlyList<DiscoveredGame>> DiscoverAsync(CancellationToken cancellationToken)
    {
        // Keyed by the raw install path, case-insensitively; TryAdd keeps the first entry for a
        // path, so a LocalMachine entry beats a CurrentUser one for the same folder.
        var discovered = new Dictionary<string, DiscoveredGame>(StringComparer.OrdinalIgnoreCase);

        foreach (var hiveScope in new[] { RegistryHiveScope.LocalMachine, RegistryHiveScope.CurrentUser })
        {
            foreach (var subKey in _registryReader.EnumerateSubKeys(hiveScope, UninstallKeyPath))
            {
                var displayName = GetValue(subKey, "DisplayName");
                var installPath = GetValue(subKey, "InstallLocation");

                // Neither value has a fallback, unlike in the GOG source: an entry without
                // InstallLocation is skipped even if it has a name.
                if (string.IsNullOrWhiteSpace(displayName) || string.IsNullOrWhiteSpace(installPath))
                {
                    continue;
                }

                if (!Directory.Exists(installPath))
                {
                    continue;
                }

                discovered.TryAdd(
                    installPath,
                    DiscoveryHelpers.CreateGame(
                        displayName,
                        installPath,
                        "registry",
                        "uninstall-key",
                        [$"{hiveScope}:{UninstallKeyPath}\\{subKey.Name}"],
                        _relatedDirectoryResolver.GetRelatedDirectories(displayName, installPath)));
            }
        }

        return Task.FromResult<IReadOnlyList<DiscoveredGame>>(discovered.Values.ToArray());
    }

    private static string? GetValue(RegistrySubKey subKey, string name)
    {
        return subKey.Values.TryGetValue(name, out var value) ? value : null;
    }
}
