/*
 * Reads GOG game installs from registry subkeys under the GOG.com Games key, checking LocalMachine
 * and then CurrentUser, and in each the WOW6432Node path before the native one. Later subkeys are
 * added with TryAdd, so the first subkey to report a given install path wins. Each record cites
 * its hive and full subkey path as evidence.
 */
using System.Runtime.Versioning;

namespace SelbeTia.Collector.Core;

[SupportedOSPlatform("windows")]
public sealed class GogInstallSource : IGameInstallSource
{
    private static readonly string[] GogKeyPaths =
    {
        @"SOFTWARE\WOW6432Node\GOG.com\Games",
        @"SOFTWARE\GOG.com\Games"
    };

    private readonly IRegistryReader _registryReader;
    private readonly RelatedDirectoryResolver _relatedDirectoryResolver;

    public GogInstallSource(IRegistryReader registryReader, RelatedDirectoryResolver relatedDirectoryResolver)
    {
        _registryReader = registryReader;
        _relatedDirectoryResolver = relatedDirectoryResolver;
    }

    public Task<IReadOnlyList<DiscoveredGame>> DiscoverAsync(CancellationToken cancellationToken)
    {
        var discovered = new Dictionary<string, DiscoveredGame>(StringComparer.OrdinalIgnoreCase);

        foreach (var hiveScope in new[] { RegistryHiveScope.LocalMachine, RegistryHiveScope.CurrentUser })
        {
            foreach (var keyPath in GogKeyPaths)
            {
                foreach (var subKey in _registryReader.EnumerateSubKeys(hiveScope, keyPath))
                {
                    // Both PATH and path are queried, so the lookup does not depend on how the
                    // Values dictionary compares names; InstallLocation is the last fallback.
                    var installPath = DiscoveryHelpers.FirstNonEmpty(
                        GetValue(subKey, "PATH"),
                        GetValue(subKey, "path"),
                        GetValue(subKey, "InstallLocation"));

                    // The last fallback is the subkey's own name, so a subkey is skipped for lack
                    // of a name only when that name is itself blank.
                    var displayName = DiscoveryHelpers.FirstNonEmpty(
                        GetValue(subKey, "gameName"),
                        GetValue(subKey, "name"),
                        subKey.Name);

                    if (string.IsNullOrWhiteSpace(displayName) || string.IsNullOrWhiteSpace(installPath))
                    {
                        continue;
                    }

                    if (!Directory.Exists(installPath))
                    {
                        continue;
                    }

                    // Evidence has the form LocalMachine:SOFTWARE\GOG.com\Games\<subkey>, built
                    // from the hive scope's enum name.
                    discovered.TryAdd(
                        installPath,
                        DiscoveryHelpers.CreateGame(
                            displayName,
                            installPath,
                            "gog",
                            "registry",
                            [$"{hiveScope}:{keyPath}\\{subKey.Name}"],
                            _relatedDirectoryResolver.GetRelatedDirectories(displayName, installPath)));
                }
            }
        }

        return Task.FromResult<IReadOnlyList<DiscoveredGame>>(discovered.Values.ToArray());
    }

    private static string? GetValue(RegistrySubKey subKey, string name)
    {
        return subKey.Values.TryGetValue(name, out var value) ? value : null;
    }
}
